// Stand-in for UnityEngine.ComputeShader and ComputeBuffer: declared and data kept, never run (SystemInfo.supportsComputeShaders is false).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    [Flags]
    public enum ComputeBufferType
    {
        Default = 0,
        Raw = 1,
        Append = 2,
        Counter = 4,
        Constant = 8,
        Structured = 16,
        IndirectArguments = 256
    }

    public sealed class ComputeShader : Object
    {
        readonly List<string> m_Kernels = new List<string>();
        internal readonly PropertyStore m_Props = new PropertyStore();

        /// <summary>Kernel indices in order of first use: the stand-in has no compiled kernels to list.</summary>
        public int FindKernel(string name)
        {
            int i = m_Kernels.IndexOf(name);
            // An unknown name is added and given the next index instead of being rejected, unlike
            // Unity, which throws an ArgumentException for a kernel the shader does not contain.
            if (i < 0)
            {
                m_Kernels.Add(name);
                i = m_Kernels.Count - 1;
            }
            return i;
        }

        /// <summary>
        /// True only for names already passed to FindKernel on this instance, whatever the shader
        /// source holds.
        /// </summary>
        public bool HasKernel(string name) { return m_Kernels.Contains(name); }

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { m_Props.buffers[Shader.PropertyToID(name)] = buffer; }
        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) { m_Props.buffers[nameID] = buffer; }
        public void SetTexture(int kernelIndex, string name, Texture texture) { m_Props.textures[Shader.PropertyToID(name)] = texture; }
        public void SetTexture(int kernelIndex, int nameID, Texture texture) { m_Props.textures[nameID] = texture; }
        public void SetFloat(string name, float val) { m_Props.floats[Shader.PropertyToID(name)] = val; }
        public void SetFloat(int nameID, float val) { m_Props.floats[nameID] = val; }
        public void SetInt(string name, int val) { m_Props.floats[Shader.PropertyToID(name)] = val; }
        public void SetInt(int nameID, int val) { m_Props.floats[nameID] = val; }
        public void SetBool(string name, bool val) { m_Props.floats[Shader.PropertyToID(name)] = val ? 1f : 0f; }
        public void SetVector(string name, Vector4 val) { m_Props.vectors[Shader.PropertyToID(name)] = val; }
        public void SetVector(int nameID, Vector4 val) { m_Props.vectors[nameID] = val; }
        public void SetMatrix(string name, Matrix4x4 val) { m_Props.matrices[Shader.PropertyToID(name)] = val; }
        public void SetFloats(string name, params float[] values) { m_Props.floatArrays[Shader.PropertyToID(name)] = (float[])values.Clone(); }
        public void SetInts(string name, params int[] values) { m_Props.floatArrays[Shader.PropertyToID(name)] = Array.ConvertAll(values, v => (float)v); }

        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
        {
            // Unity reports the kernel's thread group sizes, but this stub throws for any kernel
            // index.
            throw new NotSupportedException("Compute shaders are not supported (SystemInfo.supportsComputeShaders is false).");
        }

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            // Unity runs the kernel on the GPU, but this stub throws for any arguments, so no
            // buffer or texture is ever written by a dispatch.
            throw new NotSupportedException("Compute shaders are not supported (SystemInfo.supportsComputeShaders is false).");
        }
    }

    /// <summary>A GPU buffer: its bytes are kept, so SetData then GetData round-trips.</summary>
    public sealed class ComputeBuffer : IDisposable
    {
        byte[] m_Data;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            if (count <= 0 || stride <= 0)
                throw new ArgumentException("ComputeBuffer count and stride must be positive.");
            this.count = count;
            this.stride = stride;
            m_Data = new byte[(long)count * stride];
        }

        public int count { get; private set; }
        public int stride { get; private set; }
        public string name { get; set; }

        public bool IsValid() { return m_Data != null; }

        public void SetData(Array data) { Copy(data, 0, 0, data.Length, true); }

        public void SetData<T>(List<T> data) where T : struct { SetData(data.ToArray()); }

        public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count) { Copy(data, managedBufferStartIndex, computeBufferStartIndex, count, true); }

        public void GetData(Array data) { Copy(data, 0, 0, data.Length, false); }

        public void GetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count) { Copy(data, managedBufferStartIndex, computeBufferStartIndex, count, false); }

        // Copies whole elements between the managed array and the buffer's bytes.
        void Copy(Array data, int managedStart, int bufferStart, int n, bool toBuffer)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (m_Data == null)
                throw new ObjectDisposedException("ComputeBuffer");
            int elem = Marshal.SizeOf(data.GetType().GetElementType());
            long bytes = (long)n * elem, srcOff = (long)managedStart * elem, dstOff = (long)bufferStart * stride;
            if (dstOff + bytes > m_Data.Length || srcOff + bytes > (long)data.Length * elem)
                throw new ArgumentException("ComputeBuffer data copy is out of range.");
            GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr p = IntPtr.Add(h.AddrOfPinnedObject(), (int)srcOff);
                if (toBuffer)
                    Marshal.Copy(p, m_Data, (int)dstOff, (int)bytes);
                else
                    Marshal.Copy(m_Data, (int)dstOff, p, (int)bytes);
            }
            finally
            {
                h.Free();
            }
        }

        public void Release() { m_Data = null; }

        public void Dispose() { Release(); }
    }
}
