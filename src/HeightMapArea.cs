/*
 * Manages one square patch of terrain mesh and picks its level of detail from its distance band,
 * its stored complexity and the view distance. It uses a two-step protocol: SetPreLodType records
 * a pending area type and LOD, and CheckIsNeedUpdate compares the pending values and the
 * neighbours' edge LODs with what was last built. ShowArea then builds the mesh through the shared
 * HeightMapMeshCreator and commits the pending values as current. The previous GameObject and
 * meshes are kept until the new ones exist, then destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
	/// <summary>
	/// 每个区域都会具有一个精细度
	/// 精细度由lod控制
	/// 每次更新区域时，根据距离判断当前区域的显示精细度
	/// </summary>
	public class HeightMapArea
	{
		/// <summary>
		/// Complexity thresholds used when choosing the LOD for mid and far areas.
		/// </summary>
		static readonly float complexDifference0 = 1.0f;
		static readonly float complexDifference1 = 10.0f;
		static readonly float complexDifference2 = 20.0f;

		/// <summary>
		/// View-distance band edges; each band from 128 up to 1024 lowers the LOD one step, and
		/// 1024 or more forces Lod4.
		/// </summary>
		static readonly float DistanceViewDifference0 = 128.0f;
		static readonly float DistanceViewDifference1 = 256.0f;
		static readonly float DistanceViewDifference2 = 512.0f;
		static readonly float DistanceViewDifference3 = 1024.0f;

		//区域类型
		public enum AreaType
		{
			NoArea = 0,//该区域没有被创建,没有任何内容
			NearArea,//距离最近的网格区域
			MidArea,//距离中间的网格区域
			FarArea//距离最远的网格区域
		};

		//用于高度矩阵边缘对齐
		private BoundLodType m_boundLodType;

		//当前区域的复杂度
		private float m_complexValue = 0;
		//当前区域的类型
		private AreaType m_curAreaType = AreaType.NoArea;
		//前一个状态的区域类型
		private AreaType m_preAreaType = AreaType.NoArea;

		//标记当前高度地图是否已经被编辑
		public bool m_isEdited = false;

		//当前区域的细节度
		private LodType m_curLodType = LodType.Lod4;
		//前一个状态区域的细节度
		private LodType m_preLodType = LodType.Lod4;

		//是否需要碰撞
		bool m_isNeedCollider = false;

		//区域的列表
		List<Mesh> m_listMesh = new List<Mesh>();
		//前一个区域列表
		List<Mesh> m_preLstMesh = new List<Mesh>();

		Transform m_transParent;
		//当前游戏物体
		GameObject m_areaObject = null;
		//前一个游戏物体
		GameObject m_preAreaObject = null;

		public List<Mesh> Meshes
		{
			get { return m_listMesh; }
		}

		int m_areaX;
		int m_areaZ;
		int m_areaPointCount;

		/// <summary>
		/// Supplies LowestLodType, the cap applied to every chosen LOD.
		/// </summary>
		HeightMapData m_highMapData;

		public HeightMapArea(HeightMapData highMapTerrain,
			Transform transPareant, int areaX, int areaZ, int areaPointCount)
		{
			m_transParent = transPareant;
			m_areaX = areaX;
			m_areaZ = areaZ;
			m_areaPointCount = areaPointCount;

			m_highMapData = highMapTerrain;
		}

		public LodType GetPreLodType()
		{
			return m_preLodType;
		}

		/// <summary>
		/// The result is only pending: it is stored in the "pre" fields and takes effect at the
		/// next ShowArea. An edited area skips the complexity and distance reductions, but it is
		/// still capped by GetCanUseLodType.
		/// </summary>
		public void SetPreLodType(AreaType areaType, LodType baseLodType, float viewDistaneTerrain)
		{
			LodType lodType;

			//如果被编辑了，就返回最高精度
			if (m_isEdited)
			{
				lodType = baseLodType;
			}
			else
			{
				//创建细节度时，复杂度会增大细节度，距离会增大复杂度
				lodType = this.GetLodLevelByComplexAndLodArea(areaType, baseLodType, m_complexValue);
				lodType = ChangeLodLevelByDistance(lodType, viewDistaneTerrain);
			}

			//根据低点数限制
			lodType = GetCanUseLodType(lodType);

			m_preAreaType = areaType;
			m_preLodType = lodType;
		}

		//限制加载的最小LOD
		LodType GetCanUseLodType(LodType curLodType)
		{
			LodType lodType = curLodType;

			// Clamps by enum order: any LOD whose value exceeds LowestLodType is replaced by it.
			if (lodType > m_highMapData.LowestLodType)
			{
				lodType = m_highMapData.LowestLodType;
			}

			return lodType;
		}

		//通过复杂度和LOD区域来确定LOD级别
		LodType GetLodLevelByComplexAndLodArea(AreaType areaType, LodType baseLodType, float complex)
		{
			// This reads the stored m_complexValue from the last build. Near areas keep the base
			// LOD, and mid areas drop one step when complexity is below 10. Far areas drop one
			// step at 10 or more, three steps between 1 and 10, and fall to Lod4 below 1. NoArea
			// also gets Lod4.
			LodType lodType = baseLodType;
			switch (areaType)
			{
				case AreaType.NearArea:
					break;
				case AreaType.MidArea:
					//在同一层的，低细节度
					if (m_complexValue < complexDifference1)
					{
						lodType = HeightMapMeshCreator.GetLowerLodType(lodType);
					}
					break;
				case AreaType.FarArea: //远区域处理
					if (m_complexValue >= complexDifference1)
					{
						lodType = HeightMapMeshCreator.GetLowerLodType(lodType);
					}
					if (m_complexValue >= complexDifference0
						&& m_complexValue < complexDifference1)
					{
						lodType = HeightMapMeshCreator.GetLowerLodType(lodType);
						lodType = HeightMapMeshCreator.GetLowerLodType(lodType);
						lodType = HeightMapMeshCreator.GetLowerLodType(lodType);
					}
					else if(m_complexValue < complexDifference0)
					{
						lodType = LodType.Lod4;
					}
					break;
				default:
					lodType = LodType.Lod4;
					break;
			}

			return lodType;
		}

		LodType ChangeLodLevelByDistance(LodType lodType, float distance)
		{
			LodType lodEx = lodType;

			// The ranges do not overlap, so at most one step is removed. For example, 300 falls
			// only in [256,512) and lowers the LOD once.
			if (distance >= DistanceViewDifference0
				&& distance < DistanceViewDifference1)
			{
				lodEx = HeightMapMeshCreator.GetLowerLodType(lodEx);
			}
			if (distance >= DistanceViewDifference1
				&& distance < DistanceViewDifference2)
			{
				lodEx = HeightMapMeshCreator.GetLowerLodType(lodEx);
			}
			if (distance >= DistanceViewDifference2
				&& distance < DistanceViewDifference3)
			{
				lodEx = HeightMapMeshCreator.GetLowerLodType(lodEx);
			}
			else if (distance >= DistanceViewDifference3)
			{
				lodEx = LodType.Lod4;
			}

			return lodEx;
		}

		/// <summary>
		/// 检查当前区域是否需要更新,用于边缘对齐
		/// </summary>
		public bool CheckIsNeedUpdate(LodType up, LodType down, LodType left, LodType right)
		{
			//如果地形被编辑过，就重新计算
			if (m_isEdited)
			{
				return true;
			}
			//如果边缘对齐，且前后数据相同
			//那么就不需要重建这个区域
			if (m_boundLodType.UpLodType == up &&
				m_boundLodType.DownLodType == down &&
				m_boundLodType.leftLodType == left &&
				m_boundLodType.RightLodType == right &&
				m_preLodType == m_curLodType &&
				m_preAreaType == m_curAreaType)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// 设置边缘对齐处理
		/// </summary>
		public void SetBoundLodType(LodType up, LodType down, LodType left, LodType right)
		{
			m_boundLodType.UpLodType = up;
			m_boundLodType.DownLodType = down;
			m_boundLodType.leftLodType = left;
			m_boundLodType.RightLodType = right;
		}


		/// <summary>
		/// 显示区域
		/// </summary>
		/// <param name="isAllUseCollider">是否碰撞</param>
		public void ShowArea(bool isAllUseCollider)
		{
			//保存之前数据
			m_preAreaObject = m_areaObject;
			// The old meshes are copied into m_preLstMesh before m_listMesh is cleared, so
			// ClearCache can destroy them after the rebuild.
			m_preLstMesh.AddRange(m_listMesh);

			m_isNeedCollider = false;
			// The collider flag depends on the pending area type, which is set by SetPreLodType.
			if (m_preAreaType == AreaType.NearArea || isAllUseCollider)
			{
				m_isNeedCollider = true;
			}
			//一个区域保留一个格子的覆盖层，算上自己点
			int index = m_areaPointCount - 1;

			m_listMesh.Clear();
			//复杂度是网格里面的复杂度累加，所以不需要平均
			m_areaObject = HeightMapMeshCreator.GetInstance().Create(m_areaX * index,
				m_areaZ * index, m_areaPointCount,
				m_isNeedCollider, m_preLodType, ref m_listMesh, ref m_complexValue,
				m_boundLodType.UpLodType, m_boundLodType.DownLodType,
				m_boundLodType.leftLodType, m_boundLodType.RightLodType);

			//更新当前区域的细化程度等
			m_curAreaType = m_preAreaType;
			m_curLodType = m_preLodType;

			if (m_areaObject != null)
			{
				m_areaObject.transform.SetParent(m_transParent);
			}

			//每次创建完成之后，就清除缓存
			ClearCache();

			//变化标志清零
			m_isEdited = false;
		}

		//清除之前的数据
		void ClearCache()
		{
			//清除数据；
			if (m_preAreaObject != null)
			{
				GameObject.Destroy(m_preAreaObject);
				m_preAreaObject = null;
			}

			foreach (Mesh mesh in m_preLstMesh)
			{
				GameObject.Destroy(mesh);
			}
			m_preLstMesh.Clear();
		}

		//清除区域
		public void ClearArea()
		{
			//如果之前已经被清除掉了
			if (m_curAreaType == AreaType.NoArea)
			{
				return;
			}

			m_isEdited = false;

			ClearCache();

			m_curAreaType = AreaType.NoArea;
			m_preAreaType = AreaType.NoArea;

			m_curLodType = LodType.Lod4;
			m_preLodType = LodType.Lod4;

			if (m_areaObject != null)
			{
				//销毁Mesh
				foreach (Mesh mesh in m_listMesh)
				{
					GameObject.Destroy(mesh);
				}

				m_listMesh.Clear();
				GameObject.Destroy(m_areaObject);
				m_areaObject = null;
			}
		}

		//设置材质
		public void SetEdgeTerrainMaterial(Material mat)
		{
			if (m_areaObject)
			{
				// Only direct children named "EdgeTerrain" are changed.
				foreach (Transform temp in m_areaObject.transform)
				{
					if (temp.name == "EdgeTerrain")
					{
						temp.gameObject.GetComponent<MeshRenderer>().material = mat;
					}
				}
			}
		}

		//区域刷新
		public void Refresh()
		{
			// Rebuilds with the last pending LOD. It passes the current collider flag as the
			// override, so an area that had a collider keeps one.
			if (m_curAreaType == AreaType.NoArea)
			{
				return;
			}

			ShowArea(m_isNeedCollider);
		}
	}
}
