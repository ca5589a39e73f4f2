/*
 * Builds surface detail for each cell of a terrain grid from a height map and the soil and
 * vegetation entries that a rule names. The constructor only stores its inputs and works out a
 * vertical scale. InitWeightDictAndVegetationFlagMatrix must run next: it computes normals and two
 * ratio matrices, then fills each cell with a blend-weight byte array and at most one plant.
 * GetNormal, GetBlendFactorArray and GetPlant only read those matrices. The static orientation
 * helpers turn the horizontal part of a normal into a compass angle and score that angle against a
 * named direction band.
 */
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore.AutoCreateTerrain;

namespace VoxelTerrainCore.AutoCreatedTerrainDataNew
{
  public class AutoCreatedVoxelTerrainData
  {
    private HeightMap heightMap;
    private Vector3i terrainSize;
    /// <summary>
    /// Multiplier from height-map heights to grid units, set once in the constructor.
    /// </summary>
    private float scaleY;
    private Configuration configuration;
    private Rule rule;
    /// <summary>
    /// Maps a soil's TextureJsonGuid to its slot in every cell's blend array; a soil whose texture
    /// is not a key here is dropped.
    /// </summary>
    private Dictionary<string, int> textureJsonGuidIndexMap;
    private Dictionary<string, KeyValuePair<string, GameObject>> decorationDict;
    private Vector3[,] normalMatrix;
    /// <summary>
    /// One array per cell, indexed by texture slot; it is null when no soil gave the cell any
    /// weight.
    /// </summary>
    private byte[,][] blendFactorArrayMatrix;
    /// <summary>
    /// At most one plant per cell; null where none was placed.
    /// </summary>
    private Plant[,] plantMatrix;
    /// <summary>
    /// Subtracted from every computed orientation, which turns the compass bands relative to grid
    /// north.
    /// </summary>
    private int m_OffsetAngleOfNorth = default;
    private bool useRandomSeed;

    /// <summary>
    /// scaleY compares the height map's real height with the height the grid would have if its y
    /// extent were scaled like its x extent. Example: terrainSize x 100 and y 50 with real size x
    /// 1000 and y 200 give prefabSizeY 500 and scaleY 0.4.
    /// </summary>
    public AutoCreatedVoxelTerrainData(HeightMap heightMap, Vector3i terrainSize, Configuration configuration, Rule rule, Dictionary<string, int> textureJsonGuidIndexMap, Dictionary<string, KeyValuePair<string, GameObject>> decorationDict, int offsetAngleOfNorth, bool useRandomSeed = false)
    {
      this.heightMap = heightMap;
      this.terrainSize = terrainSize;
      Vector3 realSize = heightMap.GetRealSize();
      float prefabSizeY = terrainSize.y / (float)terrainSize.x * realSize.x;
      this.scaleY = realSize.y / prefabSizeY;
      this.configuration = configuration;
      this.rule = rule;
      this.textureJsonGuidIndexMap = textureJsonGuidIndexMap;
      this.decorationDict = decorationDict;
      m_OffsetAngleOfNorth = offsetAngleOfNorth;
      this.useRandomSeed = useRandomSeed;
    }

    /// <summary>
    /// Elevation at the middle of the height map, measured from the height map's own minimum.
    /// </summary>
    public float GetCenterRelativeElevation()
    {
      return heightMap.GetElevationBilinear(0.5f, 0.5f) - heightMap.MinElevation();
    }

    /// <summary>
    /// x and z are grid coordinates from 0 to terrainSize minus one; they are mapped to 0..1 before
    /// sampling and the sample is multiplied by scaleY. Example: with terrainSize.x 101, x = 50
    /// samples at 0.5.
    /// </summary>
    public float GetHeight(float x, float z)
    {
      return heightMap.GetHeightBilinear(x / (terrainSize.x - 1), z / (terrainSize.z - 1)) * scaleY;
    }

