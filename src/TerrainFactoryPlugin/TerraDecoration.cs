/*
 * Data holders for one decoration entry. TerraDecoration exposes read-only Name, ResourceId and
 * PlaceType, which read straight through to its nested data object, and TerraDecorationWrapper
 * holds one TerraDecoration. Preserve keeps all three types in builds even when no code references
 * them directly.
 */
using UnityEngine.Scripting;

namespace TerrainFactoryPlugin
{
    [Preserve]
    public class TerraDecoration
    {
        [Preserve]
        public class TerraDecorationData
        {
            public string name;
            public string uid;
            public string placeType;
        }

        public string Name
        {
            get
            {
                return data.name;
            }
        }

        public string ResourceId
        {
            get
            {
                return data.uid;
            }
        }

        public string PlaceType
        {
            get
            {
                return data.placeType;
            }
        }

        /// <summary>
        /// This field is initialised here so the properties work on a new object; assigning null to
        /// it would make them throw.
        /// </summary>
        public TerraDecorationData data = new TerraDecorationData();
    }

    [Preserve]
    public class TerraDecorationWrapper
    {
        public TerraDecoration TerraDecoration = new TerraDecoration();
    }
}
