/*
 * Tests decorations on a terrain through TerrainMap: template loading, placing, editing, streaming
 * as the camera moves, combining into meshes, groups, the used list, and saving and loading with
 * the map. Every test starts from CreateTerrain, which resets the engine loop, starts a camera 26
 * units up and creates the terrain; Dispose destroys that world, stops the server and deletes the
 * temporary folder. Templates come from LoadTemplate, which runs frames until
 * DecorationTemplateMgr's callback answers. Tests that need server templates call StartServer
 * after CreateTerrain, because it points the client that terrain set-up made at this run's server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NdrServer;
using UnityEngine;
using VoxelTerrainCore.Utils;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // Decorations on a terrain through TerrainMap: templates from the shipped local folder and from the resource
    // server (by guid and by "json_" + json guid), placing, editing, streaming by camera area, combining, groups,
    // and decorations saved with the map's file and loaded back from it.
    public class DecorationTests : IDisposable
    {
        /// <summary>
        /// Resource ids and json guids published by StartServer; UnknownId is never published, so
        /// lookups of it find nothing.
        /// </summary>
        const string ServerId = "6c1e0d2a-0000-4000-8000-000000000001";
        const string JsonGuid = "6c1e0d2a-0000-4000-8000-000000000002";
        const string RockId = "6c1e0d2a-0000-4000-8000-000000000003";
        const string RockJsonGuid = "6c1e0d2a-0000-4000-8000-000000000004";
        const string UnknownId = "6c1e0d2a-0000-4000-8000-0000000000ff";
        /// <summary>
        /// The shipped pine template folder; the folder path itself serves as the template id and
        /// comes back as its resource id.
        /// </summary>
        static readonly string LocalPine = Application.streamingAssetsPath + "/LocalDecorations/【】【Pine】【tree】【】";
        /// <summary>
        /// The windows bundle inside that folder, which StartServer also publishes so the server
        /// pine has the same content.
        /// </summary>
        static readonly string PineBundle = LocalPine + "/windows/Pine.assetbundle";

        /// <summary>
        /// A separate folder for each test instance that holds the server's files and the local
        /// rock and lamp folders; Dispose deletes it recursively.
        /// </summary>
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "decoration-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Stays null unless StartServer ran, which is why Dispose checks it.
        /// </summary>
        ResourceServer m_Server;
        /// <summary>
        /// Kept so the streaming tests can move the camera away and back.
        /// </summary>
        Camera m_Camera;

        public void Dispose()
        {
            TestWorld.Destroy();
            if (m_Server != null)
            {
                m_Server.Dispose();
            }
            if (Directory.Exists(m_Folder))
            {
                Directory.Delete(m_Folder, true);
            }
        }

        TerrainMap CreateTerrain(TerrainType type)
        {
            // The loop is reset first so each test starts from a fresh loop.
            EngineLoop.Reset();
            m_Camera = TestWorld.StartWithCamera(new Vector3(0, 26, 0));
            return TestWorld.Create(type, new Vector3(32, 16, 32), 10);
        }

        // The replacement resource server with the shipped pine bundle under ServerId and its json record under
        // JsonGuid, and a "Rock" bundle under RockId / RockJsonGuid; the client TerrainMgr.Init made asks it.
        void StartServer()
        {
            // Read from the shipped folder, so the pine under ServerId matches the local pine.
            byte[] pine = File.ReadAllBytes(PineBundle);
            Publish(ServerId, "pine.assetbundle", pine);
            Publish(RockId, "rock.assetbundle", RockBundle());
            // The json records go in a "json" subfolder, one file per json guid; each record names
            // the template and gives as uid the resource id it loads, so "json_" + JsonGuid
            // resolves to ServerId.
            Directory.CreateDirectory(Path.Combine(m_Folder, "json"));
            File.WriteAllText(Path.Combine(m_Folder, "json", JsonGuid + ".json"),
                "{\"TerraDecoration\":{\"data\":{\"name\":\"ServerPine\",\"uid\":\"" + ServerId + "\",\"placeType\":\"ground\"}}}");
            File.WriteAllText(Path.Combine(m_Folder, "json", RockJsonGuid + ".json"),
                "{\"TerraDecoration\":{\"data\":{\"name\":\"Rock\",\"uid\":\"" + RockId + "\",\"placeType\":\"ground\"}}}");
            // The server serves m_Folder, and the asset loader is then pointed at a client for its
            // URL, so plain resource ids download from it.
            m_Server = new ResourceServer(m_Folder);
            AssetBundleLoader.Instance.SetDownLoadResource(TestWorld.NdrClient(m_Server.Url));
        }

        void Publish(string resourceId, string fileName, byte[] data)
        {
            TestWorld.Publish(m_Folder, resourceId, fileName, data);
        }

        // A rock: one cube-like mesh of 4 vertices with a box collider (a "big" decoration).
        static byte[] RockBundle()
        {
            // The archive is built in memory; leaveOpen true keeps the stream usable after the
            // archive is disposed, which writes the entries, so ToArray must come after the using
            // block.
            var ms = new MemoryStream();
            using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                Entry(zip, "Rock.prefab.json", "{\"name\":\"Rock\",\"components\":[" +
                    "{\"type\":\"UnityEngine.MeshFilter\",\"fields\":{\"sharedMesh\":{\"asset\":\"RockMesh\"}}}," +
                    "{\"type\":\"UnityEngine.MeshRenderer\",\"fields\":{\"sharedMaterial\":{\"asset\":\"Rock\"}}}," +
                    "{\"type\":\"UnityEngine.BoxCollider\"}]}");
                // Twelve indices make four triangles over the four vertices; with the box collider
                // this is the "big" decoration that the show-all tests rely on.
                Entry(zip, "RockMesh.mesh.json", "{\"vertices\":[[0,0,0],[1,0,0],[0,1,0],[0,0,1]],\"triangles\":[0,2,1,0,1,3,0,3,2,1,2,3]}");
                Entry(zip, "Rock.mat.json", "{\"name\":\"Rock\",\"shader\":\"Standard\"}");
            }
            return ms.ToArray();
        }

        // The rock as a local folder beside the test's server files.
        string LocalRock()
        {
            // The folder name follows the same bracket pattern as the shipped pine, and the
            // returned folder path is the template id.
            string folder = Path.Combine(m_Folder, "【】【Rock】【stone】【】");
            Directory.CreateDirectory(Path.Combine(folder, "windows"));
            // The bundle sits under "windows" as it does in the shipped pine folder.
            File.WriteAllBytes(Path.Combine(folder, "windows", "Rock.assetbundle"), RockBundle());
            return folder;
        }

        // A lamp as a local folder: a post (one mesh, "Wood") before a shade of two submeshes ("Glass", "Metal").
        string LocalLamp()
        {
            // The tail that closes ShadeMesh's json, with six uvs and six tangents, one for each
            // vertex of the shade; PostMesh has neither.
            const string Mesh = ",\"uv\":[[0,0],[1,0],[0,1],[0,0],[1,0],[0,1]],\"tangents\":[[1,0,0,1],[1,0,0,1],[1,0,0,1],[1,0,0,1],[1,0,0,1],[1,0,0,1]]}";
            string folder = Path.Combine(m_Folder, "【】【Lamp】【light】【】");
            Directory.CreateDirectory(Path.Combine(folder, "windows"));
            // The archive is written straight to a file without leaveOpen, so disposing it closes
            // the file before LoadTemplate reads it.
            using (var zip = new System.IO.Compression.ZipArchive(File.Create(Path.Combine(folder, "windows", "Lamp.assetbundle")), System.IO.Compression.ZipArchiveMode.Create))
            {
                // The shade's renderer lists two shared materials, one for each submesh of
                // ShadeMesh.
                Entry(zip, "Lamp.prefab.json", "{\"name\":\"Lamp\",\"children\":[" +
                    "{\"name\":\"Post\",\"components\":[{\"type\":\"UnityEngine.MeshFilter\",\"fields\":{\"sharedMesh\":{\"asset\":\"PostMesh\"}}}," +
                    "{\"type\":\"UnityEngine.MeshRenderer\",\"fields\":{\"sharedMaterial\":{\"asset\":\"Wood\"}}}]}," +
                    "{\"name\":\"Shade\",\"components\":[{\"type\":\"UnityEngine.MeshFilter\",\"fields\":{\"sharedMesh\":{\"asset\":\"ShadeMesh\"}}}," +
                    "{\"type\":\"UnityEngine.MeshRenderer\",\"fields\":{\"sharedMaterials\":[{\"asset\":\"Glass\"},{\"asset\":\"Metal\"}]}}]}]}");
                Entry(zip, "PostMesh.mesh.json", "{\"vertices\":[[0,0,0],[0,1,0],[0,0,1]],\"triangles\":[0,1,2]}");
                Entry(zip, "ShadeMesh.mesh.json", "{\"vertices\":[[0,2,0],[1,2,0],[0,2,1],[0,3,0],[1,3,0],[0,3,1]],\"submeshes\":[[0,1,2],[3,4,5]]" + Mesh);
                foreach (string mat in new[] { "Wood", "Glass", "Metal" })
                    Entry(zip, mat + ".mat.json", "{\"name\":\"" + mat + "\",\"shader\":\"Standard\"}");
            }
            return folder;
        }

        static void Entry(System.IO.Compression.ZipArchive zip, string name, string text)
        {
            // Each entry's writer is disposed before the next entry is created, since an archive
            // in create mode lets only one entry stream be open at a time.
            using (var w = new StreamWriter(zip.CreateEntry(name).Open()))
                w.Write(text);
        }

        // Runs frames until done (downloads finish in real time, not in frames).
        static void RunUntil(Func<bool> done)
        {
            TestWorld.RunUntil(done, "timed out");
        }

        /// <summary>
        /// The callback hands over the template and its resource id, and the answered flag ends the
        /// wait even if the template comes back null.
        /// </summary>
        static GameObject LoadTemplate(string id, out string resourceId)
        {
            GameObject template = null;
            string rid = null;
            bool answered = false;
            DecorationTemplateMgr.GetInstance().AddTemplateForCore(id, (go, r) => { template = go; rid = r; answered = true; });
            RunUntil(() => answered);
            resourceId = rid;
            return template;
        }

        static GameObject LoadTemplate(string id)
        {
            string resourceId;
            return LoadTemplate(id, out resourceId);
        }

        /// <summary>
        /// A placement at the given point with unit scale, no rotation and a downward direction.
        /// </summary>
        static DecorationPlaceInfo At(float x, float y, float z)
        {
            return new DecorationPlaceInfo(new Vector3(x, y, z), Vector3.one, Quaternion.identity, Vector3.down, true);
        }

        /// <summary>
        /// Asserts that the terrain has a height at (x, z), so a point off the terrain fails
        /// instead of comparing against a default.
        /// </summary>
        static float Ground(float x, float z)
        {
            float h;
            Assert.True(TerrainMgr.Instance.TryGetHeight(new Vector2(x, z), out h));
            return h;
        }

        // ---- templates ----

        [Fact]
        public void TemplatesLoadForEachKindOfId()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            StartServer();
            DecorationTemplateMgr templates = DecorationTemplateMgr.GetInstance();

            string localId, serverId, jsonId;
            // One id of each kind: a local folder path, "json_" plus a json guid, and a plain
            // server resource id.
            GameObject local = LoadTemplate(LocalPine, out localId);
            GameObject json = LoadTemplate("json_" + JsonGuid, out jsonId);
            GameObject server = LoadTemplate(RockId, out serverId);

            Assert.Equal("Pine", local.name);
            Assert.Equal(LocalPine, localId);
            Assert.Same(local, templates.GetTemplate(LocalPine));
            Assert.NotNull(local.GetComponentInChildren<MeshFilter>(true).sharedMesh);
            // The json record names the resource and the template; the resource id maps back to the record.
            Assert.Equal(ServerId, jsonId);
            Assert.Equal("ServerPine", json.name);
            Assert.Same(json, templates.GetTemplate(ServerId));
            Assert.Equal("json_" + JsonGuid, templates.GetPrefixedJsonResourceIdOrResourceId(ServerId));
            Assert.Equal("Rock", server.name);
            Assert.Equal(RockId, serverId);
            Assert.Same(server, templates.GetTemplate(RockId));
            // Only the local folder path counts as a local guid.
            Assert.True(templates.IsLocalGuid(LocalPine));
            Assert.False(templates.IsLocalGuid(ServerId));
            Assert.Empty(EngineLoop.Exceptions);
        }
        // ---- placing and editing ----

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain)]
        [InlineData(TerrainType.HeightMap_Terrain)]
        public void DecorationsFromEachKindOfTemplateAreSeatedOnTheGround(TerrainType type)
        {
            TerrainMap map = CreateTerrain(type);
            StartServer();
            string localId, serverId, jsonId;
            GameObject local = LoadTemplate(LocalPine, out localId);
            GameObject server = LoadTemplate(RockId, out serverId);
            GameObject json = LoadTemplate("json_" + JsonGuid, out jsonId);

            // AddDecoration keeps the given height of 30; only UpdateAllDecorationPos moves each
            // decoration down to the ground.
            DecorationObject a = map.AddDecoration(At(-5, 30, -3), localId, local);
            DecorationObject b = map.AddDecoration(At(2, 30, 6), serverId, server);
            DecorationObject c = map.AddDecoration(At(7, 30, -8), jsonId, json);
            Assert.Equal(new Vector3(-5, 30, -3), a.Object.transform.position);
            Assert.Same(map.GetDecorationParent(), a.Object.transform.parent);
            map.UpdateAllDecorationPos();

            foreach (DecorationObject d in new[] { a, b, c })
            {
                Vector3 p = d.PlaceInfo.Position;
                // After seating, each y matches the terrain height to three decimal places, and
                // the object's transform follows the place info.
                Assert.Equal(Ground(p.x, p.z), p.y, 3);
                Assert.Equal(p, d.Object.transform.position);
            }
            Assert.Equal(3, map.GetDecorationCount());
            Assert.Equal("Rock", b.Object.name);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void PastTheMaximumAddingPausesUntilContinuedOrStopped()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            GameObject pine = LoadTemplate(LocalPine);
            // With a maximum of 1 the second add goes past the limit, and the callback is called
            // at once from inside AddDecoration.
            map.nMaxDecoration = 1;
            int asked = 0;
            map.SetDecorationExceedMaxCb(() => asked++);

            map.AddDecoration(At(0, 1, 0), LocalPine, pine);
            DecorationObject second = map.AddDecoration(At(1, 1, 1), LocalPine, pine);
            Assert.Equal(1, asked);
            EngineLoop.RunFrames(3);
            Assert.Equal(2, map.GetDecorationCount());       // waits for the answer
            // Stopping removes the pending second decoration after some frames and leaves only the
            // first.
            map.StopAddDecoration();
            EngineLoop.RunFrames(3);
            Assert.Equal(1, map.GetDecorationCount());
            Assert.Null(map.GetDecorationObjById(second.ID));

            // The third add also goes past the limit and asks again; continuing keeps it.
            DecorationObject third = map.AddDecoration(At(2, 1, 2), LocalPine, pine);
            Assert.Equal(2, asked);
            map.ContinueToAddDecoration();
            EngineLoop.RunFrames(3);
            Assert.Same(third, map.GetDecorationObjById(third.ID));
            // Without a limit, and by id, nothing is asked.
            map.AddDecorationNoLimit(At(3, 1, 3), LocalPine, pine);
            // AddDecorationById uses the caller's id, here 77, in place of a generated one.
            DecorationObject byId = map.AddDecorationById(At(4, 1, 4), LocalPine, pine, 77);
            Assert.Equal(2, asked);
            Assert.Equal(77, byId.ID);
            Assert.Same(byId, map.GetDecorationObjById(77));
            // The four kept decorations are the first, third, unlimited and by-id ones.
            Assert.Equal(4, map.GetDecorationCount());
        }

        [Fact]
        public void RemoveByObjectGameObjectAndIdTakesTheDecorationAway()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            GameObject pine = LoadTemplate(LocalPine);
            DecorationObject a = map.AddDecoration(At(-4, 1, 0), LocalPine, pine);
            DecorationObject b = map.AddDecoration(At(0, 1, 0), LocalPine, pine);
            DecorationObject c = map.AddDecoration(At(4, 1, 0), LocalPine, pine);
            GameObject bObject = b.Object;
            var all = new Bounds(Vector3.zero, new Vector3(20, 20, 20));

            // Removal by DecorationObject, by GameObject and by id; a second removal by the same
            // GameObject finds nothing and returns false.
            map.RemoveDecoration(a);
            Assert.True(map.RemoveDecoration(bObject));
            map.RemoveDecoration(c.ID);
            Assert.False(map.RemoveDecoration(bObject));
            // One frame lets the destroy take effect, after which Unity's overloaded == reports
            // bObject as null.
            EngineLoop.RunFrame();

            Assert.Equal(0, map.GetDecorationCount());
            Assert.Empty(map.GetInside(all));
            Assert.True(bObject == null);
        }

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain)]
        [InlineData(TerrainType.HeightMap_Terrain)]
        public void GetInsideFindsTheDecorationsInTheBoundsAfterMoves(TerrainType type)
        {
            TerrainMap map = CreateTerrain(type);
            GameObject pine = LoadTemplate(LocalPine);
            var placed = new List<DecorationObject>();
            // Fifteen x values times fifteen z values gives 225 decorations, all added inside
            // WithNoDecorationLimit.
            map.WithNoDecorationLimit(() =>
            {
                for (int x = -14; x <= 14; x += 2)
                    for (int z = -14; z <= 14; z += 2)
                        placed.Add(map.AddDecoration(At(x, 20, z), LocalPine, pine));
            });
            var box = new Bounds(new Vector3(1, 20, -3), new Vector3(10, 2, 6));   // x -4..6, z -6..0

            DecorationObject[] inside = map.GetInside(box);
            Assert.Equal(placed.Where(d => box.Contains(d.PlaceInfo.Position)).OrderBy(d => d.ID), inside.OrderBy(d => d.ID));
            // x in -4..6 at step 2 gives 6 values and z in -6..0 gives 4 (Bounds.Contains includes
            // the edges), and y stays 20 because nothing was reseated: 6 × 4 = 24.
            Assert.Equal(6 * 4, inside.Length);

            DecorationObject moved = inside[0];
            // One is moved by object and one by id, both to points outside the box, and the
            // spatial lookup follows both moves.
            map.ModifyDecorationPosition(moved, new Vector3(12, 20, 12));
            DecorationObject movedById = inside[1];
            map.ModifyDecorationPositionByID(movedById.ID, new Vector3(12.5f, 20, 12));
            DecorationObject[] after = map.GetInside(box);
            Assert.Equal(inside.Length - 2, after.Length);
            Assert.DoesNotContain(moved, after);
            Assert.Contains(moved, map.GetInside(new Bounds(new Vector3(12, 20, 12), Vector3.one * 2)));
            Assert.Equal(new Vector3(12.5f, 20, 12), movedById.Object.transform.position);
            // The quadtree of a height map looks at x and z only; the octree of a voxel map at y too.
            var below = new Bounds(new Vector3(1, -50, -3), new Vector3(10, 2, 6));
            // The decorations sit at y 20 while this box is at y -50, so only the height map,
            // which ignores y, still finds them.
            Assert.Equal(type == TerrainType.HeightMap_Terrain ? after.Length : 0, map.GetInside(below).Length);
        }

        [Fact]
        public void GettersFindTheDecorationByObjectIdAndGuid()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            GameObject pine = LoadTemplate(LocalPine);
            DecorationPlaceInfo place = At(3, 1, 5);
            // The placement's scale becomes the object's localScale.
            place.Scale = new Vector3(2, 2, 2);
            DecorationObject d = map.AddDecoration(place, LocalPine, pine);
            // A child of the decoration root; it is not a decoration itself, so the id lookup
            // gives -1 and the place info lookup gives null.
            GameObject crown = d.Object.transform.GetChild(0).gameObject;

            Assert.Equal(d.ID, map.GetIdByObject(d.Object));
            Assert.Equal(LocalPine, map.GetDecGuidByObject(d.Object));
            Assert.Equal(place.Position, map.GetPlaceInfoByObject(d.Object).Value.Position);
            Assert.Equal(new Vector3(2, 2, 2), d.Object.transform.localScale);
            Assert.Same(d.Object, map.GetDecorationObj(d.ID));
            Assert.Same(d.Object, map.GetDecorationRootByChild(crown.transform));
            Assert.Equal(new List<GameObject> { d.Object }, map.GetDecorationObjectByGuid(LocalPine));
            Assert.Equal(-1, map.GetIdByObject(crown));
            Assert.Null(map.GetPlaceInfoByObject(crown));
        }

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain)]
        [InlineData(TerrainType.HeightMap_Terrain)]
        public void ReseatingRemovesWhatCannotBePlacedAndFireTargetIsOnTheGround(TerrainType type)
        {
            TerrainMap map = CreateTerrain(type);
            GameObject pine = LoadTemplate(LocalPine);
            DecorationObject inside = map.AddDecoration(At(3, 40, 3), LocalPine, pine);
            // x 300 lies past the terrain's 32-unit width, so there is no ground to seat it on.
            DecorationObject outside = map.AddDecoration(At(300, 40, 3), LocalPine, pine);

            var kept = new List<DecorationObject>();
            // UpdateDecorationPos returns the decorations it could not place, removes them from
            // the map and fills kept with the ones it reseated.
            List<DecorationObject> lost = map.UpdateDecorationPos(new List<DecorationObject> { inside, outside }, ref kept);

            Assert.Equal(new List<DecorationObject> { outside }, lost);
            Assert.Equal(new List<DecorationObject> { inside }, kept);
            Assert.Equal(1, map.GetDecorationCount());
            Assert.Equal(Ground(3, 3), inside.PlaceInfo.Position.y, 3);
            // The target is the ground point below the given position.
            Vector3? target = map.GetFireTarget_ByDecorationPos(new Vector3(-6, 40, 2));
            Assert.Equal(Ground(-6, 2), target.Value.y, 3);
        }

        [Fact]
        public void UpdateDecorationObjMgrInfoTakesTheObjectsTransform()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            GameObject pine = LoadTemplate(LocalPine);
            DecorationObject d = map.AddDecoration(At(0, 1, 0), LocalPine, pine);
            // The transform is changed directly; UpdateDecorationObjMgrInfo copies position,
            // rotation and scale back into PlaceInfo and re-files the decoration at its new place.
            d.Object.transform.position = new Vector3(6, 2, -6);
            d.Object.transform.rotation = Quaternion.Euler(0, 90, 0);
            d.Object.transform.localScale = new Vector3(3, 3, 3);

            map.UpdateDecorationObjMgrInfo(d.Object);

            Assert.Equal(new Vector3(6, 2, -6), d.PlaceInfo.Position);
            Assert.Equal(new Vector3(3, 3, 3), d.PlaceInfo.Scale);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), d.PlaceInfo.Rotate) < 0.01f);
            Assert.Equal(new[] { d }, map.GetInside(new Bounds(new Vector3(6, 2, -6), Vector3.one)));
            Assert.Empty(map.GetInside(new Bounds(new Vector3(0, 1, 0), Vector3.one)));   // written before the tree's Remove
        }

        [Fact]
        public void ReplaceDecorationSwapsTheTemplateOfPlacedDecorations()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            StartServer();
            string pineId;
            GameObject pine = LoadTemplate("json_" + JsonGuid, out pineId);
            DecorationObject d = map.AddDecoration(At(1, 1, 1), pineId, pine);
            bool? done = null;

            // Both arguments are json guids without the "json_" prefix; the answer comes later
            // through the callback, so frames run until it arrives.
            map.ReplaceDecoration(JsonGuid, RockJsonGuid, ok => done = ok);
            RunUntil(() => done.HasValue);

            Assert.True(done.Value);
            // The same DecorationObject now carries the rock's resource id and object, and the old
            // resource id's entry is gone.
            Assert.Equal(RockId, d.Guid);
            Assert.Equal("Rock", d.Object.name);
            Assert.False(map.GetAllDecortions().ContainsKey(ServerId));
            Assert.Equal(new List<GameObject> { d.Object }, map.GetDecorationObjectByGuid(RockId));
        }

        [Fact]
        public void ReplaceDecorationMaterialsReportsSuccessAndKeepsTheDecoration()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            StartServer();
            string pineId;
            GameObject pine = LoadTemplate("json_" + JsonGuid, out pineId);
            DecorationObject d = map.AddDecoration(At(1, 1, 1), pineId, pine);
            bool? done = null;

            // Only materials are swapped, so the decoration keeps its original resource id.
            map.ReplaceDecorationMaterials(JsonGuid, RockJsonGuid, ok => done = ok);
            RunUntil(() => done.HasValue);

            Assert.True(done.Value);
            Assert.Equal(ServerId, d.Guid);
        }

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain)]
        [InlineData(TerrainType.HeightMap_Terrain)]
        public void ChangeDecoraionTotalScattersNewCopiesOnTheGround(TerrainType type)
        {
            TerrainMap map = CreateTerrain(type);
            GameObject pine = LoadTemplate(LocalPine);
            DecorationObject old = map.AddDecoration(At(0, 1, 0), LocalPine, pine);

            // The old copy is replaced by between one and ten new copies; with these arguments
            // every copy's x scale is expected to lie between 1 and 2, seated with no rotation. An
            // unknown id returns false.
            Assert.True(map.ChangeDecoraionTotal(LocalPine, 10, 2f, 1f));
            Assert.False(map.ChangeDecoraionTotal(UnknownId, 10));

            List<DecorationObject> copies = map.GetAllDecortions()[LocalPine];
            Assert.DoesNotContain(old, copies);
            Assert.InRange(copies.Count, 1, 10);
            foreach (DecorationObject d in copies)
            {
                Assert.Equal(Ground(d.PlaceInfo.Position.x, d.PlaceInfo.Position.z), d.PlaceInfo.Position.y, 3);
                Assert.InRange(d.PlaceInfo.Scale.x, 1f, 2f);
                Assert.Equal(Quaternion.identity, d.PlaceInfo.Rotate);
                Assert.Equal(Quaternion.identity, d.Object.transform.localRotation);
            }
        }

        // Records what ActionDataBase hands the editor's undo.
        class Recorder : DummyActionRecorder, IActionRecorder
        {
            public readonly List<KeyValuePair<DecorateAction, DecorationObject[]>> Records = new List<KeyValuePair<DecorateAction, DecorationObject[]>>();

            public new void Record(DecorationObject[] objects, DecorateAction curAction)
            {
                Records.Add(new KeyValuePair<DecorateAction, DecorationObject[]>(curAction, objects));
            }
        }

        [Fact]
        public void ActionPlacesAndClearsDecorationsOutsideLockedAreas()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            LoadTemplate(LocalPine);
            var recorder = new Recorder();
            bool? placed = null;
            // Three placements along x; the Decorate action is given an empty Bounds.
            var place = new ActionDataBase(new[] { At(-4, 1, 0), At(0, 1, 0), At(4, 1, 0) }, ActionDataType.Decorate, new Bounds(), LocalPine);
            place._OnPlaceDecorationCallBack = ok => placed = ok;

            // Do places the decorations at once, calls back with true and records one Place entry
            // holding all three.
            place.Do(map, recorder);
            Assert.True(placed);
            Assert.Equal(3, map.GetDecorationCount());
            Assert.Equal(DecorateAction.Place, recorder.Records[0].Key);
            Assert.Equal(3, recorder.Records[0].Value.Length);

            // A lock of size 2 around (4, 1, 0); the clear box spans x -3..7, so it covers (0, 1,
            // 0) and (4, 1, 0) but not (-4, 1, 0).
            var locked = new Bounds(new Vector3(4, 1, 0), new Vector3(2, 2, 2));
            AreaLockBoundsData.GetInatance.AddLockAreaBound(locked);
            try
            {
                new ActionDataBase(null, ActionDataType.Clear, new Bounds(new Vector3(2, 1, 0), new Vector3(10, 4, 4)), LocalPine).Do(map, recorder);
            }
            finally
            {
                // The lock is lifted in finally, so a failing Do still leaves the shared lock list
                // as it was.
                AreaLockBoundsData.GetInatance.RemoveLockAreaBound(locked);
            }
            Assert.Equal(DecorateAction.Clear, recorder.Records[1].Key);
            Assert.Equal(2, map.GetDecorationCount());       // (0,1,0) cleared; (-4,1,0) outside, (4,1,0) locked
            Assert.Empty(map.GetInside(new Bounds(new Vector3(0, 1, 0), Vector3.one)));
        }

        // ---- streaming by camera area ----

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain)]
        [InlineData(TerrainType.HeightMap_Terrain)]
        public void DecorationsShowAndHideAsTheCameraMoves(TerrainType type)
        {
            TerrainMap map = CreateTerrain(type);
            GameObject pine = LoadTemplate(LocalPine);
            DecorationObject near = map.AddDecoration(At(2, 1, 2), LocalPine, pine);
            DecorationObject moved = map.AddDecoration(At(-2, 1, 2), LocalPine, pine);
            map.ForceUpdateDecorationView(1);                // areas of 32 units, one around the camera's
            EngineLoop.RunFrames(2);
            // Moved while both are shown, so it now belongs to the distant area.
            map.ModifyDecorationPosition(moved, new Vector3(200, 1, 200));

            // Away from the origin the near decoration's object is released while the moved one is
            // shown.
            m_Camera.transform.position = new Vector3(200, 26, 200);
            EngineLoop.RunFrames(2);
            Assert.Null(near.Object);
            Assert.NotNull(moved.Object);
            Assert.Equal(1, ActiveDecorations(map));

            m_Camera.transform.position = new Vector3(0, 26, 0);
            EngineLoop.RunFrames(2);
            Assert.NotNull(near.Object);
            // Coming back recreates the near object at its saved position and releases the moved
            // one's.
            Assert.Equal(new Vector3(2, 1, 2), near.Object.transform.position);
            Assert.Null(moved.Object);
            Assert.Equal(1, ActiveDecorations(map));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Counts only direct children of the decoration parent that are active, so hidden
        /// decorations are left out.
        /// </summary>
        static int ActiveDecorations(TerrainMap map)
        {
            Transform parent = map.GetDecorationParent();
            int n = 0;
            for (int i = 0; i < parent.childCount; i++)
                if (parent.GetChild(i).gameObject.activeSelf)
                    n++;
            return n;
        }

        [Fact]
        public void ShowAllKeepsBigDecorationsShownInEveryArea()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            string rockId = LocalRock();
            GameObject rock = LoadTemplate(rockId);
            GameObject pine = LoadTemplate(LocalPine);
            DecorationObject big = map.AddDecoration(At(2, 1, 2), rockId, rock);
            DecorationObject small = map.AddDecoration(At(-2, 1, 2), LocalPine, pine);

            // Turning the view off switches on show-all, under which the big rock stays shown far
            // from the camera while the small pine is released.
            map.OnEnableDecorationView(false);
            EngineLoop.RunFrames(2);
            Assert.True(map.IsShowAllDecorations());
            m_Camera.transform.position = new Vector3(200, 26, 200);
            EngineLoop.RunFrames(2);
            Assert.NotNull(big.Object);
            Assert.Null(small.Object);

            // Turning the view back on with the camera at (200, 26, 200) releases the rock too, so
            // nothing is active.
            map.OnEnableDecorationView(true);
            EngineLoop.RunFrames(2);
            Assert.Null(big.Object);
            Assert.Equal(0, ActiveDecorations(map));
        }

        [Fact]
        public void ClearedDecorationsDoNotComeBackWhenShowAllEnds()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            string rockId = LocalRock();
            map.AddDecoration(At(2, 1, 2), rockId, LoadTemplate(rockId));
            map.OnEnableDecorationView(false);
            EngineLoop.RunFrames(2);

            // The reset clears decorations while show-all is on; after show-all ends only the rock
            // added afterwards is counted and shown.
            map.ResetDecorationt();
            EngineLoop.RunFrame();
            map.AddDecoration(At(-6, 1, 2), rockId, LoadTemplate(rockId));
            map.OnEnableDecorationView(true);
            EngineLoop.RunFrames(2);

            Assert.Equal(1, map.GetDecorationCount());
            Assert.Equal(1, ActiveDecorations(map));
        }

        // ---- combining ----

        [Fact]
        public void ForcedCombiningMergesEachTemplatesMeshesPerAreaAndBack()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            GameObject pine = LoadTemplate(LocalPine);
            Mesh pineMesh = pine.GetComponentInChildren<MeshFilter>(true).sharedMesh;
            map.AddDecoration(At(1, 1, 1), LocalPine, pine);
            DecorationPlaceInfo scaled = At(5, 1, 2);                          // the same area (x, z in 0..32)
            scaled.Scale = new Vector3(2, 2, 2);
            map.AddDecoration(scaled, LocalPine, pine);
            map.ForceUpdateDecorationView(1);
            EngineLoop.RunFrames(2);

            // Forced combining hides every decoration and builds, under "CombinedDecorations", a
            // child named after the template id that holds the merged mesh.
            map.SetForceCombineDecorations(true);
            EngineLoop.RunFrame();
            Assert.Equal(0, ActiveDecorations(map));
            Transform combined = map.transform.Find("CombinedDecorations").GetChild(0);
            Assert.Equal(LocalPine, combined.name);
            Mesh mesh = combined.GetChild(0).GetComponent<MeshFilter>().sharedMesh;
            // Both copies' vertices are merged into a single mesh.
            Assert.Equal(2 * pineMesh.vertexCount, mesh.vertexCount);
            Assert.Contains(new Vector3(5, 5, 2), mesh.vertices);              // apex (0,2,0) of the scaled copy
            // The unscaled copy's apex: (0, 2, 0) + (1, 1, 1) = (1, 3, 1).
            Assert.Contains(new Vector3(1, 3, 1), mesh.vertices);

            // Ending forced combining brings back both decorations and destroys the combined
            // object.
            map.SetForceCombineDecorations(false);
            EngineLoop.RunFrame();
            Assert.Equal(2, map.GetDecorationCount());
            Assert.Equal(2, ActiveDecorations(map));
            Assert.True(combined == null);
        }

        [Fact]
        public void ExportAllDecorationsCombinesIntoTheGivenParent()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            GameObject pine = LoadTemplate(LocalPine);
            DecorationObject moved = map.AddDecoration(At(1, 1, 1), LocalPine, pine);
            map.AddDecoration(At(5, 1, 1), LocalPine, pine);
            var target = new GameObject("target");

            // The returned object is named "Decorations", and the merged meshes are built under
            // target.
            GameObject exported = map.ExportAllDecorations(ref target);

            Assert.Equal("Decorations", exported.name);
            Mesh mesh = target.transform.GetChild(0).GetChild(0).GetComponent<MeshFilter>().sharedMesh;
            // Two pines of five vertices each; the apex (0, 2, 0) of the copy at (5, 1, 1) lands
            // at (5, 3, 1).
            Assert.Equal(10, mesh.vertexCount);
            Assert.Contains(new Vector3(5, 3, 1), mesh.vertices);
            // Combined again after a move, the mesh takes the decoration's new place.
            map.ModifyDecorationPosition(moved, new Vector3(8, 1, 8));
            var again = new GameObject("again");
            map.ExportAllDecorations(ref again);
            Assert.Contains(new Vector3(8, 3, 8), again.transform.GetChild(0).GetChild(0).GetComponent<MeshFilter>().sharedMesh.vertices);
        }

        [Fact]
        public void CombiningAMeshOfSubmeshesKeepsTheOtherMeshesAndEachSubmeshsMaterial()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            string lamp = LocalLamp();
            map.AddDecoration(At(1, 1, 1), lamp, LoadTemplate(lamp));
            var target = new GameObject("target");

            map.ExportAllDecorations(ref target);

            MeshRenderer[] parts = target.transform.GetChild(0).GetComponentsInChildren<MeshRenderer>(true);
            // One renderer per material: the post's Wood plus one for each submesh of the shade,
            // compared after sorting by name.
            Assert.Equal(new[] { "Glass", "Metal", "Wood" }, parts.Select(r => r.sharedMaterial.name).OrderBy(n => n));
        }

        // ---- groups and the used list ----

        [Fact]
        public void GroupsAndTheUsedList()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            GameObject pine = LoadTemplate(LocalPine);
            DecorationObject a = map.AddDecoration(At(1, 1, 1), LocalPine, pine);
            DecorationObject b = map.AddDecoration(At(2, 1, 1), LocalPine, pine);
            DecorationObject c = map.AddDecoration(At(3, 1, 1), LocalPine, pine);

            // A group of a single object is refused with -1.
            Assert.Equal(-1, map.AddCombateDecoration(new List<GameObject> { a.Object }));
            int group = map.AddCombateDecoration(new List<GameObject> { a.Object, b.Object });
            int index = 0;
            // Given any member, GetCombateDecorations returns the whole group and sets index to
            // the group id; for an ungrouped decoration it returns just that one and sets -1.
            Assert.Equal(new List<DecorationObject> { a, b }, map.GetCombateDecorations(b.Object, ref index));
            Assert.Equal(group, index);
            Assert.Equal(group, map.GetCombateDecorationsId(a));
            Assert.Equal(new List<DecorationObject> { c }, map.GetCombateDecorations(c.Object, ref index));
            Assert.Equal(-1, index);
            map.CancelCombate(group);
            Assert.Equal(-1, map.GetCombateDecorationsId(a));

            map.AddUsedDecoration("g1", "j1", "one", "tree");
            map.AddUsedDecoration("g2", "j2", "two", "rock", true, "logo.png");
            // Adding g1 again does not duplicate it; the list keeps first-added order.
            map.AddUsedDecoration("g1", "j1", "one", "tree");
            Assert.Equal(new[] { "g1", "g2" }, map.GetAllUsedDecorationObject().Select(d => d.guid));
            // Sticking moves the entry to the end of the list.
            Assert.True(map.StickUsedDecorationByGuid("g1"));
            Assert.False(map.StickUsedDecorationByGuid("g1"));                 // already last
            Assert.Equal(new[] { "g2", "g1" }, map.GetAllUsedDecorationObject().Select(d => d.guid));
            map.RemoveUsedDecorationByGuid("g2");
            Assert.Equal("one", map.GetAllUsedDecorationObject().Single().name);
        }

        // ---- saved with the map and loaded back ----

        static void LoadDecorations(TerrainMap map, DecorationInfo info)
        {
            // LoadDecorations is not public, so it is invoked by reflection with the info and the
            // map itself as arguments.
            typeof(TerrainMap).GetMethod("LoadDecorations", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(map, new object[] { info, map });
        }

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain, RuntimeMode.Edit)]
        [InlineData(TerrainType.Voxel_Terrain, RuntimeMode.Play)]
        [InlineData(TerrainType.HeightMap_Terrain, RuntimeMode.Edit)]
        [InlineData(TerrainType.HeightMap_Terrain, RuntimeMode.Play)]
        public void SavedDecorationsComeBackWithTheMap(TerrainType type, RuntimeMode mode)
        {
            TerrainMap map = CreateTerrain(type);
            StartServer();
            string serverId;
            GameObject serverPine = LoadTemplate("json_" + JsonGuid, out serverId);
            GameObject pine = LoadTemplate(LocalPine);
            DecorationObject a = map.AddDecoration(At(2, 20, 2), LocalPine, pine);
            DecorationObject b = map.AddDecoration(At(4, 20, 3), LocalPine, pine);
            map.AddDecoration(At(6, 20, 5), serverId, serverPine);
            map.UpdateAllDecorationPos();
            map.AddCombateDecoration(new List<GameObject> { a.Object, b.Object });
            // Positions are taken after seating, in the order GetAllDecortions enumerates them.
            var saved = map.GetAllDecortions().Values.SelectMany(l => l).Select(d => d.PlaceInfo.Position).ToList();

            // SaveAndLoad returns the reloaded map, which replaces the old reference.
            map = MapFiles.SaveAndLoad(mode);
            if (mode == RuntimeMode.Edit)
            {
                // In edit mode the decorations load over several frames and come back in the saved
                // order; the first two are a and b, which still share a group.
                RunUntil(() => map.GetDecorationCount() == 3);
                EngineLoop.RunFrames(2);
                var loaded = map.GetAllDecortions().Values.SelectMany(l => l).ToList();
                Assert.Equal(saved, loaded.Select(d => d.PlaceInfo.Position));
                Assert.Equal(3, ActiveDecorations(map));
                Assert.NotEqual(-1, map.GetCombateDecorationsId(loaded[0]));
                Assert.Equal(map.GetCombateDecorationsId(loaded[0]), map.GetCombateDecorationsId(loaded[1]));
            }
            else
            {
                // In play mode each template's decorations of an area become one combined mesh.
                Func<List<Mesh>> meshes = () => map.GetComponentsInChildren<MeshFilter>()
                    .Where(f => f.name.StartsWith("CombineMesh_")).Select(f => f.sharedMesh).ToList();
                RunUntil(() => meshes().Count == 2);
                // No individual decorations remain; the two local pines merge into 10 vertices and
                // the server pine into 5, and each saved position plus the apex offset (0, 2, 0)
                // is among the vertices.
                Assert.Equal(0, map.GetDecorationCount());
                Assert.Equal(new[] { 10, 5 }, meshes().Select(m => m.vertexCount).OrderByDescending(n => n));
                List<Vector3> vertices = meshes().SelectMany(m => m.vertices).ToList();
                foreach (Vector3 p in saved)
                    Assert.Contains(p + new Vector3(0, 2, 0), vertices);
            }
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void DecorationsSavedWhileForceCombinedComeBackEachOnce()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            GameObject pine = LoadTemplate(LocalPine);
            var placed = new List<Vector3>();
            // A 3 × 3 grid at -8, 0 and 8, added x-major so the list is already in the x-then-z
            // order that the loaded positions are sorted by.
            for (int x = -8; x <= 8; x += 8)
                for (int z = -8; z <= 8; z += 8)
                    placed.Add(map.AddDecoration(At(x, 1, z), LocalPine, pine).PlaceInfo.Position);
            map.SetForceCombineDecorations(true);
            EngineLoop.RunFrame();

            // Saved while force-combined, the map loads back nine separate decorations.
            map = MapFiles.SaveAndLoad();
            RunUntil(() => map.GetDecorationCount() == 9);
            Func<IEnumerable<Vector3>> positions = () => map.GetAllDecortions().Values.SelectMany(l => l)
                .Select(d => d.PlaceInfo.Position).OrderBy(p => p.x).ThenBy(p => p.z);
            Assert.Equal(placed, positions());
            // Combined and given back, each decoration comes back once.
            map.SetForceCombineDecorations(true);
            map.SetForceCombineDecorations(false);
            Assert.Equal(placed, positions());
        }

        [Fact]
        public void LoadedDecorationsShowEvenWhenTheLastTemplateFails()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            LoadTemplate(LocalPine);
            // One placement with no rotation (rotateW 1) and no group (nCombateId -1), used by
            // both templates.
            var place = new DecPlaceInfo { posX = 3, posY = 1, posZ = 3, scaleX = 1, scaleY = 1, scaleZ = 1, rotateW = 1, directionY = -1, nCombateId = -1 };
            // The guid list and the template list line up by index; the second folder is never
            // created under m_Folder, so the last template to load fails.
            var info = new DecorationInfo
            {
                decorationGuidList = new List<string> { LocalPine, m_Folder + "/【】【Gone】【tree】【】" },
                templateInfoList = new List<DecorationTemplateInfo>
                {
                    new DecorationTemplateInfo { decorationPlaceInfoList = new List<DecPlaceInfo> { place } },
                    new DecorationTemplateInfo { decorationPlaceInfoList = new List<DecPlaceInfo> { place } },
                },
            };

            LoadDecorations(map, info);
            EngineLoop.RunFrames(2);

            // Only the pine's decoration appears, shown even though the last template failed.
            Assert.Equal(1, map.GetDecorationCount());
            Assert.Equal(1, ActiveDecorations(map));
        }
    }
}