    /// <summary>
    /// minElevation is subtracted from every sampled elevation before it is compared with the soil
    /// and vegetation elevation ranges, so those ranges are read relative to it.
    /// </summary>
    public void InitWeightDictAndVegetationFlagMatrix(ComputeShader computeShader, float minElevation = 0)
    {
      NormalCalculator normalCalculator = new NormalCalculator(computeShader, heightMap, terrainSize);
      // Whichever path runs, the normal and ratio matrices read below come from the same
      // calculator.
      if (SystemInfo.supportsComputeShaders) // support compute shader
      {
        normalCalculator.CalculateByGPU();
      }
      else // can not support compute shader
      {
        normalCalculator.CalculateByCPU();
      }

      normalMatrix = normalCalculator.NormalMatrix;
      float[,] ratio1Matrix = normalCalculator.Ratio1Matrix;
      float[,] ratio2Matrix = normalCalculator.Ratio2Matrix;

      // Allocated before the rule check, so with no rule every cell keeps a null blend array and a
      // null plant, and zero normals stay zero.
      blendFactorArrayMatrix = new byte[terrainSize.x, terrainSize.z][];
      plantMatrix = new Plant[terrainSize.x, terrainSize.z];
      int _xMax = blendFactorArrayMatrix.GetLength(0);
      int _zMax = blendFactorArrayMatrix.GetLength(1);

      // 运行时模式（规则）

      if (rule == null) return;
      List<Soil> soilList = new List<Soil>(); // 土壤数组
      if (rule.SoilCodes != null) // 判空
      {
        // A code the configuration lacks is skipped. A
        // soil is kept only if all three of its ranges have non-zero width, which keeps the
        // percentage divisions below from dividing by zero, and only if its texture has a blend
        // slot.
        for (int i = 0, length = rule.SoilCodes.Count; i < length; i++)
        {
          configuration.SoilDict.TryGetValue(rule.SoilCodes[i], out Soil soil);
          if (soil != null)
          {
            float diff1 = soil.MaxElevation - soil.MinElevation;
            float diff2 = soil.MaxRatio1 - soil.MinRatio1;
            float diff3 = soil.MaxRatio2 - soil.MinRatio2;
            if (!Mathf.Approximately(diff1, 0) && !Mathf.Approximately(diff2, 0) && !Mathf.Approximately(diff3, 0))
            {
              if (textureJsonGuidIndexMap.ContainsKey(soil.TextureJsonGuid))
              {
                soilList.Add(soil);
              }
            }
          }
        }
      }

      List<Vegetation> vegetationList = new List<Vegetation>();
      if (rule.VegetationCodes != null) // 判空
      {
        // Same lookup and width filter as for soils. List order sets priority, because the first
        // vegetation placed on a cell ends the search for that cell.
        for (int i = 0, length = rule.VegetationCodes.Count; i < length; i++)
        {
          configuration.VegetationDict.TryGetValue(rule.VegetationCodes[i], out Vegetation vegetation);
          if (vegetation != null)
          {
            float diff1 = vegetation.MaxElevation - vegetation.MinElevation;
            float diff2 = vegetation.MaxRatio1 - vegetation.MinRatio1;
            float diff3 = vegetation.MaxRatio2 - vegetation.MinRatio2;
            if (!Mathf.Approximately(diff1, 0) && !Mathf.Approximately(diff2, 0) && !Mathf.Approximately(diff3, 0))
            {
              vegetationList.Add(vegetation);
            }
          }
        }
      }

      int soilCount = soilList.Count;
      int vegetationCount = vegetationList.Count;
      // One noise generator per vegetation entry, created on first use and reused for every later
      // cell.
      Dictionary<Vegetation, PerlinNoise> perlinNoiseDict = new Dictionary<Vegetation, PerlinNoise>(); // perlin噪声实例字典
      // Scales Density by the squared block size over 10000 before it is compared with a random
      // value.
      float constCoefficient = VoxelMap.BlockSize * VoxelMap.BlockSize / 10000f;

      for (int x = 0; x < _xMax; x++)
      {
        for (int z = 0; z < _zMax; z++)
        {
          // Normalised cell position in 0..1, so the grid's corner cells sample the height map's
          // corners.
          float normalizedX = x / (float)(_xMax - 1);
          float normalizedZ = z / (float)(_zMax - 1);
          float elevation = heightMap.GetElevationBilinear(normalizedX, normalizedZ) - minElevation;
          Vector3 normal = normalMatrix[x, z];
          float ratio1 = ratio1Matrix[x, z];
          float ratio2 = ratio2Matrix[x, z];

          // Weight per texture slot, grown on demand; slots that no soil reaches stay 0.
          List<float> widgetWeightList = new List<float>(); // 控件权重列表
          // A zero normal skips every soil and vegetation test, so the cell gets no blend array
          // and no plant.
          if (normal != Vector3.zero)
          {
            // 土壤

            int orientation = GetOrientation(new Vector2(normal.x, normal.z)) - m_OffsetAngleOfNorth;
            // orientation is the compass angle the surface faces, minus the north offset; it may
            // be negative, and the weight helpers correct that by adding 360.
            for (int i = 0; i < soilCount; i++)
            {
              Soil soil = soilList[i];
              if (elevation >= soil.MinElevation && elevation <= soil.MaxElevation && ratio1 >= soil.MinRatio1 && ratio1 <= soil.MaxRatio1 && ratio2 >= soil.MinRatio2 && ratio2 <= soil.MaxRatio2)
              {
                // 存在，不为空，复制判空内容

                float elevationMax_Min = soil.MaxElevation - soil.MinElevation;
                float ratio1Max_Min = soil.MaxRatio1 - soil.MinRatio1;
                float ratio2Max_Min = soil.MaxRatio2 - soil.MinRatio2;
                // Each percentage is the position inside that soil's range: 0 at the minimum, 1 at
                // the maximum.
                float percentage1 = (elevation - soil.MinElevation) / elevationMax_Min;
                float percentage2 = (ratio1 - soil.MinRatio1) / ratio1Max_Min;
                float percentage3 = (ratio2 - soil.MinRatio2) / ratio2Max_Min;

                // 得到归一化后的价值

                float deviation = Mathf.Max(Mathf.Abs(percentage1 - 0.5f), Mathf.Abs(percentage2 - 0.5f), Mathf.Abs(percentage3 - 0.5f));
                // deviation is how far the worst of the three percentages lies from the middle (0
                // to 0.5). currentValue therefore runs from 1 at the centre of all ranges down to
                // 0 at any edge, and adding 0.1 gives 0.1 to 1.1. Example: percentages 0.5, 0.7
                // and 0.9 give deviation 0.4, value 0.2, then 0.3.
                float currentValue = (0.5f - deviation) / 0.5f;
                currentValue += 0.1f;
                // 选择最大的价值

                if (currentValue >= 0)
                {
                  int index = textureJsonGuidIndexMap[soil.TextureJsonGuid];
                  // Pads the list with zeros so that index is valid; several soils can share one
                  // texture slot.
                  if (widgetWeightList.Count <= index)
                  {
                    for (int j = widgetWeightList.Count; j <= index; j++) // 进行补0操作
                    {
                      widgetWeightList.Add(0);
                    }
                  }

                  float orientationWeight = 1;
                  // Only soils marked with the no-direction value skip the call; any other string,
                  // null included, that is not one of the four direction names also gets weight 1.
                  if (soil.Orientation != "无")
                  {
                    orientationWeight = GetTextureWeight(orientation, soil.Orientation);
                  }

                  // Keeps the largest weight among soils that share this texture, rather than
                  // adding them.
                  widgetWeightList[index] = Mathf.Max(currentValue * orientationWeight, widgetWeightList[index]);
                }
              }
            }

            // 植被

            for (int i = 0; i < vegetationCount; i++)
            {
              Vegetation vegetation = vegetationList[i];
              if (elevation >= vegetation.MinElevation && elevation <= vegetation.MaxElevation && ratio1 >= vegetation.MinRatio1 && ratio1 <= vegetation.MaxRatio1 && ratio2 >= vegetation.MinRatio2 && ratio2 <= vegetation.MaxRatio2)
              {
                // 存在，不为空，复制判空内容

                if (!perlinNoiseDict.TryGetValue(vegetation, out PerlinNoise perlinNoise))
                {
                  // useRandomSeed picks between a random seed and the vegetation's stored Seed.
                  perlinNoise = vegetation.MakePerlinNoise(useRandomSeed);
                  perlinNoiseDict.Add(vegetation, perlinNoise);
                }

                float orientationWeight = 1f;
                if (vegetation.Orientation != "无")
                {
                  orientationWeight = GetDecorationWeight(orientation, vegetation.Orientation);
                }

                // The scaled density acts as a placement probability. Random.value lies in 0..1,
                // so a value of 1 or more always passes, and the noise at the cell must also reach
                // Threshold. Example: Density 50, a coefficient of 0.01 and a facing weight of 0.5
                // give 0.25, a one-in-four chance.
                float density = vegetation.Density * constCoefficient;
                density = density * orientationWeight;
                if (density >= Random.value && perlinNoise.Calculate(x, z) >= vegetation.Threshold) // 类泊松分布计算
                {
                  // If the decoration guid is unknown, the loop stops and no later vegetation is
                  // tried for this cell.
                  if (!decorationDict.TryGetValue(vegetation.DecorationJsonGuid, out KeyValuePair<string, GameObject> kv))
                  {
                    break;
                  }
                  Plant plant = new Plant
                  {
                    Vegetation = vegetation,
                    NumPerBlock = density,
                    DecorationGuid = kv.Key,
                    DecorationGameObject = kv.Value,
                  };
                  // Only the first vegetation that passes is kept; the break ends the search for
                  // this cell.
                  plantMatrix[x, z] = plant;
                  break;
                }
              }
            }
          }
          else
          {
            // Stored as up, so GetNormal returns no zero vector for cells this loop visits.
            normalMatrix[x, z] = Vector3.up;
          }

          // 归一化成byte
          byte[] byteArray = null;
          float total = 0;
          int length = widgetWeightList.Count;
          for (int i = 0; i < length; i++)
          {
            total += widgetWeightList[i];
          }
          // If no weight is positive, the cell keeps a null array.
          if (total >= Mathf.Epsilon) // 可行解
          {
            // The walk starts at the last slot and sizes the array by the highest slot whose byte
            // is non-zero, which drops trailing zero slots. Example: weights 0.3, 0 and 0.9 (total
            // 1.2) give bytes 63, 0 and 191 in a 3-byte array; because of flooring, the bytes can
            // sum to less than 255.
            for (int i = length - 1; i >= 0; i--) // 需要反向才能略过为0的材质，尽快判空
            {
              byte factor = (byte)Mathf.FloorToInt(widgetWeightList[i] * 255 / total);
              if (factor != 0 && byteArray == null)
              {
                byteArray = new byte[i + 1];
              }
              if (byteArray != null)
              {
                byteArray[i] = factor;
              }
            }
          }
          blendFactorArrayMatrix[x, z] = byteArray;
        }
      }
    }

