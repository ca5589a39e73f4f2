/*
 * Adapts LoadTerrainEvent to optional delegates. Each shorter constructor overload passes null for
 * the callbacks it omits, and each On method forwards its arguments to the matching delegate. A
 * null delegate turns its event into a no-op, so a caller can listen to mesh creation alone or
 * also add progress and attachment handlers.
 */
using System;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class DefaultLoadTerrainEvent : LoadTerrainEvent
    {
        private Action<bool, GameObject> onMeshCreated;
        private Action<float> onProgress;
        private Action<GameObject> onAttachmentLoaded;

        /// <summary>
        /// With no arguments, all three callbacks are null and every event is ignored.
        /// </summary>
        public DefaultLoadTerrainEvent() : this(null) { }
        public DefaultLoadTerrainEvent(Action<bool, GameObject> onMeshCreated) : this(onMeshCreated, null) { }
        public DefaultLoadTerrainEvent(Action<bool, GameObject> onMeshCreated, Action<float> onProgress) : this(onMeshCreated, onProgress, null) { }
        public DefaultLoadTerrainEvent(Action<bool, GameObject> onMeshCreated, Action<float> onProgress, Action<GameObject> onAttachmentLoaded)
        {
            this.onMeshCreated = onMeshCreated;
            this.onProgress = onProgress;
            this.onAttachmentLoaded = onAttachmentLoaded;
        }

        public void OnMeshCreated(bool success, GameObject gameObject)
        {
            if (onMeshCreated != null)
                onMeshCreated(success, gameObject);
        }

        public void OnProgress(float progress)
        {
            if (onProgress != null)
                onProgress(progress);
        }

        public void OnAttachmentLoaded(GameObject gameObject)
        {
            if (onAttachmentLoaded != null)
                onAttachmentLoaded(gameObject);
        }
    }
}
