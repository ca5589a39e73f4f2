using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VoxelTerrainCore;
using VoxelTerrainCore.AutoCreateTerrain;
using VoxelTerrainCore.Script.Road;
using Xunit;
using Xunit.Abstractions;

namespace VoxelTerrainCore.Tests
{
    public class SlopeGround : TerrainMap
    {
        public static float Height(float x, float z) { return 1f + 0.25f * x; }
        public override bool CalculateVertices(ref Vector3 v) { v.y = Height(v.x, v.z); return true; }
        public override bool TryGetHeight(Vector2 xz, out float height) { height = Height(xz.x, xz.y); return true; }
        public override Vector3? GetFireTarget_ByDecorationPos(Vector3 pos) => throw new NotSupportedException();
        public override int GetCountAllTexId() => throw new NotSupportedException();
        internal override bool LoadMapFile(Stream stream, string extension, RuntimeMode mode, Action<Action> onMeshCreated = null, OceanConfig oceanConfig = null, List<AreaWaterConfig> listAreaConfig = null) => throw new NotSupportedException();
        public override void SaveToFile(string strMapFileName, string strConfigFileName, string strRootPath) => throw new NotSupportedException();
        public override int GetMaxCY() => throw new NotSupportedException();
        public override List<int> GetAllTexList() => throw new NotSupportedException();
        public override float GetBlendUpperLimit() => throw new NotSupportedException();
        public override void SetBlendUpperLimit(float upperLimit) => throw new NotSupportedException();
        public override void SetConfigFileMapFileGuid(string strConfigFile, string strMapFileGuid, string strRootPath) => throw new NotSupportedException();
        public override bool CheckIsGroove(Vector3 hitPos, ref Vector3i pos) => throw new NotSupportedException();
        public override int CompareXRangeWith(int x) => throw new NotSupportedException();
        public override int CompareZRangeWith(int z) => throw new NotSupportedException();
        public override bool IsOutOfXZRange(Vector3i pos) => throw new NotSupportedException();
        public override float GetUnit() => throw new NotSupportedException();
        public override float GetCurPrecison() => throw new NotSupportedException();
        public override bool GetTextureIdByWorldPos(Vector3 worldPos, ref int texId) => throw new NotSupportedException();
        public override bool GetTextureIdListByWorldPos(Vector3 worldPos, ref List<int> texIdList, ref int texId) => throw new NotSupportedException();
        public override bool TryGetMaxHeight(out Vector3 worldPos) => throw new NotSupportedException();
        public override void ChangeFromHeightMap(AutoCreatedTerrainData autoCreatedTerrainData, bool resetUnusedBlocks = false, ChangeFromHeightMapFinsih FinsihCallBack = null) => throw new NotSupportedException();
        public override void CreateTerraMapByFillMap(int longSize, int wideSize, int heightSize, List<FillAreaInfo> m_list, uint uTerraTextureID) => throw new NotSupportedException();
        public override Vector3i GetAutoCreateDataSize() => throw new NotSupportedException();
        public override Vector3 TransPosInTerrain(Vector3 worldPos) => throw new NotSupportedException();
        public override Vector2 TryGetUVInHeightMap(Vector3 worldPos) => throw new NotSupportedException();
        public override void SetUseAllCollider(bool flag) => throw new NotSupportedException();
        public override bool ChangePrecision(int precison) => throw new NotSupportedException();
        protected override void ReplaceTexture(int oldTextureIndex, int newTextureIndex) => throw new NotSupportedException();
        public override bool CheckBoundXZInTerrain(Bounds bound) => throw new NotSupportedException();
    }

    public class RoadScratchTmp
    {
        readonly ITestOutputHelper o;
        public RoadScratchTmp(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Scratch()
        {
            EngineLoop.Reset();
            MaterialMgr.CreateInstance();
            var ground = new GameObject("ground").AddComponent<SlopeGround>();
            o.WriteLine("instance " + (TerrainMap.GetInstance() != null));
            foreach (var e in EngineLoop.Exceptions) o.WriteLine("EX " + e);
        }
    }
}
