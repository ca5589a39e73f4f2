/*
 * One part's resource loader (terrain, water, road or light): assets by name from Resources, or,
 * when made with a bundle path, from that part's asset bundle. The bundle is opened on the first
 * request, or at once by PreLoad, which also loads every asset up front.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TerrainCommon
{
    public class ResLoader : IResLoader
    {
        // null: read from Resources
        private readonly string _bundlePath;
        private AssetBundle _bundle;
        // 预加载的全部资源，未预加载时为null
        private Object[] _preLoaded;

        public ResLoader(string bundlePath)
        {
            _bundlePath = bundlePath;
        }

        /// <summary>
        /// 提前加载全部资源
        /// </summary>
        public void PreLoad()
        {
            if (_bundlePath == null)
            {
                _preLoaded = Resources.LoadAll("");
            }
            else if (GetBundle() != null)
            {
                _preLoaded = _bundle.LoadAllAssets();
            }
        }

        public GameObject LoadPrefab(string name)
        {
            return Load<GameObject>(name);
        }

        public Material LoadMaterial(string name)
        {
            return Load<Material>(name);
        }

        public Texture LoadTexture(string name)
        {
            return Load<Texture>(name);
        }

        public ComputeShader LoadComputeShader(string name)
        {
            return Load<ComputeShader>(name);
        }

        /// <summary>
        /// Shaders go by their own name ("Ocean Toolkit/AreaWaterShader"), not by file: the bundle's
        /// shaders first, then the shaders the player knows.
        /// </summary>
        public Shader FindShader(string name)
        {
            if (_bundlePath != null && GetBundle() != null)
            {
                Shader[] shaders = _preLoaded != null ? Array.ConvertAll(Array.FindAll(_preLoaded, o => o is Shader), o => (Shader)o) : _bundle.LoadAllAssets<Shader>();
                foreach (Shader shader in shaders)
                {
                    if (shader.name == name)
                    {
                        return shader;
                    }
                }
            }
            return Shader.Find(name);
        }

        /// <summary>
        /// 卸载资源包，已加载的资源保留
        /// </summary>
        public void Unload()
        {
            if (_bundle != null)
            {
                _bundle.Unload(false);
                _bundle = null;
            }
            _preLoaded = null;
        }

        private T Load<T>(string name) where T : Object
        {
            T asset = null;
            if (_preLoaded != null)
            {
                foreach (Object o in _preLoaded)
                {
                    if (o is T && string.Equals(o.name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        asset = (T)o;
                        break;
                    }
                }
            }
            else if (_bundlePath == null)
            {
                asset = Resources.Load<T>(name);
            }
            else if (GetBundle() != null)
            {
                asset = _bundle.LoadAsset<T>(name);
            }
            if (asset == null)
            {
                Debug.LogError("Load " + typeof(T).Name + " " + name + " is Fail from " + (_bundlePath ?? "Resources"));
            }
            return asset;
        }

        private AssetBundle GetBundle()
        {
            if (_bundle == null)
            {
                _bundle = AssetBundle.LoadFromFile(_bundlePath);
            }
            return _bundle;
        }
    }
}
