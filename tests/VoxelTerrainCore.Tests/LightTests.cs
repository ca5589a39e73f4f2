/*
 * Tests lights made through LightBaseManager.Instance on both terrain types. It covers the
 * defaults a new light gets, settings kept through a save and load of the map file, deletion by
 * guid, the directional light left out of the registry, helper renderers by run mode, and
 * old-format light records converted into the new info. Dispose destroys the terrain and runs a
 * frame so the next test starts without one. After a reload the manager instance is fetched again
 * rather than reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VoxelTerrainCore.Utils;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // Lights on a terrain through LightBaseManager.Instance (the LightPlayManager the terrain sets up), saved with the
    // map's file and loaded back from it.
    public class LightTests : IDisposable
    {
        // The save side's light part, reached as VoxelMapNormalData.CollectNormalData/AnalyzeNormalData reach it.
        class LightData : VoxelMapNormalDataNew
        {
            /// <summary>
            /// Requires CollectLightInfo to succeed, which fills lightInfo from the lights that
            /// exist now.
            /// </summary>
            public void Collect() { Assert.True(CollectLightInfo()); }
        }

        static TerrainMap CreateTerrain(TerrainType type)
        {
            return TestWorld.CreateWithoutCamera(type);
        }

        public void Dispose()
        {
            TerrainMgr.Instance.DestroyTerrain(null, true);
            // The frame lets the loop process the teardown before the next test creates a terrain.
            EngineLoop.RunFrame();
        }

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain)]
        [InlineData(TerrainType.HeightMap_Terrain)]
        public void PointAndSpotLightsKeepTheirSettingsThroughSaveAndLoad(TerrainType type)
        {
            TerrainMap map = CreateTerrain(type);
            LightBaseManager lights = LightBaseManager.Instance;
            PointLight point = lights.CreateLight<PointLight>(LightType.Point);
            SpotLight spot = lights.CreateLight<SpotLight>(LightType.Spot);
            // New lights take the manager's defaults and sit under the terrain's "lights" object.
            Assert.Equal(3f, point.GetIntensity());
            Assert.Equal(10f, point.GetRange());
            Assert.Equal(Color.white, point.GetColor());
            Assert.Equal(30f, spot.GetSpotAngle());
            Assert.Same(map.lightParent.transform, spot.transform.parent);

            point.transform.position = new Vector3(4, 5, 6);
            point.SetColor(new Color(1f, 0.5f, 0.25f, 1f));
            point.SetIntensity(2f);
            point.SetRange(7f);
            spot.transform.position = new Vector3(8, 9, 10);
            spot.SetColor(new Color(0.2f, 0.4f, 0.6f, 1f));
            spot.SetIntensity(1.5f);
            spot.SetRange(12f);
            spot.SetSpotAngle(45f);

            MapFiles.SaveAndLoad();
            // The manager is read again after the reload instead of reusing the earlier reference.
            lights = LightBaseManager.Instance;

            List<BaseLight> loaded = lights.GetAllLight();
            // Exactly the two saved lights come back, so nothing is duplicated on load.
            Assert.Equal(2, loaded.Count);
            BaseLight p = loaded.Single(l => l.GetLightType() == LightType.Point);
            SpotLight s = (SpotLight)loaded.Single(l => l.GetLightType() == LightType.Spot);
            Assert.Equal(new Vector3(4, 5, 6), p.transform.position);
            Assert.Equal(new Color(1f, 0.5f, 0.25f, 1f), p.GetColor());
            Assert.Equal(2f, p.GetIntensity());
            Assert.Equal(7f, p.GetRange());
            Assert.Equal(new Vector3(8, 9, 10), s.transform.position);
            Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1f), s.GetColor());
            Assert.Equal(1.5f, s.GetIntensity());
            Assert.Equal(12f, s.GetRange());
            Assert.Equal(45f, s.GetSpotAngle());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void DeleteByGuidRemovesThatLightOnly()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            LightBaseManager lights = LightBaseManager.Instance;
            PointLight first = lights.CreateLight<PointLight>(LightType.Point);
            PointLight second = lights.CreateLight<PointLight>(LightType.Point);
            GameObject firstHit = first.GetComponentInChildren<Collider>().gameObject;
            GameObject secondHit = second.GetComponentInChildren<Collider>().gameObject;

            lights.DeleteByGuid(first.GUID);
            EngineLoop.RunFrame();

            // Unity's overloaded == reports a destroyed object as null, which is why the frame
            // runs first.
            Assert.True(first == null);
            Assert.Equal(new List<BaseLight> { second }, lights.GetAllLight());
            // The deleted light's collider child no longer maps to any light, while the other
            // light's still maps to it.
            Assert.False(lights.TryGetLightDataByGameObject(firstHit, out BaseLight _));
            Assert.True(lights.TryGetLightDataByGameObject(secondHit, out BaseLight found));
            Assert.Same(second, found);
        }

        [Fact]
        public void DirectionalLightIsMadeButNotRegistered()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            LightBaseManager lights = LightBaseManager.Instance;
            lights.CreateLight<PointLight>(LightType.Point);

            // LightType.Line makes a Unity directional light.
            GameObject dir = lights.CreateLight(LightType.Line);

            Assert.Equal(UnityEngine.LightType.Directional, dir.GetComponent<Light>().type);
            // Only the point light counts; the directional one is kept out of the registry.
            Assert.Equal(1, lights.GetLightCount());
            var data = new LightData();
            data.Collect();
            // The save data collects just that one point light as well.
            Assert.Single(data.lightInfo.pointLightList);
            lights.Clear();
            Assert.Equal(0, lights.GetLightCount());
        }

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain, RuntimeMode.Edit, true)]
        [InlineData(TerrainType.HeightMap_Terrain, RuntimeMode.Play, false)]
        public void HelperRenderersAreHiddenInPlayMode(TerrainType type, RuntimeMode mode, bool visible)
        {
            TerrainMap map = CreateTerrain(type);
            // The mode is set before the light is made, and one frame then updates its helper
            // renderer.
            map.SetMapRunTimeMode(mode);
            SpotLight spot = LightBaseManager.Instance.CreateLight<SpotLight>(LightType.Spot);

            EngineLoop.RunFrame();

            Assert.Equal(visible, spot.GetComponentInChildren<Renderer>().enabled);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void LegacyLightsAreConvertedFieldByField()
        {
            // Both old lights share this one common record, so each converted light must carry
            // every field of it, and the spot light must also carry its angle of 9.
            var common = new SerialiableLightCommonData
            {
                name = "lamp", posX = 1, posY = 2, posZ = 3, rotateX = 4, rotateY = 5, rotateZ = 6,
                colorR = 0.1f, colorG = 0.2f, colorB = 0.3f, colorA = 0.4f, range = 7, intensity = 8,
            };
            var old = new SerialiableMap
            {
                MapInfo = new SerialiableMapInfo { BlockXNumPerChunk = 8, BlockSizeX = 0.5f, MapSizeX = 2, MapSizeY = 1, MapSizeZ = 2 },
                Materials = new SerialiableMaterials { dicIndexTextureInfo = new Dictionary<ushort, SerialiableTextureInfo>() },
                dicBlockDatas = new Dictionary<Vector3i, List<SerialiableBlockData>>(),
                decorations = new SerialiableDecorations(),
                lights = new SerialiableLights
                {
                    lstPointLight = new List<SerialiablePointLight> { new SerialiablePointLight { commonData = common } },
                    lstSpotLight = new List<SerialiableSpotLight> { new SerialiableSpotLight { commonData = common, spotData = new SerialiableSpotLightData { SpotAngle = 9 } } },
                },
                simpleWater = new SerialiableSimpleWater(),
            };

            LightInfo info = VoxelMapFileDataConveter.OldFileData2NewFileData(old).normalData.lightInfo;

            PointLightInfo p = info.pointLightList.Single();
            SpotLightInfo s = info.spotLightList.Single();
            // Each side is gathered into a single array, so one assert covers every field in
            // order.
            Assert.Equal(new object[] { "lamp", 1f, 2f, 3f, 4f, 5f, 6f, 0.1f, 0.2f, 0.3f, 0.4f, 7f, 8f },
                new object[] { p.name, p.posX, p.posY, p.posZ, p.rotateX, p.rotateY, p.rotateZ, p.colorR, p.colorG, p.colorB, p.colorA, p.range, p.intensity });
            Assert.Equal(new object[] { "lamp", 1f, 2f, 3f, 4f, 5f, 6f, 0.1f, 0.2f, 0.3f, 0.4f, 7f, 8f, 9f },
                new object[] { s.name, s.posX, s.posY, s.posZ, s.rotateX, s.rotateY, s.rotateZ, s.colorR, s.colorG, s.colorB, s.colorA, s.range, s.intensity, s.SpotAngle });
        }
    }
}
