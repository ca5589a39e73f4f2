/*
 * Works out how decorations sit on the terrain and groups grass placements for combined drawing.
 * PlaceInfoHelper turns a PlaceDirection into a raycast direction and a final rotation.
 * DecorationPlaceInfo holds one placement's position, scale, rotation, raycast direction and
 * active flag. GPUInstancerGrassObjectMgr files each placement under its area position, with one
 * combined grass object per guid within an area. The area table and id counter it writes come from
 * its base class DecorationObjectMgr.
 */
using System.Collections.Generic;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
using TerrainCommon;

namespace VoxelTerrainCore
{
    public class PlaceInfoHelper
    {
        /// <summary>
        /// ParallelToAxisY casts straight down whatever the normal is; ParallelToHitNormal casts
        /// against the normal, back into the surface that was hit.
        /// </summary>
        public static Vector3 GetDirection(Vector3 normal, PlaceDirection direction)
        {
            switch (direction)
            {
                case PlaceDirection.ParallelToAxisY:
                    return -Vector3.up;
                case PlaceDirection.ParallelToHitNormal:
                    return -normal;
            }
            // Any other PlaceDirection value gives a zero direction.
            return Vector3.zero;
        }

        public static Quaternion CalculateRotation(Vector3 normal, PlaceDirection direction, Quaternion rotation)
        {
            switch (direction)
            {
                case PlaceDirection.ParallelToAxisY:
                    return rotation;
                case PlaceDirection.ParallelToHitNormal:
                    // The given rotation applies first, then its up axis is tilted onto the
                    // normal; for a normal of (1, 0, 0) the tilt is 90 degrees about -z.
                    return Quaternion.FromToRotation(Vector3.up, normal) * rotation;
            }
            return rotation;
        }
    }

    /// <summary>
    /// 植被简单信息
    /// </summary>
    public struct DecorationPlaceInfo
    {
        public Vector3 Position;
        public Vector3 Scale;
        public Quaternion Rotate;
        public Vector3 RaycastDirection;
        public bool isActive;

        public DecorationPlaceInfo(Vector3 pos, Vector3 scale, Quaternion rotate, Vector3 raycastDirection, bool active)
        {
            Position = pos;
            Scale = scale;
            Rotate = rotate;
            RaycastDirection = raycastDirection;
            isActive = active;
        }

        public DecorationPlaceInfo(DecorationPlaceInfo info)
        {
            Position = info.Position;
            Scale = info.Scale;
            Rotate = info.Rotate;
            RaycastDirection = info.RaycastDirection;
            isActive = info.isActive;
        }
        /// <summary>
        /// Only pos, scale, roate and raycastDirection are read from the DecPlaceInfo, and the
        /// result always starts active.
        /// </summary>
        public DecorationPlaceInfo(DecPlaceInfo decPlaceInfo)
        {
            this.Position = decPlaceInfo.pos;
            this.Scale = decPlaceInfo.scale;
            this.Rotate = decPlaceInfo.roate;
            this.RaycastDirection = decPlaceInfo.raycastDirection;
            this.isActive = true;
        }

        /// <summary>
        /// Only position, scale and rotation are compared, so placements that differ only in
        /// RaycastDirection or isActive are equal; Unity's == on Vector3 and Quaternion also treats
        /// nearly equal values as equal.
        /// </summary>
        public bool Equals(DecorationPlaceInfo other)
        {
            return Position == other.Position && Scale == other.Scale && Rotate == other.Rotate;
        }
    }



    class GPUInstancerGrassObjectMgr : DecorationObjectMgr
    {
        public GPUInstancerGrassObjectMgr(Transform decorationObjectParent,Transform combinedDecorationObjectParent) :base(decorationObjectParent, combinedDecorationObjectParent) { }
        public void CollectDecorations(DecorationPlaceInfo placeInfo, string guid, GameObject obj ,Vector2i areaPos)
        {
            // The counter rises on every call, even when the placement joins an existing object.
            // Starting from 0, a new guid, then the same guid, then another new guid creates
            // objects with ids 1 and 3.
            ++_idSequence;
            if (!m_dicDecCombined.ContainsKey(areaPos))
            {
                DecorationObject decorationCollect = new DecorationObject(placeInfo, guid, _decorationObjectParent, _idSequence);
                m_dicDecCombined.Add(areaPos, new List<CombinedDecorationObject>());
                m_dicDecCombined[areaPos].Add(new CombinedGrassObject(decorationCollect, obj));
            }
            else
            {
                bool bFind = false;
                // The first combined object whose IsTheSameDec accepts the guid takes the
                // placement; later ones are not checked.
                for (int i = 0; i < m_dicDecCombined[areaPos].Count; ++i)
                {
                    if (m_dicDecCombined[areaPos][i].IsTheSameDec(guid))
                    {
                        m_dicDecCombined[areaPos][i].AddDecObj(placeInfo);
                        bFind = true;
                        break;
                    }
                }

                if (!bFind)
                {
                    DecorationObject placementInfo = new DecorationObject(placeInfo, guid, _decorationObjectParent, _idSequence);
                    m_dicDecCombined[areaPos].Add(new CombinedGrassObject(placementInfo, obj));
                }
            }
        }
    }

}
