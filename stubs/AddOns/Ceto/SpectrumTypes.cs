// Stands in for the ocean renderer's types that src's Ceto interfaces name in their signatures.
namespace VoxelTerrainCore.Ceto
{
    public enum SPECTRUM_TYPE
    {
    }

    public enum REFRACTION_RESOLUTION
    {
    }

    public interface ISpectrum
    {
    }

    public class WaveSpectrumConditionKey
    {
    }

    public class CameraData
    {
    }
}
