/*
 * Static helpers for local resource folders. They parse a folder name into a resource name and tag
 * text, find a logo image inside a folder, map a target platform to its asset bundle path, and
 * split tag text into labels. Nothing is cached, so each call reads the name or the file system
 * again.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine;
using LitJson;

namespace VoxelTerrainCore
{
    public class LocalResFolderStandard
    {
        /// <summary>
        /// Values start at 1; GetLocalResPath maps each value to a bundle folder name.
        /// </summary>
        public enum ResPlatform
        {
            PC = 1,
            ANDROID = 2,
            IOS = 3,
            WEB = 4,
            PSVR = 5,
            CROSS = 6,

        }

        /// <summary>
        /// 解析文件夹名称分析出 真实名称，标签
        /// </summary>
        /// <param name="floderName"></param>
        public static bool AnalysisFloderAndGetResDetail(string floderName, ref string resName, ref string tags)
        {
            bool flagRet = false;
            
            // The name must hold an empty bracket pair, two bracket pairs whose contents are
            // captured, and a closing empty pair. For example, "【】【Tree】【forest river】【】" gives
            // resName "Tree" and tags "forest river".
            Regex regex1 = new Regex(@"【】【(.*)】【(.*)】【】");
            Match m1 = regex1.Match(floderName);
            // The regex always has three groups, the whole match plus two captures, so this check
            // comes down to whether it matched; on failure resName and tags keep their incoming
            // values.
            if (!m1.Success || m1.Groups.Count != 3)
            {
                return false;
            }
            resName = m1.Groups[1].ToString();
            tags = m1.Groups[2].ToString();
            flagRet = true;
            
            return flagRet;
        }

        /// <summary>
        /// 获取资源文件夹的Logo路径
        /// </summary>
        /// <param name="resFolder"></param>
        /// <returns></returns>
        public static string GetLogoPath(string resFolder)
        {
            string logoPath = null;
             //查询jpg或者png文件
            if (Directory.Exists(resFolder))
            {
                string[] files = Directory.GetFiles(resFolder);
                foreach (string file in files)
                {
                    // ToLower makes the extension check ignore case, and the first match is taken
                    // in the order that Directory.GetFiles returns the files.
                    if (file.ToLower().EndsWith(".jpg") || file.ToLower().EndsWith(".png"))
                    {
                        logoPath = file.Replace("\\", "/");
                        return logoPath;
                    }
                }
                
            }
            
            // Null when the folder does not exist or holds no jpg or png file.
            return logoPath;
        }
        /// <summary>
        /// 通过资源文件获取Logo路径
        /// </summary>
        /// <param name="resFolder">资源文件路径</param>
        /// <param name="resName">资源文件名</param>
        /// <returns></returns>
        public static string GetLogoPathByName(string resFolder,string resName)
        {
            // Tries .png, then .PNG, then .jpg under the exact resName, and returns an empty
            // string rather than null when none of them exists.
            string path = resFolder + "/" + resName + ".png";
            if (File.Exists(path))
            {
                return path;
            }
            path = resFolder + "/" + resName + ".PNG";
            if (File.Exists(path))
            {
                return path;
            }
            path = resFolder + "/" + resName + ".jpg";
            if (File.Exists(path))
            {
                return path;
            }
            return "";
        }

        public static string GetLocalResPath(string resFolder, ResPlatform platform)
        {
            string path=null;

            // Enum values not listed here fall through every branch and leave path null.
            if (platform == ResPlatform.ANDROID)
            {
                path = TextureManager.GetLocalTextureAssetBundlePath(resFolder, "android");
            }
            else if (platform == ResPlatform.CROSS)
            {
                path = TextureManager.GetLocalTextureAssetBundlePath(resFolder, "UnityPackage");
            }
            else if (platform == ResPlatform.IOS)
            {
                path = TextureManager.GetLocalTextureAssetBundlePath(resFolder, "IOS");
            }
            else if (platform == ResPlatform.PC)
            {
                path = TextureManager.GetLocalTextureAssetBundlePath(resFolder, "windows");
            }
            else if (platform == ResPlatform.WEB)
            {
                path = TextureManager.GetLocalTextureAssetBundlePath(resFolder, "web");
            }
            else if (platform == ResPlatform.PSVR)
            {
                path = TextureManager.GetLocalTextureAssetBundlePath(resFolder, "PS4");
            }

            return path;
        }

        /// <summary>
        /// 分割TAG文本 空格、中文顿号
        /// </summary>
        /// <param name="strTagLabel"></param>
        /// <returns></returns>
        public static List<string> SplitTagLabel(string strTagLabel)
        {
            // Splits on spaces, skips empty pieces, then splits each piece on 、. For example,
            // "red、blue  green" yields red, blue and green, and the empty piece from the double
            // space is dropped. A null input throws when Split is called.
            List<string> tags = new List<string>();
            string[] parts = strTagLabel.Split(' ');
            foreach (string part in parts)
            {
                string label = part.Replace(" ", "");
                if (label != "")
                {
                    foreach (string tag in label.Split('、'))
                    {
                        if (tag != "")
                        {
                            tags.Add(tag);
                        }
                    }
                }
            }
            return tags;
        }
    }
}