    /// <summary>
    /// Indices run over 0..terrainSize.x-1 and 0..terrainSize.z-1. This getter and the two below
    /// throw NullReferenceException before InitWeightDictAndVegetationFlagMatrix has run.
    /// </summary>
    public Vector3 GetNormal(int x, int z)
    {
      return normalMatrix[x, z];
    }

    public byte[] GetBlendFactorArray(int x, int z)
    {
      return blendFactorArrayMatrix[x, z];
    }

    public Plant GetPlant(int x, int z)
    {
      return plantMatrix[x, z];
    }

    /// <summary>
    /// Vector2.Angle gives the unsigned angle to +y, from 0 to 180, so the sign of x picks the
    /// side: non-negative x keeps the angle and negative x gives 360 minus it. Results run from 0
    /// to 360. Example: (1, 0) gives 90, (-1, 0) gives 270 and (0, -1) gives 180.
    /// </summary>
    public static int GetOrientation(Vector2 normalPos)
    {
      int temp = GetOriFromAngle(Vector2.Angle(new Vector2(0, 1), normalPos)); // 与正北方向的角度

      if (normalPos.x >= 0)
      {
        return temp;
      }
      else // x值小于0，说明指向正西北
      {
        return 360 - temp;
      }
    }

    /// <summary>
    /// Rounds a non-negative angle to the nearest whole degree, with halves going up. Example: 3.5
    /// gives 4 and 3.49 gives 3.
    /// </summary>
    public static int GetOriFromAngle(float angle)
    {
      // ex:angle:3.2 floor 3.0
      // ex:angle:3.6 ceil 4.0
      return angle - (int)angle < 0.5f ? Mathf.FloorToInt(angle) : Mathf.CeilToInt(angle);
    }

