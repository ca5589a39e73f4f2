using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class ActionDataBase
    {
        protected ActionDataType type;
        protected DecorationPlaceInfo[] placeInfos;
        protected Bounds brushBound;
        protected string decorationTemplateGuid;

        public Action<bool> _OnPlaceDecorationCallBack;

        public ActionDataBase(DecorationPlaceInfo[] placeInfos, ActionDataType type, Bounds bound, string templateGuid)
        {
            this.placeInfos = placeInfos;
            brushBound = bound;
            this.type = type;
            decorationTemplateGuid = templateGuid;
        }

        public virtual void Do(TerrainMap terrainMap, IActionRecorder actionRecorder)
        {
            switch (type)
            {
                case ActionDataType.Decorate:
                    PlaceDecorates(terrainMap, actionRecorder);
                    break;
                case ActionDataType.Clear:
                    ClearDecorates(terrainMap, actionRecorder);
                    break;
            }
        }
        protected void PlaceDecorates(TerrainMap terrainMap, IActionRecorder actionRecorder)
        {
            if (placeInfos == null || placeInfos.Length == 0)
            {
                return;
            }
            DecorationObject[] addList = new DecorationObject[placeInfos.Length];

            for (int i = 0; i < placeInfos.Length; i++)
            {
                GameObject template = DecorationTemplateMgr.GetInstance().GetTemplate(decorationTemplateGuid);
                addList[i] = terrainMap.AddDecoration(placeInfos[i], decorationTemplateGuid, template, false, true);
            }

            if (_OnPlaceDecorationCallBack != null)
            {
                _OnPlaceDecorationCallBack(addList[0] != null);
            }

            actionRecorder.Record(addList, DecorateAction.Place);
        }

        protected void ClearDecorates(TerrainMap terrainMap, IActionRecorder actionRecorder)
        {
            List<Bounds> boundslist = AreaLockBoundsData.GetInatance.GetLockAreaBounds();
            DecorationObject[] removeList = terrainMap.GetInside(brushBound);
            for (int i = 0; i < removeList.Length; i++)
            {
                if (removeList[i].Object == null)
                {//如果碰撞盒上没有物体代表这个碰撞盒是空碰撞盒
                    continue;
                }
                bool isBoundsEnter = false;
                for (int j = 0; j < boundslist.Count; j++)
                {
                    if (IsInBounds(VoxelMap.ToTerraVolPositionOuter(removeList[i].PlaceInfo.Position), boundslist[j]))
                    {
                        isBoundsEnter = true;
                    }
                }
                if (isBoundsEnter)
                {
                    continue;
                }
                terrainMap.RemoveDecoration(removeList[i]);

            }
            actionRecorder.Record(removeList, DecorateAction.Clear);
        }

        protected bool IsInBounds(Vector3i position, Bounds collectBounds)
        {
            Vector3i collectMin = VoxelMap.WorldPosToBlockPosFloor(collectBounds.min);
            Vector3i collectMax = VoxelMap.WorldPosToBlockPosCeil(collectBounds.max);

            if (position.x >= collectMin.x && position.y >= collectMin.y && position.z >= collectMin.z && position.x <= collectMax.x && position.y <= collectMax.y && position.z <= collectMax.z)
            {
                return true;
            }
            return false;
        }
    }
}
