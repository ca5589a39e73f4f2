/*
 * Applies the shore shaping to every cell of a height map, after first converting its world-unit
 * settings into the map's normalised height scale.
 */
using UnityEngine;

namespace VoxelTerrainCore
{
	/// <summary>
	/// 海岸生成器
	/// </summary>
	public class ShoreGenerator : Generator
	{
		//地形高度
		public float terrainHeight;
		//强度
		public float intensity=1.0f;
		//海滩高度
		public float beachLevel=20;
		//海滩大小
		public float beachSize=10;
		//岩壁高度下限
		public float ridgeMinGlobal=2;
		//岩壁高度上限
		public float ridgeMaxGlobal=10;
		public ShoreGenerator()
		{
			genType = GeneratorType.Shore;
		}
		public sealed override void Generate(HeightMap input)
		{
			// Dividing by terrainHeight matches the normalised heights from GetHeight. For
			// example, beachLevel 20 and beachSize 10 with terrainHeight 200 give beachMin 0.1 and
			// beachMax 0.15.
			float beachMin = beachLevel/terrainHeight;
			float beachMax = (beachLevel+beachSize)/terrainHeight;
			float ridgeMin = ridgeMinGlobal/terrainHeight;
			float ridgeMax = ridgeMaxGlobal / terrainHeight;
			Shore shore = new Shore(intensity, beachMin, beachMax, ridgeMin, ridgeMax);
			
			int width = input.Width();
			int depth = input.Depth();
			//整个高度矩阵都进行操作
			for (int x=0; x< width; x++)
			{
				for (int z=0; z< depth; z++)
				{
					// Reads come from the live matrix and writes go to the back matrix, so earlier
					// writes never affect later reads. A single Apply at the end publishes them.
					input.SetHeight(x, z, shore.Evaluate(input.GetHeight(x, z)));
				}
			}
			input.Apply();
		}
	}
}
