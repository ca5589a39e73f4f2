/*
 * Point quadtree that stores objects at 2D positions and answers rectangle queries. Each node
 * keeps up to capacity points itself. On the first insert that overflows a full node, it creates
 * four children and passes further points down, trying the children in a fixed order. Points stay
 * in the node that accepted them, and removal never merges children back. GetInside skips nodes
 * whose boundary does not overlap the query.
 */
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    class QuadTree<T> where T : class
    {
        private class QuadObject
        {
            public T Obj;
            public float x;
            public float y;

            public QuadObject(T obj, float x, float y)
            {
                Obj = obj;
                this.x = x;
                this.y = y;
            }
        }

        Rectangle boundary;
        int capacity;
        List<QuadObject> points;
        bool divided;
        QuadTree<T> northEast;
        QuadTree<T> northWest;
        QuadTree<T> southEast;
        QuadTree<T> southWest;

        public QuadTree(Rectangle _boundary, int _capacity)
        {
            boundary = _boundary;
            capacity = _capacity;
            points = new List<QuadObject>();
            divided = false;
        }

        /// <summary>
        /// Returns false when the position lies outside this node's boundary, or when no child
        /// accepts it after subdividing. Among the children whose boundary contains the point, the
        /// first in the order northEast, northWest, southEast, southWest receives it.
        /// </summary>
        internal bool Insert(T obj, float x, float y)
        {
            if (!boundary.Contains(x, y))
            {
                return false;
            }

            if (points.Count < capacity)
            {
                QuadObject point = new QuadObject(obj, x, y);
                points.Add(point);
                return true;
            }
            else
            {
                if (!divided)
                {
                    Subdivide();
                }
                if (northEast.Insert(obj, x, y))
                {
                    return true;
                }
                if (northWest.Insert(obj, x, y))
                {
                    return true;
                }
                if (southEast.Insert(obj, x, y))
                {
                    return true;
                }
                if (southWest.Insert(obj, x, y))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Matches by Equals on the stored object only. The coordinates only decide which nodes are
        /// searched, so they must lie inside the boundary of the node that holds the object. Only
        /// the first match is removed, and a node emptied this way keeps its children.
        /// </summary>
        internal bool Remove(T obj, float x, float y)
        {
            if (!boundary.Contains(x, y))
            {
                return false;
            }

            bool ret = false;
            for (int i = 0; i < points.Count; ++i)
            {
                if (points[i].Obj.Equals(obj))
                {
                    points.RemoveAt(i);
                    ret = true;
                    break;
                }
            }

            if (ret)
            {
                return true;
            }

            if (divided)
            {
                ret = northEast.Remove(obj, x, y);
                if (!ret)
                {
                    ret = northWest.Remove(obj, x, y);
                    if (!ret)
                    {
                        ret = southEast.Remove(obj, x, y);
                        if (!ret)
                        {
                            ret = southWest.Remove(obj, x, y);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Splits around the centre into four children with the same capacity. With centre (50,50)
        /// and lengths 100 by 100, the children receive the corner pairs (0,0)-(50,50),
        /// (0,50)-(50,100), (50,0)-(100,50) and (50,50)-(100,100), in the order the fields are
        /// assigned.
        /// </summary>
        private void Subdivide()
        {
            double lenX = boundary.LengthX;
            double lenY = boundary.LengthY;
            double cenX = boundary.CenterX;
            double cenY = boundary.CenterY;
            double halfX = lenX / 2;
            double halfY = lenY / 2;
            Rectangle br = new Rectangle(cenX - halfX, cenY - halfY, cenX, cenY);
            northEast = new QuadTree<T>(br, capacity);
            Rectangle bl = new Rectangle(cenX - halfX, cenY, cenX, cenY + halfY);
            northWest = new QuadTree<T>(bl, capacity);
            Rectangle tr = new Rectangle(cenX, cenY - halfY, cenX + halfX, cenY);
            southEast = new QuadTree<T>(tr, capacity);
            Rectangle tl = new Rectangle(cenX, cenY, cenX + halfX, cenY + halfY);
            southWest = new QuadTree<T>(tl, capacity);

            divided = true;
        }

        /// <summary>
        /// Closed overlap test, so rectangles that only touch at an edge still count as
        /// intersecting.
        /// </summary>
        private bool Intersects(Rectangle other)
        {
            return other.x1 <= boundary.x2 && other.x2 >= boundary.x1 && other.y1 <= boundary.y2 && other.y2 >= boundary.y1;
        }

        /// <summary>
        /// Returns null instead of an empty list when the query misses this node. Results list this
        /// node's points first, then each child's results in field order.
        /// </summary>
        public List<T> GetInside(Rectangle checkBounds)
        {
            if (!Intersects(checkBounds))
            {
                return null;
            }

            List<T> arr = new List<T>();
            for (int i = 0; i < points.Count; ++i)
            {
                QuadObject point = points[i];
                if (checkBounds.Contains(point.x, point.y))
                {
                    arr.Add(point.Obj);
                }
            }
            if (divided)
            {
                List<T> subResult = northEast.GetInside(checkBounds);
                if (subResult != null && subResult.Count > 0)
                {
                    arr.AddRange(subResult);
                }
                subResult = northWest.GetInside(checkBounds);
                if (subResult != null && subResult.Count > 0)
                {
                    arr.AddRange(subResult);
                }
                subResult = southEast.GetInside(checkBounds);
                if (subResult != null && subResult.Count > 0)
                {
                    arr.AddRange(subResult);
                }
                subResult = southWest.GetInside(checkBounds);
                if (subResult != null && subResult.Count > 0)
                {
                    arr.AddRange(subResult);
                }
            }
            return arr;
        }
    }
}
