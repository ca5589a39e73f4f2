/*
 * Loads a JSON configuration with LitJson into lists, then indexes soils, vegetation, climates,
 * animals, distant views and mid shots by their codes so that rules can refer to them by code.
 * ReadConfigFile is the entry point and the internal constructor does the indexing. Rules stay in
 * their list order. Vegetation also builds its own Perlin noise generator from its stored
 * parameters.
 */
using LitJson;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VoxelTerrainCore.AutoCreateTerrain;
using Object = UnityEngine.Object;

namespace VoxelTerrainCore.AutoCreatedTerrainDataNew
{
  /// <summary>
  /// Mirrors the JSON's top-level shape; a list missing from the file stays null and is skipped
  /// during indexing.
  /// </summary>
  class TempConfiguration
  {
    public List<Soil> SoilList;
    public List<Vegetation> VegetationList;
    public List<Climate> ClimateList;
    public List<Animal> AnimalList;
    public List<DistantView> DistantViewList;
    public List<MidShot> MidShotList;
    public List<Rule> RuleList;
  }

  public class Configuration
  {
    public List<Rule> RuleList;

    public static Configuration ReadConfigFile(string path)
    {
      // LitJson reads JSON numbers as double, and this importer lets them fill float fields; the
      // registration is global and repeats on every call.
      JsonMapper.RegisterImporter<double, float>(System.Convert.ToSingle);
      TempConfiguration temp;
      // The reader is closed when parsing ends, even if ToObject throws.
      using (StreamReader streamReader = new StreamReader(path))
      {
        temp = JsonMapper.ToObject<TempConfiguration>(streamReader);
      }
      return new Configuration(temp);
    }

    public Dictionary<string, Soil> SoilDict = new Dictionary<string, Soil>();
    public Dictionary<string, Vegetation> VegetationDict = new Dictionary<string, Vegetation>();
    public Dictionary<string, Climate> ClimateDict = new Dictionary<string, Climate>();
    public Dictionary<string, Animal> AnimalDict = new Dictionary<string, Animal>();
    public Dictionary<string, DistantView> DistantViewDict = new Dictionary<string, DistantView>();
    public Dictionary<string, MidShot> MidShotDict = new Dictionary<string, MidShot>();

    /// <summary>
    /// Dictionary.Add throws on a repeated or null code, so every code must be unique within its
    /// list.
    /// </summary>
    internal Configuration(TempConfiguration tempConfiguration)
    {
      if (tempConfiguration.SoilList != null)
      {
        foreach (Soil item in tempConfiguration.SoilList)
        {
          SoilDict.Add(item.SoilCode, item);
        }
      }

      if (tempConfiguration.VegetationList != null)
      {
        foreach (Vegetation item in tempConfiguration.VegetationList)
        {
          VegetationDict.Add(item.VegetationCode, item);
        }
      }

      if (tempConfiguration.ClimateList != null)
      {
        foreach (Climate item in tempConfiguration.ClimateList)
        {
          ClimateDict.Add(item.ClimateCode, item);
        }
      }

      if (tempConfiguration.AnimalList != null)
      {
        foreach (Animal item in tempConfiguration.AnimalList)
        {
          AnimalDict.Add(item.AnimalCode, item);
        }
      }

      if (tempConfiguration.DistantViewList != null)
      {
        foreach (DistantView item in tempConfiguration.DistantViewList)
        {
          DistantViewDict.Add(item.DistantViewCode, item);
        }
      }

      if (tempConfiguration.MidShotList != null)
      {
        foreach (MidShot item in tempConfiguration.MidShotList)
        {
          MidShotDict.Add(item.MidShotCode, item);
        }
      }

      // Kept as a list, possibly null, with no lookup by RuleCode.
      RuleList = tempConfiguration.RuleList;
    }
  }

  /// <summary>
  /// The defaults apply to fields missing from the JSON: elevation -100 to 9000 and both ratios 0
  /// to 1. The grid generator drops entries whose ranges have zero width.
  /// </summary>
  public class Soil
  {
    public string SoilCode;
    public string SoilName;
    public float MinElevation = -100;
    public float MaxElevation = 9000;
    public float MinRatio1 = 0;
    public float MaxRatio1 = 1;
    public float MinRatio2 = 0;
    public float MaxRatio2 = 1;

    /// <summary>
    /// A direction name matched against the literal strings in the orientation weight helpers; any
    /// other value, null included, gives weight 1.
    /// </summary>
    public string Orientation;

    /// <summary>
    /// Must be a key of the texture index map passed to the grid generator, or the soil is dropped.
    /// </summary>
    public string TextureJsonGuid;
    public string TextureName;
  }

  public class Vegetation
  {
    /// <summary>
    /// With useRandomSeed, the seed comes from Random.Range over 0 up to but not including
    /// int.MaxValue; otherwise Seed is used, so equal settings always give the same generator
    /// input.
    /// </summary>
    public PerlinNoise MakePerlinNoise(bool useRandomSeed = false)
    {
      return new PerlinNoise(useRandomSeed ? Random.Range(0, int.MaxValue) : Seed, Octaves, Persistence, Lacunarity);
    }

    public string VegetationCode;
    public string VegetationName;
    public float MinElevation = -100;
    public float MaxElevation = 9000;
    public float MinRatio1 = 0;
    public float MaxRatio1 = 1;
    public float MinRatio2 = 0;
    public float MaxRatio2 = 1;
    public float MinScale = 1;
    public float MaxScale = 1;
    public string Orientation;
    public string SouthNorthDensity;
    public string SouthNorthHeight;
    public bool ParallelToHitNormal;

    /// <summary>
    /// Scaled and compared with a random value for each cell; Threshold is the lowest noise value
    /// at which a plant can be placed.
    /// </summary>
    public float Density;
    public float Threshold;
    public int Seed;
    public int Octaves = 6;
    public float Persistence = 0.5f;
    public float Lacunarity = 2;

    /// <summary>
    /// Looked up in the decoration dictionary when a plant is placed.
    /// </summary>
    public string DecorationJsonGuid;
    public string DecorationName;
  }

  public class Climate
  {
    public string ClimateCode;
    public string ClimateName;
    public float MaxDayTemperature;
    public float MinDayTemperature;
    public float MaxDayHumidity;
    public float MinDayHumidity;
    public float AvgDayPrecipitation;
    public float AvgDayWindPower;
    public string WindDirection;
    public string Weather;
  }

  public class Animal
  {
    public string AnimalName;
    public string AnimalCode;
    public float DistributionDensity;
    public List<string> RelativeVegetationCodes;
  }

  public class DistantView
  {
    public string DistantViewCode;
    public string DistantViewGuid;
    public string DistantViewCategory;
  }

  public class MidShot
  {
    public string MidShotCode;
    public string MidShotName;
  }

  /// <summary>
  /// Each code list names entries in the matching Configuration dictionary. The grid generator
  /// reads only SoilCodes and VegetationCodes, and skips an unknown code in those lists.
  /// </summary>
  public class Rule
  {
    public string RuleCode;
    public string RuleName;
    public List<string> SoilCodes;
    public List<string> VegetationCodes;
    public List<string> ClimateCodes;
    public List<string> AnimalCodes;
    public List<string> DistantViewCodes;
    public List<string> MidShotCodes;
    public string Keywords;
  }
}
