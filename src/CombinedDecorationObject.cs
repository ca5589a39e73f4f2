/*
 * Batches every placement of one decoration into as few Unity meshes as it can. The constructor
 * walks the decoration's template hierarchy once and records each enabled mesh with its renderer
 * and world matrix. AddDecObj then queues further placements. GenerateCombine expands each
 * placement into one entry per template mesh, and CombineMesh merges those entries in
 * vertex-capped batches under a child object named after the Guid. Meshes with several submeshes
 * are split through DecorationMeshManager, so each submesh index gets its own combined object and
 * material.
 */
namespace VoxelTerrainCore {
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// 装饰物批处理
    /// </summary>
    public class CombinedDecorationObject {
        /// <summary>
        /// Vertex budget for one combined batch. CombineMesh raises it to five times the vertex
        /// count of any single mesh larger than it, and the raised value stays in place for later
        /// batches and later calls.
        /// </summary>
        private int perVertice = 65000; //最大顶点数


        /// <summary>
        /// Shared CombinedDecorations container under the TerrainMap, looked up lazily by the
        /// parameterless GenerateCombine.
        /// </summary>
        private Transform combined;
        /// <summary>
        /// Root of the generated meshes for this decoration, named after the decoration's Guid.
        /// </summary>
        private GameObject combineObject;
        /// <summary>
        /// Set by the constructor only when a template was found, or by the grass subclass.
        /// IsTheSameDec and GenerateCombine read its Guid.
        /// </summary>
        protected DecorationObject oriObj;
        public DecorationObject OriDecObj {
            get {
                if (oriObj != null) {
                    return oriObj;
                }
                return null;
            }
        }
        /// <summary>
        /// Materials for the single-submesh object, deduplicated by name and rebuilt by each
        /// Combine.
        /// </summary>
        protected List<Material> mats = new List<Material>();
        /// <summary>
        /// meshList and matrix4x4List are index-aligned: entry i pairs a template MeshFilter with
        /// its final transform, so one MeshFilter appears once per placement.
        /// </summary>
        protected List<MeshFilter> meshList = new List<MeshFilter>();
        protected List<Matrix4x4> matrix4x4List = new List<Matrix4x4>();

        /// <summary>
        /// Template data captured at construction. The three lists stay index-aligned because
        /// AddMeshData appends to all of them together.
        /// </summary>
        protected List<MeshFilter> oriMeshFilters = new List<MeshFilter>();
        protected List<MeshRenderer> oriMeshRenderers = new List<MeshRenderer>();
        private List<Matrix4x4> oriMatrix4x4s = new List<Matrix4x4>();

        /// <summary>
        /// One entry per placement of this decoration. The first entry comes from the constructor.
        /// </summary>
        internal readonly List<DecorationPlaceInfo> ListDecPlaceInfo = new List<DecorationPlaceInfo>();

        /// <summary>
        /// Set after the first parameterless GenerateCombine, so later calls only reactivate the
        /// existing object.
        /// </summary>
        private bool _isCombined;

        public CombinedDecorationObject() {
        }

        /// <summary>
        /// When the template manager has no template for the Guid, the instance stays empty: oriObj
        /// remains null and no placement is recorded.
        /// </summary>
        public CombinedDecorationObject(DecorationObject decObj) {
            GameObject templateObj = DecorationTemplateMgr.GetInstance().GetTemplate(decObj.Guid);
            if (templateObj == null) {
                return;
            }
            oriObj = decObj;
            FindOriMeshFilterInChild(templateObj.transform);
            AddDecObj(decObj.PlaceInfo);
        }
        #region 添加数据
        /// <summary>
        /// Collects renderable meshes from a template hierarchy. The root itself is tested only
        /// when it has no children. Otherwise each child that carries an enabled mesh is recorded
        /// and not descended into, while a child without one is searched recursively. Example: root
        /// -&gt; A (mesh) -&gt; A1 (mesh) records only A.
        /// </summary>
        protected void FindOriMeshFilterInChild(Transform tf)
        {
            if (tf == null)
            {
                Debug.LogError("Terrain Error : the Transform is null");
                return;
            }
            if (tf.childCount == 0)
            {
                AddMeshData(tf);
                return;
            }
            for (int i = 0; i < tf.childCount; ++i)
            {
                Transform childTransform = tf.transform.GetChild(i);
                if (!AddMeshData(childTransform))
                {
                    FindOriMeshFilterInChild(childTransform);
                }
            }
        }

