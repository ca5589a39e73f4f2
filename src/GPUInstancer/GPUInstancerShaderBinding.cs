/*
 * Builds and updates the grass materials used for GPU instancing. GetInstancedMaterial makes a new
 * material from m_GPUI_Grass_Shader and copies the source material's properties. It then sets the
 * colour, noise and wind values and tags the name with a private suffix. ChangeInstancedMaterial
 * later accepts only materials carrying that suffix and rewrites the same colour and wind values
 * on them.
 */
using UnityEngine;

namespace GPUInstancer
{
    [System.Serializable]
    public class GPUInstancerShaderBinding
    {
        public static readonly string HealthyDryNoiseTexture_Name = "_HealthyDryNoiseTexture";
        public static readonly string DryColor_Name = "_DryColor";
        public static readonly string HealthyColor_Name = "_HealthyColor";
        public static readonly string BottomColor_Name = "_BottomColor";
        public static readonly string UpColor_Name = "_UpColor";
        /// <summary>
        /// This suffix is appended to every material GetInstancedMaterial makes, and
        /// ChangeInstancedMaterial uses it to recognise those materials.
        /// </summary>
        private static readonly string GPUInstanceMatFlag = "_GPUI";
        public static readonly string WindVector_Name = "_WindVector";
        public static readonly string WindWaveColorStrength_Name = "_WindWaveColorStrength";
        public static readonly string WindWaveColor_Name = "_WindWaveColor";
        public static readonly string WindRotation_Name = "_WindRotation";

        public Texture2D m_HealthyDryNoiseTexture = null;
        public Shader m_GPUI_Grass_Shader = null;

        public Material GetInstancedMaterial(Material originalMaterial, Color DryColor, Color HealthyColor, WindInfo windInfo)
        {
            Material instancedMaterial = null;

            instancedMaterial = new Material(m_GPUI_Grass_Shader as Shader);
            // Properties are copied first so the fixed values set below override any same-named
            // values taken from the source material.
            if (originalMaterial != null)
                instancedMaterial.CopyPropertiesFromMaterial(originalMaterial);
            else
                Debug.LogWarning("One of the GPU Instancer prototypes is missing material reference! Check the Material references in MeshRenderer.");

            // The keyword needs both WindWavesOn and instancing support, while the wind vector and
            // rotation further down are set whenever WindWavesOn is true.
            if (windInfo.WindWavesOn && SystemInfo.supportsInstancing) 
            {
                instancedMaterial.EnableKeyword("_WindWaves_ON");
            }
            else
            {
                instancedMaterial.DisableKeyword("_WindWaves_ON");
            }

            // A null source gives just the suffix as the name, "_GPUI", while a source named
            // "Grass" gives "Grass_GPUI".
            instancedMaterial.name = (originalMaterial != null ? originalMaterial.name : string.Empty) + GPUInstanceMatFlag;
            instancedMaterial.SetTexture(HealthyDryNoiseTexture_Name, m_HealthyDryNoiseTexture);
            instancedMaterial.SetColor(DryColor_Name, DryColor);
            instancedMaterial.SetColor(HealthyColor_Name, HealthyColor);

            // The bottom and up colours are always set to grey and white, replacing any copied
            // values.
            instancedMaterial.SetColor(BottomColor_Name, Color.grey);
            instancedMaterial.SetColor(UpColor_Name, Color.white);
            instancedMaterial.SetFloat("_Disorder", 3);

            instancedMaterial.SetColor(WindWaveColor_Name, windInfo.WindWaveColor);
            instancedMaterial.SetFloat(WindWaveColorStrength_Name, windInfo.WindWaveColorStrength);
            if (windInfo.WindWavesOn)
            {
                instancedMaterial.SetVector(WindVector_Name, windInfo.WindVector);
                instancedMaterial.SetFloat(WindRotation_Name, windInfo.WindRotation);
            }

            return instancedMaterial;
        }

        public bool ChangeInstancedMaterial(Material instancedMaterial, Color DryColor, Color HealthyColor, WindInfo windInfo)
        {
            // A material not made by GetInstancedMaterial is rejected with an error log and false,
            // and is left unchanged.
            if (!instancedMaterial.name.EndsWith(GPUInstanceMatFlag))
            {
                Debug.LogError("this material is not local gpuinstance Material");
                return false;
            }

            // The noise texture is not set again, so an instanced material keeps the one it
            // received at creation.
            instancedMaterial.SetColor(DryColor_Name, DryColor);
            instancedMaterial.SetColor(HealthyColor_Name, HealthyColor);

            instancedMaterial.SetColor(BottomColor_Name, Color.grey);
            instancedMaterial.SetColor(UpColor_Name, Color.white);
            instancedMaterial.SetFloat("_Disorder", 3);

            instancedMaterial.SetColor(WindWaveColor_Name, windInfo.WindWaveColor);
            instancedMaterial.SetFloat(WindWaveColorStrength_Name, windInfo.WindWaveColorStrength);
            // Here the vector and rotation are written only together with the keyword, so when
            // instancing is unsupported they keep their earlier values.
            if (windInfo.WindWavesOn && SystemInfo.supportsInstancing)
            {
                instancedMaterial.EnableKeyword("_WindWaves_ON");
                instancedMaterial.SetVector(WindVector_Name, windInfo.WindVector);
                instancedMaterial.SetFloat(WindRotation_Name, windInfo.WindRotation);
            }
            else
            {
                instancedMaterial.DisableKeyword("_WindWaves_ON");
            }

            return true;
        }
    }

}
