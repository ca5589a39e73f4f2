/*
 * Applies terracing to every cell of a height map, writing to the back matrix and publishing with
 * one Apply. With the default intensity of 0, every height is written back unchanged.
 */
using UnityEngine;

namespace VoxelTerrainCore
{
	/// <summary>
	/// 梯田生成器
	/// </summary>
	public class TerraceGenerator : Generator
	{
		//梯田数量
		public int num=30;
		//陡峭程度	
		public float steepness=0.5f;
		//强度	
		public float intensity=0;
		//均匀程度
		public float uniformity=0;
		public TerraceGenerator()
		{
			this.genType = GeneratorType.Terrace;
		}
		public sealed override void Generate(HeightMap input)
		{
			if(input == null)
			{
				return;
			}

			int width = input.Width();
			int depth = input.Depth();
			//梯田处理类
			Terrace terrace = new Terrace(num, steepness, uniformity, intensity);
			//处理整个高度矩阵
			for (int x=0; x<width; x++)
			{
				for (int z=0; z<depth; z++)
				{
					input.SetHeight(x, z, terrace.Evaluate(input.GetHeight(x,z)));
				}
			}
			//同步矩阵
			input.Apply();
		}
	}
}
