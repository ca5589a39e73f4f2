/*
 * Builds a sorted table of terrace levels from 0 to 1 and maps normalised heights onto them.
 * Within each step the mapping follows an S-curve whose sharpness is set by steepness, and the
 * result is blended with the input by intensity.
 */
using UnityEngine;

namespace VoxelTerrainCore
{
	public class Terrace
	{
		//梯田数量
		private int num;
		//陡峭程度
		private float steepness;
		//强度
		private float intensity;
		//均匀程度
		private float uniformity;
		//每一个梯田层高数据
		private float[] terraces;
		/// <summary>
		/// Levels start evenly spaced: num 30 gives a gap of 1/29, with terraces[0] at 0 and
		/// terraces[29] at 1. Ten passes then move each interior level toward a random value
		/// between its neighbours, weighted by uniformity. Uniformity 1 keeps the even spacing. The
		/// end levels never move.
		/// </summary>
		public Terrace(int num, float steepness, float uniformity, float intensity)
		{
			this.num = num;
			this.steepness = steepness;
			this.uniformity = uniformity;
			this.intensity = intensity;
			terraces = new float[num];
			InstanceRandom r = new InstanceRandom(Generator.GlobalSeed+12345, 100);
			//每层梯田间隙
			float gap = 1.0f / (num - 1);
			for (int i=1; i<num; i++)
			{
				terraces[i] = terraces[i - 1] + gap;
			}
			//10次
			for (int i=0; i<10; i++)
			{
				for (int j=1; j<num-1; j++)
				{
					//这里使用随机数控制梯田数据
					float temp = r.Random(
						terraces[j - 1], 
						terraces[j + 1]);
					terraces[j] = terraces[j] * uniformity + temp * (1 - uniformity);
				}
			}
		}
		public float Evaluate(float val)
		{
			// Values above 0.999 pass through unchanged.
			if(val > 0.9990f)
			{
				return val;
			}
			//查找梯田段落
			int start = 0;
			// Finds the last level at or below val, so val lies between terraces[start] and
			// terraces[start+1].
			for (int i=0; i<num-1; i++)
			{
				if(terraces[start + 1] > val || start + 1 == num)
				{
					break;
				}
				start++;
			}
			//梯田间距离和找到的段落
			float gap = terraces[start + 1] - terraces[start];
			//计算值与段落下界宽度值
			float lerp = (val - terraces[start]) / gap;
			//插值
			float ease = 3 * lerp * lerp - 2 * lerp * lerp * lerp;
			//左右散开
			ease = (ease - 0.5f) * 2;
			//判断范围
			bool inverse = ease < 0;
			//只是处理绝对值	
			ease = Mathf.Abs(ease);
			//处理缓慢程度
			ease = Mathf.Pow(ease, 1 - steepness);
			//恢复负号
			if (inverse)
			{
				ease = -ease;
			}
			ease = ease / 2 + 0.5f;
			//最后插值整个段落
			return (terraces[start] * (1 - ease) + terraces[start + 1] * ease)*intensity + val*(1-intensity);
		}
	}
}