    /// <summary>
    /// One addition of 360 makes orientations from -360 to 0 non-negative. Weights ramp linearly
    /// across the 30 degrees inside each band edge. Example: for east, 45 gives (45 - 30) / 30 =
    /// 0.5, 90 gives 1 and 170 gives 0.
    /// </summary>
    public static float GetTextureWeight(int orientation, string toward)
    {
      float result = 0;
      if (orientation < 0) orientation += 360;
      switch (toward) // 完成贴图，依附物品和部分现象与方向绑定
      {
        case "东": // 30~150度为东
          result = GetTextureWeightByToward(orientation, 30, 150);
          break;
        case "西": // 210~330度为西
          result = GetTextureWeightByToward(orientation, 210, 330);
          break;
        case "北": // 300 ~ 60度为北
          result = GetTextureWeightByToward(orientation, 300, 60);
          break;
        case "南": // 120~ 240度为南
          result = GetTextureWeightByToward(orientation, 120, 240);
          break;
        default: // 其他情况，统一置为1，去除OriEnum部分的计算影响
          result = 1.0f;
          break;
      }
      return result;
    }

    /// <summary>
    /// For a band that wraps past 0, such as 300 to 60, isReversed turns the full-weight test into
    /// "on either side of the wrap". Example: for 300..60, orientation 10 is below 60 - 30 and gets
    /// 1, while 45 lies in the upper ramp and gets (60 - 45) / 30 = 0.5.
    /// </summary>
    public static float GetTextureWeightByToward(int orientation, int MinOrientation, int MaxOrientation)
    {
      bool isReversed = MinOrientation > MaxOrientation; // 反转判断

      if (orientation >= MinOrientation && orientation < (MinOrientation + 30)
      )
        return (orientation - MinOrientation) / 30f;

      if (orientation >= (MaxOrientation - 30) && orientation < MaxOrientation)
        return (MaxOrientation - orientation) / 30f;

      if (isReversed)
        return (orientation >= (MinOrientation + 30) || orientation < (MaxOrientation - 30))
            ? 1.0f
            : 0.0f;
      else
        return (orientation >= (MinOrientation + 30) && orientation < (MaxOrientation - 30))
            ? 1.0f
            : 0.0f;
    }

