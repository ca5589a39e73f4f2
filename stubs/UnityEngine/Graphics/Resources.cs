// Stand-in for UnityEngine.Resources: loads the description files under Application.dataPath/Resources (see AssetDescriptions).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }

        /// <summary>The stand-in loads at once; the request is done when made.</summary>
        internal void Finish(Object asset)
        {
            m_Asset = asset;
            Complete();
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, FolderSource> s_Sources = new Dictionary<string, FolderSource>();

        // One source (with its loaded assets) per Resources folder, in case Application.dataPath changes.
        internal static FolderSource Source
        {
            get
            {
                string root = Path.Combine(Application.dataPath, "Resources");
                lock (s_Sources)
                {
                    FolderSource s;
                    if (!s_Sources.TryGetValue(root, out s))
                    {
                        s = new FolderSource(() => root);
                        s_Sources[root] = s;
                    }
                    return s;
                }
            }
        }

        /// <summary>The asset at Resources/path (path without extension) of the given type, or null if there is none.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            return AssetDescriptions.Load(Source, path, systemTypeInstance ?? typeof(Object));
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        /// <summary>Every asset of the type in the folder Resources/path and its subfolders.</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            FolderSource source = Source;
            var result = new List<Object>();
            foreach (string entry in source.Entries(path))
            {
                string suffix = AssetDescriptions.SuffixOf(entry);
                if (suffix == null || !AssetDescriptions.Fits(AssetDescriptions.TypeOfSuffix(suffix), systemTypeInstance))
                    continue;
                Object o = AssetDescriptions.As(source.LoadEntry(entry), systemTypeInstance);
                if (o != null)
                    result.Add(o);
            }
            return result.ToArray();
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest();
            request.Finish(Load(path, type));
            return request;
        }

        /// <summary>Loaded assets stay loaded (the stand-in can't tell which are unused); the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload) { }
    }
}
