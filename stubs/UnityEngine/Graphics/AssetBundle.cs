// Stand-in for UnityEngine.AssetBundle and its requests: a bundle is a zip of asset description files (see AssetDescriptions).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_Bundle;

        public AssetBundle assetBundle { get { return m_Bundle; } }

        /// <summary>
        /// The request is already complete when it is returned, because the load ran synchronously;
        /// in Unity an async load usually finishes in a later frame.
        /// </summary>
        internal static AssetBundleCreateRequest Done(AssetBundle bundle)
        {
            var r = new AssetBundleCreateRequest { m_Bundle = bundle };
            r.Complete();
            return r;
        }
    }

    public class AssetBundleRequest : ResourceRequest
    {
        Object[] m_All = new Object[0];

        public Object[] allAssets { get { return m_All; } }

        internal static AssetBundleRequest Done(Object[] all)
        {
            var r = new AssetBundleRequest { m_All = all };
            r.Finish(all.Length > 0 ? all[0] : null);
            return r;
        }
    }

    public sealed class AssetBundle : Object
    {
        // Unity refuses to load a bundle whose content is already loaded; keyed here by the zip's hash.
        static readonly Dictionary<string, AssetBundle> s_Loaded = new Dictionary<string, AssetBundle>();

        ZipSource m_Source;
        string m_Key;

        AssetBundle() { }

        /// <summary>
        /// This is always false in this stub, unlike Unity, which returns true for a bundle built
        /// from scenes.
        /// </summary>
        public bool isStreamedSceneAssetBundle { get { return false; } }

        static AssetBundle Open(byte[] data, string what)
        {
            string key = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(data));
            lock (s_Loaded)
            {
                AssetBundle existing;
                if (s_Loaded.TryGetValue(key, out existing))
                {
                    Debug.LogError("The AssetBundle '" + what + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
            }
            ZipSource source;
            try
            {
                source = new ZipSource(data);
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle '" + what + "'.");
                return null;
            }
            var bundle = new AssetBundle { m_Source = source, m_Key = key };
            bundle.name = Path.GetFileName(what);
            lock (s_Loaded)
                s_Loaded[key] = bundle;
            return bundle;
        }

        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }

        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0); }

        /// <summary>
        /// The crc argument is ignored here; Unity, given a nonzero crc, checks the bundle against
        /// it and refuses to load it on a mismatch.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            byte[] data = File.ReadAllBytes(path);
            if (offset > 0)
                data = data.AsSpan((int)offset).ToArray();
            return Open(data, path);
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return AssetBundleCreateRequest.Done(LoadFromFile(path)); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return AssetBundleCreateRequest.Done(LoadFromFile(path, crc)); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset) { return AssetBundleCreateRequest.Done(LoadFromFile(path, crc, offset)); }

        public static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, 0); }

        /// <summary>
        /// As with LoadFromFile, a nonzero crc is not checked here, unlike in Unity.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (binary == null)
                throw new ArgumentNullException("binary");
            return Open(binary, "memory");
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return AssetBundleCreateRequest.Done(LoadFromMemory(binary)); }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) { return AssetBundleCreateRequest.Done(LoadFromMemory(binary, crc)); }

        public static AssetBundle LoadFromStream(Stream stream) { return LoadFromStream(stream, 0, 0); }

        public static AssetBundle LoadFromStream(Stream stream, uint crc) { return LoadFromStream(stream, crc, 0); }

        /// <summary>
        /// Both crc and managedReadBufferSize are ignored, and the whole stream is copied up front;
        /// Unity instead reads the stream as it needs data and checks a nonzero crc.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream, uint crc, uint managedReadBufferSize)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return Open(ms.ToArray(), stream is FileStream fs ? fs.Name : "stream");
            }
        }

        public static AssetBundleCreateRequest LoadFromStreamAsync(Stream stream) { return AssetBundleCreateRequest.Done(LoadFromStream(stream)); }

        public static AssetBundleCreateRequest LoadFromStreamAsync(Stream stream, uint crc) { return AssetBundleCreateRequest.Done(LoadFromStream(stream, crc)); }

        public static AssetBundleCreateRequest LoadFromStreamAsync(Stream stream, uint crc, uint managedReadBufferSize) { return AssetBundleCreateRequest.Done(LoadFromStream(stream, crc, managedReadBufferSize)); }

        public static AssetBundle[] GetAllLoadedAssetBundles()
        {
            lock (s_Loaded)
                return new List<AssetBundle>(s_Loaded.Values).ToArray();
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle b in GetAllLoadedAssetBundles())
                b.Unload(unloadAllObjects);
        }

        void CheckLoaded()
        {
            if (m_Source == null)
                throw new InvalidOperationException("This AssetBundle has been unloaded.");
        }

        // ---- names ----

        /// <summary>Entries that are assets, in the zip's order.</summary>
        IEnumerable<string> AssetEntries()
        {
            foreach (string e in m_Source.Entries(null))
                if (AssetDescriptions.SuffixOf(e) != null)
                    yield return e;
        }

        /// <summary>Lower-case paths as Unity lists them: "dir/name.prefab", "dir/name.mat", "dir/name.png", ...</summary>
        static string AssetName(string entry)
        {
            // These names have no "assets/" prefix, unlike Unity's, because they are paths inside
            // the zip with only a trailing ".json" removed.
            string n = entry.ToLowerInvariant();
            return n.EndsWith(".json") ? n.Substring(0, n.Length - 5) : n;
        }

        public string[] GetAllAssetNames()
        {
            CheckLoaded();
            var names = new List<string>();
            foreach (string e in AssetEntries())
                names.Add(AssetName(e));
            return names.ToArray();
        }

        /// <summary>The entry named by a full asset name, a path without extension, or a bare asset name (case-insensitive).</summary>
        string FindAsset(string name)
        {
            string n = name.Replace('\\', '/').ToLowerInvariant();
            if (n.StartsWith("assets/"))
                n = n.Substring("assets/".Length);
            foreach (string e in AssetEntries())
            {
                string full = AssetName(e);
                string noExt = e.Substring(0, e.Length - AssetDescriptions.SuffixOf(e).Length).ToLowerInvariant();
                if (n == e.ToLowerInvariant() || n == full || n == noExt || n == AssetDescriptions.NameOf(e).ToLowerInvariant()
                    || full.EndsWith("/" + n) || noExt.EndsWith("/" + n))
                    return e;
            }
            return null;
        }

        public bool Contains(string name)
        {
            CheckLoaded();
            return FindAsset(name) != null;
        }

        // ---- loading ----

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public Object LoadAsset(string name, Type type)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            CheckLoaded();
            string entry = FindAsset(name);
            if (entry == null || !AssetDescriptions.Fits(AssetDescriptions.TypeOfSuffix(AssetDescriptions.SuffixOf(entry)), type))
                return null;
            return AssetDescriptions.As(m_Source.LoadEntry(entry), type);
        }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }

        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            Object o = LoadAsset(name, type);
            return AssetBundleRequest.Done(o != null ? new[] { o } : new Object[0]);
        }

        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }

        public T[] LoadAllAssets<T>() where T : Object { return Array.ConvertAll(LoadAllAssets(typeof(T)), o => (T)o); }

        /// <summary>Every asset in the bundle that is (or, for a prefab, has) the type.</summary>
        public Object[] LoadAllAssets(Type type)
        {
            CheckLoaded();
            var result = new List<Object>();
            foreach (string e in AssetEntries())
            {
                if (!AssetDescriptions.Fits(AssetDescriptions.TypeOfSuffix(AssetDescriptions.SuffixOf(e)), type))
                    continue;
                Object o = AssetDescriptions.As(m_Source.LoadEntry(e), type);
                if (o != null)
                    result.Add(o);
            }
            return result.ToArray();
        }

        public AssetBundleRequest LoadAllAssetsAsync() { return AssetBundleRequest.Done(LoadAllAssets()); }

        public AssetBundleRequest LoadAllAssetsAsync<T>() { return AssetBundleRequest.Done(LoadAllAssets(typeof(T))); }

        public AssetBundleRequest LoadAllAssetsAsync(Type type) { return AssetBundleRequest.Done(LoadAllAssets(type)); }

        /// <summary>Frees the bundle; with true, also destroys the assets loaded from it.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_Source == null)
                return;
            m_Source.ForgetLoaded(unloadAllLoadedObjects);
            m_Source = null;
            lock (s_Loaded)
                s_Loaded.Remove(m_Key);
        }
    }
}
