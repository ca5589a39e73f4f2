// Stand-in for UnityEngine.Camera's command-buffer members: the buffers are listed per event, never executed.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Camera
    {
        /// <summary>
        /// Buffers are only filed by event here and never run, unlike Unity, which executes them at
        /// that point in the camera's rendering.
        /// </summary>
        readonly Dictionary<CameraEvent, List<CommandBuffer>> m_CommandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public int commandBufferCount
        {
            get
            {
                int n = 0;
                foreach (List<CommandBuffer> l in m_CommandBuffers.Values)
                    n += l.Count;
                return n;
            }
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (!m_CommandBuffers.TryGetValue(evt, out list))
                m_CommandBuffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (m_CommandBuffers.TryGetValue(evt, out list))
                list.Remove(buffer);
        }

        public void RemoveCommandBuffers(CameraEvent evt) { m_CommandBuffers.Remove(evt); }

        public void RemoveAllCommandBuffers() { m_CommandBuffers.Clear(); }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            List<CommandBuffer> list;
            return m_CommandBuffers.TryGetValue(evt, out list) ? list.ToArray() : new CommandBuffer[0];
        }
    }
}
