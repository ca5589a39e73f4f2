/*
 * Tests the terrain's distance view from end to end. Each test builds a terrain through TestWorld,
 * then drives the singleton DistanceViewManager._Instance to create, move, turn, switch, remove or
 * delete the far and near views, and checks the transforms that result. Bundles load in
 * coroutines, so tests pump EngineLoop frames through RunUntil before they look at any view
 * object, and a frame that threw fails the test. Persistence is checked in one of two ways: a full
 * MapFiles.SaveAndLoad, or the narrower VRViewData round trip (collect, write, read back), after
 * which Reload puts the view onto a fresh terrain. xUnit disposes the class after each test, so
 * Dispose destroys that test's terrain before the next test builds its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NdrServer;
using UnityEngine;
using VoxelTerrainCore.Utils;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // The distance view through DistanceViewManager on the terrain prefab: far mountains (copies of a template, one per
    // child of its template info, under a root) and near scenery (a bundle under TerrainModulePlugin/DisTantView/),
    // their height, rotation and switches, and their VRViewInfo as the map's save (CollectVRViewInfo, WriteVRViewInfo)
    // and load (ReadVRViewInfo, LoadVRView) pass it on.
    public class DistanceViewTests : IDisposable
    {
        /// <summary>
        /// Local far-mountain template folder; after a local load GetPath(true) returns this exact
        /// string, and the server test reads its windows bundle from here.
        /// </summary>
        static readonly string FarMountainFolder = Application.streamingAssetsPath + "/TerrainModulePlugin/DisTantView/FarMountain";
        static readonly string NearSceneryPath = Application.streamingAssetsPath + "/TerrainModulePlugin/DisTantView/NearScenery.assetbundle";
        /// <summary>
        /// The GUID under which the server test publishes the far-mountain bundle; the save keeps
        /// it as sYjPath in place of a folder.
        /// </summary>
        const string FarMountainId = "5b0d3c1e-0000-4000-8000-0000000000a1";

        // The save side's distance-view part, reached as VoxelMapNormalData.CollectNormalData/AnalyzeNormalData reach it.
        class VRViewData : VoxelMapNormalDataNew
        {
            /// <summary>
            /// CollectVRViewInfo fills vrViewInfo from the current manager state; a false result
            /// fails the test at once rather than saving partial data.
            /// </summary>
            public void Collect() { Assert.True(CollectVRViewInfo()); }

            /// <summary>
            /// Passes the collected info through WriteVRViewInfo and ReadVRViewInfo over an
            /// in-memory byte stream, as the map file does, so later checks see data that has been
            /// through the binary format.
            /// </summary>
            public void ReadBack()
            {
                var stream = new MemoryStream();
                var bw = new BinaryWriter(stream);
                // WriteVRViewInfo takes the writer by ref, so it is passed as a local variable.
                WriteVRViewInfo(ref bw);
                ReadVRViewInfo(new ByteArrayReader(stream.ToArray()));
            }
        }

        static TerrainMap CreateTerrain(TerrainType type)
        {
            // The terrain is made without a camera; the tests only inspect transforms, colliders
            // and saved data.
            return TestWorld.CreateWithoutCamera(type);
        }

        public void Dispose()
        {
            // The destroy is followed by one frame so that work deferred to the frame's end
            // finishes before the next test creates a terrain.
            TerrainMgr.Instance.DestroyTerrain(null, true);
            EngineLoop.RunFrame();
        }

        // Runs frames until done (bundles come in coroutines, the server's in real time).
        static void RunUntil(Func<bool> done)
        {
            // The message is what a timeout reports. The exception check runs afterwards because a
            // coroutine can throw even when the awaited condition later came true.
            TestWorld.RunUntil(done, "the view did not come");
            Assert.Empty(EngineLoop.Exceptions);
        }

        static GameObject FarMountainTemplate()
        {
            GameObject template = null;
            // The template arrives through a callback. The lambda writes the captured local, and
            // RunUntil pumps frames until it is set.
            DecorationTemplateMgr.GetInstance().AddDisTemplateByLocalPath(FarMountainFolder, (obj) => template = obj);
            RunUntil(() => template != null);
            return template;
        }

        static TemplateInfo TwoMountains()
        {
            // Two copies: the first at (300, 0, 0), scale 2, turned 90 degrees; the second at (0,
            // -10, -400), scale 1, turned -30. nCount matches the child count, and the removal
            // test checks that it drops to 1.
            var info = new TemplateInfo { name = "远山", nCount = 2 };
            info.m_lChildInfo.Add(new ChildTemplate(new Vector3(300, 0, 0), new Vector3(2, 2, 2), Quaternion.Euler(0, 90, 0)));
            info.m_lChildInfo.Add(new ChildTemplate(new Vector3(0, -10, -400), Vector3.one, Quaternion.Euler(0, -30, 0)));
            return info;
        }

        static VRViewData Save()
        {
            // Collect, then the byte round trip; the returned object's vrViewInfo is what Reload
            // and the assertions use.
            var data = new VRViewData();
            data.Collect();
            data.ReadBack();
            return data;
        }

        // A new session: the terrain destroyed, a new one made, the saved view loaded onto it.
        static DistanceViewManager Reload(VRViewData data, TerrainType type = TerrainType.Voxel_Terrain)
        {
            // Destroy the old terrain and run a frame before creating the new one, so LoadVRView
            // receives a terrain in a fresh state, as in a new session.
            TerrainMgr.Instance.DestroyTerrain(null, true);
            EngineLoop.RunFrame();
            TerrainMap map = CreateTerrain(type);
            DistanceViewManager._Instance.LoadVRView(data.vrViewInfo, map);
            return DistanceViewManager._Instance;
        }

        static void AssertPlaced(Transform t, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            // Tolerances: position within 1e-3 units, rotation within 0.01 degrees, world (lossy)
            // scale within 1e-4. Each message gives the actual value against the expected one.
            Assert.True((t.position - position).magnitude < 1e-3f, t.name + " at " + t.position + ", not " + position);
            Assert.True(Quaternion.Angle(t.rotation, rotation) < 0.01f, t.name + " turned " + t.rotation.eulerAngles + ", not " + rotation.eulerAngles);
            Assert.True((t.lossyScale - scale).magnitude < 1e-4f, t.name + " scaled " + t.lossyScale + ", not " + scale);
        }

        // Each copy at its child's place under a root lifted to height and turned by rotation.
        static void AssertMountains(GameObject far, List<ChildTemplate> children, int height, float rotation)
        {
            // Children are compared by index, so order matters. For height 12 and rotation 22.5,
            // child 0 at (300, 0, 0) is expected at (300 cos 22.5, 12, -300 sin 22.5), about
            // (277.2, 12, -114.8), turned 112.5 degrees, with world scale 2.
            Quaternion turn = Quaternion.Euler(0, rotation, 0);
            Assert.Equal(children.Count, far.transform.childCount);
            for (int i = 0; i < children.Count; i++)
                AssertPlaced(far.transform.GetChild(i), new Vector3(0, height, 0) + turn * children[i].pos, turn * children[i].rotate, children[i].scale);
        }

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain)]
        [InlineData(TerrainType.HeightMap_Terrain)]
        public void ViewsCreatedMovedAndRotatedKeepTheirPlaceThroughSaveAndLoad(TerrainType type)
        {
            TerrainMap map = CreateTerrain(type);
            DistanceViewManager views = DistanceViewManager._Instance;
            TemplateInfo info = TwoMountains();
            // The create call sets height 5 and rotation 10. The later ChangHight and ChangRotate
            // replace those values rather than adding to them, which is why the checks use 12 and
            // 22.5.
            views.CreateView_YJ_Online(FarMountainFolder, info, FarMountainTemplate(), 5, 10);
            views.ChangHight(12, true);
            views.ChangRotate(22.5f, true);
            // The near scenery loads asynchronously, so GetViewObj(false) stays null until
            // RunUntil has pumped enough frames.
            views.CreateViewByPath(NearSceneryPath, false);
            RunUntil(() => views.GetViewObj(false) != null);
            views.ChangHight(3, false);
            views.ChangRotate(45, false);

            GameObject far = views.GetViewObj(true);
            // The far root takes the TemplateInfo's name, and both roots hang directly under the
            // terrain's transform.
            Assert.Equal("远山", far.name);
            Assert.Same(map.transform, far.transform.parent);
            Assert.Same(map.transform, views.GetViewObj(false).transform.parent);
            AssertMountains(far, info.m_lChildInfo, 12, 22.5f);
            AssertPlaced(views.GetViewObj(false).transform, new Vector3(0, 3, 0), Quaternion.Euler(0, 45, 0), Vector3.one);
            // True here because both views came from local paths; the server test shows false for
            // a GUID load.
            Assert.True(map.isHasUseLocalVRView());

            // A full map save and load. The returned map is the new terrain, and the manager is
            // fetched again before waiting for both views to reload.
            map = MapFiles.SaveAndLoad();
            views = DistanceViewManager._Instance;
            RunUntil(() => views.GetViewObj(true) != null && views.GetViewObj(false) != null);

            // After the reload, the far view still reports the folder it was loaded from, not a
            // copy's path.
            Assert.Equal(FarMountainFolder, views.GetPath(true));
            Assert.Equal("远山", views.GetViewObj(true).name);
            Assert.Same(map.transform, views.GetViewObj(false).transform.parent);
            AssertMountains(views.GetViewObj(true), info.m_lChildInfo, 12, 22.5f);
            AssertPlaced(views.GetViewObj(false).transform, new Vector3(0, 3, 0), Quaternion.Euler(0, 45, 0), Vector3.one);
        }

        [Fact]
        public void FarMountainsComeFromTheServerByGuid()
        {
            // A unique temp folder per run, so parallel or repeated runs never share published
            // files; the finally block removes it even when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), "distview-tests-" + Guid.NewGuid().ToString("N"));
            // Publishes the local windows bundle under FarMountainId so the server can serve it by
            // GUID.
            TestWorld.Publish(folder, FarMountainId, "FarMountain.assetbundle", File.ReadAllBytes(FarMountainFolder + "/windows/FarMountain.assetbundle"));
            try
            {
                using (var server = new ResourceServer(folder))
                {
                    TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
                    var client = TestWorld.NdrClient(server.Url);
                    // Directs AssetBundleLoader at the test server; without it LoadYJView could
                    // not fetch the GUID.
                    AssetBundleLoader.Instance.SetDownLoadResource(client);

                    DistanceViewManager views = DistanceViewManager._Instance;
                    // The GUID load takes no height, so the mountains stand at height 0, as the
                    // assertion below expects.
                    views.LoadYJView(FarMountainId, TwoMountains());
                    RunUntil(() => views.GetViewObj(true) != null);
                    views.ChangRotate(15, true);
                    AssertMountains(views.GetViewObj(true), TwoMountains().m_lChildInfo, 0, 15);
                    // A server-loaded view does not count as a local distance view.
                    Assert.False(map.isHasUseLocalVRView());

                    VRViewData data = Save();
                    // The save keeps the GUID itself as the far path.
                    Assert.Equal(FarMountainId, data.vrViewInfo.sYjPath);
                    // The reload is done by hand rather than through Reload so the download client
                    // can be set again after the new terrain exists and before LoadVRView requests
                    // the bundle.
                    TerrainMgr.Instance.DestroyTerrain(null, true);
                    EngineLoop.RunFrame();
                    map = CreateTerrain(TerrainType.Voxel_Terrain);
                    AssetBundleLoader.Instance.SetDownLoadResource(client);
                    views = DistanceViewManager._Instance;
                    views.LoadVRView(data.vrViewInfo, map);
                    RunUntil(() => views.GetViewObj(true) != null);

                    Assert.Equal(FarMountainId, views.GetPath(true));
                    // Rotation 15 survives the GUID round trip just as it survives a folder round
                    // trip.
                    AssertMountains(views.GetViewObj(true), TwoMountains().m_lChildInfo, 0, 15);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MissingFarTemplateStillLoadsTheNearScenery()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            DistanceViewManager views = DistanceViewManager._Instance;
            // The overload without height and rotation; only the path and the near view matter
            // here.
            views.CreateView_YJ_Online(FarMountainFolder, TwoMountains(), FarMountainTemplate());
            views.CreateViewByPath(NearSceneryPath, false);
            RunUntil(() => views.GetViewObj(false) != null);
            VRViewData data = Save();
            // Points the saved far path at a folder that does not exist, while the near path stays
            // valid.
            data.vrViewInfo.sYjPath = FarMountainFolder + "-gone";

            views = Reload(data);
            RunUntil(() => views.GetViewObj(false) != null);
            // Extra frames give a late failure of the far load time to surface as an exception.
            EngineLoop.RunFrames(3);

            // The far view is simply absent. The near view still loaded, and no frame threw.
            Assert.Null(views.GetViewObj(true));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void SwitchesHideTheViewsAndAreSavedWithTheMap()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            DistanceViewManager views = DistanceViewManager._Instance;
            views.CreateView_YJ_Online(FarMountainFolder, TwoMountains(), FarMountainTemplate());
            views.CreateViewByPath(NearSceneryPath, false);
            RunUntil(() => views.GetViewObj(false) != null);
            // SetVRViewActive toggles activeSelf on both roots at once but does not change the
            // saved switches, as the reload below shows.
            views.SetVRViewActive(false);
            Assert.False(views.GetViewObj(true).activeSelf);
            Assert.False(views.GetViewObj(false).activeSelf);
            views.SetVRViewActive(true);
            Assert.True(views.GetViewObj(true).activeSelf);

            // The switches (not the momentary state) are what the map keeps.
            views.YJswitch = false;
            // With YJswitch false and ZJswitch left alone, only the far view comes back inactive.
            views = Reload(Save());
            RunUntil(() => views.GetViewObj(true) != null && views.GetViewObj(false) != null);

            Assert.False(views.GetViewObj(true).activeSelf);
            Assert.True(views.GetViewObj(false).activeSelf);
            Assert.False(views.YJswitch);
            Assert.True(views.ZJswitch);
        }

        [Fact]
        public void RemovedMountainIsLeftOutOfTheSave()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            DistanceViewManager views = DistanceViewManager._Instance;
            TemplateInfo info = TwoMountains();
            views.CreateView_YJ_Online(FarMountainFolder, info, FarMountainTemplate(), 4, 0);
            // Child 0 is the first copy, at (300, 0, 0).
            GameObject first = views.GetViewObj(true).transform.GetChild(0).gameObject;
            // A single copy counts as an editor mountain; the root that holds the copies does not.
            Assert.True(views.isOnEditorMoutain(first));
            Assert.False(views.isOnEditorMoutain(views.GetViewObj(true)));

            // Removal deactivates the copy, and the save then counts only the remaining copies.
            views.RemoveCurMountain(first);
            Assert.False(first.activeSelf);
            VRViewData data = Save();
            Assert.Equal(1, data.vrViewInfo.TemplateInfo.nCount);
            views = Reload(data);
            RunUntil(() => views.GetViewObj(true) != null);

            // Only the second child survives the reload, at height 4 with rotation 0, so
            // GetRange(1, 1) is the expected list.
            AssertMountains(views.GetViewObj(true), info.m_lChildInfo.GetRange(1, 1), 4, 0);
        }

        [Fact]
        public void DeletedViewsAreNotSaved()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            DistanceViewManager views = DistanceViewManager._Instance;
            views.CreateView_YJ_Online(FarMountainFolder, TwoMountains(), FarMountainTemplate());
            views.CreateViewByPath(NearSceneryPath, false);
            RunUntil(() => views.GetViewObj(false) != null);

            // Deleting both views takes effect after a frame. The near path becomes an empty
            // string, and the map no longer counts as using a local view.
            views.DeleteVRView(true);
            views.DeleteVRView(false);
            EngineLoop.RunFrame();
            Assert.Null(views.GetViewObj(true));
            Assert.Equal("", views.GetPath(false));
            Assert.False(map.isHasUseLocalVRView());
            VRViewData data = Save();
            // Both saved paths are empty strings, so loading them has nothing to fetch.
            Assert.Equal("", data.vrViewInfo.sYjPath);
            Assert.Equal("", data.vrViewInfo.sZjPath);
            views = Reload(data);
            // Five frames with nothing to wait for; both views must stay null and no load attempt
            // may throw.
            EngineLoop.RunFrames(5);

            Assert.Null(views.GetViewObj(true));
            Assert.Null(views.GetViewObj(false));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void UndoSnapshotRebuildsTheFarViewInPlace()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            DistanceViewManager views = DistanceViewManager._Instance;
            GameObject template = FarMountainTemplate();
            TemplateInfo info = TwoMountains();
            views.CreateView_YJ_Online(FarMountainFolder, info, template, 8, 40);
            // The undo snapshot of the far view holds its GUID (here the folder), its
            // TemplateInfo, its height as Position.y and its rotation.
            VRViewData_UnRedo before = views.ToUnRedoData(true);
            Assert.Equal(8f, before.Position.y);
            Assert.Equal(40, before.nRotate_y, 3);

            views.ChangHight(20, true);
            views.ChangRotate(100, true);
            // Rebuilds from the snapshot. The int casts truncate, so a snapshot rotation of 22.5
            // would come back as 22; 8 and 40 pass through unchanged.
            views.CreateView_YJ_Online(before.CurGuid, before.CurTemplateInfo, template, (int)before.Position.y, (int)before.nRotate_y);

            // The rebuild replaces the moved view in place, so the checks use the snapshot's 8 and
            // 40, not 20 and 100.
            AssertMountains(views.GetViewObj(true), info.m_lChildInfo, 8, 40);
        }

        [Fact]
        public void UiHearsOfTheViewThatChanged()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            DistanceViewManager views = DistanceViewManager._Instance;
            int far = 0, near = 0;
            // Registers only the near callback (false). The four far-side calls that follow must
            // not reach it.
            views.SetSyncToUICallBack(() => near++, false);
            views.CreateView_YJ_Online(FarMountainFolder, TwoMountains(), FarMountainTemplate());
            views.SetHightByRedoUndo(9, true);
            views.SetRotateByRedoUndo(9, true);
            // Even an empty path on the far side notifies the far callback: create, height, rotate
            // and this call make four.
            views.CreateViewByPath("", true);
            Assert.Equal(0, near);

            views.SetSyncToUICallBack(() => far++, true);
            views.CreateView_YJ_Online(FarMountainFolder, TwoMountains(), FarMountainTemplate());
            views.SetHightByRedoUndo(9, true);
            views.SetRotateByRedoUndo(9, true);
            views.CreateViewByPath("", true);
            // far is 4 from the second batch alone; the first batch ran before the far callback
            // was registered.
            Assert.Equal(4, far);
            Assert.Equal(0, near);

            views.CreateViewByPath(NearSceneryPath, false);
            RunUntil(() => views.GetViewObj(false) != null);
            views.SetHightByRedoUndo(9, false);
            // Near notifications: one for the near bundle's load and one for the height change.
            Assert.Equal(2, near);
            Assert.Equal(4, far);
        }

        [Fact]
        public void ExportCopiesBothViewsInPlace()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            DistanceViewManager views = DistanceViewManager._Instance;
            views.CreateView_YJ_Online(FarMountainFolder, TwoMountains(), FarMountainTemplate(), 7, 20);
            // The extra arguments put the near view at height 1 and rotation 90, which the
            // export's second child is checked against.
            views.CreateViewByPath(NearSceneryPath, false, 1, 90);
            RunUntil(() => views.GetViewObj(false) != null);

            // The export has the far view copied as child 0 and the near view as child 1, each in
            // its original place.
            GameObject export = map.ExportVRView();

            Assert.Equal("VRView", export.name);
            Assert.Equal(2, export.transform.childCount);
            AssertMountains(export.transform.GetChild(0).gameObject, TwoMountains().m_lChildInfo, 7, 20);
            AssertPlaced(export.transform.GetChild(1), new Vector3(0, 1, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
            // The live far view remains under the terrain, so the export copies it rather than
            // moving it.
            Assert.Same(map.transform, views.GetViewObj(true).transform.parent);
        }

        [Fact]
        public void HeightLeftAt999IsTheMapsOriginalHeight()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            DistanceViewManager views = DistanceViewManager._Instance;
            // Set before the views are created; the no-height overloads then place both views at
            // this height.
            views.nMapOrgHeight = 7;
            views.CreateView_YJ_Online(FarMountainFolder, TwoMountains(), FarMountainTemplate());
            views.CreateViewByPath(NearSceneryPath, false);
            RunUntil(() => views.GetViewObj(false) != null);
            Assert.Equal(7, views.GetYpos(true));
            Assert.Equal(7, views.GetYpos(false));

            // nMapOrgHeight is part of the saved view and is restored on load.
            views = Reload(Save());
            Assert.Equal(7, views.nMapOrgHeight);
        }

        [Fact]
        public void MountainsTakeTheEditLayerAndAColliderOnlyInEditMode()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            DistanceViewManager views = DistanceViewManager._Instance;
            // Layer index for edit mountains; the raycast mask 1 << layer ignores every other
            // collider.
            int layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_EditMountain);
            views.CreateView_YJ_Online(FarMountainFolder, TwoMountains(), FarMountainTemplate(), 5, 0);

            // The second copy (scale 1) stands at (0, 5-10, -400): its peak 60 above that.
            RaycastHit hit;
            // A ray straight down at x 0, z -400 can only hit the second copy. The first copy
            // stands at x 300.
            Assert.True(Physics.Raycast(new Vector3(0, 500, -400), Vector3.down, out hit, 1000, 1 << layer));
            Assert.Equal(55, hit.point.y, 3);
            // The layer sits on the second copy's first child, the object that carries the mesh
            // and collider.
            Assert.Equal(layer, views.GetViewObj(true).transform.GetChild(1).GetChild(0).gameObject.layer);

            // In play mode a rebuilt far view has no colliders anywhere under its root and no
            // longer uses the edit layer.
            map.SetMapRunTimeMode(RuntimeMode.Play);
            views.CreateView_YJ_Online(FarMountainFolder, TwoMountains(), FarMountainTemplate(), 5, 0);
            Assert.Null(views.GetViewObj(true).GetComponentInChildren<Collider>());
            Assert.NotEqual(layer, views.GetViewObj(true).transform.GetChild(1).GetChild(0).gameObject.layer);
        }
    }
}
