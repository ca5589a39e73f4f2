// Stand-in for UnityEngine.Renderer, MeshRenderer and MeshFilter: materials, mesh and render settings kept, bounds computed, nothing drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode
    {
        Camera = 0,
        Object = 1,
        ForceNoMotion = 2
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        MaterialPropertyBlock m_PropertyBlock;

        public bool enabled { get; set; } = true;

        /// <summary>Nothing is rendered by the stand-in, so no renderer is ever seen by a camera.</summary>
        public bool isVisible { get { return false; } }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        public Transform probeAnchor { get; set; }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
        public int realtimeLightmapIndex { get; set; } = -1;
        public int sortingOrder { get; set; }
        /// <summary>
        /// sortingLayerID and sortingLayerName are stored separately in this stub, so setting one
        /// leaves the other unchanged. In Unity both name the same sorting layer, and setting
        /// either one updates the other.
        /// </summary>
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public uint renderingLayerMask { get; set; } = 1;

        public Matrix4x4 localToWorldMatrix { get { return transform.localToWorldMatrix; } }
        public Matrix4x4 worldToLocalMatrix { get { return transform.worldToLocalMatrix; } }

        /// <summary>The bounds of what is drawn, in local space (the mesh's bounds for a mesh renderer).</summary>
        internal virtual Bounds LocalBounds { get { return new Bounds(); } }

        public Bounds localBounds { get { return LocalBounds; } }

        /// <summary>World-space box around the local bounds.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds b = LocalBounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = m.MultiplyPoint3x4(b.center);
                Vector3 e = b.extents;
                var ext = new Vector3(
                    Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                    Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                    Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
                return new Bounds(c, ext * 2f);
            }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] mats = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                mats[0] = value;
                m_Materials = mats;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>This renderer's own copy of its first material, made on first access as Unity does.</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                    return null;
                return InstanceAt(0);
            }
            set { sharedMaterial = value; }
        }

        /// <summary>This renderer's own copies of all its materials.</summary>
        public Material[] materials
        {
            get
            {
                var result = new Material[m_Materials.Length];
                for (int i = 0; i < result.Length; i++)
                    result[i] = InstanceAt(i);
                return result;
            }
            set { sharedMaterials = value; }
        }

        Material InstanceAt(int i)
        {
            Material m = m_Materials[i];
            if (m == null || ReferenceEquals(m.m_InstanceOwner, this))
                return m;
            var copy = new Material(m);
            copy.name = m.name + " (Instance)";
            copy.m_InstanceOwner = this;
            Material[] mats = (Material[])m_Materials.Clone();
            mats[i] = copy;
            m_Materials = mats;
            return copy;
        }

        public void GetSharedMaterials(System.Collections.Generic.List<Material> m)
        {
            m.Clear();
            m.AddRange(m_Materials);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_PropertyBlock = null;
                return;
            }
            m_PropertyBlock = new MaterialPropertyBlock();
            m_PropertyBlock.m_Props.CopyFrom(properties.m_Props);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null)
                throw new ArgumentNullException("dest");
            if (m_PropertyBlock == null)
                dest.Clear();
            else
                dest.m_Props.CopyFrom(m_PropertyBlock.m_Props);
        }

        public bool HasPropertyBlock() { return m_PropertyBlock != null; }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }

        internal override Bounds LocalBounds
        {
            get
            {
                MeshFilter f = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
                Mesh mesh = f != null ? f.sharedMesh : null;
                return mesh != null ? mesh.bounds : new Bounds();
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        /// <summary>This filter's own copy of its mesh (a new empty mesh if there is none), made on first access as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_Mesh.m_InstanceOwner = this;
                }
                else if (!ReferenceEquals(m_Mesh.m_InstanceOwner, this))
                {
                    var copy = (Mesh)m_Mesh.CloneObject();
                    copy.name = m_Mesh.name + " Instance";
                    copy.m_InstanceOwner = this;
                    m_Mesh = copy;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        BlendProbesAndSkybox = 2,
        Simple = 3
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        UseProxyVolume = 2,
        CustomProvided = 4
    }
}
