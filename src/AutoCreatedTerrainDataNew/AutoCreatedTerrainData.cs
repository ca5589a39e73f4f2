/*
 * Turns a height map and a rule's soil and vegetation entries into two texture blend maps and a
 * grid of plant placements. The constructor only stores its inputs;
 * InitWeightDictAndVegetationFlagMatrix must run before GetNormal, GetPlant or the control maps
 * are used, because it fills normalMatrix, plantMatrix, controlMap1 and controlMap2. For each cell
 * it scores every soil by how centrally the cell's elevation and two ratios sit inside that soil's
 * ranges. It then picks at most one plant using density, noise and slope facing, and writes eight
 * texture weights as two RGBA pixels.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VoxelTerrainCore.AutoCreatedTerrainDataNew {
    public class Plant {
        /// <summary>
        /// Holds the vegetation chosen for one cell, the per-cell chance it passed, and the
        /// decoration key and object looked up from decorationDict.
        /// </summary>
        public Vegetation Vegetation;
        public float NumPerBlock;
        public string DecorationGuid;
        public GameObject DecorationGameObject;
    }

    public class AutoCreateHeightMapTerrainData {
        public HeightMap heightMap;
        public Vector3i terrainSize;
        public Vector3[,] normalMatrix;
        public Plant[,] plantMatrix;
        private Configuration configuration;
        private Rule rule;
        /// <summary>
        /// Slot i of the eight-slot weight array belongs to texture index textureIndexList[i]. This
        /// class only appends to the list, so a repeated call reuses slots that already exist.
        /// </summary>
        public List<int> textureIndexList = new List<int>();
        private Dictionary<string, int> textureJsonGuidIndexMap;
        private Dictionary<string, KeyValuePair<string, GameObject>> decorationDict;
        private int offsetAngleOfNorth;
        private bool useRandomSeed;

        public Texture2D controlMap1;
        public Texture2D controlMap2;

        public static readonly int TERRAIN_SIZE = 2048;
        /// <summary>
        /// One more sample than cells per side: 2049 for 2048.
        /// </summary>
        public static readonly int TERRAIN_HEIGHTMAP_LENGHT = TERRAIN_SIZE + 1;
        public static readonly int TERRAIN_HEIGHT = 128;

        public AutoCreateHeightMapTerrainData(HeightMap heightMap, Configuration configuration, Rule rule, 
            Dictionary<string, int> textureJsonGuidIndexMap, Dictionary<string, KeyValuePair<string, GameObject>> decorationDict,
            int offsetAngleOfNorth, bool useRandomSeed = false) {

            this.heightMap = heightMap;
            // Built as (Width, Depth, Depth), so the normal matrices are Width by Depth.
            this.terrainSize = new Vector3i(heightMap.Width(), heightMap.Depth(), heightMap.Depth());
            Vector3 realSize = heightMap.GetRealSize();

            this.configuration = configuration;
            this.rule = rule;
            this.textureJsonGuidIndexMap = textureJsonGuidIndexMap;
            this.decorationDict = decorationDict;
            this.offsetAngleOfNorth = offsetAngleOfNorth;
            this.useRandomSeed = useRandomSeed;
        }

        public float GetHeight(int x, int z) {
            return heightMap.GetHeight(x,z);
        }

        public Plant GetPlant(int x, int z) {
            // Null for cells where no plant was placed. The matrix exists only after
            // InitWeightDictAndVegetationFlagMatrix has run, and the same holds for GetNormal.
            return plantMatrix[x, z];
        }

        public Vector3 GetNormal(int x, int z) {
            return normalMatrix[x,z];
        }

        /// <summary>
        /// 初始化高度图的一些数据
        /// </summary>
        public void InitWeightDictAndVegetationFlagMatrix(ComputeShader computeShader, float minElevation = 0.0f) {

            int widthOfRes = heightMap.Width();
            int heightOfRes = heightMap.Depth();
            var normalCalculator = new AutoCreateTerrain.NormalCalculator(computeShader, heightMap, terrainSize);
            // Whichever path runs, the results are then read from NormalMatrix, Ratio1Matrix and
            // Ratio2Matrix.
            if (SystemInfo.supportsComputeShaders) {
                normalCalculator.CalculateByGPU();
            } else {
                normalCalculator.CalculateByCPU();
            }

            normalMatrix = normalCalculator.NormalMatrix;
            float[,] ratio1Matrix = normalCalculator.Ratio1Matrix;
            float[,] ratio2Matrix = normalCalculator.Ratio2Matrix;
            // The last argument makes the textures linear, so weights are stored without sRGB
            // conversion. controlMap1 receives weight slots 0–3 and controlMap2 receives slots
            // 4–7.
            controlMap1 = new Texture2D(widthOfRes, heightOfRes, TextureFormat.ARGB32, false, true);
            controlMap2 = new Texture2D(widthOfRes, heightOfRes, TextureFormat.ARGB32, false, true);

            plantMatrix = new Plant[widthOfRes, heightOfRes];

            // With a null rule the method stops here: normals are set and plantMatrix is all null,
            // but the control maps are allocated and never written or applied.
            if (rule == null) {
                return;
            }

            Dictionary<Soil, int> soil2WeightIndex = new Dictionary<Soil, int>();
            List<Soil> enableSoils = new List<Soil>();
            if (rule.SoilCodes != null) {
                int soilListCount = rule.SoilCodes.Count;
                for (int i = 0; i < soilListCount; i++) {
                    configuration.SoilDict.TryGetValue(rule.SoilCodes[i], out Soil soil);
                    if (soil == null) {
                        continue;
                    }

                    float elevationDistance = soil.MaxElevation - soil.MinElevation;
                    float ratio1Distance = soil.MaxRatio1 - soil.MinRatio1;
                    float ratio2Distance = soil.MaxRatio2 - soil.MinRatio2;
                    // Zero-width ranges are skipped because the per-cell scoring divides by these
                    // widths. A soil whose texture guid has no texture index is skipped as well.
                    if (Mathf.Approximately(elevationDistance, 0.0f) || Mathf.Approximately(ratio1Distance, 0.0f)
                        || Mathf.Approximately(ratio2Distance, 0.0f) || !textureJsonGuidIndexMap.ContainsKey(soil.TextureJsonGuid)) {

                        continue;
                    }
                    // Soils that share a texture share a weight slot. A new texture takes the next
                    // slot only while fewer than Max_TextureNumInEditor are in use; otherwise the
                    // soil is dropped.
                    int weightIndex = textureIndexList.IndexOf(textureJsonGuidIndexMap[soil.TextureJsonGuid]);
                    if (weightIndex != -1) {
                        enableSoils.Add(soil);
                        soil2WeightIndex[soil] = weightIndex;
                    } else if (textureIndexList.Count < HeightMapData.Max_TextureNumInEditor) {
                        textureIndexList.Add(textureJsonGuidIndexMap[soil.TextureJsonGuid]);
                        enableSoils.Add(soil);
                        soil2WeightIndex[soil] = textureIndexList.Count - 1;
                    }
                }
            }

            List<Vegetation> enableVegetations = new List<Vegetation>();
            if (rule.VegetationCodes != null) {
                int vegetationListCount = rule.VegetationCodes.Count;
                for (int i = 0; i < vegetationListCount; i++) {
                    configuration.VegetationDict.TryGetValue(rule.VegetationCodes[i], out Vegetation vegetation);
                    if (vegetation == null){
                        continue;
                    }
                    float elevationDistance = vegetation.MaxElevation - vegetation.MinElevation;
                    float ratio1Distance = vegetation.MaxRatio1 - vegetation.MinRatio1;
                    float ratio2Distance = vegetation.MaxRatio2 - vegetation.MinRatio2;
                    if (Mathf.Approximately(elevationDistance, 0.0f) || Mathf.Approximately(ratio1Distance, 0.0f)
                        || Mathf.Approximately(ratio2Distance, 0.0f)) {

                        continue;
                    }
                    enableVegetations.Add(vegetation);
                }
            }

            int soilCount = enableSoils.Count;
            int vegetationCount = enableVegetations.Count;
            float[] weightArrayTemp = new float[8];
            // Each vegetation's noise generator is built the first time it is needed and reused
            // for every later cell.
            Dictionary<Vegetation, AutoCreateTerrain.PerlinNoise> vegetation2PerlinNoise = new Dictionary<Vegetation, AutoCreateTerrain.PerlinNoise>();
            for (int x = 0; x < widthOfRes; x++) {
                for (int y = 0; y < heightOfRes; y++) {
                    
                    ///获取到高度
                    float ratioX = (float)x / (float)(widthOfRes - 1);
                    // Normalised 0..1 coordinates for bilinear sampling: on a 2049-wide map, x =
                    // 1024 gives 0.5. Subtracting minElevation means the rule's elevation ranges
                    // are measured from that base.
                    float ratioY = (float)y / (float)(heightOfRes - 1);
                    float terrainHeight = heightMap.GetElevationBilinear(ratioX, ratioY) - minElevation;

                    ///获取法线，曲线率，偏向角
                    Vector3 normal = normalMatrix[x, y];
                    float ratio1 = ratio1Matrix[x, y];
                    float ratio2 = ratio2Matrix[x, y];
                    // A fresh zeroed copy for each cell, so weights from the previous cell do not
                    // carry over.
                    float[] weightArray = (float[])weightArrayTemp.Clone();

                    /// 如果存在法线，那么使用法线算出植被和地形材质
                    if(normal != Vector3.zero) {
                        /// 计算出法线的朝向
                        int orientationOfNormal = AutoCreatedVoxelTerrainData.GetOrientation(new Vector2(normal.x, normal.z)) - offsetAngleOfNorth;

                        /// Init Soil
                        for (int i = 0; i < soilCount; i++) {
                            Soil soil = enableSoils[i];
                            // A soil adds no weight to a cell that lies outside any of its three
                            // ranges; all bounds are inclusive.
                            if(terrainHeight < soil.MinElevation || terrainHeight > soil.MaxElevation ||
                                ratio1 < soil.MinRatio1 || ratio1 > soil.MaxRatio1 ||
                                ratio2 < soil.MinRatio2 || ratio2 > soil.MaxRatio2) {

                                continue;
                            }

                            float elevationDistance = soil.MaxElevation - soil.MinElevation;
                            float ratio1Distance = soil.MaxRatio1 - soil.MinRatio1;
                            float ratio2Distance = soil.MaxRatio2 - soil.MinRatio2;

                            float elevationalRatio = (terrainHeight - soil.MinElevation ) / elevationDistance;
                            float ratio1Range = (ratio1 - soil.MinRatio1) / ratio1Distance;
                            float ratio2Range = (ratio2 - soil.MinRatio2) / ratio2Distance;

                            // Each quantity becomes a 0..1 position in its range, and the one
                            // farthest from the centre decides the result.
                            float maxRatio = Mathf.Max(Mathf.Abs(elevationalRatio - 0.5f), Mathf.Abs(ratio1Range - 0.5f), Mathf.Abs(ratio2Range - 0.5f));
                            // Example: positions 0.5, 0.9 and 0.3 give a largest deviation of 0.4,
                            // so the weight is (0.5 - 0.4) / 0.5 + 0.1 = 0.3. A fully centred cell
                            // scores 1.1 and a cell on a range edge scores 0.1.
                            float weight = (0.5f - maxRatio) / (0.5f) + 0.1f;
                            if (weight >= 0) {
                                float orientationWeight = 1.0f;
                                // When Orientation differs from the literal "无", GetTextureWeight
                                // scales the weight by the direction the slope faces; otherwise
                                // the factor stays 1.
                                if(soil.Orientation != "无") {
                                    orientationWeight = AutoCreatedVoxelTerrainData.GetTextureWeight(orientationOfNormal, soil.Orientation);
                                }
                                int index = soil2WeightIndex[soil];
                                // Taking the maximum instead of a sum keeps several soils on the
                                // same texture slot from stacking.
                                weightArray[index] = Mathf.Max(weight * orientationWeight, weightArray[index]);
                            }

                        }
                        

                        
                        // Vegetation entries are tried in rule order, and the loop breaks at the
                        // first one that places a plant, so earlier entries win and a cell holds
                        // at most one plant.
                        for (int i = 0; i < vegetationCount; i++) {
                            Vegetation vegetation = enableVegetations[i];
                            if (terrainHeight < vegetation.MinElevation || terrainHeight > vegetation.MaxElevation ||
                                ratio1 < vegetation.MinRatio1 || ratio1 > vegetation.MaxRatio1 ||
                                ratio2 < vegetation.MinRatio2 || ratio2 > vegetation.MaxRatio2) {

                                continue;
                            }

                            AutoCreateTerrain.PerlinNoise perlinNoise;
                            if (!vegetation2PerlinNoise.TryGetValue(vegetation, out perlinNoise)) {
                                perlinNoise = vegetation.MakePerlinNoise(useRandomSeed);
                                vegetation2PerlinNoise.Add(vegetation, perlinNoise);
                            }

                            float orientationWeight = 1.0f;
                            if (vegetation.Orientation != "无") {
                                orientationWeight = AutoCreatedVoxelTerrainData.GetDecorationWeight(orientationOfNormal, vegetation.Orientation);
                            }
                            // Density becomes a per-cell chance: a density of 400 gives 0.01,
                            // which is then scaled by the orientation weight. The noise is
                            // evaluated only when the Random.value draw passes, and the noise at
                            // (x, y) must also reach Threshold.
                            float numPerBlock = vegetation.Density / 40000.0f;
                            numPerBlock *= orientationWeight;
                            if (numPerBlock >= UnityEngine.Random.value && perlinNoise.Calculate(x, y) >= vegetation.Threshold) {
                                KeyValuePair<string, GameObject> soilObj;
                                // A decoration guid missing from decorationDict ends the search
                                // for this cell; the remaining vegetation entries are not tried.
                                if (!decorationDict.TryGetValue(vegetation.DecorationJsonGuid, out soilObj)) {
                                    break;
                                }
                                plantMatrix[x, y] = new Plant(){
                                    Vegetation = vegetation,
                                    NumPerBlock = numPerBlock,
                                    DecorationGuid = soilObj.Key,
                                    DecorationGameObject = soilObj.Value};
                                break;
                            }

                        }
                    } else {
                        ///如果不存在法线，那么需要设置一个法线
                        normalMatrix[x, y] = Vector3.up;
                    }

                    // If no slot received any weight, because the cell had no normal or no soil
                    // matched, the cell falls back entirely to slot 0.
                    float weightTemp = 0.0f;
                    for (int i = 0; i < VoxelTerrainCore.HeightMapData.Max_TextureNumInEditor; i++) {
                        weightTemp += weightArray[i];
                    }
                    if (weightTemp < Mathf.Epsilon) {
                        weightArray[0] = 1.0f;
                    }
                    // Both textures' channels are normalised together, so all eight sum to about 255.
                    controlMap1.SetPixel(x, y, GetBlendFactor(weightArray, 0));
                    controlMap2.SetPixel(x, y, GetBlendFactor(weightArray, 4));
                }
            }
            
            // Apply uploads the SetPixel changes to the GPU; until it runs, sampling the maps does
            // not see the new pixels.
            controlMap1.Apply();
            controlMap2.Apply();
        }

        /// <summary>
        /// Scales the four weights from startIndex so that all eight weights sum to about 255,
        /// flooring each one. For example, weights 0.3, 0.1, 0 and 0 with no weight in the other
        /// group give ratio 637.5 and bytes 191, 63, 0, 0. A group with no weight stays all zero,
        /// which is what controlMap2 gets whenever every weight lies in slots 0–3.
        /// </summary>
        private Color32 GetBlendFactor(float[] weightArray, int startIndex) {
            float totalWeight = 0;
            for (int i = 0; i < weightArray.Length; i++) {
                totalWeight += weightArray[i];
            }
            if (totalWeight >= Mathf.Epsilon) {
                float ratio = 255.0f / totalWeight;

                byte val0 = (byte)Mathf.FloorToInt(weightArray[startIndex] * ratio);
                byte val1 = (byte)Mathf.FloorToInt(weightArray[startIndex + 1] * ratio);
                byte val2 = (byte)Mathf.FloorToInt(weightArray[startIndex + 2] * ratio);
                byte val3 = (byte)Mathf.FloorToInt(weightArray[startIndex + 3] * ratio);
                return new Color32(val0, val1, val2, val3);
            } else {
                return new Color32(0, 0, 0, 0);
            }
        }
    }
}
