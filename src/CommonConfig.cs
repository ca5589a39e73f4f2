/*
 * Builds one shared settings object on first use, whose constructor reads a bundled JSON file once
 * and sets two show flags, each left false when the file or its key is absent.
 */
using System.IO;
using UnityEngine;
using LitJson;

namespace VoxelTerrainCore
{
    public class CommonConfig
    {
        private static CommonConfig instance;

        public static CommonConfig Instance
        {
            get
            {
                // The first read runs the constructor and the file read; later reads return the
                // cached object, so file changes made after that are not picked up.
                if (instance == null)
                {
                    instance = new CommonConfig();
                }
                return instance;
            }
        }

        public bool BShowUpLoadNDRPublic { get; private set; }

        public bool BIsShowNDLogin { get; private set; }

        private CommonConfig()
        {
            string path = Application.streamingAssetsPath + "/Config/TerrainCommonConfig.json";
            // With no file, both flags keep their default false.
            if (File.Exists(path))
            {
                JsonData dataJson = JsonUtils.ReadFromFile(path);
                // Each key is checked on its own, so a file holding only one key sets just that
                // flag.
                if (!dataJson.IsEmpty() && dataJson.ContainsKey("IsShowUpLoadNDRPublic"))
                {
                    BShowUpLoadNDRPublic = dataJson["IsShowUpLoadNDRPublic"].AsBool;
                }
                if (!dataJson.IsEmpty() && dataJson.ContainsKey("IsShowNDLogin"))
                {
                    BIsShowNDLogin = dataJson["IsShowNDLogin"].AsBool;
                }
            }
        }
    }
}
