// Stands in for the telnoVik road builder's material frequency types: which materials a road node uses.
using UnityEngine;

namespace telnoVik
{
    public interface IMaterialFrequency
    {
    }

    public class MaterialFrequency
    {
        public enum FrequencyRate
        {
            MainTexture
        }

        public FrequencyRate Frequency;
        public Material Material;
    }

    public class OverridableMaterialFrequency : MonoBehaviour, IMaterialFrequency
    {
        public MaterialFrequency[] Details;
    }
}