    /// <summary>
    /// Same bands as GetTextureWeight, but the weight rises in steps instead of a ramp.
    /// </summary>
    public static float GetDecorationWeight(int orientation, string toward)
    {
      float result = 0;
      if (orientation < 0) orientation += 360;
      switch (toward) // 完成贴图，依附物品和部分现象与方向绑定
      {
        case "东": // 30~150度为东
          result = GetDecorationWeightByToward(orientation, 30, 150);
          break;
        case "西": // 210~330度为西
          result = GetDecorationWeightByToward(orientation, 210, 330);
          break;
        case "北": // 300 ~ 60度为北
          result = GetDecorationWeightByToward(orientation, 300, 60);
          break;
        case "南": // 120~ 240度为南
          result = GetDecorationWeightByToward(orientation, 120, 240);
          break;
        default: // 其他情况，统一置为1，去除OriEnum部分的计算影响
          result = 1.0f;
          break;
      }
      return result;
    }

    /// <summary>
    /// Within 30 degrees of either edge, the weight rises in three 10-degree steps of 0.25, 0.5 and
    /// 0.75, then reaches 1 inside the band. Example: for east, 35 gives 0.25, 45 gives 0.5 and 145
    /// gives 0.25.
    /// </summary>
    public static float GetDecorationWeightByToward(int orientation, int MinOrientation, int MaxOrientation)
    {
      bool isReversed = MinOrientation > MaxOrientation; // 反转判断

      if (orientation >= MinOrientation && orientation < (MinOrientation + 10) ||
          orientation >= (MaxOrientation - 10) && orientation < MaxOrientation)
        return 0.25f;
      if (orientation >= (MinOrientation + 10) && orientation < (MinOrientation + 20) ||
          orientation >= (MaxOrientation - 20) && orientation < (MaxOrientation - 10))
        return 0.5f;
      if (orientation >= (MinOrientation + 20) && orientation < (MinOrientation + 30) ||
          orientation >= (MaxOrientation - 30) && orientation < (MaxOrientation - 20))
        return 0.75f;

      if (isReversed)
        return (orientation >= (MinOrientation + 30) || orientation < (MaxOrientation - 30))
            ? 1.0f
            : 0.0f;
      else
        return (orientation >= (MinOrientation + 30) && orientation < (MaxOrientation - 30))
            ? 1.0f
            : 0.0f;
    }

    // 方向范围[东30°150°, 西210°330°, 北300°60°, 南120°240°]
  }
}
