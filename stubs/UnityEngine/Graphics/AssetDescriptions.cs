// Stand-in for Unity's asset import: assets are plain description files (prefab/material/shader/mesh JSON, PNG/JPG) read from a folder or a zip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>A place assets are read from (Assets/Resources, or an asset bundle's zip); loaded assets are kept per entry.</summary>
    internal abstract class AssetSource
    {
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The entry's exact name if it exists (case-insensitive match), else null.</summary>
        internal abstract string FindEntry(string relPath);

        internal abstract byte[] Read(string entry);

        /// <summary>All entries, as relative paths with '/' separators.</summary>
        internal abstract IEnumerable<string> Entries(string folder);

        internal IEnumerable<Object> LoadedAssets { get { return m_Loaded.Values; } }

        internal Object LoadEntry(string entry)
        {
            Object o;
            lock (m_Loaded)
            {
                if (m_Loaded.TryGetValue(entry, out o) && o != null)
                    return o;
            }
            o = AssetDescriptions.Read(this, entry);
            if (o != null)
                lock (m_Loaded)
                    m_Loaded[entry] = o;
            return o;
        }

        internal void ForgetLoaded(bool destroy)
        {
            lock (m_Loaded)
            {
                if (destroy)
                    foreach (Object o in m_Loaded.Values)
                        if (o != null)
                            Object.DestroyImmediate(o, true);
                m_Loaded.Clear();
            }
        }
    }

    internal sealed class FolderSource : AssetSource
    {
        readonly Func<string> m_Root;

        internal FolderSource(Func<string> root) { m_Root = root; }

        internal string Root { get { return m_Root(); } }

        internal override string FindEntry(string relPath)
        {
            string root = Root;
            relPath = relPath.Replace('\\', '/').TrimStart('/');
            if (File.Exists(Path.Combine(root, relPath)))
                return relPath;
            // Unity's resource paths are not case-sensitive.
            string dir = root;
            string[] parts = relPath.Split('/');
            var found = new List<string>();
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(dir))
                    return null;
                bool last = i == parts.Length - 1;
                string match = null;
                foreach (string p in last ? Directory.GetFiles(dir) : Directory.GetDirectories(dir))
                {
                    string n = Path.GetFileName(p);
                    if (string.Equals(n, parts[i], StringComparison.OrdinalIgnoreCase))
                    {
                        match = n;
                        break;
                    }
                }
                if (match == null)
                    return null;
                found.Add(match);
                dir = Path.Combine(dir, match);
            }
            return string.Join("/", found);
        }

        internal override byte[] Read(string entry) { return File.ReadAllBytes(Path.Combine(Root, entry)); }

        internal override IEnumerable<string> Entries(string folder)
        {
            string root = Root;
            string dir = string.IsNullOrEmpty(folder) ? root : Path.Combine(root, folder);
            if (!Directory.Exists(dir))
                yield break;
            var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string f in files)
                yield return Path.GetRelativePath(root, f).Replace('\\', '/');
        }
    }

    internal sealed class ZipSource : AssetSource
    {
        readonly Dictionary<string, byte[]> m_Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> m_Order = new List<string>();

        internal ZipSource(byte[] zip)
        {
            using (var archive = new System.IO.Compression.ZipArchive(new MemoryStream(zip), System.IO.Compression.ZipArchiveMode.Read))
            {
                foreach (var e in archive.Entries)
                {
                    if (e.FullName.EndsWith("/"))
                        continue;
                    using (Stream s = e.Open())
                    using (var ms = new MemoryStream())
                    {
                        s.CopyTo(ms);
                        string name = e.FullName.Replace('\\', '/');
                        if (!m_Files.ContainsKey(name))
                            m_Order.Add(name);
                        m_Files[name] = ms.ToArray();
                    }
                }
            }
        }

        internal override string FindEntry(string relPath)
        {
            relPath = relPath.Replace('\\', '/').TrimStart('/');
            foreach (string n in m_Order)
                if (string.Equals(n, relPath, StringComparison.OrdinalIgnoreCase))
                    return n;
            return null;
        }

        internal override byte[] Read(string entry) { return m_Files[entry]; }

        internal override IEnumerable<string> Entries(string folder)
        {
            string prefix = string.IsNullOrEmpty(folder) ? "" : folder.TrimEnd('/') + "/";
            foreach (string n in m_Order)
                if (n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    yield return n;
        }
    }

    /// <summary>Reads the description files. Kinds by suffix: .prefab.json (GameObject), .mat.json (Material),
    /// .shader.json (Shader), .compute.json (ComputeShader), .mesh.json (Mesh), .png/.jpg/.jpeg (Texture2D).</summary>
    internal static class AssetDescriptions
    {
        internal static readonly string[] Suffixes = { ".prefab.json", ".mat.json", ".png", ".jpg", ".jpeg", ".shader.json", ".compute.json", ".mesh.json" };

        internal static Type TypeOfSuffix(string suffix)
        {
            switch (suffix)
            {
                case ".prefab.json": return typeof(GameObject);
                case ".mat.json": return typeof(Material);
                case ".shader.json": return typeof(Shader);
                case ".compute.json": return typeof(ComputeShader);
                case ".mesh.json": return typeof(Mesh);
                default: return typeof(Texture2D);
            }
        }

        /// <summary>The kind suffix of an entry, or null if it is not an asset.</summary>
        internal static string SuffixOf(string entry)
        {
            foreach (string s in Suffixes)
                if (entry.EndsWith(s, StringComparison.OrdinalIgnoreCase))
                    return s;
            return null;
        }

        /// <summary>The asset name: the file name without its kind suffix.</summary>
        internal static string NameOf(string entry)
        {
            string file = entry.Substring(entry.LastIndexOf('/') + 1);
            string suffix = SuffixOf(file);
            return suffix == null ? file : file.Substring(0, file.Length - suffix.Length);
        }

        /// <summary>True if an asset of the given kind can be handed out as the requested type (a prefab also as one of its components).</summary>
        internal static bool Fits(Type produced, Type requested)
        {
            return requested == null || requested.IsAssignableFrom(produced)
                || (produced == typeof(GameObject) && typeof(Component).IsAssignableFrom(requested));
        }

        /// <summary>The asset as the requested type: a prefab's component when a component type is asked for.</summary>
        internal static Object As(Object asset, Type requested)
        {
            if (asset == null || requested == null || requested.IsInstanceOfType(asset))
                return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(requested))
                return go.GetComponent(requested);
            return null;
        }

        /// <summary>Finds path + a kind suffix in the source, for the first kind that fits the type, and loads it.</summary>
        internal static Object Load(AssetSource source, string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            foreach (string suffix in Suffixes)
            {
                if (!Fits(TypeOfSuffix(suffix), type))
                    continue;
                string entry = source.FindEntry(path + suffix);
                if (entry != null)
                {
                    Object o = As(source.LoadEntry(entry), type);
                    if (o != null)
                        return o;
                }
            }
            return null;
        }

        internal static Object Read(AssetSource source, string entry)
        {
            string suffix = SuffixOf(entry);
            if (suffix == null)
                return null;
            string name = NameOf(entry);
            byte[] data = source.Read(entry);
            try
            {
                switch (suffix)
                {
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                        {
                            var tex = new Texture2D(2, 2);
                            if (!tex.LoadImage(data))
                            {
                                Debug.LogError("Could not decode image " + entry);
                                return null;
                            }
                            tex.name = name;
                            return tex;
                        }
                }
                using (JsonDocument doc = JsonDocument.Parse(data, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                {
                    JsonElement root = doc.RootElement;
                    switch (suffix)
                    {
                        case ".prefab.json": return ReadPrefab(source, root, name, null);
                        case ".mat.json": return ReadMaterial(source, root, name);
                        case ".shader.json": return ReadShader(root, name);
                        case ".compute.json": return new ComputeShader { name = Str(root, "name") ?? name };
                        case ".mesh.json": return ReadMesh(root, name);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Could not read asset " + entry + ": " + e.GetType().Name + ": " + e.Message);
            }
            return null;
        }

        static string Str(JsonElement e, string key)
        {
            JsonElement v;
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }

        static bool TryGet(JsonElement e, string key, JsonValueKind kind, out JsonElement v)
        {
            v = default(JsonElement);
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out v) && v.ValueKind == kind;
        }

        static float[] Floats(JsonElement a)
        {
            var r = new float[a.GetArrayLength()];
            int i = 0;
            foreach (JsonElement x in a.EnumerateArray())
                r[i++] = x.GetSingle();
            return r;
        }

        // ---- shader, material, mesh ----

        static Shader ReadShader(JsonElement root, string fileName)
        {
            Shader s = Shader.Find(Str(root, "name") ?? fileName);
            JsonElement v;
            if (TryGet(root, "renderQueue", JsonValueKind.Number, out v))
                s.renderQueue = v.GetInt32();
            if (TryGet(root, "properties", JsonValueKind.Array, out v))
                foreach (JsonElement p in v.EnumerateArray())
                    s.AddProperty(p.GetString());
            return s;
        }

        static Material ReadMaterial(AssetSource source, JsonElement root, string fileName)
        {
            var m = new Material(Shader.Find(Str(root, "shader") ?? "Standard"));
            m.name = Str(root, "name") ?? fileName;
            JsonElement v;
            if (TryGet(root, "floats", JsonValueKind.Object, out v))
                foreach (JsonProperty p in v.EnumerateObject())
                    m.SetFloat(p.Name, p.Value.GetSingle());
            if (TryGet(root, "ints", JsonValueKind.Object, out v))
                foreach (JsonProperty p in v.EnumerateObject())
                    m.SetInt(p.Name, p.Value.GetInt32());
            if (TryGet(root, "colors", JsonValueKind.Object, out v))
                foreach (JsonProperty p in v.EnumerateObject())
                    m.SetColor(p.Name, (Color)ConvertValue(source, p.Value, typeof(Color)));
            if (TryGet(root, "vectors", JsonValueKind.Object, out v))
                foreach (JsonProperty p in v.EnumerateObject())
                    m.SetVector(p.Name, (Vector4)ConvertValue(source, p.Value, typeof(Vector4)));
            if (TryGet(root, "textures", JsonValueKind.Object, out v))
                foreach (JsonProperty p in v.EnumerateObject())
                    m.SetTexture(p.Name, p.Value.ValueKind == JsonValueKind.String
                        ? (Texture)LoadReference(source, p.Value.GetString(), typeof(Texture))
                        : (Texture)ConvertValue(source, p.Value, typeof(Texture)));
            if (TryGet(root, "textureScales", JsonValueKind.Object, out v))
                foreach (JsonProperty p in v.EnumerateObject())
                    m.SetTextureScale(p.Name, (Vector2)ConvertValue(source, p.Value, typeof(Vector2)));
            if (TryGet(root, "textureOffsets", JsonValueKind.Object, out v))
                foreach (JsonProperty p in v.EnumerateObject())
                    m.SetTextureOffset(p.Name, (Vector2)ConvertValue(source, p.Value, typeof(Vector2)));
            if (TryGet(root, "keywords", JsonValueKind.Array, out v))
                foreach (JsonElement k in v.EnumerateArray())
                    m.EnableKeyword(k.GetString());
            if (TryGet(root, "renderQueue", JsonValueKind.Number, out v))
                m.renderQueue = v.GetInt32();
            return m;
        }

        static Mesh ReadMesh(JsonElement root, string fileName)
        {
            var mesh = new Mesh();
            mesh.name = Str(root, "name") ?? fileName;
            JsonElement v;
            if (TryGet(root, "vertices", JsonValueKind.Array, out v))
                mesh.vertices = ReadArray<Vector3>(v);
            if (TryGet(root, "normals", JsonValueKind.Array, out v))
                mesh.normals = ReadArray<Vector3>(v);
            if (TryGet(root, "tangents", JsonValueKind.Array, out v))
                mesh.tangents = ReadArray<Vector4>(v);
            if (TryGet(root, "uv", JsonValueKind.Array, out v))
                mesh.uv = ReadArray<Vector2>(v);
            if (TryGet(root, "uv2", JsonValueKind.Array, out v))
                mesh.uv2 = ReadArray<Vector2>(v);
            if (TryGet(root, "colors", JsonValueKind.Array, out v))
                mesh.colors = ReadArray<Color>(v);
            if (TryGet(root, "submeshes", JsonValueKind.Array, out v))
            {
                mesh.subMeshCount = v.GetArrayLength();
                int i = 0;
                foreach (JsonElement s in v.EnumerateArray())
                    mesh.SetTriangles(ReadArray<int>(s), i++);
            }
            else if (TryGet(root, "triangles", JsonValueKind.Array, out v))
                mesh.triangles = ReadArray<int>(v);
            if (mesh.normals.Length == 0)
                mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        static T[] ReadArray<T>(JsonElement a)
        {
            return (T[])ConvertValue(null, a, typeof(T[]));
        }

        // ---- prefabs ----

        /// <summary>Builds a prefab asset: GameObjects that are assets (outside the scene, no Awake), with their
        /// components' fields set from the description.</summary>
        static GameObject ReadPrefab(AssetSource source, JsonElement e, string fileName, Transform parent)
        {
            GameObject go = GameObject.CreateAsset(Str(e, "name") ?? fileName);
            JsonElement v;
            if (TryGet(e, "layer", JsonValueKind.Number, out v))
                go.layer = v.GetInt32();
            string tag = Str(e, "tag");
            if (!string.IsNullOrEmpty(tag))
                go.tag = tag;
            if (e.TryGetProperty("active", out v) && (v.ValueKind == JsonValueKind.False || v.ValueKind == JsonValueKind.True))
                go.m_ActiveSelf = v.GetBoolean();
            if (parent != null)
                go.transform.SetParent(parent, false);
            Transform t = go.transform;
            if (TryGet(e, "position", JsonValueKind.Array, out v))
                t.localPosition = (Vector3)ConvertValue(source, v, typeof(Vector3));
            if (TryGet(e, "rotation", JsonValueKind.Array, out v))
                t.localRotation = (Quaternion)ConvertValue(source, v, typeof(Quaternion));
            if (TryGet(e, "scale", JsonValueKind.Array, out v))
                t.localScale = (Vector3)ConvertValue(source, v, typeof(Vector3));
            if (TryGet(e, "components", JsonValueKind.Array, out v))
            {
                foreach (JsonElement c in v.EnumerateArray())
                {
                    string typeName = Str(c, "type");
                    Type type = FindType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogWarning("The referenced script (" + typeName + ") on prefab " + go.name + " is missing!");
                        continue;
                    }
                    Component comp = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                    if (comp == null)
                        continue;
                    JsonElement fields;
                    if (TryGet(c, "fields", JsonValueKind.Object, out fields))
                        SetMembers(source, comp, fields);
                    if (TryGet(c, "enabled", JsonValueKind.False, out fields) && comp is Behaviour b)
                        b.m_Enabled = false;
                }
            }
            if (TryGet(e, "children", JsonValueKind.Array, out v))
                foreach (JsonElement child in v.EnumerateArray())
                    ReadPrefab(source, child, "GameObject", go.transform);
            return go;
        }

        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        /// <summary>A type by full name, from any loaded assembly.</summary>
        internal static Type FindType(string fullName)
        {
            // Component types are found by full name, taking the first match over the loaded
            // assemblies; Unity prefabs name their scripts by asset GUID instead.
            if (string.IsNullOrEmpty(fullName))
                return null;
            lock (s_Types)
            {
                Type t;
                if (s_Types.TryGetValue(fullName, out t))
                    return t;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    t = a.GetType(fullName, false);
                    if (t != null)
                        break;
                }
                if (t != null)
                    s_Types[fullName] = t;
                return t;
            }
        }

        const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Sets fields (any visibility, own or inherited) or settable properties by name.</summary>
        static void SetMembers(AssetSource source, object target, JsonElement fields)
        {
            // Any field of any visibility, unless readonly, and any settable property can be set
            // here; Unity serialization restores only public or [SerializeField] fields and never
            // properties.
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                bool done = false;
                for (Type t = target.GetType(); t != null && !done; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(p.Name, MemberFlags);
                    if (f != null && !f.IsInitOnly)
                    {
                        f.SetValue(target, ConvertValue(source, p.Value, f.FieldType));
                        done = true;
                        break;
                    }
                    PropertyInfo prop = t.GetProperty(p.Name, MemberFlags);
                    if (prop != null && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                    {
                        prop.SetValue(target, ConvertValue(source, p.Value, prop.PropertyType));
                        done = true;
                    }
                }
                if (!done)
                    Debug.LogWarning("No field or property '" + p.Name + "' on " + target.GetType().FullName + " (asset description).");
            }
        }

        /// <summary>A reference written as {"asset":"Resources/path"} (from Resources) or {"asset":"path"} (the same source first).</summary>
        internal static Object LoadReference(AssetSource source, string path, Type type)
        {
            Object o = null;
            if (path.StartsWith("Resources/", StringComparison.OrdinalIgnoreCase))
                o = Resources.Load(path.Substring("Resources/".Length), type);
            else
            {
                if (source != null)
                    o = Load(source, path, type);
                if (o == null)
                    o = Resources.Load(path, type);
            }
            if (o == null)
                Debug.LogWarning("Asset " + path + " (" + type.Name + ") referenced by a description was not found.");
            return o;
        }

        /// <summary>Converts a JSON value to a field's type: numbers, strings, bools, enums (by name or number),
        /// vectors/quaternions/colours as arrays, asset references, arrays and lists, and serializable classes/structs as objects.</summary>
        internal static object ConvertValue(AssetSource source, JsonElement v, Type type)
        {
            if (v.ValueKind == JsonValueKind.Null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string))
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type == typeof(bool))
                return v.ValueKind == JsonValueKind.Number ? v.GetDouble() != 0 : v.GetBoolean();
            if (type.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                    return Convert.ChangeType(v.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
                if (type == typeof(char))
                    return v.GetString()[0];
                return Convert.ChangeType(v.GetInt64(), type, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (v.ValueKind == JsonValueKind.Array && type.IsValueType)
            {
                float[] a = Floats(v);
                float At(int i) { return i < a.Length ? a[i] : 0f; }
                if (type == typeof(Vector2)) return new Vector2(At(0), At(1));
                if (type == typeof(Vector3)) return new Vector3(At(0), At(1), At(2));
                if (type == typeof(Vector4)) return new Vector4(At(0), At(1), At(2), At(3));
                if (type == typeof(Quaternion)) return a.Length == 3 ? Quaternion.Euler(a[0], a[1], a[2]) : new Quaternion(At(0), At(1), At(2), a.Length > 3 ? a[3] : 1f);
                if (type == typeof(Color)) return new Color(At(0), At(1), At(2), a.Length > 3 ? a[3] : 1f);
                if (type == typeof(Color32)) return new Color32((byte)At(0), (byte)At(1), (byte)At(2), a.Length > 3 ? (byte)a[3] : (byte)255);
                if (type == typeof(Rect)) return new Rect(At(0), At(1), At(2), At(3));
                if (type == typeof(Bounds)) return new Bounds(new Vector3(At(0), At(1), At(2)), new Vector3(At(3), At(4), At(5)));
                // Another struct: its instance fields in declaration order.
                object boxed = Activator.CreateInstance(type);
                FieldInfo[] fs = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                int n = 0;
                foreach (JsonElement x in v.EnumerateArray())
                {
                    if (n >= fs.Length)
                        break;
                    fs[n].SetValue(boxed, ConvertValue(source, x, fs[n].FieldType));
                    n++;
                }
                return boxed;
            }
            if (type.IsArray && v.ValueKind == JsonValueKind.Array)
            {
                Type et = type.GetElementType();
                Array arr = Array.CreateInstance(et, v.GetArrayLength());
                int i = 0;
                foreach (JsonElement x in v.EnumerateArray())
                    arr.SetValue(ConvertValue(source, x, et), i++);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && v.ValueKind == JsonValueKind.Array)
            {
                Type et = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement x in v.EnumerateArray())
                    list.Add(ConvertValue(source, x, et));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                string path = Str(v, "asset");
                if (path == null)
                    throw new FormatException("A reference to a " + type.Name + " must be written {\"asset\":\"Resources/path\"}.");
                return LoadReference(source, path, type);
            }
            if (v.ValueKind == JsonValueKind.Object)
            {
                object obj = Activator.CreateInstance(type, true);
                SetMembers(source, obj, v);
                return obj;
            }
            throw new FormatException("Cannot convert JSON " + v.ValueKind + " to " + type.FullName + ".");
        }
    }
}
