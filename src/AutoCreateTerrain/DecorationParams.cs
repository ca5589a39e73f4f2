/*
 * Describes scattered decorations. Plant is the per-instance record: object, scale range, density,
 * facing binding and an age that picks a scale between MinScale and MaxScale. DecorationParams
 * keeps the noise settings (seed, octaves, persistence, lacunarity, threshold) plus one private
 * template Plant; MakePlant stamps out instances from it with a random age, and MakePerlinNoise
 * builds the noise generator from the settings. ToString renders the settings as a multi-line
 * label for display.
 */
namespace VoxelTerrainCore.AutoCreateTerrain
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class Plant
    {
        public string jsonGuid;
        public string Guid;
        public bool isGPU;
        public GameObject DecorationGameObject;
        public float MinScale;
        public float MaxScale;
        public bool ParallelToHitNormal;
        public List<int> TerrainFeaturesIndexList = new List<int>();
        public float QuaterDensity;
        /// <summary>
        /// 0x2710 is 10000; MakePlant draws ages from 0 up to this value inclusive.
        /// </summary>
        public int MaxAge = 0x2710;
        public int Age;
        public BindToward DecorationBindToward;
        /// <summary>
        /// Neither Clone overload copies PlaceInfo, so every copy starts with it null.
        /// </summary>
        public DecorationPlaceInfo? PlaceInfo;

        /// <summary>
        /// Keeps this plant's own age and gives the copy its own TerrainFeaturesIndexList.
        /// </summary>
        public Plant Clone()
        {
            return this.Clone(this.Age, true);
        }

        /// <summary>
        /// When cloneTerrainFeaturesList is false the copy holds the very same
        /// TerrainFeaturesIndexList instance, so adding an index through one plant shows up in the
        /// other. DecorationGameObject is always shared, never duplicated.
        /// </summary>
        public Plant Clone(int age, bool cloneTerrainFeaturesList = false)
        {
            return new Plant { Guid = this.Guid,  
                jsonGuid = this.jsonGuid, isGPU = this.isGPU, DecorationGameObject = this.DecorationGameObject, 
                MinScale = this.MinScale, MaxScale = this.MaxScale, ParallelToHitNormal = this.ParallelToHitNormal, 
                TerrainFeaturesIndexList = cloneTerrainFeaturesList ? new List<int>(this.TerrainFeaturesIndexList) : this.TerrainFeaturesIndexList, 
                QuaterDensity = this.QuaterDensity, MaxAge = this.MaxAge, Age = age, DecorationBindToward = this.DecorationBindToward };
        }

        /// <summary>
        /// Mathf.Lerp clamps the fraction to 0..1; for example MinScale 0.5, MaxScale 1.5, Age 5000
        /// and MaxAge 10000 give 0.5 + 1.0 × 0.5 = 1.0.
        /// </summary>
        public float GetScale()
        {
            return Mathf.Lerp(this.MinScale, this.MaxScale, ((float)this.Age) / ((float)this.MaxAge));
        }
    }

    public class DecorationParams
    {
        /// <summary>
        /// Seeded with 0 in both constructors, so every DecorationParams, clones included, yields
        /// the same age sequence from MakePlant; the Seed property does not feed it.
        /// </summary>
        private System.Random random;
        public string DecorationName;
        public string JsonGuid;
        /// <summary>
        /// Template that MakePlant copies; the scale, density and facing values from the
        /// constructor live only here.
        /// </summary>
        private Plant plant;

        public float Threshold { get; set; }

        public int Seed { get; set; }

        public int Octaves { get; set; }

        public float Persistence { get; set; }

        public float Lacunarity { get; set; }

        public bool isGPU { get; set; }

        /// <summary>
        /// Defaults: scale 0 to 1, not aligned to the hit normal, density 0, no facing binding,
        /// threshold 1, seed 0, six octaves, CPU placement.
        /// </summary>
        public DecorationParams(string decorationName, string jsonGuid) : this(decorationName, jsonGuid, 0f, 1f, false, 0f, BindToward.None, 1f, 0, 6, false)
        {
        }

        public DecorationParams(string decorationName, string jsonGuid, bool isGPU) : this(decorationName, jsonGuid, 0f, 1f, false, 0f, BindToward.None, 1f, 0, 6, isGPU)
        {
        }

        /// <summary>
        /// Persistence and Lacunarity are always set to 0.5 and 2 here; only later property sets
        /// change them. The template Plant gets no Guid.
        /// </summary>
        public DecorationParams(string decorationName, string jsonGuid, float minScale, float maxScale, bool parallelToHitNormal, float density, BindToward decorationBindToward, float threshold, int seed = 0, int octaves = 6, bool isGPU = false)
        {
            this.random = new System.Random(0);
            this.Threshold = threshold;
            this.DecorationName = decorationName;
            this.JsonGuid = jsonGuid;
            this.Seed = seed;
            this.isGPU = isGPU;
            this.Octaves = octaves;
            this.Persistence = 0.5f;
            this.Lacunarity = 2f;
            this.plant = new Plant { isGPU = isGPU, MinScale = minScale, jsonGuid = jsonGuid, MaxScale = maxScale, ParallelToHitNormal = parallelToHitNormal, QuaterDensity = density, DecorationBindToward = decorationBindToward };
        }

        /// <summary>
        /// The random generator restarts at seed 0 instead of continuing the source's sequence, and
        /// the template is cloned with its own index list.
        /// </summary>
        public DecorationParams(DecorationParams decorationParams)
        {
            this.random = new System.Random(0);
            this.Threshold = decorationParams.Threshold;
            this.DecorationName = decorationParams.DecorationName;
            this.JsonGuid = decorationParams.JsonGuid;
            this.isGPU = decorationParams.isGPU;
            this.Seed = decorationParams.Seed;
            this.Octaves = decorationParams.Octaves;
            this.Persistence = decorationParams.Persistence;
            this.Lacunarity = decorationParams.Lacunarity;
            this.plant = decorationParams.plant.Clone();
        }

        /// <summary>
        /// Returns the template itself, not a copy, so changes made through it alter every later
        /// MakePlant result.
        /// </summary>
        public Plant GetPlant()
        {
            return this.plant;
        }

        /// <summary>
        /// Random.Next(MaxAge + 1) gives an age from 0 to MaxAge inclusive, e.g. 0..10000 for the
        /// default. The new plant shares the template's TerrainFeaturesIndexList. A MaxAge below
        /// -1, or int.MaxValue where the +1 wraps negative, makes Next throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Plant MakePlant()
        {
            return this.plant.Clone(this.random.Next(this.plant.MaxAge + 1), false);
        }

        /// <summary>
        /// Builds a new generator on each call from the current four settings, so later property
        /// changes affect only generators made afterwards.
        /// </summary>
        public PerlinNoise MakePerlinNoise()
        {
            return new PerlinNoise(this.Seed, this.Octaves, this.Persistence, this.Lacunarity);
        }

        public DecorationParams Clone()
        {
            return new DecorationParams(this);
        }

        /// <summary>
        /// Maps each facing to a one-character display label; a value outside the five listed cases
        /// yields an empty string.
        /// </summary>
        private string BindTowardToString(BindToward bindToward)
        {
            string result = "";
            switch (bindToward)
            {
                case BindToward.East:
                    {
                        result = "东";
                        break;
                    }

                case BindToward.West:
                    {
                        result = "西";
                        break;
                    }

                case BindToward.South:
                    {
                        result = "南";
                        break;
                    }

                case BindToward.North:
                    {
                        result = "北";
                        break;
                    }

                case BindToward.None:
                    {
                        result = "无";
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// The hit-normal line is left out for GPU decorations; floats print with at most two
        /// decimals, while Seed and Octaves are appended as whole numbers.
        /// </summary>
        public override string ToString()
        {
            string str = string.Format("缩放：{0:0.##} ~ {1:0.##}", this.plant.MinScale, this.plant.MaxScale);
            if (!this.isGPU)
            {
                str = str + "\n垂直于地表：" + (this.plant.ParallelToHitNormal ? "是" : "否");
            }
            str = str + string.Format("\n密度：{0:0.##}", this.plant.QuaterDensity);
            str += string.Format("\n阈值：{0:0.##}", this.Threshold);
            str = str + "\n随机数种子：" + this.Seed;
            str = str + "\n分散程度：" + this.Octaves;
            return (str + "\n朝向绑定: " + this.BindTowardToString(this.plant.DecorationBindToward));
        }
    }
}
