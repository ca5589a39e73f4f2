/*
 * Holds one shared set of caustics parameters. The instance is created lazily on first access
 * through _Instance, and Reset returns every field to its starting value.
 */
namespace VoxelTerrainCore.Ceto
{
    using UnityEngine;

    public class CausticsMgr
    {
        private static CausticsMgr _instance;
        public float _BeginPos;
        /// <summary>
        /// These values match the field initializers below, so a reset instance equals a freshly
        /// constructed one; _BeginPos starts at 0 either way.
        /// </summary>
        public void Reset()
        {
            this._HeightCut = 0.33f;
            this._UnderWaterCut = 0.33f;
            this._WaterLevel = 0.33f;
            this._CausticColor = Color.white;
            this._CausticIntensity = 100f;
            this._CausticsSize = 6f;
            this._MipLevel = 3f;
            this._MaxDepth = 60f;
            this._BeginPos = 0f;
        }

        public float _HeightCut = 0.33f;
        public float _UnderWaterCut = 0.33f;
        public float _WaterLevel = 0.33f;
        public Color _CausticColor = Color.white;
        public float _CausticIntensity = 100f;
        public float _CausticsSize = 6f;
        public float _MipLevel = 3f;
        public float _MaxDepth = 60f;

        public static CausticsMgr _Instance
        {
            get
            {
                // The first read creates the instance; later reads return the same object.
                if (_instance == null)
                {
                    _instance = new CausticsMgr();
                }
                return _instance;
            }
        }
    }
}