        /// <summary>
        /// Records a transform only when it has both a MeshFilter and an enabled MeshRenderer. It
        /// then returns true so the caller stops descending.
        /// </summary>
        private bool AddMeshData(Transform tf)
        {
            if (tf == null)
            {
                Debug.LogError("Terrain Error : the Transform is null");
                return false;
            }
            MeshFilter oriMeshFilter = tf.transform.GetComponent<MeshFilter>();
            MeshRenderer oriMeshRenderer = tf.transform.GetComponent<MeshRenderer>();
            // The template's own world matrix is kept, so the template's placement in the scene at
            // this moment is folded into every instance built from it.
            Matrix4x4 matrix = tf.transform.localToWorldMatrix;
            if (oriMeshFilter != null && oriMeshRenderer != null && oriMeshRenderer.enabled)
            {
                // Registers the shared mesh so a mesh with several submeshes is split once and can
                // later be fetched per submesh index.
                DecorationMeshManager._Instance.AddDecorationMesh(oriMeshFilter.sharedMesh);
                oriMeshFilters.Add(oriMeshFilter);
                oriMeshRenderers.Add(oriMeshRenderer);
                oriMatrix4x4s.Add(matrix);
                return true;
            }
            return false;
        }

        public void AddDecObj(DecorationPlaceInfo decPlaceInfo)
        {
            ListDecPlaceInfo.Add(decPlaceInfo);
        }

        /// <summary>
        /// Requires oriObj to be set. On an instance whose constructor found no template, this call
        /// would throw.
        /// </summary>
        public bool IsTheSameDec(string guid)
        {
            return guid == oriObj.Guid;
        }
        #endregion

        /// <summary>
        /// Destroys each mesh under the combined object, including inactive children, and then the
        /// object itself. Neither the combineObject field nor _isCombined is reset here.
        /// </summary>
        public void Clear()
        {
            if (combineObject != null)
            {
                foreach (MeshFilter mf in combineObject.GetComponentsInChildren<MeshFilter>(true))
                {
                    Object.Destroy(mf.sharedMesh);
                }
                Object.Destroy(combineObject);
            }
        }

        #region 生成Mesh
        /// <summary>
        /// Builds the combined object once under the shared container and creates that container if
        /// the TerrainMap has none. After that first build, later calls only show the object.
        /// </summary>
        public void GenerateCombine()
        {
            if (_isCombined)
            {
                ShowDecorations();
                return;
            }
            if (combined == null)
            {
                // Transform.Find returns null when the child is absent, and Unity's implicit bool
                // conversion treats that null as false.
                if (!TerrainMap.GetInstance().transform.Find("CombinedDecorations"))
                {
                    new GameObject("CombinedDecorations").transform.SetParent(TerrainMap.GetInstance().transform);
                }
                combined = TerrainMap.GetInstance().transform.Find("CombinedDecorations");
            }
            if (combineObject == null)
            {
                combineObject = new GameObject();
                combineObject.transform.SetParent(combined, false);
                combineObject.name = oriObj.Guid;
                Combine(combineObject.transform);
            }
            _isCombined = true;
        }

        /// <summary>
        /// Always builds a fresh object under the given parent and overwrites combineObject.
        /// _isCombined is left unchanged.
        /// </summary>
        public void GenerateCombine(Transform combineParent)
        {
            combineObject = new GameObject();
            combineObject.transform.SetParent(combineParent, false);
            combineObject.name = oriObj.Guid;
            Combine(combineObject.transform);
        }

        public GameObject GetCombineObj()
        {
            if (combineObject != null)
            {
                return combineObject;
            }
            return null;
        }

        public void ShowDecorations()
        {
            if (combineObject != null)
            {
                combineObject.SetActive(true);
            }
        }

        public void HideDecorations()
        {
            if (combineObject != null)
            {
                combineObject.SetActive(false);
            }
        }

