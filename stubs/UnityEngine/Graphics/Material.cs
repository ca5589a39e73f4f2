// Stand-in for UnityEngine.Material, Shader and MaterialPropertyBlock: properties and keywords kept by name, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Shader properties by id (Shader.PropertyToID); shared by Material, MaterialPropertyBlock and the globals.</summary>
    internal sealed class PropertyStore
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        internal readonly Dictionary<int, Vector4> textureST = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
        internal readonly Dictionary<int, float[]> floatArrays = new Dictionary<int, float[]>();
        internal readonly Dictionary<int, Vector4[]> vectorArrays = new Dictionary<int, Vector4[]>();
        internal readonly Dictionary<int, Matrix4x4[]> matrixArrays = new Dictionary<int, Matrix4x4[]>();
        internal readonly Dictionary<int, ComputeBuffer> buffers = new Dictionary<int, ComputeBuffer>();

        internal bool Has(int id)
        {
            return floats.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id) || matrices.ContainsKey(id)
                || floatArrays.ContainsKey(id) || vectorArrays.ContainsKey(id) || matrixArrays.ContainsKey(id) || buffers.ContainsKey(id);
        }

        internal bool IsEmpty
        {
            get
            {
                return floats.Count + vectors.Count + textures.Count + textureST.Count + matrices.Count + floatArrays.Count
                    + vectorArrays.Count + matrixArrays.Count + buffers.Count == 0;
            }
        }

        internal void Clear()
        {
            floats.Clear(); vectors.Clear(); textures.Clear(); textureST.Clear(); matrices.Clear();
            floatArrays.Clear(); vectorArrays.Clear(); matrixArrays.Clear(); buffers.Clear();
        }

        internal void CopyFrom(PropertyStore o)
        {
            Clear();
            foreach (var kv in o.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in o.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in o.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in o.textureST) textureST[kv.Key] = kv.Value;
            foreach (var kv in o.matrices) matrices[kv.Key] = kv.Value;
            foreach (var kv in o.floatArrays) floatArrays[kv.Key] = (float[])kv.Value.Clone();
            foreach (var kv in o.vectorArrays) vectorArrays[kv.Key] = (Vector4[])kv.Value.Clone();
            foreach (var kv in o.matrixArrays) matrixArrays[kv.Key] = (Matrix4x4[])kv.Value.Clone();
            foreach (var kv in o.buffers) buffers[kv.Key] = kv.Value;
        }

        internal static T Get<T>(Dictionary<int, T> d, int id)
        {
            T v;
            return d.TryGetValue(id, out v) ? v : default(T);
        }
    }

    public class Material : Object
    {
        Shader m_Shader;
        internal readonly PropertyStore m_Props = new PropertyStore();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        int m_RenderQueue = -1;

        /// <summary>The renderer that made this material as its instance copy (Renderer.material), if any.</summary>
        internal Renderer m_InstanceOwner;

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            m_Shader = source.m_Shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        /// <summary>-1 means the shader's queue, as in Unity.</summary>
        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        /// <summary>
        /// Always 1 here, whatever the shader; Unity gives the number of passes in the material's
        /// shader.
        /// </summary>
        public int passCount { get { return 1; } }

        public bool enableInstancing { get; set; }

        public string[] shaderKeywords
        {
            get { return new List<string>(m_Keywords).ToArray(); }
            set
            {
                m_Keywords.Clear();
                if (value != null)
                    foreach (string k in value)
                        m_Keywords.Add(k);
            }
        }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        /// <summary>
        /// Unity's HasProperty asks only the material's shader. Here, a name also counts as present
        /// once it has been given a value on this material.
        /// </summary>
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// The shader side only knows names added through AddProperty, so a shader made by Find
        /// answers false for every id until values are set on the material.
        /// </summary>
        public bool HasProperty(int nameID) { return m_Props.Has(nameID) || (m_Shader != null && m_Shader.HasPropertyId(nameID)); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null)
                throw new ArgumentNullException("mat");
            m_Props.CopyFrom(mat.m_Props);
            m_Keywords.Clear();
            m_Keywords.UnionWith(mat.m_Keywords);
            m_RenderQueue = mat.m_RenderQueue;
        }

        /// <summary>
        /// Sets up nothing and returns true for any pass number, where Unity activates that shader
        /// pass for the next draw and can return false.
        /// </summary>
        public bool SetPass(int pass) { return true; }

        // ---- floats and ints (Unity keeps ints as floats) ----

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Props.floats[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return PropertyStore.Get(m_Props.floats, nameID); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetInteger(string name, int value) { SetFloat(name, value); }
        public void SetInteger(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInteger(string name) { return (int)GetFloat(name); }
        public int GetInteger(int nameID) { return (int)GetFloat(nameID); }

        // ---- colours and vectors (one storage, as in Unity) ----

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Props.vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { Vector4 v = PropertyStore.Get(m_Props.vectors, nameID); return new Color(v.x, v.y, v.z, v.w); }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Props.vectors[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return PropertyStore.Get(m_Props.vectors, nameID); }

        // ---- textures ----

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Props.textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return PropertyStore.Get(m_Props.textures, nameID); }
        public bool HasTexture(string name) { return m_Props.textures.ContainsKey(Shader.PropertyToID(name)); }

        Vector4 GetST(int nameID)
        {
            Vector4 st;
            return m_Props.textureST.TryGetValue(nameID, out st) ? st : new Vector4(1f, 1f, 0f, 0f);
        }

        public void SetTextureScale(string name, Vector2 value) { SetTextureScale(Shader.PropertyToID(name), value); }
        public void SetTextureScale(int nameID, Vector2 value) { Vector4 st = GetST(nameID); m_Props.textureST[nameID] = new Vector4(value.x, value.y, st.z, st.w); }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }
        public Vector2 GetTextureScale(int nameID) { Vector4 st = GetST(nameID); return new Vector2(st.x, st.y); }
        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureOffset(int nameID, Vector2 value) { Vector4 st = GetST(nameID); m_Props.textureST[nameID] = new Vector4(st.x, st.y, value.x, value.y); }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int nameID) { Vector4 st = GetST(nameID); return new Vector2(st.z, st.w); }

        /// <summary>
        /// Lists only the textures set on this material, by their registered names; Unity lists the
        /// texture properties the shader exposes, set or not.
        /// </summary>
        public string[] GetTexturePropertyNames()
        {
            var names = new List<string>();
            foreach (int id in m_Props.textures.Keys)
                names.Add(Shader.IDToName(id));
            return names.ToArray();
        }

        // ---- matrices, arrays, buffers ----

        public void SetMatrix(string name, Matrix4x4 value) { SetMatrix(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_Props.matrices[nameID] = value; }
        public Matrix4x4 GetMatrix(string name) { return GetMatrix(Shader.PropertyToID(name)); }
        public Matrix4x4 GetMatrix(int nameID) { return PropertyStore.Get(m_Props.matrices, nameID); }
        public void SetFloatArray(string name, float[] values) { m_Props.floatArrays[Shader.PropertyToID(name)] = (float[])values.Clone(); }
        public void SetFloatArray(string name, List<float> values) { m_Props.floatArrays[Shader.PropertyToID(name)] = values.ToArray(); }
        public void SetVectorArray(string name, Vector4[] values) { m_Props.vectorArrays[Shader.PropertyToID(name)] = (Vector4[])values.Clone(); }
        public void SetVectorArray(string name, List<Vector4> values) { m_Props.vectorArrays[Shader.PropertyToID(name)] = values.ToArray(); }
        public void SetMatrixArray(string name, Matrix4x4[] values) { m_Props.matrixArrays[Shader.PropertyToID(name)] = (Matrix4x4[])values.Clone(); }
        public void SetBuffer(string name, ComputeBuffer value) { SetBuffer(Shader.PropertyToID(name), value); }
        public void SetBuffer(int nameID, ComputeBuffer value) { m_Props.buffers[nameID] = value; }

        protected internal override Object CloneObject()
        {
            var copy = new Material(this);
            copy.name = name;
            return copy;
        }
    }

    /// <summary>A shader is its name (and, from a description file, its property names and queue): nothing is compiled.</summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Registry = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();
        static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();
        internal static readonly PropertyStore s_Globals = new PropertyStore();

        readonly HashSet<int> m_PropertyIds = new HashSet<int>();

        internal Shader(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Always true in this stub; Unity reports whether the shader can run on the current
        /// graphics device.
        /// </summary>
        public bool isSupported { get { return true; } }
        public int renderQueue { get; internal set; } = 2000;
        public int maximumLOD { get; set; } = -1;
        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        internal void AddProperty(string name) { m_PropertyIds.Add(PropertyToID(name)); }
        internal bool HasPropertyId(int id) { return m_PropertyIds.Contains(id); }

        /// <summary>The shader of that name: one object per name, made on first use.</summary>
        public static Shader Find(string name)
        {
            // Any non-empty name gives a shader here, made and kept on first call, whereas Unity
            // returns null for a name that matches no shader available to the project.
            if (string.IsNullOrEmpty(name))
                return null;
            lock (s_Registry)
            {
                Shader s;
                if (!s_Registry.TryGetValue(name, out s) || s == null)
                {
                    s = new Shader(name);
                    s_Registry[name] = s;
                }
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                {
                    id = s_Names.Count;
                    s_Names.Add(name);
                    s_Ids[name] = id;
                }
                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (s_Ids)
                return id >= 0 && id < s_Names.Count ? s_Names[id] : id.ToString();
        }

        public static void EnableKeyword(string keyword) { s_GlobalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_GlobalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_GlobalKeywords.Contains(keyword); }

        public static void SetGlobalFloat(string name, float value) { s_Globals.floats[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { s_Globals.floats[nameID] = value; }
        public static float GetGlobalFloat(string name) { return PropertyStore.Get(s_Globals.floats, PropertyToID(name)); }
        public static void SetGlobalInt(string name, int value) { SetGlobalFloat(name, value); }
        public static void SetGlobalInt(int nameID, int value) { SetGlobalFloat(nameID, value); }
        public static int GetGlobalInt(string name) { return (int)GetGlobalFloat(name); }
        public static void SetGlobalColor(string name, Color value) { s_Globals.vectors[PropertyToID(name)] = new Vector4(value.r, value.g, value.b, value.a); }
        public static void SetGlobalColor(int nameID, Color value) { s_Globals.vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a); }
        public static Color GetGlobalColor(string name) { Vector4 v = GetGlobalVector(name); return new Color(v.x, v.y, v.z, v.w); }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals.vectors[PropertyToID(name)] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals.vectors[nameID] = value; }
        public static Vector4 GetGlobalVector(string name) { return PropertyStore.Get(s_Globals.vectors, PropertyToID(name)); }
        public static void SetGlobalTexture(string name, Texture value) { s_Globals.textures[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { s_Globals.textures[nameID] = value; }
        public static Texture GetGlobalTexture(string name) { return PropertyStore.Get(s_Globals.textures, PropertyToID(name)); }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_Globals.matrices[PropertyToID(name)] = value; }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { s_Globals.matrices[nameID] = value; }
        public static Matrix4x4 GetGlobalMatrix(string name) { return PropertyStore.Get(s_Globals.matrices, PropertyToID(name)); }
        public static void SetGlobalFloatArray(string name, float[] values) { s_Globals.floatArrays[PropertyToID(name)] = (float[])values.Clone(); }
        public static void SetGlobalVectorArray(string name, Vector4[] values) { s_Globals.vectorArrays[PropertyToID(name)] = (Vector4[])values.Clone(); }
        public static void SetGlobalMatrixArray(string name, Matrix4x4[] values) { s_Globals.matrixArrays[PropertyToID(name)] = (Matrix4x4[])values.Clone(); }
        public static void SetGlobalBuffer(string name, ComputeBuffer value) { s_Globals.buffers[PropertyToID(name)] = value; }
        /// <summary>
        /// Does nothing here, unlike Unity, which prepares the shader variants in advance.
        /// </summary>
        public static void WarmupAllShaders() { }
    }

    /// <summary>Per-renderer property overrides, kept like a material's.</summary>
    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyStore m_Props = new PropertyStore();

        public bool isEmpty { get { return m_Props.IsEmpty; } }
        public void Clear() { m_Props.Clear(); }

        public void SetFloat(string name, float value) { m_Props.floats[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_Props.floats[nameID] = value; }
        public float GetFloat(string name) { return PropertyStore.Get(m_Props.floats, Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return PropertyStore.Get(m_Props.floats, nameID); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetColor(string name, Color value) { SetVector(name, new Vector4(value.r, value.g, value.b, value.a)); }
        public void SetColor(int nameID, Color value) { SetVector(nameID, new Vector4(value.r, value.g, value.b, value.a)); }
        public Color GetColor(string name) { Vector4 v = GetVector(name); return new Color(v.x, v.y, v.z, v.w); }
        public void SetVector(string name, Vector4 value) { m_Props.vectors[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { m_Props.vectors[nameID] = value; }
        public Vector4 GetVector(string name) { return PropertyStore.Get(m_Props.vectors, Shader.PropertyToID(name)); }
        public void SetTexture(string name, Texture value) { m_Props.textures[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_Props.textures[nameID] = value; }
        public Texture GetTexture(string name) { return PropertyStore.Get(m_Props.textures, Shader.PropertyToID(name)); }
        public void SetMatrix(string name, Matrix4x4 value) { m_Props.matrices[Shader.PropertyToID(name)] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_Props.matrices[nameID] = value; }
        public Matrix4x4 GetMatrix(string name) { return PropertyStore.Get(m_Props.matrices, Shader.PropertyToID(name)); }
        public void SetFloatArray(string name, float[] values) { m_Props.floatArrays[Shader.PropertyToID(name)] = (float[])values.Clone(); }
        public void SetVectorArray(string name, Vector4[] values) { m_Props.vectorArrays[Shader.PropertyToID(name)] = (Vector4[])values.Clone(); }
        public void SetVectorArray(string name, List<Vector4> values) { m_Props.vectorArrays[Shader.PropertyToID(name)] = values.ToArray(); }
        public void SetMatrixArray(string name, Matrix4x4[] values) { m_Props.matrixArrays[Shader.PropertyToID(name)] = (Matrix4x4[])values.Clone(); }
        public void SetBuffer(string name, ComputeBuffer value) { m_Props.buffers[Shader.PropertyToID(name)] = value; }
        public void SetBuffer(int nameID, ComputeBuffer value) { m_Props.buffers[nameID] = value; }
    }
}
