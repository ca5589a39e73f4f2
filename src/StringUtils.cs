/*
 * String checks shared by the resource code: a resource is named either by a guid or by a path.
 */
using System;

namespace VoxelTerrainCore
{
    public static class StringUtils
    {
        /// <summary>
        /// True when str parses as a Guid in any of its standard forms (32 digits, with or without
        /// hyphens, braces or parentheses).
        /// </summary>
        public static bool IsGuid(string str)
        {
            Guid guid;
            return !string.IsNullOrEmpty(str) && Guid.TryParse(str, out guid);
        }
    }
}
