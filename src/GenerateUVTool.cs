/*
 * Mesh-topology helpers. Edge holds a pair of vertex indices, and Face holds a triangle of three,
 * with operations to find the edge opposite a vertex, flip the winding and swap a vertex.
 * CrossLink is a sparse set of integer (x, y) pairs kept as an orthogonal linked list. Each pair
 * is one Node linked into two sorted lists at once: column edgeX[x], ordered by y through ups/dwn,
 * and row edgeY[y], ordered by x through lhs/rhs. insert, find and erase keep both lists
 * consistent, and both arrays share one capacity.
 */
using UnityEngine;

using VoxelTerrainCore;

namespace VoxelTerrainCore
{
    public struct Edge
    {
        public int v1, v2;

        public Edge(int V1, int V2)
        {
            v1 = V1;
            v2 = V2;
        }
    }

    /// <summary>
    /// A class, so Reverse and Replace change the one instance seen by every holder of the
    /// reference.
    /// </summary>
    public class Face
    {
        public int v1, v2, v3;
        public Face(int V1, int V2, int V3)
        {
            v1 = V1;
            v2 = V2;
            v3 = V3;
        }

        /// <summary>
        /// Keeps the face's cyclic order: for Face(4,7,9), Against(7) gives (9,4). A vertex not in
        /// the face gives (v1,v2), the same result as v3.
        /// </summary>
        public Edge Against(int v)
        {
            if (v == v1)
            {
                return new Edge(v2, v3);
            }
            if (v == v2)
            {
                return new Edge(v3, v1);
            }
            {
                return new Edge(v1, v2);
            }
        }

        public bool Contain(int v)
        {
            return v == v1 || v == v2 || v == v3;
        }

        /// <summary>
        /// Swapping v1 and v2 reverses the winding while v3 stays in place.
        /// </summary>
        public void Reverse()
        {
            int v = v1;
            v1 = v2;
            v2 = v;
        }

        /// <summary>
        /// A vertex that matches neither v1 nor v2 falls through to v3 without a check, so callers
        /// must pass a vertex the face contains.
        /// </summary>
        public void Replace(int v, int vNew)
        {
            if (v == v1)
            {
                v1 = vNew;
            }
            else if (v == v2)
            {
                v2 = vNew;
            }
            else
            {
                v3 = vNew;
            }
        }
    }

    public class CrossLink
    {

        public class Node
        {
            /// <summary>
            /// ups/dwn link the column neighbours by y, and lhs/rhs link the row neighbours by x.
            /// </summary>
            public Node lhs, rhs, ups, dwn;
            public int x, y;
            public Node(int X, int Y) {x = X; y = Y; }
        };

        /// <summary>
        /// s is the size last requested, and cs is the allocated length of both arrays.
        /// </summary>
        private int s;
        private int cs;

        public Node[] edgeX;
        public Node[] edgeY;

        public CrossLink(int size)
        {
            cs = size;
            s = size;
            edgeX = new Node[size];
            edgeY = new Node[size];
        }

        /// <summary>
        /// Every earlier pair is dropped. Growing allocates new arrays; otherwise all cs slots are
        /// nulled and the larger capacity is kept. After ResetSize(100) then ResetSize(10), cs
        /// stays 100.
        /// </summary>
        public void ResetSize(int size)
        {
            if (cs < size)
            {
                edgeX = new Node[size];
                edgeY = new Node[size];
                cs = size;
            }
            else
            {
                for(int i = 0;i < cs;++i)
                {
                    edgeX[i] = null;
                    edgeY[i] = null;
                }
            }
            s = size;
        }

        /// <summary>
        /// Returns the last requested size, not the capacity and not the number of stored pairs.
        /// </summary>
        public int size()
        {
            return s;
        }


        /// <summary>
        /// Returns true if (x, y) was already present, leaving both lists unchanged; returns false
        /// after linking a new node into both. Both x and y must be below the capacity. For
        /// example, with column 2 holding y = 1 and 5, insert(2,3) links the new node between them.
        /// </summary>
        public bool insert(int x, int y)
        {
            Node n = edgeX[x];
            Node newNode = new Node(x, y);
            if(n == null)
            {
                edgeX[x] = newNode;
            }
            else
            {
                while(n != null)
                {
                    // This branch can fire only at the head, because the loop advances only to
                    // nodes whose y is not above the target.
                    if(n.y > y)
                    {
                        //Insert
                        newNode.dwn = edgeX[x];
                        edgeX[x].ups = newNode;
                        edgeX[x] = newNode;
                        break;
                    }
                    else if(n.y == y)
                    {
                        return true;
                    }
                    else
                    {
                        if(n.dwn == null)
                        {
                            n.dwn = newNode;
                            newNode.ups = n;
                            break;
                        }
                        else if(n.dwn.y > y)
                        {
                            newNode.dwn = n.dwn;
                            newNode.ups = n;
                            n.dwn.ups = newNode;
                            n.dwn = newNode;
                            break;
                        }
                        else
                        {
                            n = n.dwn;
                        }
                    }
                }
            }
            // The row list is updated the same way, ordered by x.
            n = edgeY[y];
            if(n == null)
            {
                edgeY[y] = newNode;
            }
            else
            {
                while(n != null)
                {
                    if(n.x > x)
                    {
                        //Insert
                        newNode.rhs = edgeY[y];
                        edgeY[y].lhs = newNode;
                        edgeY[y] = newNode;
                        break;
                    }
                    else if(n.x == x)
                    {
                        return true;
                    }
                    else
                    {
                        if(n.rhs == null)
                        {
                            n.rhs = newNode;
                            newNode.lhs = n;
                            break;
                        }
                        else if(n.rhs.x > x)
                        {
                            newNode.rhs = n.rhs;
                            newNode.lhs = n;
                            n.rhs.lhs = newNode;
                            n.rhs = newNode;
                            break;
                        }
                        else
                        {
                            n = n.rhs;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks column x in ascending y and stops once y is passed, so a miss ends early.
        /// </summary>
        public bool find(int x, int y)
        {
            Node n = edgeX[x];
            while(n != null)
            {
                if(n.y > y)
                {
                    return false;
                }
                else if(n.y == y)
                {
                    return true;
                }
                else
                {
                    if(n.dwn == null)
                    {
                        return false;
                    }
                    else if(n.dwn.y > y)
                    {
                        return false;
                    }
                    else
                    {
                        n = n.dwn;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlinks the node from both lists. A node with no lhs or no ups was the head of its row
        /// or column, so the array slot moves on to its successor. An absent pair leaves both lists
        /// unchanged.
        /// </summary>
        public void erase(int x, int y)
        {
            Node n = edgeX[x];
            while(n != null)
            {
                if(n.y > y)
                {
                    return;
                }
                else if(n.y == y)
                {
                    if(n.lhs != null)
                    {
                        n.lhs.rhs = n.rhs;
                    }
                    else
                    {
                        edgeY[y] = n.rhs;
                    }
                    if(n.rhs != null)
                    {
                        n.rhs.lhs = n.lhs;
                    }

                    if(n.ups != null)
                    {
                        n.ups.dwn = n.dwn;
                    }
                    else
                    {
                        edgeX[x] = n.dwn;
                    }
                    if(n.dwn != null)
                    {
                        n.dwn.ups = n.ups;
                    }
                    return;
                }
                else
                {
                    if(n.dwn == null)
                    {
                        return;
                    }
                    else if(n.dwn.y > y)
                    {
                        return;
                    }
                    else
                    {
                        n = n.dwn;
                    }
                }
            }
            return;
        }
    }
}
