/*
 * Parses the factory's JSON settings once, when Instance is first read, into properties that stay
 * fixed afterwards.
 */
using UnityEngine;
using LitJson;
using ICSharpCode.SharpZipLib.Zip;
using TerrainCommon;

namespace TerrainFactoryPlugin
{
	internal class FactoryConfig
	{
		private static FactoryConfig instance;
		internal static FactoryConfig Instance 
		{
			get
			{
				// Built lazily, so the file is read only when a setting is first needed.
				if(instance == null)
				{
					instance = new FactoryConfig();
				}
				return instance;
			}
		}
		
		public bool	UseLocalTextures	{ get; private set; }
		public float BlendMaterialThresholdSurface { get; private set; }
		public float BlendMaterialThresholdSideface { get; private set; }
		
		private FactoryConfig()
		{
			// The whole text is parsed into a LitJson tree before any key is read.
			JsonData	configData	= JsonMapper.ToObject(WWWUtils.LoadStreamingTextSync(FactoryConstants.FACTORY_CONFIG_FILE, null));
			
			UseLocalTextures	= configData["UseLocalTextures"].AsBool;
			// Both thresholds sit under one nested "BlendMaterialThreshold" object.
			BlendMaterialThresholdSurface = configData["BlendMaterialThreshold"]["Surface"].AsFloat;
			BlendMaterialThresholdSideface = configData["BlendMaterialThreshold"]["Sideface"].AsFloat;
		}
	}
}
