/*
 * Implements IActionRecorder with empty bodies, so every recording call returns at once and keeps
 * nothing. Passing this recorder lets edit code make its usual before-and-after recording calls
 * while no history is stored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class DummyActionRecorder : IActionRecorder
    {
        public void AddDeleteDecorationDragActionArea(List<DecorationObject> decorationObjects)
        {
        }

        public void AddDragActionAfter(List<Vector3i> affectedChunkPosSet)
        {
        }

        public void AddDragActionAfter(Vector3i v3iPosChunk)
        {
        }

        /// <summary>
        /// Like the other overloads, discards the height, control-map and texture lists without
        /// reading them.
        /// </summary>
        public void AddDragActionAfter(List<Vector3> effectHeightMap, List<List<Color>> effectControlMap, List<int> effectTextureId)
        {
        }

        public void AddDragActionBefore(List<Vector3i> affectedChunkPosSet)
        {
        }

        public void AddDragActionBefore(Vector3i v3iPosChunk)
        {
        }

        public void AddDragActionBefore(List<Vector3> effectHeightMap, List<List<Color>> effectControlMap, List<int> effectTextureId)
        {
        }

        public void AddDragActionEffectedDecObjs(List<DecorationObject> decorationObjects)
        {
        }

        public void AddRandomDecorations(List<DecorationObject> randomDecorations)
        {
        }

        public void DelRandomDecorations(DecorationObject delObj)
        {
        }

        /// <summary>
        /// Ignores both the objects and the action, so nothing is recorded.
        /// </summary>
        public void Record(DecorationObject[] objects, DecorateAction curAction)
        {
        }
    }
}