        // 合并mesh
        private void Combine(Transform objParent)
        {
            // The working lists are cleared so that a repeated combine does not carry entries over
            // from an earlier run.
            mats.Clear();
            meshList.Clear();
            matrix4x4List.Clear();

            FindMeshFilter();

            // Batching starts at entry 0 and recurses until every entry is consumed.
            CombineMesh(objParent, meshList, 0);
        }

        private void FindMeshFilter()
        {
            foreach (DecorationPlaceInfo data in ListDecPlaceInfo)
            {
                GenerateMeshFilterInChild(data);
            }
        }

        /// <summary>
        /// Appends one entry per template mesh for the given placement. The transform is the
        /// placement's TRS applied after the template matrix. For example, with the template at the
        /// origin and no rotation, a child at (0,1,0) placed with scale 2 ends up 2 units above the
        /// placement position.
        /// </summary>
        protected virtual void GenerateMeshFilterInChild(DecorationPlaceInfo item)
        {
            for (int i = 0; i < oriMeshFilters.Count; ++i)
            {
                meshList.Add(oriMeshFilters[i]);
                Matrix4x4 matrix = oriMatrix4x4s[i];
                matrix4x4List.Add(Matrix4x4.TRS(item.Position, item.Rotate, item.Scale) * matrix);
                // Materials are deduplicated by name, so two distinct materials that share a name
                // count as one, and the first one seen is kept.
                foreach (Material mat in oriMeshRenderers[i].sharedMaterials)
                {
                    bool flag = false;
                    foreach (Material m in mats)
                    {
                        if (m.name == mat.name)
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        mats.Add(mat);
                    }
                }
            }
        }

        // 找到可批处理的Mesh
        private void FindMeshFilterInChild(DecorationObject item, Transform tf)
        {
            if (tf.childCount == 0)
            {
                return;
            }

            for (int i = 0; i < tf.childCount; i++)
            {
                MeshFilter meshFilter = tf.GetChild(i).GetComponent<MeshFilter>();
                MeshRenderer meshRender = tf.GetChild(i).GetComponent<MeshRenderer>();
                if (meshFilter != null && meshRender != null)
                {
                    meshList.Add(meshFilter);
                    Matrix4x4 matrix = tf.GetChild(i).transform.localToWorldMatrix;
                    matrix4x4List.Add(Matrix4x4.TRS(item.PlaceInfo.Position, item.PlaceInfo.Rotate, item.PlaceInfo.Scale) * matrix);
                    foreach (Material mat in meshRender.sharedMaterials)
                    {
                        bool flag = false;
                        foreach (Material m in mats)
                        {
                            if (m.name == mat.name)
                            {
                                flag = true;
                                break;
                            }
                        }
                        if (!flag)
                        {
                            mats.Add(mat);
                        }
                    }
                    meshFilter.gameObject.SetActive(false);
                }
                else
                {
                    FindMeshFilterInChild(item, tf.GetChild(i));
                }
            }
        }

