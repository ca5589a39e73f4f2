/*
 * Stores terrain as a width-by-depth grid of absolute elevations and converts it to and from
 * heights normalised by realSize.y above minElevation. Reads come from the live matrix, while
 * SetHeight writes go to a separate back matrix. Apply swaps the back matrix in, so callers must
 * set every cell and then call Apply once. Clone shares the same live matrix array with the
 * original until one of them calls Apply.
 */
using UnityEngine;

namespace VoxelTerrainCore
{
	/// <summary>
	/// 基于高度矩阵的高度图
	/// </summary>
	public sealed class ElevationMatrixHeightMap : HeightMap 
	{
		//2维高度矩阵
		float[,] elevationMatrix;
		//最低高度
		float minElevation;
		//用于设置高度矩阵值
		float[,] tempElevationMatrix;
		/// <summary>
		/// The matrix is kept by reference, not copied. The back matrix gets the same dimensions so
		/// SetHeight can use the same indices.
		/// </summary>
		public ElevationMatrixHeightMap(float[,] elevationMatrix, Vector3 realSize, float minElevation=0)
		{
			//传递引用
			this.elevationMatrix = elevationMatrix;
			SetRealSize(realSize);
			this.minElevation = minElevation;
			tempElevationMatrix = new float[elevationMatrix.GetLength(0), elevationMatrix.GetLength(1)];
		}
		public override HeightMap Clone()
		{
			return new ElevationMatrixHeightMap(elevationMatrix, realSize, minElevation);
		}
		public override int Width()
		{
			return elevationMatrix.GetLength(0);
		}
		public override int Depth()
		{
			return elevationMatrix.GetLength(1);
		}
		public override float MinElevation()
		{
			return minElevation;
		}
		/// <summary>
		/// Normalises against the vertical extent: with minElevation 0 and realSize.y 100, an
		/// elevation of 50 gives 0.5.
		/// </summary>
		public override float GetHeight(int x, int z)
		{
			return (GetElevation(x, z) - minElevation) / realSize.y;
		}
		public override float GetHeightBilinear(float u, float v)
		{
			return (GetElevationBilinear(u, v) - minElevation) / realSize.y;
		}
		public override float GetElevation(int x, int z)
		{
			return elevationMatrix[x, z];
		}
		/// <summary>
		/// u and v must lie in [0,1], or the corner indices fall outside the matrix. Example: width
		/// 5 and u 0.5 give r = 2, where floor and ceil match and xdist is 0. The cell is
		/// interpolated twice, first along z then x and then in the other order, and the two
		/// results are averaged.
		/// </summary>
		public override float GetElevationBilinear(float u, float v)
		{
			float r = u * (Width() - 1);
			float c = v * (Depth() - 1);
			Vector2i pos00 = new Vector2i(Mathf.FloorToInt(r), Mathf.FloorToInt(c));
			Vector2i pos10 = new Vector2i(Mathf.CeilToInt(r), Mathf.FloorToInt(c));
			Vector2i pos01 = new Vector2i(Mathf.FloorToInt(r), Mathf.CeilToInt(c));
			Vector2i pos11 = new Vector2i(Mathf.CeilToInt(r), Mathf.CeilToInt(c));
			float xdist = r - pos00.x;
			float zdist = c - pos00.y;
			float ymdist = Mathf.Lerp(elevationMatrix[pos00.x, pos00.y], elevationMatrix[pos01.x, pos01.y], zdist);
			float xmdist = Mathf.Lerp(elevationMatrix[pos00.x, pos00.y], elevationMatrix[pos10.x, pos10.y], xdist);
			float ypdist = Mathf.Lerp(elevationMatrix[pos10.x, pos10.y], elevationMatrix[pos11.x, pos11.y], zdist);
			float xpdist = Mathf.Lerp(elevationMatrix[pos01.x, pos01.y], elevationMatrix[pos11.x, pos11.y], xdist);
			float ytemp = Mathf.Lerp(ymdist, ypdist, xdist);
			float xtemp = Mathf.Lerp(xmdist, xpdist, zdist);
			float temp = (float)((ytemp + xtemp) / 2);
			return temp;
		}
		/// <summary>
		/// This is the inverse of GetHeight: height 0.5 with minElevation 0 and realSize.y 100
		/// stores 50. The value is not visible to reads until Apply is called.
		/// </summary>
		public override void SetHeight(int x, int z, float height)
		{
			tempElevationMatrix[x, z] = minElevation + realSize.y*height;
		}
		//同步高度矩阵
		public override void Apply()
		{
			//丢掉原始矩阵，直接用生成矩阵
			elevationMatrix = tempElevationMatrix;
			//新建立矩阵
			tempElevationMatrix = new float[elevationMatrix.GetLength(0), elevationMatrix.GetLength(1)];
		}
		public override float[,] GetMatrix ()
		{
			return elevationMatrix;
		}
	}
}
