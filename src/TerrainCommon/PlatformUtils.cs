/*
 * Platform checks: the mobile players take the lighter water and grass paths.
 */
using UnityEngine;

namespace TerrainCommon
{
    public static class PlatformUtils
    {
        public static bool IsMobile()
        {
            return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        }
    }
}
