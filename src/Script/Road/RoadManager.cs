/*
 * Keeps a graph of road points for each road id and turns it into scene roads. Each id maps to a
 * root RoadPoint, and its linkPoints chains form the road. A drawn segment or polyline is first
 * tested against every road edge. The crossings it finds are sorted by distance from the drawn
 * start, crossings that lie close together are merged, and the rest are spliced into the hit
 * edges. A drawn line that touches two roads merges them into one. UpdateRoad later rebuilds one
 * prefab-based GameObject per id, generates its mesh and drapes the vertices onto TerrainMap
 * heights. Two scratch lists are shared: m_listToAddPoint holds pending crossings between steps,
 * and m_lCheckedNode is cleared by every top-level graph walk, so one walk started inside another
 * resets the outer walk's visited edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telnoVik;
using UnityEngine;
namespace VoxelTerrainCore.Script.Road
{
    /// <summary>
    /// Scene component that owns all road data. The static _instance is assigned in Awake and
    /// cleared in OnDestroy, so GetInstance returns null before Awake has run and after the object
    /// is destroyed.
    /// </summary>
    public class RoadManager : MonoBehaviour
    {
        private static RoadManager _instance;
        /// <summary>
        /// Reassigned every time a road GameObject is built or refreshed, so it refers to the
        /// layout of the road processed last.
        /// </summary>
        private telnoVik.RoadNetworkLayout RoadLayout;
        /// <summary>
        /// Instantiated once per road in newRoadByPoints. Its RoadNetworkLayout component is used
        /// there without a null check.
        /// </summary>
        public GameObject _curRoadPrefab;
        /// <summary>
        /// Indexed by RoadPoint._iMatIdex in SetNodeMaterial. An index outside the array falls back
        /// to element 0, so an empty array throws there.
        /// </summary>
        public Material[] _matList;
        /// <summary>
        /// Stamped onto every RoadPoint created from now on. AddNodeAtNode also stamps it onto the
        /// node that a new link is added to.
        /// </summary>
        private int _CurMatIdex = 0;
        /// <summary>
        /// Sets every distance tolerance in this class. isPosConnect snaps within 4 units and
        /// isPosConnect2 within 2 units. Half the width (1 unit) is used for line expansion, the
        /// overlap test and the isOnSEline slack.
        /// </summary>
        private float RoadWidth = 2f;
        /// <summary>
        /// Registers this component as the instance that GetInstance returns.
        /// </summary>
        void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// Clears the instance so GetInstance does not hand out a destroyed component.
        /// </summary>
        void OnDestroy()
        {
            _instance = null;
        }

        public static RoadManager GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Maps a road id to the root node of that road. New ids are the largest existing key plus
        /// one, which gives 0 for an empty dictionary.
        /// </summary>
        private Dictionary<int, RoadPoint> m_DicRoadPoint = new Dictionary<int, RoadPoint>();
        /// <summary>
        /// Drawn polylines (arcs) stored under their own ids, kept so that DelRoad can remove a
        /// whole arc at once instead of one edge.
        /// </summary>
        private Dictionary<int, List<Vector3>> m_DicarcLinePoints = new Dictionary<int, List<Vector3>>();
        /// <summary>
        /// Maps a road id to its built GameObject. UpdateRoad rebuilds this map, and a value can be
        /// null when the road's root has no links.
        /// </summary>
        private Dictionary<int, GameObject> m_DicRoad = new Dictionary<int, GameObject>();
        /// <summary>
        /// Directed edges, stored as start and end positions, already visited by the current
        /// recursive walk. This stops walks from looping when links form cycles.
        /// </summary>
        private List<CheckedRoadNode> m_lCheckedNode = new List<CheckedRoadNode>();

        /// <summary>
        /// Returns the live dictionary, not a copy, so any edit the caller makes changes the roads
        /// directly.
        /// </summary>
        public Dictionary<int, RoadPoint> GetRoadPointDic()
        {
            return m_DicRoadPoint;
        }

        public void SetRoadPointDic(Dictionary<int, RoadPoint> dicRoadPoint)
        {
            // Only the dictionary is copied; the RoadPoint objects stay shared with the caller's
            // dictionary.
            m_DicRoadPoint = new Dictionary<int, RoadPoint>(dicRoadPoint);
        }

        public Dictionary<int, List<Vector3>> GetArcLinePointsDic()
        {
            return m_DicarcLinePoints;
        }

        public void SetArcLinePointsDic(Dictionary<int, List<Vector3>> dicArcLinePoints)
        {
            // Only the dictionary is copied; the point lists stay shared with the caller.
            m_DicarcLinePoints = new Dictionary<int, List<Vector3>>(dicArcLinePoints);
        }

        /// <summary>
        /// Drops any pending crossings left in the scratch list.
        /// </summary>
        public void ClearListToAddPoint()
        {
            m_listToAddPoint.Clear();
        }

        /// <summary>
        /// Only affects points created after the call; existing nodes keep the index they already
        /// have.
        /// </summary>
        public void SetCurMatIdex(int idex)
        {
            _CurMatIdex = idex;
        }


        /// <summary>
        /// Only roads instantiated later use the new prefab. Roads already in m_DicRoad keep their
        /// GameObject.
        /// </summary>
        public void SetCurPrefab(GameObject gameObject)
        {
            _curRoadPrefab = gameObject;
        }

        /// <summary>
        /// Finds the first stored arc in which s and e are neighbours, in either order, and returns
        /// a copy of it with its key written to id. If no arc matches, the list is empty and id is
        /// unchanged. Only the first occurrence of s in each arc is checked. Example: for the arc
        /// [A,B,C] with s=B and e=A, IndexOf gives 1 and element 0 equals e, so that arc matches.
        /// </summary>
        private List<Vector3> GetacrPoints(Vector3 s, Vector3 e, ref int id)
        {
            List<Vector3> retList = new List<Vector3>();
            foreach (var v in m_DicarcLinePoints)
            {
                List<Vector3> lineData = v.Value;
                int count = lineData.Count;
                if (lineData.Contains(s))
                {
                    int index = lineData.IndexOf(s);
                    if (index + 1 < count)
                    {
                        if (lineData[index + 1] == e)
                        {
                            retList = new List<Vector3>(lineData);
                            id = v.Key;
                            break;
                        }
                    }

                    if (index - 1 >= 0)
                    {
                        if (lineData[index - 1] == e)
                        {
                            retList = new List<Vector3>(lineData);
                            id = v.Key;
                            break;
                        }
                    }
                }
            }

            return retList;
        }

        private void AddacrPointsToDic(List<Vector3> m_list)
        {
            // Arc keys come from the largest existing key plus one, with the search starting at 0,
            // so the first stored arc gets key 1.
            int count = m_DicarcLinePoints.Count();
            int nId = 0;
            foreach (var v in m_DicarcLinePoints)
            {
                if (v.Key > nId)
                {
                    nId = v.Key;
                }
            }
            m_DicarcLinePoints[nId + 1] = new List<Vector3>(m_list);
        }

        /// <summary>
        /// Entry point for a drawn polyline. For each consecutive vertex pair it collects the
        /// crossings with every road. If there are none, the polyline becomes a new road. Otherwise
        /// the crossings are inserted into the roads that were hit, and the polyline is linked in
        /// vertex by vertex starting from one crossing. In both cases the polyline is stored as an
        /// arc afterwards.
        /// </summary>
        public void AddNodesToRoad(List<Vector3> m_list)
        {
            int count = m_list.Count;
            List<ToAddPointInfo> infoToAdd = new List<ToAddPointInfo>();
            for (int i = 0; i < count; i++)
            {
                if (i + 1 < count)
                {
                    foreach (var v in m_DicRoadPoint)
                    {
                        // The scratch list gathers the crossings of this one vertex pair with one
                        // road. It is emptied after each road that had hits, so sorting and
                        // deduplication only see the hits of that pair.
                        CalculateLineSegmentsIntersectOnRoad(v.Key, m_list[i], m_list[i + 1], ref m_listToAddPoint);
                        if (m_listToAddPoint.Count > 0)
                        {
                            SortListByLineDir(m_list[i]);
                            filterToAddPoint();
                            foreach (var v2 in m_listToAddPoint)
                            {
                                infoToAdd.Add(v2);
                            }

                            m_listToAddPoint.Clear();
                        }
                    }
                }
            }

            // The scratch list is empty after the loop, so it now holds exactly the crossings
            // gathered for the whole polyline.
            m_listToAddPoint.AddRange(infoToAdd);
            if (m_listToAddPoint.Count > 0)
            {
                // Re-sorts all crossings by distance from the first polyline vertex and drops the
                // ones close to their successor before the hit roads are edited.
                SortListByLineDir(m_list[0]);
                filterToAddPoint();
                // Splits each hit road edge at its crossing. Crossings within 4 units of an edge
                // end create no new node.
                AddacrPointToDic();

                // After the loop these hold the values of the last sorted crossing, which is the
                // one farthest from the first vertex. The linking walk in addListToRoad starts
                // there.
                int nStartIdex = -1;
                int nIdRoad = 0;
                infoToAdd.Clear();
                foreach (var v in m_listToAddPoint)
                {
                    ToAddPointInfo vInfo = new ToAddPointInfo(v);
                    vInfo.ToAddPos = v.ToAddPos;
                    // Moves the crossing onto the nearer end of the edge it hit when it is within
                    // 4 units, so it matches the node that AddacrPointToDic reused.
                    if (isPosConnect(v.ToAddPos, v.endpos))
                    {
                        vInfo.ToAddPos = v.endpos;
                    }
                    else if (isPosConnect(v.ToAddPos, v.startpos))
                    {
                        vInfo.ToAddPos = v.startpos;
                    }

                    nIdRoad = v.IdRoad;
                    // Finds the polyline vertex nearest to the crossing and overwrites that vertex
                    // with the crossing position. This changes the caller's list, including the
                    // copy that is later stored as an arc.
                    nStartIdex = GetnearlyPointFromList(vInfo.ToAddPos, ref m_list);
                    infoToAdd.Add(vInfo);
                }

                // Replaces the entries with the snapped ones so that the exact-position lookups in
                // addListToRoad match the overwritten polyline vertices.
                m_listToAddPoint.Clear();
                m_listToAddPoint.AddRange(infoToAdd);
                addListToRoad(m_list, nStartIdex, nIdRoad);
            }
            else
            {
                // No road was hit, so the whole polyline becomes a new chain under a fresh id.
                AddNewRoadByList(m_list);
            }

            // Stores the polyline, including any vertices moved onto crossings, so that a later
            // DelRoad can find it.
            AddacrPointsToDic(m_list);
            m_listToAddPoint.Clear();
        }

        /// <summary>
        /// Matches by exact position against the pending crossings and returns a copy of the first
        /// match, or null.
        /// </summary>
        private ToAddPointInfo? GetInfoFromToAddPointList(Vector3 dest)
        {
            int count = m_listToAddPoint.Count;
            for (int i = 0; i < count; i++)
            {
                if (m_listToAddPoint[i].ToAddPos == dest)
                {
                    return new ToAddPointInfo(m_listToAddPoint[i]);
                }
            }

            return null;
        }

        /// <summary>
        /// Links the polyline into the roads in two passes. The first pass goes forward from
        /// nStartIdex to the end, and the second goes backward from nStartIdex to index 0. At each
        /// step the vertex is linked to its neighbour in the current road. When the neighbour is a
        /// crossing on another road, the two roads are merged instead.
        /// </summary>
        private void addListToRoad(List<Vector3> lists, int nStartIdex, int nRoadId)
        {
            // Maps a road id that was absorbed by a merge to the id that survived, so later
            // crossings on the absorbed road are redirected.
            Dictionary<int, int> dicHasTreatRoad = new Dictionary<int, int>();
            dicHasTreatRoad.Clear();
            int nCount = lists.Count;
            for (int i = nStartIdex; i < nCount; i++)
            {
                if (i + 1 < nCount)
                {
                    // Checks whether the next vertex is one of the snapped crossings; a vertex
                    // that is not a crossing is simply linked to the current road.
                    var v = GetInfoFromToAddPointList(lists[i + 1]);
                    ToAddPointInfo? info = v;
                    if (v != null)
                    {
                        Vector3 PosToAdd = info.Value.ToAddPos;
                        if (isPosConnect(info.Value.ToAddPos, info.Value.endpos))
                        {
                            PosToAdd = info.Value.endpos;
                        }
                        else if (isPosConnect(info.Value.ToAddPos, info.Value.startpos))
                        {
                            PosToAdd = info.Value.startpos;
                        }

                        int nToConnectRoadId = info.Value.IdRoad;

                        if (dicHasTreatRoad.ContainsKey(nToConnectRoadId))
                        {
                            nToConnectRoadId = dicHasTreatRoad[nToConnectRoadId];
                        }

                        if (nToConnectRoadId != nRoadId)
                        {
                            // ConnectMainRoad returns the id that survives. If it is the current
                            // road, the other id is redirected to it. Otherwise the current road
                            // was absorbed, and the walk continues on the other road.
                            if (ConnectMainRoad(nRoadId, nToConnectRoadId, lists[i], PosToAdd) == nRoadId)
                            {
                                dicHasTreatRoad[nToConnectRoadId] = nRoadId;
                            }
                            else
                            {
                                dicHasTreatRoad[nRoadId] = nToConnectRoadId;
                                nRoadId = nToConnectRoadId;
                            }
                        }
                        else // add node into road and path
                        {
                            // The crossing belongs to the road being extended, so only the link
                            // between the two vertices is added.
                            AddNodeAtNode(nRoadId, lists[i], lists[i + 1]);
                        }
                    }
                    else
                    {
                        AddNodeAtNode(nRoadId, lists[i], lists[i + 1]);
                    }
                }
            }

            // The backward pass keeps nRoadId as the forward pass left it, so a merge made going
            // forward also applies going backward.
            for (int i = nStartIdex; i >= 0; i--)
            {
                if (i - 1 >= 0)
                {
                    var v = GetInfoFromToAddPointList(lists[i - 1]);
                    ToAddPointInfo? info = v;
                    if (v != null)
                    {
                        Vector3 PosToAdd = info.Value.ToAddPos;
                        if (isPosConnect(info.Value.ToAddPos, info.Value.endpos))
                        {
                            PosToAdd = info.Value.endpos;
                        }
                        else if (isPosConnect(info.Value.ToAddPos, info.Value.startpos))
                        {
                            PosToAdd = info.Value.startpos;
                        }

                        int nToConnectRoadId = info.Value.IdRoad;
                        if (dicHasTreatRoad.ContainsKey(nToConnectRoadId))
                        {
                            nToConnectRoadId = dicHasTreatRoad[nToConnectRoadId];
                        }

                        if (nToConnectRoadId != nRoadId)
                        {
                            if (ConnectMainRoad(nRoadId, nToConnectRoadId, lists[i], PosToAdd) == nRoadId)
                            {
                                dicHasTreatRoad[nToConnectRoadId] = nRoadId;
                            }
                            else
                            {
                                dicHasTreatRoad[nRoadId] = nToConnectRoadId;
                                nRoadId = nToConnectRoadId;
                            }
                        }
                        else // add node into road and path
                        {
                            AddNodeAtNode(nRoadId, lists[i], lists[i - 1]);
                        }
                    }
                    else
                    {
                        AddNodeAtNode(nRoadId, lists[i], lists[i - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search for the vertex nearest to dest; on a tie the earlier index wins. The
        /// winning vertex is then overwritten with dest. Example: for [(0,0,0),(10,0,0)] and dest
        /// (9,0,1), the distances are about 9.06 and 1.41, so index 1 is returned and list[1]
        /// becomes (9,0,1). An empty list returns -1 and is left unchanged.
        /// </summary>
        private int GetnearlyPointFromList(Vector3 dest, ref List<Vector3> lists)
        {
            int count = lists.Count;
            int nIdex = -1;
            float dis = 0;
            if (count <= 0)
            {
                return nIdex;
            }

            for (int i = 0; i < count; i++)
            {
                if (nIdex == -1)
                {
                    nIdex = i;
                    dis = Vector3.Magnitude(lists[i] - dest);
                    continue;
                }

                float temp = Vector3.Magnitude(lists[i] - dest);
                if (temp < dis)
                {
                    dis = temp;
                    nIdex = i;
                }
            }

            lists[nIdex] = dest;
            return nIdex;
        }

        /// <summary>
        /// Pre-order search over the nodes reachable from points: the node itself first, then its
        /// links. It looks for the first position that also exists in the graph reached from
        /// points1, and writes that position to dest.
        /// </summary>
        private bool isCoincide(RoadPoint points, RoadPoint points1, ref Vector3 dest)
        {
            if (GetRoadPoint(points1, points.point) != null)
            {
                dest = points.point;
                return true;
            }

            foreach (var linkp in points.linkPoints)
            {
                if (isCoincide(linkp, points1, ref dest))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the edge from startpos to endpos in road info.IdRoad. The end node is searched
        /// for downstream of the start node, so the edge must point from start to end. If this cuts
        /// off part of the road, the cut piece is either reattached where it touches the rest of
        /// the road or kept as a separate road.
        /// </summary>
        private void DelRoad_line(ToAddPointInfo info)
        {
            if (!m_DicRoadPoint.ContainsKey(info.IdRoad))
            {
                return;
            }

            RoadPoint rps = m_DicRoadPoint[info.IdRoad];
            RoadPoint rp1 = GetRoadPoint(rps, info.startpos);
            if (rp1 == null)
            {
                return;
            }

            RoadPoint rp2 = GetRoadPoint(rp1, info.endpos);
            if (rp2 == null)
            {
                return;
            }

            // Only the stored link from rp1 to rp2 is removed; a link stored in the other
            // direction is left untouched.
            if (rp1.linkPoints.Contains(rp2))
            {
                rp1.linkPoints.Remove(rp2);
            }

            // If endpos can no longer be reached from the root, the subtree that begins at rp2 is
            // now cut off from the road.
            if (GetRoadPoint(rps, info.endpos) == null)
            {
                //连接的第二条路
                Vector3 dest = Vector3.zero;
                // The cut piece still shares a position, dest, with the remaining road. The piece
                // is re-rooted at the node that links to dest, that direct link is dropped, and
                // the re-rooted piece is hung under the road's own node at dest. This avoids
                // keeping two nodes at one position.
                if (isCoincide(rps, rp2, ref dest))
                {
                    Vector3? dest2 = GetPointParentVec(null, rp2, dest);
                    if (dest2 != null)
                    {
                        RoadPoint rst2 = GetNewStartRoadPoint(rp2, dest2.Value);
                        if (rst2 != null)
                        {
                            RoadPoint toremove = GetRoadPoint(rst2, dest);
                            if (toremove != null)
                            {
                                rst2.linkPoints.Remove(toremove);
                            }

                            RoadPoint idst = GetRoadPoint(rps, dest);
                            if (idst != null)
                            {
                                idst.linkPoints.Add(rst2);
                            }
                        }
                    }
                    else
                    {
                        // A null parent comes back when dest is the start node of the cut piece
                        // itself.
                        Debug.LogError("delete Road is fail something error is happen!");
                    }
                }
                else
                {
                    // The cut piece does not touch the remaining road. If it still has edges it
                    // gets its own id (largest key plus one); a single point with no links is
                    // discarded.
                    if (rp2.linkPoints.Count > 0)
                    {
                        // 离开主干线，
                        int id = -1;
                        foreach (var v in m_DicRoadPoint)
                        {
                            if (v.Key > id)
                            {
                                id = v.Key;
                            }
                        }

                        // rst2 is rp2 itself here, because the requested start is rp2's own
                        // position.
                        RoadPoint rst2 = GetNewStartRoadPoint(rp2, rp2.point);
                        if (rst2 != null && rst2.linkPoints.Count > 0)
                        {
                            m_DicRoadPoint[id + 1] = rp2;
                        }
                    }
                }
            }

            // Once the root has lost its last link, the road id is removed. UpdateRoad then
            // destroys its GameObject because the id is no longer in m_DicRoadPoint.
            if (rp1.point == rps.point)
            {
                if (rp1.linkPoints.Count <= 0)
                {
                    m_DicRoadPoint.Remove(info.IdRoad);
                }
            }
        }

        /// <summary>
        /// Deletes the run of arc edges around the chosen segment up to the nearest junction. The
        /// chosen ends are snapped to their nearest arc vertices, and those vertices are
        /// overwritten. The first loop walks towards the end until it reaches a node with no links
        /// or more than one link. The second loop walks back, removing one edge per step, until the
        /// vertex behind it keeps exactly one link or can no longer be found. info is a struct
        /// copy, so its edits stay local.
        /// </summary>
        private void DelRoad_Arc(ToAddPointInfo info, List<Vector3> lists)
        {
            if (!m_DicRoadPoint.ContainsKey(info.IdRoad))
            {
                return;
            }

            RoadPoint rps = m_DicRoadPoint[info.IdRoad];
            int nCount = lists.Count;
            int nStart = GetnearlyPointFromList(info.startpos, ref lists);
            int nEnd = GetnearlyPointFromList(info.endpos, ref lists);
            // The direction runs from the start vertex towards the end vertex. Example: nStart 2
            // and nEnd 5 give +1. Equal indices give -1.
            int nDir = nStart < nEnd ? 1 : -1;

            // 找到开始删除的点
            while (nStart < nCount && nStart >= 0)
            {
                if (nStart + nDir < nCount && nStart + nDir >= 0)
                {
                    var rpftemp = GetRoadPoint(rps, lists[nStart + nDir]);
                    if (rpftemp != null)
                    {
                        if (rpftemp.linkPoints.Count > 1 || rpftemp.linkPoints.Count == 0)
                        {
                            nStart = nStart + nDir;
                            break;
                        }
                    }
                }

                nStart = nStart + nDir;
            }

            // The first loop can step one index past either end of the arc, so the index is
            // clamped back into range.
            if (nStart < 0)
            {
                nStart = 0;
            }

            if (nStart >= nCount)
            {
                nStart = nCount - 1;
            }

            int i = nStart;
            while (i >= 0 && i < nCount)
            {
                if (i - nDir >= 0 && i - nDir < nCount)
                {
                    info.startpos = lists[i - nDir];
                    info.endpos = lists[i];
                    DelRoad_line(info);

                    // After the edge is removed, a vertex that still has exactly one link is
                    // connected elsewhere, so the deletion stops there.
                    var rpftemp = GetRoadPoint(rps, lists[i - nDir]);
                    if (rpftemp != null)
                    {
                        if (rpftemp.linkPoints.Count <= 1 && rpftemp.linkPoints.Count != 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                i = i - nDir;
            }
        }

        /// <summary>
        /// Removes a whole stored arc when startpos and endpos are neighbours in one, and forgets
        /// that arc; otherwise it removes a single edge. Only the point graph changes, and the
        /// scene reflects it once UpdateRoad runs.
        /// </summary>
        public void DelRoad(ToAddPointInfo info)
        {
            int nIdex = -1;
            List<Vector3> retList = GetacrPoints(info.startpos, info.endpos, ref nIdex);
            if (retList.Count > 0)
            {
                DelRoad_Arc(info, retList);
                if (m_DicarcLinePoints.ContainsKey(nIdex))
                {
                    m_DicarcLinePoints.Remove(nIdex);
                }
            }
            else
            {
                DelRoad_line(info);
            }
        }

        /// <summary>
        /// Hit test for the first road, in dictionary order, with an edge that passes within
        /// RoadWidth of dest and whose end points both lie closer to dest than the edge length.
        /// That edge and its road id are written to info.
        /// </summary>
        public bool GetLine(Vector3 dest, ref ToAddPointInfo info)
        {
            bool churn = false;
            int i = -1;
            foreach (var v in m_DicRoadPoint)
            {
                i = i + 1;
                List<RoadPoint> lpoint = v.Value.linkPoints;
                Vector3 s = Vector3.zero;
                Vector3 e = Vector3.zero;
                if (bPointInLine_Branch(dest, v.Key, v.Value.point, lpoint, ref info))
                {
                    churn = true;
                    break;
                }
            }

            return churn;
        }

        /// <summary>
        /// Splits each hit road edge at its pending crossing. A crossing within 4 units of either
        /// end of the edge reuses that end node and inserts nothing.
        /// </summary>
        void AddacrPointToDic()
        {
            int xx = m_listToAddPoint.Count;
            if (xx <= 0)
            {
                return;
            }

            for (int m = 0; m < xx; m++)
            {
                ToAddPointInfo rinfo = m_listToAddPoint[m];
                if (isPosConnect(rinfo.ToAddPos, rinfo.endpos))
                {
                    rinfo.ToAddPos = rinfo.endpos;
                }
                else if (isPosConnect(rinfo.ToAddPos, rinfo.startpos))
                {
                    rinfo.ToAddPos = rinfo.startpos;
                }
                else
                {
                    InsertNode(rinfo.IdRoad, rinfo.startpos, rinfo.endpos, rinfo.ToAddPos);
                }
            }
        }


        /// <summary>
        /// True when dest is within 2 units of either end, or when its distance to each end is
        /// under the segment length plus 1. Example: for s=(0,0,0), e=(10,0,0) and dest=(5,0,8),
        /// both distances are about 9.43, which is under 11, so it is true although dest lies 8
        /// units off the line.
        /// </summary>
        bool isOnSEline(Vector3 dest, Vector3 s, Vector3 e)
        {
            if (isPosConnect2(dest, s))
            {
                return true;
            }

            if (isPosConnect2(dest, e))
            {
                return true;
            }

            Vector3 VA = dest - s;
            Vector3 VB = dest - e;
            Vector3 VC = s - e;
            if (VA.magnitude < VC.magnitude + RoadWidth / 2.0F && VB.magnitude < VC.magnitude + RoadWidth / 2.0F)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the sorted crossings of one drawn segment from s to e. Each crossing that lies
        /// on the segment is inserted into the edge it hit. Consecutive crossings on different
        /// roads merge those roads. The first crossing is linked back to s and the last one to e,
        /// and each crossing is linked to the next. s and e are read with .Value, so both must be
        /// non-null.
        /// </summary>
        private void AddToAddPointListToDic(Vector3? s, Vector3? e)
        {
            // Maps an absorbed road id to the merged id it now lives in, so later entries use the
            // road that survived.
            Dictionary<int, int> dicHasTreatRoad = new Dictionary<int, int>();
            dicHasTreatRoad.Clear();
            int xx = m_listToAddPoint.Count;
            if (xx <= 0)
            {
                return;
            }

            for (int m = 0; m < xx; m++)
            {
                ToAddPointInfo rinfo = m_listToAddPoint[m];
                if (isOnSEline(rinfo.ToAddPos, s.Value, e.Value))
                {
                    if (isPosConnect(rinfo.ToAddPos, rinfo.endpos))
                    {
                        rinfo.ToAddPos = rinfo.endpos;
                    }
                    else if (isPosConnect(rinfo.ToAddPos, rinfo.startpos))
                    {
                        rinfo.ToAddPos = rinfo.startpos;
                    }
                    else
                    {
                        InsertNode(rinfo.IdRoad, rinfo.startpos, rinfo.endpos, rinfo.ToAddPos);
                    }

                    if (m >= 1)
                    {
                        int aId;
                        aId = rinfo.IdRoad;
                        if (dicHasTreatRoad.ContainsKey(aId))
                        {
                            rinfo.IdRoad = dicHasTreatRoad[aId];
                        }

                        ToAddPointInfo bInfo = m_listToAddPoint[m - 1];
                        int bId;
                        bId = bInfo.IdRoad;
                        if (dicHasTreatRoad.ContainsKey(bId))
                        {
                            bInfo.IdRoad = dicHasTreatRoad[bId];
                        }


                        // Two consecutive crossings lie on different roads, so the drawn segment
                        // joins them: the smaller road is re-rooted and attached to the larger
                        // one.
                        if (bInfo.IdRoad != rinfo.IdRoad)
                        {
                            if (isPosConnect(bInfo.ToAddPos, bInfo.startpos))
                            {
                                bInfo.ToAddPos = bInfo.startpos;
                            }
                            else if (isPosConnect(bInfo.ToAddPos, bInfo.endpos))
                            {
                                bInfo.ToAddPos = bInfo.endpos;
                            }

                            // Returns -1 when a road or a point cannot be found; the map is then
                            // left unchanged. When a key is already mapped, the first mapping is
                            // kept.
                            int nIDRoad = ConnectMainRoad(rinfo.IdRoad, bInfo.IdRoad, rinfo.ToAddPos, bInfo.ToAddPos);
                            if (nIDRoad != -1)
                            {
                                if (nIDRoad == rinfo.IdRoad)
                                {
                                    if (!dicHasTreatRoad.ContainsKey(bInfo.IdRoad))
                                    {
                                        dicHasTreatRoad[bInfo.IdRoad] = nIDRoad;
                                    }
                                }
                                else
                                {
                                    if (!dicHasTreatRoad.ContainsKey(rinfo.IdRoad))
                                    {
                                        dicHasTreatRoad[rinfo.IdRoad] = nIDRoad;
                                    }
                                }
                            }
                        }
                    }

                    if (m == 0)
                    {
                        int aId;
                        aId = rinfo.IdRoad;
                        if (dicHasTreatRoad.ContainsKey(aId))
                        {
                            rinfo.IdRoad = dicHasTreatRoad[aId];
                        }

                        // Links the first crossing back to s, unless s is within 4 units of the
                        // crossing or of either end of the edge it hit.
                        if (s != null &&
                            (isPosConnect(s.Value, m_listToAddPoint[m].ToAddPos) == false &&
                             isPosConnect(s.Value, m_listToAddPoint[m].startpos) == false &&
                             isPosConnect(s.Value, m_listToAddPoint[m].endpos) == false))
                        {
                            AddNodeAtNode(rinfo.IdRoad, rinfo.ToAddPos, s.Value);
                        }
                    }

                    if (m >= xx - 1)
                    {
                        int aId;
                        aId = rinfo.IdRoad;
                        if (dicHasTreatRoad.ContainsKey(aId))
                        {
                            rinfo.IdRoad = dicHasTreatRoad[aId];
                        }

                        // Links the last crossing on to e under the same 4-unit rule as for s.
                        if (e != null && (isPosConnect(e.Value, m_listToAddPoint[m].ToAddPos) == false &&
                                          isPosConnect(e.Value, m_listToAddPoint[m].startpos) == false &&
                                          isPosConnect(e.Value, m_listToAddPoint[m].endpos) == false))
                        {
                            AddNodeAtNode(rinfo.IdRoad, rinfo.ToAddPos, e.Value);
                        }
                    }
                    else
                    {
                        ToAddPointInfo bInfo = m_listToAddPoint[m + 1];
                        int bId;
                        bId = bInfo.IdRoad;
                        if (dicHasTreatRoad.ContainsKey(bId))
                        {
                            bInfo.IdRoad = dicHasTreatRoad[bId];
                        }

                        // The next crossing is snapped to an end of its own edge first, so the
                        // link lands on the node that splitting it created or reused.
                        if (isPosConnect(bInfo.ToAddPos, bInfo.endpos))
                        {
                            bInfo.ToAddPos = bInfo.endpos;
                        }
                        else if (isPosConnect(bInfo.ToAddPos, bInfo.startpos))
                        {
                            bInfo.ToAddPos = bInfo.startpos;
                        }

                        AddNodeAtNode(rinfo.IdRoad, rinfo.ToAddPos, bInfo.ToAddPos);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the crossings of s→e with every road and sorts them by distance from s. If the
        /// segment overlaps an existing edge, all crossings are dropped; otherwise close ones are
        /// merged and the rest applied. Returns true once any crossing was found, even if the
        /// filtering left none, so no new road is created in that case.
        /// </summary>
        private bool AddPointToAddPointList(Vector3 s, Vector3 e)
        {
            foreach (var v in m_DicRoadPoint)
            {
                CalculateLineSegmentsIntersectOnRoad(v.Key, s, e, ref m_listToAddPoint);
            }

            if (m_listToAddPoint.Count > 0)
            {
                SortListByLineDir(s);
                filterToAddPointforExpand(s, e);
                filterToAddPoint();
                AddToAddPointListToDic(s, e);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Snaps each crossing within 4 units of e onto e, or else within 4 units of s onto s; e is
        /// tested first.
        /// </summary>
        private void filterToAddPointBySEPoint(Vector3 s, Vector3 e)
        {
            List<ToAddPointInfo> tempList = new List<ToAddPointInfo>();
            int nCount = m_listToAddPoint.Count;
            for (int i = 0; i < nCount; i++)
            {
                var temp = m_listToAddPoint[i];
                if (isPosConnect(e, temp.ToAddPos))
                {
                    temp.ToAddPos = e;
                }
                else if (isPosConnect(s, temp.ToAddPos))
                {
                    temp.ToAddPos = s;
                }

                tempList.Add(temp);
            }

            m_listToAddPoint.Clear();
            m_listToAddPoint.AddRange(tempList);
        }

        /// <summary>
        /// Tells whether s→e runs along the existing edge in info. Vector3.Angle gives 0 to 180
        /// degrees, so the bands that take effect are 0–25 (parallel) and 155–180 (opposite). A
        /// near-parallel segment whose crossing is more than 4 units from both edge ends counts as
        /// overlapping. Otherwise both s and e must lie within 1 unit of the edge line before the
        /// span tests below. Example: edge (0,0,0)→(10,0,0) and segment (3,0,0.5)→(7,0,0.5): the
        /// crossing at s is within 4 units of the start, both ends are 0.5 off the line, and s lies
        /// inside the span and more than 2 units from each end, so the result is true.
        /// </summary>
        private bool isReCover(Vector3 s, Vector3 e, ToAddPointInfo info)
        {
            Vector3 vToAdd = e - s;
            Vector3 nextinetsnt = info.endpos - info.startpos;
            float cos = Vector3.Angle(vToAdd, nextinetsnt);
            bool isDir = false;
            if (cos >= 0 && cos <= 25 || (cos >= 335 && cos <= 360))
            {
                if (!isPosConnect(info.ToAddPos, info.startpos) && !isPosConnect(info.ToAddPos, info.endpos))
                {
                    return true;
                }
                else
                {
                    isDir = true;
                }
            }
            else if (cos >= 155 && cos <= 205)
            {
                if (!isPosConnect(info.ToAddPos, info.startpos) && !isPosConnect(info.ToAddPos, info.endpos))
                {
                    return true;
                }
                else
                {
                    // For an opposite-direction segment s and e are swapped, so the span checks
                    // compare end points that point the same way as the edge.
                    Vector3 sTemp = e;
                    e = s;
                    s = sTemp;
                    vToAdd = -1f * vToAdd;
                    isDir = true;
                }
            }

            if (isDir)
            {
                // DisPoint2Line never returns a negative value, so only the upper bound of this
                // range test can fail.
                float dis = DisPoint2Line(s, info.startpos, info.endpos);
                if (dis > -RoadWidth / 2.0f && dis < RoadWidth / 2.0f)
                {
                    dis = DisPoint2Line(e, info.startpos, info.endpos);
                    if (dis > -RoadWidth / 2.0f && dis < RoadWidth / 2.0f)
                    {
                        bool hasAdd = false;
                        Vector3 v1 = s - info.startpos;
                        Vector3 v2 = s - info.endpos;
                        Vector3 v3 = info.endpos - info.startpos;
                        if (v1.magnitude < v3.magnitude && v2.magnitude < v3.magnitude)
                        {
                            if (!isPosConnect2(s, info.startpos) && !isPosConnect2(s, info.endpos))
                            {
                                return true;
                            }
                            else
                            {
                                hasAdd = true;
                            }
                        }
                        else if (v1.magnitude > v2.magnitude)
                        {
                            hasAdd = true;
                        }

                        v1 = e - info.startpos;
                        v2 = e - info.endpos;
                        v3 = info.endpos - info.startpos;
                        if ((v1.magnitude < v3.magnitude && v2.magnitude < v3.magnitude))
                        {
                            return true;
                        }
                        else
                        {
                            if (v1.magnitude > v2.magnitude && hasAdd == false)
                            {
                                return true;
                            }

                            if (v1.magnitude < v2.magnitude)
                            {
                                if (hasAdd)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// All-or-nothing filter: one overlapping edge empties the whole list. Otherwise only the
        /// crossings that pass isOnSEline for s→e are kept.
        /// </summary>
        private void filterToAddPointforExpand(Vector3 s, Vector3 e)
        {
            List<ToAddPointInfo> tempList = new List<ToAddPointInfo>();
            int nCount = m_listToAddPoint.Count;
            for (int i = 0; i < nCount; i++)
            {
                var temp = m_listToAddPoint[i];
                if (isReCover(s, e, temp))
                {
                    tempList.Clear();
                    break;
                }
                else
                {
                    if (isOnSEline(temp.ToAddPos, s, e))
                    {
                        tempList.Add(temp);
                    }
                }
            }

            m_listToAddPoint.Clear();
            m_listToAddPoint.AddRange(tempList);
        }

        /// <summary>
        /// Expects the list sorted along the drawn line. An entry is dropped when the next one is
        /// within 4 units, so in a run of close crossings only the last survives. Example:
        /// crossings 0, 3 and 10 units along the line keep the ones at 3 and 10.
        /// </summary>
        private void filterToAddPoint()
        {
            List<ToAddPointInfo> tempList = new List<ToAddPointInfo>();
            int nCount = m_listToAddPoint.Count;
            for (int i = 0; i < nCount; i++)
            {
                var temp = m_listToAddPoint[i];
                if (i + 1 >= nCount)
                {
                    tempList.Add(temp);
                    break;
                }

                var next = m_listToAddPoint[i + 1];
                if (!isPosConnect(temp.ToAddPos, next.ToAddPos))
                {
                    tempList.Add(temp);
                }
            }

            m_listToAddPoint.Clear();
            m_listToAddPoint.AddRange(tempList);
        }

        /// <summary>
        /// Selection sort by distance from the same start point each time, which orders the
        /// crossings by increasing distance from start.
        /// </summary>
        private void SortListByLineDir(Vector3 start)
        {
            List<ToAddPointInfo> tempList = new List<ToAddPointInfo>();
            int nCount = m_listToAddPoint.Count;
            for (int i = 0; i < nCount; i++)
            {
                // A null result ends the sort early, and since the list is then replaced with
                // tempList, any entries not yet picked are dropped.
                var value = GetNearestPoint(start);
                if (value == null)
                {
                    break;
                }

                tempList.Add(value.Value);
                m_listToAddPoint.Remove(value.Value);
            }

            m_listToAddPoint.Clear();
            m_listToAddPoint.AddRange(tempList);
        }

        /// <summary>
        /// Returns the pending crossing closest to s, or null when the list is empty or every entry
        /// is 999999 units away or more.
        /// </summary>
        private ToAddPointInfo? GetNearestPoint(Vector3 s)
        {
            float dis = 999999f;
            ToAddPointInfo? info = null;
            foreach (var v in m_listToAddPoint)
            {
                var pos = v.ToAddPos;
                var newdis = (pos - s).magnitude;
                if (newdis < dis)
                {
                    dis = newdis;
                    info = v;
                }
            }

            return info;
        }

        /// <summary>
        /// Adds the crossings of s→e with every edge of one road to points; an unknown id adds
        /// nothing.
        /// </summary>
        private void CalculateLineSegmentsIntersectOnRoad(int RoadId, Vector3 s, Vector3 e,
            ref List<ToAddPointInfo> points)
        {
            if (!m_DicRoadPoint.ContainsKey(RoadId))
            {
                return;
            }

            RoadPoint rps = m_DicRoadPoint[RoadId];
            CalculateLineSegmentsIntersect(RoadId, s, rps.point, rps.linkPoints, e, ref points);
        }

        /// <summary>
        /// Depth-first walk over the edges of one road that visits each directed edge once. For
        /// each edge, both the drawn segment and the edge are first passed through ExpandLine with
        /// half the road width, and a true intersection records its point. Without an intersection,
        /// the ends pos and pos2 of the drawn segment are tested for lying alongside the edge, and
        /// the point recorded depends on which ends lie inside the edge's span.
        /// </summary>
        private void CalculateLineSegmentsIntersect(int RoadId, Vector3 pos, Vector3 startpos, List<RoadPoint> m_lpoint,
            Vector3 pos2, ref List<ToAddPointInfo> points, bool isBegin = true)
        {
            if (isBegin)
            {
                // Only the outermost call resets the visited edges; recursive calls pass false so
                // that one set covers the whole road.
                m_lCheckedNode.Clear();
            }

            if (m_lpoint.Count <= 0)
            {
                return;
            }

            foreach (var v in m_lpoint)
            {
                CheckedRoadNode checked1 = new CheckedRoadNode();
                checked1.start = startpos;
                checked1.end = v.point;
                if (!isChecked(checked1.start, checked1.end))
                {
                    m_lCheckedNode.Add(checked1);
                    Vector3 rp = Vector3.zero;
                    Vector3 v2 = pos2 - pos;
                    Vector3 v3 = v.point - startpos;
                    Vector3 nextstartpos = startpos;
                    Vector3 nextendpos = v.point;
                    float cos = Vector3.Angle(v3, v2);
                    bool isdone = false;
                    Vector3 nextpos = pos;
                    Vector3 nextpos2 = pos2;

                    telnoVikHelpers.MathsHelper.ExpandLine(ref nextpos, ref nextpos2, RoadWidth / 2);
                    telnoVikHelpers.MathsHelper.ExpandLine(ref nextstartpos, ref nextendpos, RoadWidth / 2);
                    if (telnoVikHelpers.MathsHelper.IsTwoLineSegmentsIntersect(nextpos, nextpos2,
                            nextstartpos, nextendpos, ref rp))
                    {
                        AddToAddPointInfoItem(RoadId, startpos, v.point, rp, ref points);
                    }
                    else if (!isdone)
                    {
                        bool hasAdd = false;
                        bool b1 = false;
                        // pos lies within RoadWidth of the edge line. If it is also inside the
                        // span, pos itself is recorded. If it lies beyond the edge's far end
                        // instead, b1 records that.
                        float dis = DisPoint2Line(pos, startpos, v.point);
                        if (dis > -RoadWidth && dis < RoadWidth)
                        {
                            Vector3 v1 = pos - startpos;
                            Vector3 v2_1 = pos - v.point;
                            Vector3 v3_1 = v.point - startpos;
                            if (v1.magnitude < v3_1.magnitude && v2_1.magnitude < v3_1.magnitude)
                            {
                                AddToAddPointInfoItem(RoadId, startpos, v.point, pos, ref points);
                                hasAdd = true;
                            }
                            else
                            {
                                if (v1.magnitude > v2_1.magnitude)
                                {
                                    b1 = true;
                                }
                            }
                        }

                        dis = DisPoint2Line(pos2, startpos, v.point);
                        if (dis > -RoadWidth && dis < RoadWidth)
                        {
                            Vector3 v1 = pos2 - startpos;
                            Vector3 v2_1 = pos2 - v.point;
                            Vector3 v3_1 = v.point - startpos;
                            if ((v1.magnitude < v3_1.magnitude && v2_1.magnitude < v3_1.magnitude))
                            {
                                if (!hasAdd)
                                {
                                    AddToAddPointInfoItem(RoadId, startpos, v.point, pos2, ref points);
                                }
                                else
                                {
                                    // Both ends of the drawn segment lie alongside the same edge,
                                    // so it runs along the edge. The entry added for pos is
                                    // withdrawn and neither end is recorded.
                                    DelToAddPointInfoItem(RoadId, startpos, v.point, pos, ref points);
                                    hasAdd = false;
                                }
                            }
                            else
                            {
                                // pos2 lies beyond the far end while pos did not. pos2 is tried
                                // first; when AddToAddPointInfoItem rejects it for being outside
                                // the span, pos is tried.
                                if (v1.magnitude > v2_1.magnitude && !b1)
                                {
                                    if (!AddToAddPointInfoItem(RoadId, startpos, v.point, pos2, ref points))
                                    {
                                        AddToAddPointInfoItem(RoadId, startpos, v.point, pos, ref points);
                                    }
                                }
                            }

                            if (v1.magnitude < v2_1.magnitude)
                            {
                                // pos lay beyond the far end while pos2 is nearer the edge start,
                                // so the drawn segment covers the edge along its length. One end
                                // is recorded, pos2 being tried first.
                                if (b1)
                                {
                                    if (!AddToAddPointInfoItem(RoadId, startpos, v.point, pos2, ref points))
                                    {
                                        AddToAddPointInfoItem(RoadId, startpos, v.point, pos, ref points);
                                    }
                                }
                            }
                        }
                    }

                    // Continues into the links of the edge's end node; the shared visited set
                    // keeps shared nodes from being walked twice.
                    if (v.linkPoints.Count > 0)
                    {
                        CalculateLineSegmentsIntersect(RoadId, pos, v.point, v.linkPoints, pos2, ref points, false);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a crossing on edge s→e unless an entry for which equals returns true already
        /// exists. A point more than 4 units from both ends must not be farther from either end
        /// than the edge length, or it is rejected. Returns whether an entry was added.
        /// </summary>
        bool AddToAddPointInfoItem(int idRoad, Vector3 s, Vector3 e, Vector3 toAddPos, ref List<ToAddPointInfo> points)
        {
            if (!isPosConnect(toAddPos, s) && !isPosConnect(toAddPos, e))
            {
                Vector3 v1 = toAddPos - s;
                Vector3 v2 = toAddPos - e;
                Vector3 v3 = s - e;
                if (v1.magnitude > v3.magnitude || v2.magnitude > v3.magnitude)
                {
                    return false;
                }
            }

            ToAddPointInfo temp;
            temp.IdRoad = idRoad;
            temp.startpos = s;
            temp.endpos = e;
            temp.ToAddPos = toAddPos;
            foreach (var v in points)
            {
                if (v.equals(temp))
                {
                    return false;
                }
            }

            points.Add(temp);
            return true;
        }

        /// <summary>
        /// Removes the first entry that equals the given one and sits at exactly toDelPos.
        /// </summary>
        void DelToAddPointInfoItem(int idRoad, Vector3 s, Vector3 e, Vector3 toDelPos, ref List<ToAddPointInfo> points)
        {
            ToAddPointInfo temp;
            temp.IdRoad = idRoad;
            temp.startpos = s;
            temp.endpos = e;
            temp.ToAddPos = toDelPos;
            foreach (var v in points)
            {
                if (v.equals(temp) && v.ToAddPos == toDelPos)
                {
                    points.Remove(v);
                    // The break right after Remove keeps the foreach from moving on over the
                    // changed list, which would throw.
                    break;
                }
            }
        }

        /// <summary>
        /// Entry point for a single drawn segment. With no roads yet it becomes road 0. Otherwise
        /// it is spliced in at its crossings, or stored as a new road when it crosses nothing.
        /// Pending crossings are cleared in every case.
        /// </summary>
        public void AddPointToDic(Vector3 s, Vector3 e)
        {
            if (m_DicRoadPoint.Count == 0)
            {
                var temp = CreateRoadPoint(s);
                var temp1 = CreateRoadPoint(e);
                temp.linkPoints.Add(temp1);
                m_DicRoadPoint[0] = temp;
            }
            else
            {
                Vector3 dest = Vector3.zero;
                Vector3 retpos = Vector3.zero;
                if (!AddPointToAddPointList(s, e))
                {
                    AddNewRoad(s, e);
                }
            }

            m_listToAddPoint.Clear();
        }

        /// <summary>
        /// Builds a plain chain root→v1→…→vn from the list, every node using the current material.
        /// A list with fewer than two points creates nothing. The new id is the largest key plus
        /// one, or 0 for an empty dictionary.
        /// </summary>
        void AddNewRoadByList(List<Vector3> m_list)
        {
            var nCount = m_list.Count;
            if (nCount <= 1)
            {
                return;
            }

            RoadPoint root = new RoadPoint();
            root.point = m_list[0];
            root._iMatIdex = _CurMatIdex;
            root.linkPoints = new List<RoadPoint>();
            RoadPoint r = root;
            for (int i = 1; i < nCount; i++)
            {
                RoadPoint t = new RoadPoint();
                t._iMatIdex = _CurMatIdex;
                t.point = m_list[i];
                t.linkPoints = new List<RoadPoint>();
                r.linkPoints.Add(t);
                r = t;
            }

            int id = -1;
            foreach (var v in m_DicRoadPoint)
            {
                if (v.Key > id)
                {
                    id = v.Key;
                }
            }

            m_DicRoadPoint[id + 1] = root;
        }

        /// <summary>
        /// Stores s→e as a new two-node road under the largest key plus one, or 0 when there are no
        /// roads.
        /// </summary>
        void AddNewRoad(Vector3 s, Vector3 e)
        {
            var temp = CreateRoadPoint(s);
            var temp1 = CreateRoadPoint(e);
            temp.linkPoints.Add(temp1);
            int id = -1;
            foreach (var v in m_DicRoadPoint)
            {
                if (v.Key > id)
                {
                    id = v.Key;
                }
            }

            m_DicRoadPoint[id + 1] = temp;
        }

        /// <summary>
        /// Splits start→end at intersectPos and then links two further points from that new node.
        /// </summary>
        void InsertLineSegment(int IdRoad, Vector3 start, Vector3 end, Vector3 addpos1, Vector3 addpos2,
            Vector3 intersectPos)
        {
            if (!m_DicRoadPoint.ContainsKey(IdRoad))
            {
                return;
            }

            InsertNode(IdRoad, start, end, intersectPos);
            AddNodeAtNode(IdRoad, intersectPos, addpos1);
            AddNodeAtNode(IdRoad, intersectPos, addpos2);
        }

        /// <summary>
        /// Links two nodes that already exist in the same road. If addPos is the root, the link
        /// goes from the root to atPos. If neither node reaches the other, or atPos already reaches
        /// addPos, the link goes from atPos. If only addPos reaches atPos, it goes from addPos. The
        /// root may hold up to 4 links and any other node up to 3; a link beyond the limit is
        /// silently skipped.
        /// </summary>
        void ConnectNode(int IdRoad, Vector3 atPos, Vector3 addPos)
        {
            if (!m_DicRoadPoint.ContainsKey(IdRoad))
            {
                return;
            }

            RoadPoint rps = m_DicRoadPoint[IdRoad];
            RoadPoint r1 = GetRoadPoint(rps, atPos);
            if (r1 == null)
            {
                return;
            }

            RoadPoint r2 = GetRoadPoint(rps, addPos);
            if (r2 == null)
            {
                return;
            }

            if (addPos == rps.point)
            {
                if (!r2.linkPoints.Contains(r1))
                {
                    if (r2.linkPoints.Count < 4)
                    {
                        r2.linkPoints.Add(r1);
                    }
                }

                return;
            }

            if (GetRoadPoint(r1, addPos) == null)
            {
                if (GetRoadPoint(r2, atPos) == null)
                {
                    // A node found with a parent allows 3 outgoing links. A null parent, as for
                    // the root, allows 4.
                    int mCount = 3;
                    Vector3? p = GetPointParentVec(null, rps, atPos);
                    if (p == null)
                    {
                        mCount = 4;
                    }

                    if (!r1.linkPoints.Contains(r2))
                    {
                        if (r1.linkPoints.Count < mCount)
                        {
                            r1.linkPoints.Add(r2);
                        }
                    }
                }
                else
                {
                    int mCount = 3;
                    Vector3? p = GetPointParentVec(null, rps, addPos);
                    if (p == null)
                    {
                        mCount = 4;
                    }

                    if (!r2.linkPoints.Contains(r1))
                    {
                        if (r2.linkPoints.Count < mCount)
                        {
                            r2.linkPoints.Add(r1);
                        }
                    }
                }
            }
            else
            {
                int mCount = 3;
                Vector3? p = GetPointParentVec(null, rps, atPos);
                if (p == null)
                {
                    mCount = 4;
                }

                if (!r1.linkPoints.Contains(r2))
                {
                    if (r1.linkPoints.Count < mCount)
                    {
                        r1.linkPoints.Add(r2);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the direct link between two nodes of one road, trying pos1→pos2 first; at most
        /// one direction is removed.
        /// </summary>
        void DisconnectNodeAndNode(int IdRoad, Vector3 pos1, Vector3 pos2)
        {
            if (!m_DicRoadPoint.ContainsKey(IdRoad))
            {
                return;
            }

            RoadPoint rps = m_DicRoadPoint[IdRoad];
            RoadPoint r1 = GetRoadPoint(rps, pos1);
            if (r1 == null)
            {
                return;
            }

            RoadPoint r2 = GetRoadPoint(rps, pos2);
            if (r2 == null)
            {
                return;
            }

            if (r1.linkPoints.Contains(r2))
            {
                r1.linkPoints.Remove(r2);
            }
            else if (r2.linkPoints.Contains(r1))
            {
                r2.linkPoints.Remove(r1);
            }
        }

        /// <summary>
        /// Adds addPos to the road as a new node linked from the node at atPos. If a node at addPos
        /// already exists, the two nodes are joined with ConnectNode instead. If atPos is not in
        /// the road, or the link limit of that node is reached, the new node is dropped.
        /// </summary>
        void AddNodeAtNode(int IdRoad, Vector3 atPos, Vector3 addPos)
        {
            if (!m_DicRoadPoint.ContainsKey(IdRoad))
            {
                return;
            }

            RoadPoint rps = m_DicRoadPoint[IdRoad];
            RoadPoint r1 = GetRoadPoint(rps, addPos);
            if (r1 == null)
            {
                r1 = CreateRoadPoint(addPos);
            }
            else
            {
                ConnectNode(IdRoad, atPos, addPos);
                return;
            }


            if (rps.point == atPos)
            {
                rps._iMatIdex = _CurMatIdex;
                if (!rps.linkPoints.Contains(r1))
                {
                    if (rps.linkPoints.Count < 4)
                    {
                        rps.linkPoints.Add(r1);
                    }
                }

                return;
            }
            else
            {
                RoadPoint r2 = GetRoadPoint(rps, atPos);
                if (r2 != null)
                {
                    int mCount = 3;
                    Vector3? p = GetPointParentVec(null, rps, atPos);
                    if (p == null)
                    {
                        mCount = 4;
                    }

                    if (!r2.linkPoints.Contains(r1))
                    {
                        if (r2.linkPoints.Count < mCount)
                        {
                            r2._iMatIdex = _CurMatIdex;
                            r2.linkPoints.Add(r1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// New node at point with an empty link list and the current material index.
        /// </summary>
        RoadPoint CreateRoadPoint(Vector3 point)
        {
            return new RoadPoint() {point = point, linkPoints = new List<RoadPoint>(), _iMatIdex = _CurMatIdex};
        }

        /// <summary>
        /// Splits the edge startPos→endPos at addPos so that start→addPos→end replaces start→end.
        /// Example: A→B with addPos M becomes A→M→B. If a node at addPos already exists, its link
        /// from its parent, searched for below the end node, is reversed to point from it before
        /// the split is wired. Nothing happens when endPos is not in the road.
        /// </summary>
        void InsertNode(int IdRoad, Vector3 startPos, Vector3 endPos, Vector3 addPos)
        {
            if (!m_DicRoadPoint.ContainsKey(IdRoad))
            {
                return;
            }

            RoadPoint rps = m_DicRoadPoint[IdRoad];
            RoadPoint r1 = GetRoadPoint(rps, endPos);
            if (r1 == null)
            {
                return;
            }

            RoadPoint r2 = GetRoadPoint(rps, addPos);
            if (r2 == null)
            {
                r2 = CreateRoadPoint(addPos);
            }
            else
            {
                Vector3? p = GetPointParentVec(null, rps, addPos);
                if (p != null)
                {
                    RoadPoint r3 = GetRoadPoint(r1, p.Value);
                    if (r3 != null)
                    {
                        r3.linkPoints.Remove(r2);
                        r2.linkPoints.Add(r3);
                    }
                }
            }

            r2.linkPoints.Add(r1);

            // 替换
            if (rps.point == startPos)
            {
                rps.linkPoints.Add(r2);
                rps.linkPoints.Remove(r1);
            }
            else
            {
                RoadPoint r3 = GetRoadPoint(rps, startPos);
                if (r3 != null)
                {
                    r3.linkPoints.Add(r2);
                    r3.linkPoints.Remove(r1);
                }
            }
        }


        /// <summary>
        /// Depth-first search that returns the position of the node whose link led to the first
        /// node found at rp. A null result means either that rp is the start node itself or that it
        /// was not found; the caller cannot tell the two apart.
        /// </summary>
        Vector3? GetPointParentVec(Vector3? parent, RoadPoint point, Vector3 rp, bool isBegin = true)
        {
            if (isBegin)
            {
                m_lCheckedNode.Clear();
            }

            if (point.point == rp)
            {
                return parent;
            }
            else
            {
                if (point.linkPoints.Count > 0)
                {
                    foreach (var i in point.linkPoints)
                    {
                        CheckedRoadNode checked1 = new CheckedRoadNode();
                        checked1.start = point.point;
                        checked1.end = i.point;
                        if (!isChecked(checked1.start, checked1.end))
                        {
                            m_lCheckedNode.Add(checked1);
                            {
                                Vector3? v = GetPointParentVec(point.point, i, rp, false);
                                if (v != null)
                                {
                                    return v;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search of the visited edges. Unity's Vector3 == treats vectors within about 1e-5
        /// of each other as equal.
        /// </summary>
        bool isChecked(Vector3 s, Vector3 e)
        {
            foreach (var v in m_lCheckedNode)
            {
                if (v.start == s && v.end == e)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first search, in link order, for the first node whose position equals rp; returns
        /// null when none is reachable. Visited edges are keyed by position, so two nodes at one
        /// position share entries.
        /// </summary>
        RoadPoint GetRoadPoint(RoadPoint point, Vector3 rp, bool isBegin = true)
        {
            if (isBegin)
            {
                m_lCheckedNode.Clear();
            }

            if (point.point == rp)
            {
                return point;
            }
            else
            {
                if (point.linkPoints.Count > 0)
                {
                    foreach (var i in point.linkPoints)
                    {
                        CheckedRoadNode checked1 = new CheckedRoadNode();
                        checked1.start = point.point;
                        checked1.end = i.point;
                        if (!isChecked(checked1.start, checked1.end))
                        {
                            m_lCheckedNode.Add(checked1);
                            {
                                RoadPoint v = GetRoadPoint(i, rp, false);
                                if (v != null)
                                {
                                    return v;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first road edge that the unexpanded segment pos→pos2 crosses. It reports the
        /// edge ends through rp and linkpos and the crossing point through intersectPos.
        /// </summary>
        public bool IsTwoLineSegmentsIntersect(Vector3 pos, Vector3 startpos, List<RoadPoint> m_lpoint, Vector3 pos2,
            ref Vector3 rp, ref Vector3 linkpos, ref Vector3 intersectPos, bool isBegin = true)
        {
            if (isBegin)
            {
                m_lCheckedNode.Clear();
            }

            if (m_lpoint.Count <= 0)
            {
                return false;
            }

            foreach (var v in m_lpoint)
            {
                CheckedRoadNode checked1 = new CheckedRoadNode();
                checked1.start = startpos;
                checked1.end = v.point;
                if (!isChecked(checked1.start, checked1.end))
                {
                    m_lCheckedNode.Add(checked1);
                    if (telnoVikHelpers.MathsHelper.IsTwoLineSegmentsIntersect(pos, pos2, startpos,
                            v.point, ref intersectPos))
                    {
                        rp = startpos;
                        linkpos = v.point;
                        return true;
                    }
                    else if (v.linkPoints.Count > 0 && IsTwoLineSegmentsIntersect(pos, v.point, v.linkPoints, pos2,
                                 ref rp, ref linkpos, ref intersectPos,
                                 false))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first search for the first edge that pos lies within RoadWidth of, where pos must
        /// be nearer each end than the edge is long. That edge and the road id are written to info.
        /// </summary>
        public bool bPointInLine_Branch(Vector3 pos, int nRoadId, Vector3 startpos, List<RoadPoint> m_lpoint,
            ref ToAddPointInfo info, bool isBegin = true)
        {
            if (isBegin)
            {
                m_lCheckedNode.Clear();
            }

            if (m_lpoint.Count <= 0)
            {
                return false;
            }

            foreach (var v in m_lpoint)
            {
                CheckedRoadNode checked1 = new CheckedRoadNode();
                checked1.start = startpos;
                checked1.end = v.point;
                if (!isChecked(checked1.start, checked1.end))
                {
                    m_lCheckedNode.Add(checked1);
                    float dis = DisPoint2Line(pos, startpos, v.point);
                    if (dis > -RoadWidth && dis < RoadWidth)
                    {
                        Vector3 v1 = pos - startpos;
                        Vector3 v2 = pos - v.point;
                        Vector3 v3 = v.point - startpos;
                        if (v1.magnitude < v3.magnitude && v2.magnitude < v3.magnitude)
                        {
                            info.startpos = startpos;
                            info.endpos = v.point;
                            info.ToAddPos = pos;
                            info.IdRoad = nRoadId;
                            return true;
                        }
                    }

                    if (v.linkPoints.Count > 0)
                    {
                        bool churn = bPointInLine_Branch(pos, nRoadId, v.point, v.linkPoints, ref info, false);
                        if (churn)
                        {
                            return churn;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a road GameObject under the TerrainMap instance and mirrors the point graph into
        /// road network nodes. A root with no links gets no object, and null is returned.
        /// </summary>
        private GameObject newRoadByPoints(RoadPoint Points)
        {
            if (Points.linkPoints.Count == 0)
            {
                return null;
            }

            GameObject NewRoad = GameObject.Instantiate(_curRoadPrefab);
            NewRoad.transform.SetParent(TerrainMap.GetInstance().transform);
            this.RoadLayout = NewRoad.GetComponent<telnoVik.RoadNetworkLayout>();
            GameObject RoadNode = RoadLayout.StartNewRoad();
            RoadNode.transform.position = Points.point;
            SetNodeMaterial(RoadNode, Points._iMatIdex);
            CreateRoadNode(RoadNode, Points.linkPoints, NewRoad);
            return NewRoad;
        }

        /// <summary>
        /// Looks only at the direct children of parent and compares positions exactly.
        /// </summary>
        private GameObject GetRoadNode(Vector3 point, GameObject parent)
        {
            int count = parent.transform.childCount;
            for (int i = 0; i < count; i++)
            {
                Transform child = parent.transform.GetChild(i);
                if (child.position == point)
                {
                    return child.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces all material overrides on the node with one MainTexture entry from _matList.
        /// The override component is added if the node does not have one yet.
        /// </summary>
        public void SetNodeMaterial(GameObject Node, int newMatId)
        {
            telnoVik.OverridableMaterialFrequency overriddenMaterials =
                Node.GetComponent<telnoVik.OverridableMaterialFrequency>();
            if (overriddenMaterials == null)
            {
                overriddenMaterials = Node.AddComponent<telnoVik.OverridableMaterialFrequency>();
            }

            telnoVik.MaterialFrequency roadMaterial = new telnoVik.MaterialFrequency();
            roadMaterial.Frequency = telnoVik.MaterialFrequency.FrequencyRate.MainTexture;
            if (newMatId >= 0 && newMatId < _matList.Length)
            {
                roadMaterial.Material = _matList[newMatId];
            }
            else
            {
                roadMaterial.Material = _matList[0];
            }

            overriddenMaterials.Details = new telnoVik.MaterialFrequency[] {roadMaterial};
        }

        /// <summary>
        /// Mirrors the point graph into road network nodes. A position not yet present is extruded
        /// from the current node. A position that already exists is linked to the current node in
        /// both directions, which closes loops. Each directed edge is handled once per build.
        /// </summary>
        private void CreateRoadNode(GameObject RoadNode, List<RoadPoint> m_listPoint, GameObject parent,
            bool isBegin = true)
        {
            if (isBegin)
            {
                m_lCheckedNode.Clear();
            }

            int nCount = m_listPoint.Count;
            if (nCount <= 0)
            {
                return;
            }

            for (int i = 0; i < nCount; i++)
            {
                CheckedRoadNode checked1 = new CheckedRoadNode();
                checked1.start = RoadNode.transform.position;
                checked1.end = m_listPoint[i].point;
                if (!isChecked(checked1.start, checked1.end))
                {
                    m_lCheckedNode.Add(checked1);
                    GameObject TempNode = null;
                    if ((TempNode = GetRoadNode(m_listPoint[i].point, parent)) == null)
                    {
                        TempNode = RoadNode.GetComponent<telnoVik.RoadNetworkNode>().ExtrudeRoad();
                        TempNode.transform.position = m_listPoint[i].point;
                        SetNodeMaterial(TempNode, m_listPoint[i]._iMatIdex);
                    }
                    else
                    {
                        telnoVik.RoadNetworkLayout.AddRoadToNode(
                            TempNode.GetComponent<telnoVik.RoadNetworkNode>(),
                            RoadNode.GetComponent<telnoVik.RoadNetworkNode>());
                        telnoVik.RoadNetworkLayout.AddRoadToNode(
                            RoadNode.GetComponent<telnoVik.RoadNetworkNode>(),
                            TempNode.GetComponent<telnoVik.RoadNetworkNode>());
                    }

                    if (m_listPoint[i].linkPoints.Count > 0)
                    {
                        CreateRoadNode(TempNode, m_listPoint[i].linkPoints, parent, false);
                    }
                }
            }
        }


        /// <summary>
        /// Rebuilds the nodes of an existing road object from its point graph; a root with no links
        /// destroys the object instead.
        /// </summary>
        void UpdateRoadByPoints(GameObject Road, RoadPoint Points)
        {
            if (Points.linkPoints.Count <= 0)
            {
                UnityEngine.Object.Destroy(Road);
                return;
            }

            int nCount = Points.linkPoints.Count;
            this.RoadLayout = Road.GetComponent<telnoVik.RoadNetworkLayout>();
            GameObject RoadNode = RoadLayout.StartNewRoad();
            RoadNode.transform.position = Points.point;
            SetNodeMaterial(RoadNode, Points._iMatIdex);
            if (Points.linkPoints != null && Points.linkPoints.Count > 0)
            {
                CreateRoadNode(RoadNode, Points.linkPoints, Road);
            }
        }


        /// <summary>
        /// Counts the nodes of a road by following every link, so a node reached along two paths is
        /// counted twice. The count only decides which road survives a merge.
        /// </summary>
        int GetMainRoadNodeCount(int id)
        {
            int count = 0;
            if (m_DicRoadPoint.ContainsKey(id))
            {
                RoadPoint rp = m_DicRoadPoint[id];
                ++count;
                if (rp.linkPoints.Count > 0)
                {
                    count = count + GetPointCount(rp.linkPoints);
                }
            }

            return count;
        }

        int GetPointCount(List<RoadPoint> m_list)
        {
            int count = 0;
            if (m_list.Count > 0)
            {
                foreach (var v in m_list)
                {
                    ++count;
                    if (v.linkPoints.Count > 0)
                    {
                        count = count + GetPointCount(v.linkPoints);
                    }
                }
            }

            return count;
        }


        /// <summary>
        /// Merges two roads that a drawn line connects at pos1 and pos2. The road with fewer
        /// counted nodes, or id1 on a tie, is re-rooted at its connection point and hung under the
        /// other road's node there. The absorbed road's object and id are then deleted. Returns the
        /// surviving id, or -1 when a road or point is missing. Example: counts 5 and 3 attach road
        /// id2 at pos2 under p1 and return id1.
        /// </summary>
        public int ConnectMainRoad(int id1, int id2, Vector3 pos1, Vector3 pos2)
        {
            int count1 = GetMainRoadNodeCount(id1);
            int count2 = GetMainRoadNodeCount(id2);
            if (count1 <= 0 || count2 <= 0)
            {
                return -1;
            }

            int retid = -1;
            RoadPoint rps1 = m_DicRoadPoint[id1];
            RoadPoint rps2 = m_DicRoadPoint[id2];
            RoadPoint p1 = GetRoadPoint(rps1, pos1);
            if (p1 == null)
            {
                Debug.LogError("p1 not in Road " + id1);
                return retid;
            }

            RoadPoint p2 = GetRoadPoint(rps2, pos2);
            if (p2 == null)
            {
                Debug.LogError("p2 not in Road " + id2);
                return retid;
            }

            if (count1 >= count2)
            {
                // A direct link from p1 to a node already at pos2 is dropped, so the re-rooted
                // road takes its place.
                RoadPoint p2_1 = GetRoadPoint(rps1, pos2);
                if (p2_1 != null)
                {
                    p1.linkPoints.Remove(p2_1);
                }

                RoadPoint rst2 = GetNewStartRoadPoint(rps2, pos2);
                if (rst2 != null)
                {
                    p1.linkPoints.Add(rst2);
                }

                DeleteRoad(id2);
                retid = id1;
            }
            else
            {
                RoadPoint p1_1 = GetRoadPoint(rps2, pos1);
                if (p1_1 != null)
                {
                    p2.linkPoints.Remove(p1_1);
                }

                RoadPoint rst1 = GetNewStartRoadPoint(rps1, pos1);
                if (rst1 != null)
                {
                    p2.linkPoints.Add(rst1);
                }

                DeleteRoad(id1);
                retid = id2;
            }

            return retid;
        }

        /// <summary>
        /// Returns a copy of the tree re-rooted at newStart. Starting at the node at newStart, it
        /// repeatedly finds the parent, removes the parent's link to the current node from the
        /// original graph, and appends a copy of the parent under the previous copy. Example: A→B→C
        /// re-rooted at C gives C'→B'→A', and the original B and A lose their links to C and B.
        /// </summary>
        RoadPoint GetNewStartRoadPoint(RoadPoint points, Vector3 newStart)
        {
            if (points.point == newStart)
            {
                return points;
            }
            else
            {
                if (points.linkPoints.Count <= 0)
                {
                    Debug.LogError("GetNewStartRoadPoint error1");
                    return null;
                }
                else
                {
                    Vector3 prenew = newStart;
                    RoadPoint temp = GetRoadPoint(points, newStart);
                    if (temp == null)
                    {
                        Debug.LogError("GetNewStartRoadPoint error2");
                        return null;
                    }

                    RoadPoint root = new RoadPoint(temp);
                    RoadPoint r = temp;
                    RoadPoint prer = root;
                    while (true)
                    {
                        // Stops once the parent search returns null, which happens when the
                        // original root has been reached.
                        Vector3? parApoint = GetPointParentVec(null, points, prenew);
                        if (parApoint == null)
                        {
                            break;
                        }

                        var parRp = GetRoadPoint(points, parApoint.Value);
                        if (parRp == null)
                        {
                            Debug.LogError("GetNewStartRoadPoint error3");
                            return null;
                        }

                        parRp.linkPoints.Remove(r);
                        RoadPoint next = new RoadPoint(parRp);
                        prer.linkPoints.Add(next);
                        prer = next;
                        prenew = parRp.point;
                        r = parRp;
                    }

                    return root;
                }
            }
        }


        /// <summary>
        /// True when the two points are at most 4 units apart.
        /// </summary>
        public bool isValidDistant(Vector3 pos1, Vector3 pos2)
        {
            bool retBool = false;
            if ((pos2 - pos1).magnitude <= 4f)
            {
                retBool = true;
            }

            return retBool;
        }

        /// <summary>
        /// Main snap test: points within twice the road width (4 units) count as the same junction.
        /// </summary>
        public bool isPosConnect(Vector3 pos1, Vector3 pos2)
        {
            bool retBool = false;
            if ((pos2 - pos1).magnitude <= RoadWidth * 2f)
            {
                retBool = true;
            }

            return retBool;
        }

        /// <summary>
        /// Tighter snap test: points within one road width (2 units).
        /// </summary>
        public bool isPosConnect2(Vector3 pos1, Vector3 pos2)
        {
            bool retBool = false;
            if ((pos2 - pos1).magnitude <= RoadWidth)
            {
                retBool = true;
            }

            return retBool;
        }

        public bool BoundContantPos(Bounds bound, Vector3 pos)
        {
            return bound.Contains(pos);
        }

        /// <summary>
        /// Removes the mesh and layout nodes before destroying the object; Unity's Destroy takes
        /// effect at the end of the frame. The point graph for the id is removed as well.
        /// </summary>
        void DeleteRoad(int idex)
        {
            if (m_DicRoad.ContainsKey(idex))
            {
                GameObject Road = m_DicRoad[idex];
                if (Road != null)
                {
                    telnoVik.RoadBuilder builder =
                        Road.GetComponent<telnoVik.RoadBuilder>();
                    if (builder != null)
                    {
                        builder.RemoveRoadMesh();
                    }

                    telnoVik.RoadNetworkLayout lay =
                        Road.GetComponent<telnoVik.RoadNetworkLayout>();
                    if (lay != null)
                    {
                        lay.RemoveAllNodes();
                    }
                }

                UnityEngine.Object.Destroy(Road);
                m_DicRoad.Remove(idex);
            }

            if (m_DicRoadPoint.ContainsKey(idex))
            {
                m_DicRoadPoint.Remove(idex);
            }
        }

        /// <summary>
        /// Synchronises the scene with the point graphs. First pass: each existing object is
        /// cleared and rebuilt from its graph and re-meshed, or destroyed when its id is gone.
        /// Second pass: objects are built for ids that have none. Null entries are dropped in the
        /// first pass, so their ids are tried again in the second.
        /// </summary>
        public void UpdateRoad()
        {
            Dictionary<int, GameObject> m_DicRoad1 = new Dictionary<int, GameObject>();
            foreach (var v in m_DicRoad)
            {
                if (v.Value != null)
                {
                    v.Value.GetComponent<telnoVik.RoadNetworkLayout>().RemoveAllNodes();
                    if (m_DicRoadPoint.ContainsKey(v.Key))
                    {
                        UpdateRoadByPoints(v.Value, m_DicRoadPoint[v.Key]);
                        telnoVik.RoadBuilder sc =
                            v.Value.GetComponent<telnoVik.RoadBuilder>();
                        if (sc != null)
                        {
                            sc.CreateMesh_calculteVer(true);
                            // The mesh vertices are draped onto the terrain and handed back before
                            // CreateMeshNoReCalVer builds the final mesh.
                            List<Vector3> temp = new List<Vector3>(sc.MeshVertices);
                            CalculateVertices(ref temp);
                            sc.SetMeshVertices(temp);
                            sc.CreateMeshNoReCalVer(true);
                        }

                        m_DicRoad1[v.Key] = v.Value;
                    }
                    else
                    {
                        Destroy(v.Value);
                    }
                }
            }

            m_DicRoad.Clear();
            m_DicRoad = new Dictionary<int, GameObject>(m_DicRoad1);
            foreach (var v in m_DicRoadPoint)
            {
                int nKey = v.Key;
                if (!m_DicRoad.ContainsKey(nKey))
                {
                    GameObject dest = newRoadByPoints(v.Value);
                    if (dest != null)
                    {
                        telnoVik.RoadBuilder sc =
                            dest.GetComponent<telnoVik.RoadBuilder>();
                        if (sc != null)
                        {
                            sc.CreateMesh_calculteVer(true);
                            List<Vector3> temp = new List<Vector3>(sc.MeshVertices);
                            CalculateVertices(ref temp);
                            sc.SetMeshVertices(temp);
                            sc.CreateMeshNoReCalVer(true);
                        }
                    }

                    m_DicRoad[nKey] = dest;
                }
            }
        }

        /// <summary>
        /// Drapes mesh vertices onto the terrain. Each vertex is first offered to
        /// TerrainMap.CalculateVertices; when that returns false, the height from TryGetHeight is
        /// used. A vertex is then raised by 0.3 unless the original set also contains a vertex
        /// exactly 0.3 above it. Example: for (0,1,0) and (0,1.3,0), the first is not raised and
        /// the second is.
        /// </summary>
        public void CalculateVertices(ref List<Vector3> Vertices)
        {
            HashSet<Vector3> newPar = new HashSet<Vector3>(Vertices);
            float height = 0.3f;
            List<Vector3> newVertices = new List<Vector3>();
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vector3 temp = Vertices[i];
                Vector3 temp1 = new Vector3(temp.x, temp.y + height, temp.z);
                float ground;
                if (!TerrainMap.GetInstance().CalculateVertices(ref temp) && TerrainMap.GetInstance().TryGetHeight(new Vector2(temp.x, temp.z), out ground))
                    temp.y = ground;
                if (!newPar.Contains(temp1))
                {
                    temp.y = temp.y + height;
                }

                newVertices.Add(temp);
            }

            Vertices.Clear();
            Vertices.AddRange(newVertices);
        }

        /// <summary>
        /// Perpendicular distance from point to the infinite line through the two points: the
        /// point's distance from linePoint1 minus its projection onto the line, by Pythagoras.
        /// Example: (3,4,0) against the x axis gives sqrt(25−9)=4. The result is never negative.
        /// When the two line points coincide, Vector3.Project gives zero, and the result is the
        /// distance to linePoint1.
        /// </summary>
        public static float DisPoint2Line(Vector3 point, Vector3 linePoint1, Vector3 linePoint2)
        {
            Vector3 point2Line = point - linePoint1;
            Vector3 line = linePoint2 - linePoint1;

            Vector3 projectResult = Vector3.Project(point2Line, line);
            float dis = Mathf.Sqrt(Mathf.Pow(Vector3.Magnitude(point2Line), 2) -
                                   Mathf.Pow(Vector3.Magnitude(projectResult), 2));
            return dis;
        }

        /// <summary>
        /// Scratch list of pending crossings. It is filled by the intersection walk, sorted,
        /// filtered and applied in turn, and cleared at the end of the public add methods.
        /// </summary>
        private List<ToAddPointInfo> m_listToAddPoint = new List<ToAddPointInfo>();
    }
}
