/*
 * Base for voxel terrain brushes. It turns a world hit point into a block position, lets
 * subclasses collect affected blocks in blockHeightDict, and runs their Do step only when
 * something was collected. DealEffctDecoration records the decorations inside the brush bounds,
 * moves decorations to match the edited terrain, and then hands the returned and unfit decorations
 * to the action recorder.
 */
using System.Collections.Generic;
using UnityEngine;


namespace VoxelTerrainCore
{
    public abstract class VoxelTerrainBrushImpl : BrushImpl
    {
        protected readonly Dictionary<Vector3i, float> blockHeightDict = new Dictionary<Vector3i, float>();

        protected VoxelTerrainBrushImpl(Vector3 hitPosition, Vector3 size) : base(VoxelMap.WorldPosToBlockPosFloor(hitPosition), size)
        {

        }

        protected VoxelTerrainBrushImpl(Vector3i position, Vector3 size) : base(position, size)
        {

        }

        public virtual void DoBrush(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta, int nTextureIndex)
        {
            // An empty dictionary means no block was collected, so Do is skipped and nothing is
            // recorded.
            if (blockHeightDict.Count == 0)
                return;

            Do(voxelTerrain, actionRecorder, fIsovalueDelta, nTextureIndex);
        }

        protected abstract void Do(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta, int nTextureIndex);

        protected void DealEffctDecoration(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder)
        {
            Vector3 brushCenter = VoxelMap.BlockPosToWorldPos(this.position);
            // Bounds takes the full size, so the box reaches half of size in each direction from
            // the brush centre.
            Bounds brushBound = new Bounds(brushCenter, size);

            DecorationObject[] selectedDecs = voxelTerrain.GetInside(brushBound);

            List<DecorationObject> effectDecArray = new List<DecorationObject>();
            foreach (DecorationObject item in selectedDecs)
            {
                effectDecArray.Add(item);
            }
            // These decorations are recorded before UpdateDecorationPosition runs.
            actionRecorder.AddDragActionEffectedDecObjs(effectDecArray);

            List<DecorationObject> unFitDecs = new List<DecorationObject>();
            List<DecorationObject> effectDecArray1 = voxelTerrain.UpdateDecorationPosition(this.position, this.size, ref unFitDecs);

            // An empty result skips the delete-area call, while unFitDecs is recorded even when it
            // is empty.
            if (effectDecArray1.Count > 0)
                actionRecorder.AddDeleteDecorationDragActionArea(effectDecArray1);

            actionRecorder.AddDragActionEffectedDecObjs(unFitDecs);
        }
    }
}
