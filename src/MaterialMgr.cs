/*
 * Keeps the terrain's texture slot table and its blend and repeat texture records, and turns
 * texture IDs into slots in one shared MatInfo whose ground materials are updated as textures
 * finish loading. Callers create the singleton with CreateInstance and then call InitMatInfo,
 * which installs the default normal map on the material templates and builds the
 * ChunkRenderObjectMaterialSet. The host must assign the ID callbacks first, because they are
 * invoked directly. Applying an ID appends a TextureInfo with a placeholder diffuse, takes its
 * slot from MatInfo.NextTextureIndex, and fires loadTextureEvent, whose completion pushes the
 * loaded texture into the ground materials. Blend textures pair a surface and a sideface
 * sub-texture, chosen per normal against two cosine thresholds, and m_nCurTextureIndex is shared
 * state that lookups and additions update as a side effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TerrainFactoryPlugin;
namespace VoxelTerrainCore
{
	public class MaterialMgr
	{
		public MaterialMgr.LoadBlendTexture loadBlendTextureEvent;

		public MaterialMgr.ChangeBlendTextureDataJsonGuid2IDCallback m_funcChangeBlendTextureDataJsonGuid2ID;

		public MaterialMgr.CallBackForTextureID CallBackForTextureIDEvent;

		/// <summary>
		/// Host-supplied ID rules; m_funcIsValidID and m_funcGetInvalidID are called without null
		/// checks on every apply path, so they must be assigned before any apply call.
		/// </summary>
		public MaterialMgr.GetInvalidIDCallback m_funcGetInvalidID;

		public MaterialMgr.IsValidIDCallback m_funcIsValidID;

		public MaterialMgr.GetNewTempBlendIDCallback m_funcGetNewTempBlendID;

		public MaterialMgr.IsTempBlendIDCallback m_funcIsTempBlendID;

		public MaterialMgr.LoadRepeatTexture loadRepeatTextureEvent;

		public MaterialMgr.GetNewTempRepeatIDCallback m_funcGetNewTempRepeatID;

		public MaterialMgr.IsRepeatIDCallback m_funcIsRepeatID;

		public const int INVALID_TEXTURE_INDEX = -1;

		public TextureInfo PickUpTextureInfo = null;

		public bool isSelectUsed = false;

		public bool m_isClickPickUpTex = false;

		public static int TexturePerDraw = 4;

		public static MaterialMgr Instance = null;

		/// <summary>
		/// Cosine of the surface bound; a normal whose dot product with up is above it counts as
		/// surface. InitBlendMaterialThreshold replaces this starting value with the configured
		/// angle.
		/// </summary>
		private float m_fThresholdSurface = Mathf.Cos(0.2617994f);

		/// <summary>
		/// Cosine of the sideface bound; a dot product at or below it selects the sideface texture,
		/// and values between the two thresholds are blended by ComputeBlendFactors.
		/// </summary>
		private float m_fThresholdSideface = Mathf.Cos(0.8726647f);

		/// <summary>
		/// Blend records, each pairing a surface and a sideface sub-texture with their slot indices
		/// in MatInfo.texInfoList; lookups scan it linearly and return the first match.
		/// </summary>
		private List<BlendTextureData> m_listBlendData = new List<BlendTextureData>();

		private List<RepeatTextureData> m_listRepeatData = new List<RepeatTextureData>();

		public uint m_nCurTextureID = 0u;

		/// <summary>
		/// Slot most recently added by AddBlock or found by the IsBlendTextureLoaded,
		/// IsRepeatTextureLoaded, IsTextureLoaded and GetBlendTextureLoadedFromTemp checks; -1
		/// until one of them sets it.
		/// </summary>
		public int m_nCurTextureIndex = -1;

		public int m_fromIndex = 0;

		private ChunkRenderObjectMaterialSet groundMaterialSet;

		/// <summary>
		/// Single material description for the whole terrain, taken from the first list entry in
		/// InitMatInfo; texture slots and the used-texture list live on it.
		/// </summary>
		private MatInfo m_MatInfo;

		/// <summary>
		/// Placeholder diffuse put on every new TextureInfo before its real texture has loaded.
		/// </summary>
		private Texture DefaultTexture;

		public Texture2D defaultNormal;

		/// <summary>
		/// Slot count rounded up to whole draws by CalculateMaxBlendCount; 0 until that is called.
		/// </summary>
		private int _maxBlendCount;

		public MaterialMgr.LoadTexture loadTextureEvent;

		/// <summary>
		/// Batch loader used by ApplyTextureInfoListByMultiLoad; its callback receives each
		/// finished slot.
		/// </summary>
		public Action<List<TextureInfo>, MaterialMgr.LoadTextureFinishedCallback> multiLoadTexturesEvent;

		public MaterialMgr.GetTextureDataTypeCallback m_fucGetTextureDataType;

		public MaterialMgr.GetTextureJsonGuidCallback m_fucGetTextureJsonGuid;

		public MaterialMgr.GetTextureIDByJsonGuidCallback m_funcGetTextureIDByJsonGuid;

		public MaterialMgr.AddTextureDelegate m_funcAddTexture;

		public MaterialMgr.IsLocalIDCallback m_funcIsLocalID;

		public MaterialMgr.GetTextureList m_getTextureListEvent;

		/// <summary>
		/// Prefix that GetTextureBlendUIDWithPrefix puts before a numeric ID to build the string
		/// form IsEqualUsedTexture compares against.
		/// </summary>
		private string blendUIDPrefix = "uID:";

		public int MaxBlendCount
		{
			get
			{
				return this._maxBlendCount;
			}
		}

		/// <summary>
		/// Reads both thresholds as angles in degrees and stores their cosines, so later code
		/// compares dot products instead of angles. For example, 30 degrees gives cos(pi/6), about
		/// 0.866, and a larger angle gives a smaller cosine. Requires FactoryConfig.Instance to
		/// exist.
		/// </summary>
		private void InitBlendMaterialThreshold()
		{
			float f = FactoryConfig.Instance.BlendMaterialThresholdSurface;
			this.m_fThresholdSurface = Mathf.Cos(3.14159274f * (f / 180f));
			float f2 = FactoryConfig.Instance.BlendMaterialThresholdSideface;
			this.m_fThresholdSideface = Mathf.Cos(3.14159274f * (f2 / 180f));
		}

		/// <summary>
		/// Reports whether the (slot index, ID) pair is the surface or sideface half of any blend
		/// record. Plain-texture lookups use it to skip slots that exist only as blend halves,
		/// because such a slot shares the ID with a plain use but not the slot.
		/// </summary>
		public bool IsBlendSubTexture(int nTextureIndex, uint uTextureID)
		{
			bool result = false;
			if (this.m_listBlendData != null && this.m_listBlendData.Count > 0)
			{
				foreach (BlendTextureData current in this.m_listBlendData)
				{
					if (current.dataSurface.uID == uTextureID && current.dataSurface.nTextureIndex == nTextureIndex)
					{
						result = true;
						break;
					}
					if (current.dataSideface.uID == uTextureID && current.dataSideface.nTextureIndex == nTextureIndex)
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		public List<BlendTextureData> GetAllBlendData()
		{
			return this.m_listBlendData;
		}

		/// <summary>
		/// Finds a blend record by its own blend ID; data is left unchanged when nothing matches.
		/// </summary>
		public bool GetBlendDataByID(uint uID, ref BlendTextureData data)
		{
			foreach (BlendTextureData current in this.m_listBlendData)
			{
				if (current.uID == uID)
				{
					data = current;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Matches a slot index against either half of each blend record and returns the first
		/// record that uses it.
		/// </summary>
		public bool GetBlendDataByTextureID(int nIndex, ref BlendTextureData data)
		{
			foreach (BlendTextureData current in this.m_listBlendData)
			{
				if (current.dataSideface.nTextureIndex == nIndex || current.dataSurface.nTextureIndex == nIndex)
				{
					data = current;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Looks up by the surface and sideface IDs already set in data, ignoring its blend ID, and
		/// on a match overwrites data with the stored record.
		/// </summary>
		public bool GetBlendData(ref BlendTextureData data)
		{
			foreach (BlendTextureData current in this.m_listBlendData)
			{
				if (data.dataSurface.uID == current.dataSurface.uID && data.dataSideface.uID == current.dataSideface.uID)
				{
					data = current;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Registers a blend under a temporary ID, reusing an existing temporary record with the
		/// same surface and sideface IDs so the pair is not loaded twice. Returns the invalid ID
		/// when either sub-ID is invalid.
		/// </summary>
		public uint ApplyBlendTextureFromTemp(string strName, uint uSurfaceID, uint uSidefaceID)
		{
			uint result;
			if (!this.m_funcIsValidID(uSurfaceID) || !this.m_funcIsValidID(uSidefaceID))
			{
				Debug.LogError("ApplyBlendTextureFromTemp strName = " + strName + "  uSurfaceID = " + uSurfaceID + " uSidefaceID = " + uSidefaceID + " is Error");
				result = this.m_funcGetInvalidID();
			}
			else
			{
				uint num = this.GetBlendTextureLoadedFromTemp(uSurfaceID, uSidefaceID);
				if (this.m_funcIsValidID(num))
				{
					result = num;
				}
				else
				{
					// No matching temporary record exists, so a fresh temporary ID is allocated
					// and the record is built, which loads both halves.
					num = this.m_funcGetNewTempBlendID();
					this.ApplyBlendTextureReal(num, strName, uSurfaceID, uSidefaceID);
					result = num;
				}
			}
			return result;
		}

		/// <summary>
		/// Loads one half of a blend into a new slot and returns that slot, or -1 for an invalid
		/// ID. ApplyTextureUnCheckLoaded takes the slot from NextTextureIndex and then increments
		/// it, so NextTextureIndex - 1 read afterwards is the slot just assigned: a counter of 6
		/// before the call yields slot 6.
		/// </summary>
		private int ApplyBlendSubTexture(uint uID)
		{
			int result;
			if (!this.m_funcIsValidID(uID))
			{
				Debug.LogError("ApplyBlendSubTexture  uID is invalid  !");
				result = -1;
			}
			else
			{
				MatInfo matInfo = this.GetMatInfo();
				this.ApplyTextureUnCheckLoaded(uID, Vector2.one, Vector2.zero, 0f, Color.white, true);
				result = matInfo.NextTextureIndex - 1;
			}
			return result;
		}

		/// <summary>
		/// Searches only records whose ID is temporary. On a match it sets m_nCurTextureIndex to
		/// the surface slot and returns the blend ID; otherwise it returns the invalid ID.
		/// </summary>
		private uint GetBlendTextureLoadedFromTemp(uint uSurfaceID, uint uSidefaceID)
		{
			uint result;
			if (this.m_listBlendData == null || this.m_listBlendData.Count <= 0)
			{
				result = this.m_funcGetInvalidID();
			}
			else
			{
				foreach (BlendTextureData current in this.m_listBlendData)
				{
					if (this.m_funcIsTempBlendID(current.uID) && current.dataSurface.uID == uSurfaceID && current.dataSideface.uID == uSidefaceID)
					{
						int nTextureIndex = current.dataSurface.nTextureIndex;
						// A matching record whose surface slot is -1 is reported as a failure
						// instead of being reused.
						if (!this.m_funcIsValidID(uSurfaceID) || nTextureIndex == -1)
						{
							Debug.LogError("IsBlendTextureLoadedFromTemp uSurfaceID = " + uSurfaceID + " nTextureIndex = " + nTextureIndex + " is Error");
							result = this.m_funcGetInvalidID();
							return result;
						}
						this.m_nCurTextureIndex = nTextureIndex;
						result = current.uID;
						return result;
					}
				}
				result = this.m_funcGetInvalidID();
			}
			return result;
		}

		/// <summary>
		/// Temporary IDs go through ApplyBlendTextureFromTemp, which may return a different ID that
		/// replaces uBlendID. Other IDs keep their value and are registered through
		/// ApplyBlendTextureFromNDR. The record is then looked up to fill data, so false means no
		/// record exists for the resulting ID.
		/// </summary>
		public bool ApplyBlendTextureByTemplate(uint uBlendID, string strName, uint uSurfaceID, uint uSidefaceID, ref BlendTextureData data)
		{
			bool result;
			if (this.m_funcIsTempBlendID(uBlendID))
			{
				uBlendID = this.ApplyBlendTextureFromTemp(strName, uSurfaceID, uSidefaceID);
			}
			else
			{
				this.ApplyBlendTextureFromNDR(uBlendID, strName, uSurfaceID, uSidefaceID);
			}
			if (!this.m_funcIsValidID(uBlendID))
			{
				result = false;
			}
			else
			{
				result = this.GetBlendDataByID(uBlendID, ref data);
			}
			return result;
		}

		/// <summary>
		/// Adds a blend record under the given ID unless one already exists, in which case
		/// IsBlendTextureLoaded points m_nCurTextureIndex at the existing surface slot. Also serves
		/// as the completion callback for loadBlendTextureEvent.
		/// </summary>
		public void ApplyBlendTextureFromNDR(uint uBlendID, string strName, uint uSurfaceID, uint uSidefaceID)
		{
			if (!this.m_funcIsValidID(uSurfaceID) || !this.m_funcIsValidID(uSidefaceID))
			{
				Debug.LogError("ApplyBlendTextureFromNDR strName = " + strName + "  uSurfaceID = " + uSurfaceID + " uSidefaceID = " + uSidefaceID + " is Error");
			}
			else if (!this.IsBlendTextureLoaded(uBlendID))
			{
				this.ApplyBlendTextureReal(uBlendID, strName, uSurfaceID, uSidefaceID);
			}
		}

		/// <summary>
		/// Builds and stores a blend record. The sideface half is loaded before the surface half,
		/// so the sideface gets the lower slot and m_nCurTextureIndex ends at the surface slot.
		/// Each half always takes a new slot, even when the same ID is already loaded as a plain
		/// texture.
		/// </summary>
		private void ApplyBlendTextureReal(uint uBlendID, string strName, uint uSurfaceID, uint uSidefaceID)
		{
			BlendTextureData blendTextureData = default(BlendTextureData);
			blendTextureData.strName = strName;
			blendTextureData.uID = uBlendID;
			BlendTextureSubData blendTextureSubData = default(BlendTextureSubData);
			int num = this.ApplyBlendSubTexture(uSidefaceID);
			blendTextureSubData.uID = uSidefaceID;
			blendTextureSubData.nTextureIndex = num;
			blendTextureData.dataSideface = blendTextureSubData;
			BlendTextureSubData blendTextureSubData2 = default(BlendTextureSubData);
			int num2 = this.ApplyBlendSubTexture(uSurfaceID);
			blendTextureSubData2.uID = uSurfaceID;
			blendTextureSubData2.nTextureIndex = num2;
			blendTextureData.dataSurface = blendTextureSubData2;
			this.m_listBlendData.Add(blendTextureData);
		}

		/// <summary>
		/// Finds a record by blend ID and, when its surface ID is valid, points m_nCurTextureIndex
		/// at the surface slot.
		/// </summary>
		private bool IsBlendTextureLoaded(uint uID)
		{
			bool result;
			if (this.m_listBlendData == null || this.m_listBlendData.Count <= 0)
			{
				result = false;
			}
			else
			{
				foreach (BlendTextureData current in this.m_listBlendData)
				{
					if (current.uID == uID)
					{
						uint uID2 = current.dataSurface.uID;
						if (!this.m_funcIsValidID(uID2))
						{
							Debug.LogError("BlendTexture uSurfaceID = " + uID2 + " is Error");
							result = false;
							return result;
						}
						this.m_nCurTextureIndex = current.dataSurface.nTextureIndex;
						result = true;
						return result;
					}
				}
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Chooses a slot for one normal: the surface slot while dot(up, normal) is above the
		/// sideface threshold, the sideface slot at or below it. The normal is used as given, so an
		/// unnormalised normal shifts the result.
		/// </summary>
		public int ComputeBlendTexureId(Vector3 normal, BlendTextureData blendTexureData)
		{
			float num = Vector3.Dot(Vector3.up, normal);
			int result;
			if (num > this.m_fThresholdSurface)
			{
				result = blendTexureData.dataSurface.nTextureIndex;
			}
			else if (num <= this.m_fThresholdSurface && num > this.m_fThresholdSideface)
			{
				result = blendTexureData.dataSurface.nTextureIndex;
			}
			else
			{
				result = blendTexureData.dataSideface.nTextureIndex;
			}
			return result;
		}

		/// <summary>
		/// Adjusts per-slot weights in place for each blend record whose two slots fall inside the
		/// array. The pair's combined weight is kept and only split between the two slots: above
		/// the surface threshold nothing changes, at or below the sideface threshold the two
		/// weights are exchanged, and in between the sideface share is t = (surface - dot) /
		/// (surface - sideface). For thresholds 0.9 and 0.5 and a dot of 0.7, t is 0.5, so a
		/// combined weight of 1 becomes 0.5 on each slot.
		/// </summary>
		public void ComputeBlendFactors(Vector3 normal, ref float[] blendFactors)
		{
			if (this.m_listBlendData != null && this.m_listBlendData.Count >= 1)
			{
				Vector3 up = Vector3.up;
				int count = this.m_listBlendData.Count;
				for (int i = 0; i < count; i++)
				{
					BlendTextureData blendTextureData = this.m_listBlendData[i];
					int nTextureIndex = blendTextureData.dataSurface.nTextureIndex;
					int nTextureIndex2 = blendTextureData.dataSideface.nTextureIndex;
					if (nTextureIndex != -1 && nTextureIndex < blendFactors.Length && nTextureIndex2 != -1 && nTextureIndex2 < blendFactors.Length)
					{
						float num = blendFactors[nTextureIndex] + blendFactors[nTextureIndex2];
						// Pairs with almost no weight are skipped, so slots this vertex does not
						// use are left untouched.
						if (num > 0.001f)
						{
							// Normalising here changes only this method's copy, because Vector3 is
							// a struct passed by value.
							normal.Normalize();
							float num2 = Vector3.Dot(up, normal);
							if (num2 <= this.m_fThresholdSurface)
							{
								if (num2 > this.m_fThresholdSurface || num2 <= this.m_fThresholdSideface)
								{
									// Exchanges the two weights: the surface slot takes the old
									// sideface weight, and the sideface slot takes the total minus
									// that, which is the old surface weight.
									blendFactors[nTextureIndex] = blendFactors[nTextureIndex2];
									blendFactors[nTextureIndex2] = num - blendFactors[nTextureIndex2];
									continue;
								}
								// Linear ramp from 0 at the surface threshold to 1 at the sideface
								// threshold.
								float num3 = (this.m_fThresholdSurface - num2) / (this.m_fThresholdSurface - this.m_fThresholdSideface);
								blendFactors[nTextureIndex2] = num * num3;
								blendFactors[nTextureIndex] = num * (1f - num3);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each record is passed to m_funcChangeBlendTextureDataJsonGuid2ID, which may rewrite it
		/// by reference. Records it rejects are dropped, and no sub-texture is loaded here.
		/// </summary>
		public void AddBlendTextureDataList(List<BlendTextureData> blendTextureDataList)
		{
			int count = blendTextureDataList.Count;
			for (int i = 0; i < count; i++)
			{
				BlendTextureData data = blendTextureDataList[i];
				if (this.m_funcChangeBlendTextureDataJsonGuid2ID(ref data))
				{
					this.m_listBlendData.Add(data);
				}
			}
		}

		public void AddBlendTextureData(BlendTextureData data)
		{
			this.m_listBlendData.Add(data);
		}

		/// <summary>
		/// Finds a repeat record by ID and, when its base ID is valid, points m_nCurTextureIndex at
		/// its slot.
		/// </summary>
		private bool IsRepeatTextureLoaded(uint uID)
		{
			bool result;
			if (this.m_listRepeatData == null || this.m_listRepeatData.Count <= 0)
			{
				result = false;
			}
			else
			{
				foreach (RepeatTextureData current in this.m_listRepeatData)
				{
					if (current.uID == uID)
					{
						uint uBaseID = current.uBaseID;
						if (!this.m_funcIsValidID(uBaseID))
						{
							Debug.LogError("RepeatTexture uBaseID = " + uBaseID + " is Error");
							result = false;
							return result;
						}
						this.m_nCurTextureIndex = current.nTextureIndex;
						result = true;
						return result;
					}
				}
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Overload that applies stored repeat settings with a callback that ignores the result.
		/// </summary>
		public void ApplyRepeatTexture(SimpleRepeatTextureData repeatTextureData, bool bAddBlock = true)
		{
			this.ApplyRepeatTexture(repeatTextureData.baseTextureId, repeatTextureData.tilling, repeatTextureData.offset, repeatTextureData.rotation, repeatTextureData.color, delegate(string error, uint repeatId)
			{
			}, bAddBlock);
		}

		/// <summary>
		/// The repeat ID arrives through TextureManager's callback, and all further work happens
		/// there. An existing slot with that ID is reused; otherwise a new slot is appended with
		/// the placeholder diffuse. The load is requested with the base texture's ID, so the base
		/// image fills the repeat's slot, while the repeat's own tiling, offset, rotation and
		/// colour stay on the TextureInfo.
		/// </summary>
		public void ApplyRepeatTexture(uint uBaseTextureID, Vector2 tilling, Vector2 offset, float rotation, Color color, MaterialMgr.AddTextureCallback onFinishedCallback = null, bool bAddBlock = true)
		{
			string strJsonGuid = TextureManager.Instance.GetJsonGuidOrReleativePath(uBaseTextureID);
			TextureManager.Instance.AddRepeatTextureByJsonGuidOrReleative(strJsonGuid, tilling, offset, rotation, color, delegate(uint repeatId)
			{
				if (!this.m_funcIsValidID(repeatId))
				{
					// Allocation failed, so a non-empty error string is reported along with the
					// invalid ID.
					if (onFinishedCallback != null)
					{
						onFinishedCallback("分配重复材质id失败", repeatId);
					}
				}
				else
				{
					TextureInfo textureInfo = this.GetTextureInfoByID(repeatId);
					if (textureInfo == null)
					{
						textureInfo = new TextureInfo
						{
							uTextureID = repeatId,
							uBaseTextureID = uBaseTextureID,
							diffuse = this.DefaultTexture,
							tillingX = tilling.x,
							tillingY = tilling.y,
							offsetX = offset.x,
							offsetY = offset.y,
							rotation = rotation,
							colorR = color.r,
							colorG = color.g,
							colorB = color.b
						};
						MatInfo matInfo = this.GetMatInfo();
						matInfo.texInfoList.Add(textureInfo);
						// The slot index comes from the shared counter, which is then advanced for
						// the next texture.
						textureInfo.nTextureIndex = matInfo.NextTextureIndex++;
					}
					if (this.loadTextureEvent != null)
					{
						this.loadTextureEvent(uBaseTextureID, textureInfo.nTextureIndex, textureInfo, new MaterialMgr.LoadTextureFinishedCallback(this.OnLoadTextureFinishedCallback));
					}
					if (bAddBlock)
					{
						this.AddBlock(textureInfo);
					}
					if (onFinishedCallback != null)
					{
						// An empty error string signals success.
						onFinishedCallback("", repeatId);
					}
				}
			});
		}

		/// <summary>
		/// Creates the singleton once and reads the blend thresholds; later calls leave the
		/// existing instance and its thresholds unchanged.
		/// </summary>
		internal static void CreateInstance()
		{
			if (MaterialMgr.Instance == null)
			{
				MaterialMgr.Instance = new MaterialMgr();
				MaterialMgr.Instance.InitBlendMaterialThreshold();
			}
		}

		/// <summary>
		/// Releases the default normal texture before dropping the instance, so a later
		/// CreateInstance builds a new one.
		/// </summary>
		public static void DestroyInstance()
		{
			if (MaterialMgr.Instance != null)
			{
				MaterialMgr.Instance.DestorySelf();
				MaterialMgr.Instance = null;
			}
		}

		/// <summary>
		/// Builds the 2x2 linear default normal map that InitMatInfo writes into every normal slot
		/// of the templates.
		/// </summary>
		private MaterialMgr()
		{
			this.defaultNormal = new Texture2D(2, 2, TextureFormat.RGBA32, false, true);
			this.defaultNormal.name = "defaultNormal";
			this.defaultNormal.SetPixels32(0, 0, 2, 2, new Color32[]
			{
				new Color32(128,128,255, 25),
				new Color32(128,128,255, 25),
				new Color32(128,128,255, 25),
				new Color32(128,128,255, 25)
			});
			// Apply uploads the pixels set above so the texture can be sampled.
			this.defaultNormal.Apply();
		}

		private void DestorySelf()
		{
			if (this.defaultNormal != null)
			{
				UnityEngine.Object.Destroy(this.defaultNormal);
			}
		}

		/// <summary>
		/// Expects exactly one MatInfo; any other count is logged, processing continues, and only
		/// the first entry is kept. The default normal goes into each normal slot of every template
		/// that exists, and then the ground material set is built from the kept MatInfo. This must
		/// run before the material getters or Clear use groundMaterialSet.
		/// </summary>
		internal void InitMatInfo(List<MatInfo> matInfoList, Texture defaultTex)
		{
			if (matInfoList == null || matInfoList.Count != 1)
			{
				Debug.LogError("InitMatInfo is Error !");
			}
			for (int i = 0; i < matInfoList.Count; i++)
			{
				if (matInfoList[i].baseLayerTemplate != null)
				{
					for (int j = 0; j < matInfoList[i].normalSlots.Length; j++)
					{
						matInfoList[i].baseLayerTemplate.SetTexture(matInfoList[i].normalSlots[j], this.defaultNormal);
					}
				}
				if (matInfoList[i].addLayerTemplate != null)
				{
					for (int k = 0; k < matInfoList[i].normalSlots.Length; k++)
					{
						matInfoList[i].addLayerTemplate.SetTexture(matInfoList[i].normalSlots[k], this.defaultNormal);
					}
				}
				if (matInfoList[i].HeightMapTemlate_Base != null)
				{
					for (int l = 0; l < matInfoList[i].normalSlots.Length; l++)
					{
						matInfoList[i].HeightMapTemlate_Base.SetTexture(matInfoList[i].normalSlots[l], this.defaultNormal);
					}
				}
				if (matInfoList[i].HeightMapTemlate_Add != null)
				{
					for (int m = 0; m < matInfoList[i].normalSlots.Length; m++)
					{
						matInfoList[i].HeightMapTemlate_Add.SetTexture(matInfoList[i].normalSlots[m], this.defaultNormal);
					}
				}
				if (matInfoList[i].farMeshTemplate != null)
				{
					for (int n = 0; n < matInfoList[i].normalSlots.Length; n++)
					{
						matInfoList[i].farMeshTemplate.SetTexture(matInfoList[i].normalSlots[n], this.defaultNormal);
					}
				}
			}
			this.m_MatInfo = matInfoList[0];
			this.DefaultTexture = defaultTex;
			this.m_nCurTextureID = 0u;
			this.groundMaterialSet = new ChunkRenderObjectMaterialSet(this.GetMatInfo());
		}

		public MatInfo GetMatInfo()
		{
			return this.m_MatInfo;
		}

		/// <summary>
		/// True when at least one loaded texture ID is local according to m_funcIsLocalID; false
		/// for a missing or empty list.
		/// </summary>
		public bool IsLocalMatInfo()
		{
			bool result;
			if (this.m_MatInfo == null)
			{
				result = false;
			}
			else
			{
				List<TextureInfo> texInfoList = this.m_MatInfo.texInfoList;
				if (texInfoList == null || texInfoList.Count <= 0)
				{
					result = false;
				}
				else
				{
					foreach (TextureInfo current in texInfoList)
					{
						uint uTextureID = current.uTextureID;
						if (this.m_funcIsLocalID(uTextureID))
						{
							result = true;
							return result;
						}
					}
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns an empty string when no lookup callback is assigned.
		/// </summary>
		public string GetTextureJsonGuid(uint uID)
		{
			string result;
			if (this.m_fucGetTextureJsonGuid == null)
			{
				Debug.LogError("m_fucGetTextureJsonGuid = null");
				result = "";
			}
			else
			{
				result = this.m_fucGetTextureJsonGuid(uID);
			}
			return result;
		}

		/// <summary>
		/// Indices are positions in texInfoList; an out-of-range index makes the List indexer
		/// throw.
		/// </summary>
		public List<TextureInfo> GetTextureInfoListByIndexList(List<int> texIndexList)
		{
			List<TextureInfo> texInfoList = new List<TextureInfo>();
			texIndexList.ForEach(delegate(int texIndex)
			{
				texInfoList.Add(this.m_MatInfo.texInfoList[texIndex]);
			});
			return texInfoList;
		}

		/// <summary>
		/// Returns null instead of throwing for a negative or out-of-range index or a missing list.
		/// </summary>
		public TextureInfo GetTextureInfoByIndex(int nTextureIndex)
		{
			TextureInfo result;
			if (nTextureIndex < 0 || this.m_MatInfo == null || this.m_MatInfo.texInfoList == null || this.m_MatInfo.texInfoList.Count <= nTextureIndex)
			{
				result = null;
			}
			else
			{
				result = this.m_MatInfo.texInfoList[nTextureIndex];
			}
			return result;
		}

		/// <summary>
		/// Requests the slot's texture again; the finished load updates the ground materials
		/// through OnLoadTextureFinishedCallback.
		/// </summary>
		private void ReApplyTexture(uint uID, int nTextureIndex)
		{
			TextureInfo textureInfoByIndex = this.GetTextureInfoByIndex(nTextureIndex);
			if (textureInfoByIndex != null && this.loadTextureEvent != null)
			{
				this.loadTextureEvent(uID, nTextureIndex, textureInfoByIndex, new MaterialMgr.LoadTextureFinishedCallback(this.OnLoadTextureFinishedCallback));
			}
		}

		/// <summary>
		/// Returns the first plain slot for the ID and skips slots that are blend halves, passing
		/// the list position as the slot index in that check.
		/// </summary>
		private TextureInfo GetTextureInfoByID(uint uID)
		{
			TextureInfo result;
			if (this.m_MatInfo == null || this.m_MatInfo.texInfoList == null || this.m_MatInfo.texInfoList.Count <= 0)
			{
				result = null;
			}
			else
			{
				for (int i = 0; i < this.m_MatInfo.texInfoList.Count; i++)
				{
					if (this.m_MatInfo.texInfoList[i].uTextureID == uID && !this.IsBlendSubTexture(i, uID))
					{
						result = this.m_MatInfo.texInfoList[i];
						return result;
					}
				}
				result = null;
			}
			return result;
		}

		/// <summary>
		/// A blend ID reloads both halves, surface first. Any other ID reloads its first plain
		/// slot, and an unknown ID does nothing.
		/// </summary>
		public void ReApplyTextureByID(uint uID)
		{
			BlendTextureData blendTextureData = default(BlendTextureData);
			TextureInfo textureInfo;
			if (this.GetBlendDataByID(uID, ref blendTextureData))
			{
				BlendTextureSubData dataSurface = blendTextureData.dataSurface;
				uint uID2 = dataSurface.uID;
				int nTextureIndex = dataSurface.nTextureIndex;
				this.ReApplyTexture(uID2, nTextureIndex);
				BlendTextureSubData dataSideface = blendTextureData.dataSideface;
				uint uID3 = dataSideface.uID;
				int nTextureIndex2 = dataSideface.nTextureIndex;
				this.ReApplyTexture(uID3, nTextureIndex2);
			}
			else
			{
				textureInfo = this.GetTextureInfoByID(uID);
				if (textureInfo != null)
				{
					this.ReApplyTexture(textureInfo.uTextureID, textureInfo.nTextureIndex);
				}
			}
		}

		/// <summary>
		/// Invalid IDs are ignored. Existing blend and repeat records are checked first, and each
		/// check also moves m_nCurTextureIndex to the slot it finds. Otherwise the type callback
		/// decides: a common texture gets a new slot unless it is already loaded, a blend is
		/// fetched through loadBlendTextureEvent and registered when it reports back, and a
		/// repeat's data is fetched through loadRepeatTextureEvent and applied.
		/// </summary>
		public void ApplyTextureByID(uint uID)
		{
			if (this.m_funcIsValidID(uID))
			{
				if (this.m_fucGetTextureDataType == null)
				{
					Debug.LogError("m_fucGetTextureDataType is null");
				}
				if (!this.IsBlendTextureLoaded(uID))
				{
					if (!this.IsRepeatTextureLoaded(uID))
					{
						TextureDataType nTextureDataType = this.m_fucGetTextureDataType(uID);
						if (nTextureDataType == TextureDataType.None)
						{
							Debug.LogError("nTextureDataType is None  uID = " + uID);
						}
						else
						{
							switch (nTextureDataType)
							{
							case TextureDataType.Common:
								if (this.IsTextureLoaded(uID))
								{
									return;
								}
								this.ApplyTextureUnCheckLoaded(uID, Vector2.one, Vector2.zero, 0f, Color.white, true);
								break;
							case TextureDataType.Blend:
								this.loadBlendTextureEvent(uID, new MaterialMgr.LoadBlendTextureFinishedCallback(this.ApplyBlendTextureFromNDR));
								break;
							case TextureDataType.Repeat:
								if (!this.IsTextureLoaded(uID))
								{
									SimpleRepeatTextureData repeatTextureData = this.loadRepeatTextureEvent(uID);
									this.ApplyRepeatTexture(repeatTextureData, true);
								}
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Always appends a new slot without looking for an existing one; ApplyTextureByID calls
		/// IsTextureLoaded before it. The slot is registered before the load starts, so its index
		/// is usable while the diffuse is still the placeholder.
		/// </summary>
		public void ApplyTextureUnCheckLoaded(uint uID, Vector2 tilling, Vector2 offset, float rotation, Color color, bool bAddBlock = true)
		{
			TextureInfo textureInfo = new TextureInfo
			{
				uTextureID = uID,
				uBaseTextureID = uID,
				diffuse = this.DefaultTexture,
				tillingX = tilling.x,
				tillingY = tilling.y,
				offsetX = offset.x,
				offsetY = offset.y,
				rotation = rotation,
				colorR = color.r,
				colorG = color.g,
				colorB = color.b
			};
			MatInfo matInfo = this.GetMatInfo();
			matInfo.texInfoList.Add(textureInfo);
			textureInfo.nTextureIndex = matInfo.NextTextureIndex++;
			if (this.loadTextureEvent != null)
			{
				this.loadTextureEvent(uID, textureInfo.nTextureIndex, textureInfo, new MaterialMgr.LoadTextureFinishedCallback(this.OnLoadTextureFinishedCallback));
			}
			if (bAddBlock)
			{
				this.AddBlock(textureInfo);
			}
		}

		public uint GetTextureIDByJsonGuid(string strJsonGuid)
		{
			return this.m_funcGetTextureIDByJsonGuid(strJsonGuid);
		}

		public bool IsValidID(uint uTextureID)
		{
			return this.m_funcIsValidID(uTextureID);
		}

		/// <summary>
		/// Records the new slot as the current one; m_nCurTextureIndex is the only state it
		/// changes.
		/// </summary>
		private void AddBlock(TextureInfo needAddTexInfo)
		{
			this.m_nCurTextureIndex = needAddTexInfo.nTextureIndex;
		}

		/// <summary>
		/// Returns the stored slot index of the first entry with the ID that is not a blend half,
		/// or -1.
		/// </summary>
		public int GetTextureIndexByTextureID(uint uID)
		{
			int result;
			if (this.m_MatInfo == null || this.m_MatInfo.texInfoList == null || this.m_MatInfo.texInfoList.Count <= 0)
			{
				result = -1;
			}
			else
			{
				for (int i = 0; i < this.m_MatInfo.texInfoList.Count; i++)
				{
					TextureInfo textureInfo = this.m_MatInfo.texInfoList[i];
					uint uTextureID = textureInfo.uTextureID;
					int nTextureIndex = textureInfo.nTextureIndex;
					if (uTextureID == uID)
					{
						if (!this.IsBlendSubTexture(nTextureIndex, uID))
						{
							result = nTextureIndex;
							return result;
						}
					}
				}
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// Same search as GetTextureInfoByID, but on a hit it points m_nCurTextureIndex at the list
		/// position.
		/// </summary>
		public bool IsTextureLoaded(uint uID)
		{
			bool result;
			if (this.m_MatInfo == null || this.m_MatInfo.texInfoList == null || this.m_MatInfo.texInfoList.Count <= 0)
			{
				result = false;
			}
			else
			{
				for (int i = 0; i < this.m_MatInfo.texInfoList.Count; i++)
				{
					if (this.m_MatInfo.texInfoList[i].uTextureID == uID && !this.IsBlendSubTexture(i, uID))
					{
						this.m_nCurTextureIndex = i;
						result = true;
						return result;
					}
				}
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Rounds the slot count up to a whole number of draws, with a minimum of one draw. With
		/// TexturePerDraw at 4, NextTextureIndex 6 gives ceil(6/4) * 4 = 8, and 0 is treated as 1,
		/// giving 4.
		/// </summary>
		public void CalculateMaxBlendCount()
		{
			this._maxBlendCount = 0;
			int nextTextureIndex = this.m_MatInfo.NextTextureIndex;
			this._maxBlendCount = Math.Max(Mathf.CeilToInt((float)Mathf.Max(nextTextureIndex, 1) / (float)MaterialMgr.TexturePerDraw) * MaterialMgr.TexturePerDraw, this._maxBlendCount);
		}

		public Material GetGroundBaseLayerMaterial(List<int> textureIndexList, out List<int> mapListWithOld)
		{
			return this.groundMaterialSet.GetBaseLayerMaterial(textureIndexList, out mapListWithOld);
		}

		public Material GetGroundAddLayerMaterial(List<int> textureIndexList, out List<int> mapListWithOld)
		{
			return this.groundMaterialSet.GetAddLayerMaterial(textureIndexList, out mapListWithOld);
		}

		public Material GetFarMeshMaterial(List<int> textureIndexList, out List<int> mapListWithOld)
		{
			return this.groundMaterialSet.GetFarMeshMaterial(textureIndexList, out mapListWithOld);
		}

		public void UpdateHeightMapMeterial(List<int> textureIndexList, ref List<Material> mats)
		{
			this.groundMaterialSet.UpdateHeightMapMeterial(textureIndexList, ref mats, true);
		}

		/// <summary>
		/// Pushes a loaded texture into the ground materials only when the load succeeded and
		/// InitMatInfo has built the material set.
		/// </summary>
		private void OnLoadTextureFinishedCallback(int textureIndex, TextureInfo textureInfo)
		{
			if (this.groundMaterialSet != null)
			{
				if (textureInfo.bLoadSuccess)
				{
					this.groundMaterialSet.UpdateMaterialTexture(textureIndex, textureInfo);
				}
			}
		}

		/// <summary>
		/// Batch variant that updates every entry at its own slot and does not check bLoadSuccess.
		/// </summary>
		private void OnLoadTexturesFinishedCallback(List<TextureInfo> textureInfoList)
		{
			if (this.groundMaterialSet != null)
			{
				foreach (TextureInfo current in textureInfoList)
				{
					this.groundMaterialSet.UpdateMaterialTexture(current.nTextureIndex, current);
				}
			}
		}

		/// <summary>
		/// Drops the blend and repeat records and resets the material set and MatInfo. InitMatInfo
		/// must have run first, because both are dereferenced.
		/// </summary>
		public void Clear()
		{
			this.m_listRepeatData.Clear();
			this.m_listBlendData.Clear();
			this.groundMaterialSet.Clear();
			this.m_MatInfo.Clear();
		}

		/// <summary>
		/// Linear scan of the used-texture ID list; false when MatInfo or the list is missing.
		/// </summary>
		public bool IsAllreadyInUsedTextures(uint uID)
		{
			if (this.m_MatInfo != null && this.m_MatInfo.usedTexInfoList != null)
			{
				for (int i = 0; i < this.m_MatInfo.usedTexInfoList.Count; i++)
				{
					uint num = this.m_MatInfo.usedTexInfoList[i];
					if (uID == num)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the live list rather than a new one, so changes the caller makes affect MatInfo.
		/// </summary>
		public List<uint> GetUsedTextures()
		{
			List<uint> result;
			if (this.m_MatInfo != null && this.m_MatInfo.usedTexInfoList != null)
			{
				result = this.m_MatInfo.usedTexInfoList;
			}
			else
			{
				result = null;
			}
			return result;
		}

		private void AddUsedTexture(uint uId)
		{
			if (this.m_MatInfo != null && this.m_MatInfo.usedTexInfoList != null)
			{
				if (!this.m_MatInfo.usedTexInfoList.Contains(uId))
				{
					this.m_MatInfo.usedTexInfoList.Add(uId);
				}
			}
		}

		/// <summary>
		/// Adds the ID only when it is absent, so this path adds no duplicates.
		/// </summary>
		public void AddUsedTextureByID(uint uID)
		{
			if (!this.IsAllreadyInUsedTextures(uID))
			{
				this.m_MatInfo.usedTexInfoList.Add(uID);
			}
		}

		/// <summary>
		/// Removes matching IDs from the used list; an ID that is not present leaves the list
		/// unchanged.
		/// </summary>
		public void RemoveUsedTextureByID(uint uID)
		{
			if (this.IsAllreadyInUsedTextures(uID))
			{
				for (int i = 0; i < this.m_MatInfo.usedTexInfoList.Count; i++)
				{
					uint item = this.m_MatInfo.usedTexInfoList[i];
					if (uID == item)
					{
						this.m_MatInfo.usedTexInfoList.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>
		/// Treats a used entry as matching the ID when it equals either the texture's JsonGuid or
		/// the prefixed ID string.
		/// </summary>
		private bool IsEqualUsedTexture(string usedUID, uint uID)
		{
			return usedUID == this.GetTextureJsonGuid(uID) || usedUID == this.GetTextureBlendUIDWithPrefix(uID);
		}

		/// <summary>
		/// For example, ID 42 becomes "uID:42".
		/// </summary>
		public string GetTextureBlendUIDWithPrefix(uint uID)
		{
			return this.blendUIDPrefix + uID;
		}

		/// <summary>
		/// Moves the ID to the end of the used list. The last entry is never examined, so an ID
		/// that is already last, or absent, returns false. Example: [5, 7, 9] with 7 becomes [5, 9,
		/// 7] and returns true; with 9 the call returns false.
		/// </summary>
		public bool StickUsedTextureByID(uint uID)
		{
			for (int i = this.m_MatInfo.usedTexInfoList.Count - 1; i >= 0; i--)
			{
				if (i != this.m_MatInfo.usedTexInfoList.Count - 1)
				{
					if (uID == this.m_MatInfo.usedTexInfoList[i])
					{
						this.m_MatInfo.usedTexInfoList.RemoveAt(i);
						this.m_MatInfo.usedTexInfoList.Add(uID);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Resolves the JsonGuid to an ID, logs an invalid result, and still queries
		/// m_getTextureListEvent with it. The callback receives the event's result directly, and
		/// neither runs when no event is assigned.
		/// </summary>
		public void GetTextureListByJsonGuid(string strJsonGuid, Action<List<string>> callback)
		{
			uint num = this.m_funcGetTextureIDByJsonGuid(strJsonGuid);
			if (!this.m_funcIsValidID(num))
			{
				Debug.LogError("ApplyTextureEx is Error strJsonGuid = " + strJsonGuid);
			}
			if (this.m_getTextureListEvent != null)
			{
				List<string> obj = this.m_getTextureListEvent(num);
				if (callback != null)
				{
					callback(obj);
				}
			}
		}

		/// <summary>
		/// Same flow as GetTextureListByJsonGuid, starting from an ID.
		/// </summary>
		public void GetTextureListByID(uint uID, Action<List<string>> callback)
		{
			if (!this.m_funcIsValidID(uID))
			{
				Debug.LogError("ApplyTextureEx is Error uID = " + uID);
			}
			if (this.m_getTextureListEvent != null)
			{
				List<string> obj = this.m_getTextureListEvent(uID);
				if (callback != null)
				{
					callback(obj);
				}
			}
		}

		/// <summary>
		/// Appends one slot per GUID with default tiling, offset and rotation and a white colour,
		/// without starting a load. An invalid ID is logged and its slot is still added.
		/// uBaseTextureID keeps its default value here, unlike in the sibling methods.
		/// </summary>
		public List<TextureInfo> AddTextureInfosByTextureGuidList(List<string> textureGuidList)
		{
			MatInfo matInfo = this.GetMatInfo();
			List<TextureInfo> list = new List<TextureInfo>();
			foreach (string current in textureGuidList)
			{
				uint num = this.CallBackForTextureIDEvent(current);
				if (!this.m_funcIsValidID(num))
				{
					Debug.LogError("AddTextureInfosByTextureGuid failed, textureGuid = " + current);
				}
				TextureInfo textureInfo = new TextureInfo
				{
					uTextureID = num,
					diffuse = this.DefaultTexture,
					tillingX = 1f,
					tillingY = 1f,
					offsetX = 0f,
					offsetY = 0f,
					rotation = 0f,
					colorR = Color.white.r,
					colorG = Color.white.g,
					colorB = Color.white.b
				};
				matInfo.texInfoList.Add(textureInfo);
				textureInfo.nTextureIndex = matInfo.NextTextureIndex++;
				list.Add(textureInfo);
				this.AddBlock(textureInfo);
			}
			return list;
		}

		/// <summary>
		/// Like AddTextureInfosByTextureGuidList, but resolves IDs through
		/// m_funcGetTextureIDByJsonGuid and sets the base ID to the texture's own ID.
		/// </summary>
		public List<TextureInfo> AddTextureInfoByJsonGuidList(List<string> jsonGuidList)
		{
			MatInfo matInfo = this.GetMatInfo();
			List<TextureInfo> list = new List<TextureInfo>();
			foreach (string current in jsonGuidList)
			{
				uint num = this.m_funcGetTextureIDByJsonGuid(current);
				if (!this.m_funcIsValidID(num))
				{
					Debug.LogError("AddTextureInfoByJsonGuid failed, jsonGuid = " + current);
				}
				TextureInfo textureInfo = new TextureInfo
				{
					uTextureID = num,
					uBaseTextureID = num,
					diffuse = this.DefaultTexture,
					tillingX = 1f,
					tillingY = 1f,
					offsetX = 0f,
					offsetY = 0f,
					rotation = 0f,
					colorR = Color.white.r,
					colorG = Color.white.g,
					colorB = Color.white.b
				};
				matInfo.texInfoList.Add(textureInfo);
				textureInfo.nTextureIndex = matInfo.NextTextureIndex++;
				list.Add(textureInfo);
				this.AddBlock(textureInfo);
			}
			return list;
		}

		/// <summary>
		/// Repeat IDs are expanded with their stored tiling, offset, rotation and colour, keeping
		/// the base ID separate. Any other ID, or a repeat ID when no loader is assigned, gets a
		/// plain default entry. Slots are appended without loading.
		/// </summary>
		public List<TextureInfo> AddTextureInfoByTextureIdList(List<uint> textureIdList)
		{
			MatInfo matInfo = this.GetMatInfo();
			List<TextureInfo> list = new List<TextureInfo>();
			foreach (uint current in textureIdList)
			{
				TextureInfo textureInfo;
				if (this.m_funcIsRepeatID(current) && this.loadRepeatTextureEvent != null)
				{
					SimpleRepeatTextureData simpleRepeatTextureData = this.loadRepeatTextureEvent(current);
					// Repeat data that names itself as its base is logged and skipped, so it takes
					// no slot.
					if (simpleRepeatTextureData.textureId == simpleRepeatTextureData.baseTextureId)
					{
						Debug.Log("textureId == baseTextureId");
						continue;
					}
					textureInfo = new TextureInfo
					{
						uTextureID = simpleRepeatTextureData.textureId,
						uBaseTextureID = simpleRepeatTextureData.baseTextureId,
						diffuse = this.DefaultTexture,
						tillingX = simpleRepeatTextureData.tilling.x,
						tillingY = simpleRepeatTextureData.tilling.y,
						offsetX = simpleRepeatTextureData.offset.x,
						offsetY = simpleRepeatTextureData.offset.y,
						rotation = simpleRepeatTextureData.rotation,
						colorR = simpleRepeatTextureData.color.r,
						colorG = simpleRepeatTextureData.color.g,
						colorB = simpleRepeatTextureData.color.b
					};
				}
				else
				{
					textureInfo = new TextureInfo
					{
						uTextureID = current,
						uBaseTextureID = current,
						diffuse = this.DefaultTexture,
						tillingX = 1f,
						tillingY = 1f,
						offsetX = 0f,
						offsetY = 0f,
						rotation = 0f,
						colorR = Color.white.r,
						colorG = Color.white.g,
						colorB = Color.white.b
					};
				}
				matInfo.texInfoList.Add(textureInfo);
				textureInfo.nTextureIndex = matInfo.NextTextureIndex++;
				list.Add(textureInfo);
				this.AddBlock(textureInfo);
			}
			return list;
		}

		/// <summary>
		/// Builds slots directly from repeat records, one per record in order, without loading them
		/// or adding to m_listRepeatData.
		/// </summary>
		public List<TextureInfo> AddTextureInfoByRepeatTextureDataList(List<RepeatTextureData> repeatTextureDataList)
		{
			MatInfo matInfo = this.GetMatInfo();
			List<TextureInfo> list = new List<TextureInfo>();
			foreach (RepeatTextureData current in repeatTextureDataList)
			{
				TextureInfo textureInfo = new TextureInfo
				{
					uTextureID = current.uID,
					uBaseTextureID = current.uBaseID,
					diffuse = this.DefaultTexture,
					tillingX = current.tillingX,
					tillingY = current.tillingY,
					offsetX = current.offsetX,
					offsetY = current.offsetY,
					rotation = current.rotation,
					colorR = current.colorR,
					colorG = current.colorG,
					colorB = current.colorB
				};
				matInfo.texInfoList.Add(textureInfo);
				textureInfo.nTextureIndex = matInfo.NextTextureIndex++;
				list.Add(textureInfo);
				this.AddBlock(textureInfo);
			}
			return list;
		}

		/// <summary>
		/// Hands the whole list to multiLoadTexturesEvent. Each finished texture is forwarded only
		/// while terrainMap still exists, because a destroyed Unity object compares as false.
		/// Nothing happens when no event is assigned.
		/// </summary>
		public void ApplyTextureInfoListByMultiLoad(List<TextureInfo> textureInfoList, TerrainMap terrainMap)
		{
			if (this.multiLoadTexturesEvent != null)
			{
				this.multiLoadTexturesEvent(textureInfoList, delegate(int textureIndex, TextureInfo textureInfo)
				{
					if (!terrainMap)
					{
						return;
					}
					this.OnLoadTextureFinishedCallback(textureIndex, textureInfo);
				});
			}
		}

		/// <summary>
		/// Completion signature for texture additions; ApplyRepeatTexture passes an empty
		/// strErrorTips on success.
		/// </summary>
		public delegate void AddTextureCallback(string strErrorTips, uint uNewTextureID);

		public delegate void AddTextureDelegate(uint uTextureID, string strName, string strJsonGuid, Vector2 tilling, Vector2 offset, float rotation, Color color, MaterialMgr.AddTextureCallback onFinishedCallback = null);

		public delegate uint CallBackForTextureID(string strTextureGuid);

		/// <summary>
		/// Used by AddBlendTextureDataList: returning false drops the record, and the callback may
		/// rewrite the record by reference.
		/// </summary>
		public delegate bool ChangeBlendTextureDataJsonGuid2IDCallback(ref BlendTextureData data);

		public delegate uint GetInvalidIDCallback();

		public delegate uint GetNewTempBlendIDCallback();

		public delegate uint GetNewTempRepeatIDCallback();

		public delegate TextureDataType GetTextureDataTypeCallback(uint uTextureID);

		public delegate uint GetTextureIDByJsonGuidCallback(string strJsonGuid);

		public delegate string GetTextureJsonGuidCallback(uint uTextureID);

		public delegate List<string> GetTextureList(uint uTextureID);

		public delegate bool IsLocalIDCallback(uint uID);

		public delegate bool IsRepeatIDCallback(uint uID);

		public delegate bool IsTempBlendIDCallback(uint uID);

		public delegate bool IsValidIDCallback(uint uID);

		/// <summary>
		/// ApplyTextureByID passes ApplyBlendTextureFromNDR as the finished callback, so the blend
		/// ID, name and sub-IDs the loader reports become a blend record.
		/// </summary>
		public delegate void LoadBlendTexture(uint uID, MaterialMgr.LoadBlendTextureFinishedCallback onLoadBlendTextureFinished);

		public delegate void LoadBlendTextureFinishedCallback(uint uID, string strName, uint uSurfaceID, uint uSidefaceID);

		public delegate SimpleRepeatTextureData LoadRepeatTexture(uint uID);

		/// <summary>
		/// Receives the ID whose image fills the slot (the base ID for repeats), the slot index,
		/// the slot's TextureInfo, and the callback to run when loading ends.
		/// </summary>
		public delegate void LoadTexture(uint uTextureID, int textureIndex, TextureInfo textureInfo, MaterialMgr.LoadTextureFinishedCallback callback);

		public delegate void LoadTextureFinishedCallback(int textureIndex, TextureInfo textureInfo);
	}
}
