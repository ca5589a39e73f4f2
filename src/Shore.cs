/*
 * Reshapes one normalised height value into a flat beach with a rising ridge just above it. The
 * result is then blended with the original height by intensity.
 */
using UnityEngine;

namespace VoxelTerrainCore
{
	/// <summary>
	/// 海岸
	/// </summary>
	public class Shore
	{
		private float beachMin;
		private float beachMax;
		private float ridgeMin;
		private float ridgeMax;
		//强度
		private float intensity=1;

		public Shore(float intensity, float beachMin, float beachMax, float ridgeMin, float ridgeMax)
		{
			this.intensity = intensity;
			this.beachMin = beachMin;
			this.beachMax = beachMax;
			this.ridgeMin = ridgeMin;
			this.ridgeMax = ridgeMax;
		}

		/// <summary>
		/// The input is in the same normalised range as the bounds, as ShoreGenerator produces.
		/// Heights strictly between beachMin and beachMax are flattened to beachMin. Because
		/// ridgeSteepness is 0, ridgeHeight equals ridgeMin. Example: beachMax 0.3, ridgeMin 0.02
		/// and height 0.31 give lerp 0.5, then sqrt 0.707, then smoothstep 0.793. The result is
		/// 0.207·beachMin + 0.793·0.31, pulled toward the beach.
		/// </summary>
		public float Evaluate(float height)
		{
			//临时存储原始高度
			float srcHeight = height;

			//在海滩范围内，固定为海滩最低高度
			if (height > beachMin && height < beachMax)
			{
				height = beachMin;
			}

			//表示在上沿与海滩连接的下沿值
			float ridgeThreshold = beachMax;
			//悬崖陡峭程度
			float ridgeSteepness = 0;
			//悬崖高度
			float ridgeHeight = 0;

			//计算悬崖高度
			//按照一定比例进行插值
			ridgeHeight = ridgeMin * (1 - ridgeSteepness) + ridgeMax * ridgeSteepness;

			//在海滩上方一定高度周围，进行开方处理，表示海滩可能会迅速的升高
			if (height >= ridgeThreshold
				&& height <= ridgeThreshold + ridgeHeight)
			{
				//lerp表示插值
				float lerp = (height - ridgeThreshold) / ridgeHeight;
				lerp = Mathf.Sqrt(lerp);
				lerp = 3 * lerp * lerp - 2 * lerp * lerp * lerp;
				height = beachMin * (1 - lerp) + height * lerp;
			}
			// Intensity 1 keeps the shaped height, and 0 returns the original.
			height = height * intensity + srcHeight * (1 - intensity);

			return height;
		}
	}
}