        /// <summary>
        /// Merges entries from index onward into one batch and emits its objects under objParent.
        /// It then recurses from the first entry it did not take.
        /// </summary>
        private void CombineMesh(Transform objParent, List<MeshFilter> meshList, int index)
        {
            if (index >= meshList.Count)
            {
                return;
            }

            List<CombineInstance> allCombine = new List<CombineInstance>();
            Dictionary<int, List<CombineInstance>> diffCombines = new Dictionary<int, List<CombineInstance>>();
            Dictionary<int, Material> diffMats = new Dictionary<int, Material>();
            int combinedVertices = 0;
            int generatedVertices = 0;
            // Each entry is taken while the running vertex total stays below perVertice. Example
            // with perVertice 65000 and meshes of 30000, 30000 and 10000 vertices: the first two
            // give 60000 and are taken. The third would give 70000, so it is subtracted back and
            // the loop breaks, and the next call starts with that mesh.
            for (int i = index; i < meshList.Count; ++i)
            {
                combinedVertices += meshList[i].sharedMesh.vertexCount;
                int subMeshCount = meshList[i].sharedMesh.subMeshCount;
                // A mesh larger than the cap lifts the cap to five times its size so it can still
                // form a batch. For example, a 70000-vertex mesh sets perVertice to 350000.
                if (perVertice < meshList[i].sharedMesh.vertexCount)
                {
                    perVertice = meshList[i].sharedMesh.vertexCount * 5;
                }
                if (combinedVertices < perVertice)
                {
                    // A multi-submesh mesh is split into cached per-submesh meshes grouped by
                    // submesh index. Single-submesh meshes all go into one shared group.
                    if (subMeshCount > 1)
                    {
                        for (int j = 0; j < subMeshCount; j++)
                        {
                            CombineInstance combine = new CombineInstance();
                            combine.mesh = DecorationMeshManager._Instance.TryGetSubMesh(meshList[i].sharedMesh, j);
                            // Empty submeshes were cached as null, and unregistered meshes also
                            // return null, so both are skipped.
                            if (combine.mesh == null)
                            {
                                continue;
                            }
                            combine.transform = matrix4x4List[i];
                            // The first mesh seen with submesh index j decides that group's
                            // material. It takes the material from its renderer's slot j, or null
                            // when the renderer has fewer slots.
                            if (!diffCombines.ContainsKey(j))
                            {
                                diffCombines.Add(j, new List<CombineInstance>());
                                Material[] subMats = meshList[i].GetComponent<MeshRenderer>().sharedMaterials;
                                diffMats.Add(j, j < subMats.Length ? subMats[j] : null);
                            }
                            diffCombines[j].Add(combine);
                            generatedVertices += meshList[i].sharedMesh.vertexCount;
                        }
                    }
                    else
                    {
                        CombineInstance combine = new CombineInstance();
                        combine.mesh = meshList[i].sharedMesh;
                        combine.transform = matrix4x4List[i];
                        allCombine.Add(combine);
                        generatedVertices += meshList[i].sharedMesh.vertexCount;
                    }
                    // index tracks the first unconsumed entry and becomes the start of the next
                    // recursive batch.
                    index++;
                }
                else
                {
                    combinedVertices -= meshList[i].sharedMesh.vertexCount;
                    break;
                }
            }
            // Emits one object per submesh index. Each is combined with mergeSubMeshes true, so it
            // ends up as a single submesh drawn with the material chosen above.
            if (diffCombines.Count > 0)
            {
                foreach (KeyValuePair<int, List<CombineInstance>> combines in diffCombines)
                {
                    GameObject objMesh = new GameObject();
                    // Names use the index after the batch, for example CombineMesh_2_1 for submesh
                    // 1 of a batch that ended before entry 2.
                    objMesh.name = "CombineMesh_" + index + "_" + combines.Key;
                    Mesh mesh = new Mesh();
                    mesh.name = "Combined" + index;
                    mesh.CombineMeshes(combines.Value.ToArray(), true, true);
                    objMesh.AddComponent<MeshFilter>().sharedMesh = mesh;
                    objMesh.AddComponent<MeshRenderer>().sharedMaterial = diffMats[combines.Key];
                    objMesh.transform.SetParent(objParent, false);
                    objMesh.transform.localPosition = Vector3.zero;
                }
            }
            // The shared object is also emitted when the batch had no split groups, so every batch
            // yields at least one object. It receives every deduplicated material gathered for the
            // whole run.
            if (allCombine.Count > 0 || diffCombines.Count == 0)
            {
                GameObject objMesh = new GameObject();
                objMesh.name = "CombineMesh_" + index;
                Mesh mesh = new Mesh();
                mesh.name = "Combined" + index;
                mesh.CombineMeshes(allCombine.ToArray(), true, true);
                objMesh.AddComponent<MeshFilter>().sharedMesh = mesh;
                objMesh.AddComponent<MeshRenderer>().sharedMaterials = mats.ToArray();
                objMesh.transform.SetParent(objParent, false);
                objMesh.transform.localPosition = Vector3.zero;
            }
            // Continues with the next batch. The early return at the top ends the recursion once
            // index reaches the list length.
            CombineMesh(objParent, meshList, index);
        }
        #endregion
    }
}
