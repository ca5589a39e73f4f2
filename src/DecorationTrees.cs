/*
 * The spatial indexes of placed decorations: a quadtree on the ground plane for height-map terrain
 * and an octree for voxel terrain, each covering a cube of mapSize around mapCenter. A node splits
 * into 4 (XZ) or 8 parts when it holds more than NodeCapacity decorations, down to MaxDepth. Each
 * decoration is kept with the position it had when added, so Remove finds it even after the caller
 * has already changed PlaceInfo.Position; one outside the map stays in the root.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// Shared body of both trees; _useY decides whether Y counts in containment, overlap and
    /// splitting.
    /// </summary>
    internal abstract class DecorationTree : IDecorationTree
    {
        /// <summary>
        /// A leaf splits when it reaches 17 objects. With the root at depth 0, a node at depth d
        /// spans mapSize/2^d: 1024 gives 4 at depth 8, where splitting stops.
        /// </summary>
        private const int NodeCapacity = 16;
        private const int MaxDepth = 8;

        private class Node
        {
            public Bounds bounds;
            public int depth;
            public readonly List<DecorationObject> objects = new List<DecorationObject>();
            public Node[] children;
        }

        // 四叉树不比较Y
        private readonly bool _useY;
        private readonly Node _root;
        // 饰品 -> 所在节点、加入时的位置
        private readonly Dictionary<DecorationObject, Node> _nodeOfObject = new Dictionary<DecorationObject, Node>();
        /// <summary>
        /// The position at Add time; every query and insert uses it, not PlaceInfo.Position.
        /// </summary>
        private readonly Dictionary<DecorationObject, Vector3> _posOfObject = new Dictionary<DecorationObject, Vector3>();

        protected DecorationTree(float mapSize, Vector3 mapCenter, bool useY)
        {
            _useY = useY;
            _root = new Node();
            _root.bounds = new Bounds(mapCenter, new Vector3(mapSize, mapSize, mapSize));
        }

        public void Add(DecorationObject deObject)
        {
            // Removing first turns a repeated Add into a move, so an object is never listed twice.
            Remove(deObject);
            _posOfObject[deObject] = deObject.PlaceInfo.Position;
            Insert(_root, deObject);
        }

        public DecorationObject[] GetInside(ref Bounds checkBound)
        {
            List<DecorationObject> result = new List<DecorationObject>();
            Collect(_root, ref checkBound, result);
            return result.ToArray();
        }

        public bool Remove(DecorationObject obj)
        {
            Node node;
            if (obj == null || !_nodeOfObject.TryGetValue(obj, out node))
            {
                return false;
            }
            // Nodes are never merged back, so emptied children remain.
            node.objects.Remove(obj);
            _nodeOfObject.Remove(obj);
            _posOfObject.Remove(obj);
            return true;
        }

        private void Insert(Node node, DecorationObject obj)
        {
            Vector3 pos = _posOfObject[obj];
            // Descends to the first child whose bounds hold the position; bounds are inclusive, so
            // a point on a shared face goes to the earlier child. A position outside every child,
            // which only happens outside the map, stays in the current node.
            while (node.children != null)
            {
                Node child = null;
                foreach (Node c in node.children)
                {
                    if (Contains(c.bounds, pos))
                    {
                        child = c;
                        break;
                    }
                }
                if (child == null)
                {
                    break;
                }
                node = child;
            }
            node.objects.Add(obj);
            _nodeOfObject[obj] = node;
            // Only leaves split, so objects outside the map can pile up in the root once it has
            // children.
            if (node.children == null && node.objects.Count > NodeCapacity && node.depth < MaxDepth)
            {
                Split(node);
            }
        }

        private void Split(Node node)
        {
            Vector3 size = node.bounds.size * 0.5f;
            if (!_useY)
            {
                // Quadtree children keep the node's full height, so they divide only X and Z.
                size.y = node.bounds.size.y;
            }
            int countY = _useY ? 2 : 1;
            node.children = new Node[4 * countY];
            int n = 0;
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < countY; y++)
                {
                    for (int z = 0; z < 2; z++)
                    {
                        Node child = new Node();
                        child.depth = node.depth + 1;
                        // Child centre is min + size·(x+0.5, y+0.5, z+0.5). A root of size 100 at
                        // the origin gives min -50, so child (0,0) is centred at -25 on X and Z.
                        child.bounds = new Bounds(node.bounds.min + Vector3.Scale(size, new Vector3(x + 0.5f, y + 0.5f, z + 0.5f)), size);
                        node.children[n++] = child;
                    }
                }
            }
            // Every object is reinserted from this node, so each one drops into its child.
            List<DecorationObject> objs = new List<DecorationObject>(node.objects);
            node.objects.Clear();
            foreach (DecorationObject obj in objs)
            {
                Insert(node, obj);
            }
        }

        private void Collect(Node node, ref Bounds checkBound, List<DecorationObject> result)
        {
            foreach (DecorationObject obj in node.objects)
            {
                // Objects are tested by stored position, and only children whose bounds overlap
                // the query are visited.
                if (Contains(checkBound, _posOfObject[obj]))
                {
                    result.Add(obj);
                }
            }
            if (node.children == null)
            {
                return;
            }
            foreach (Node child in node.children)
            {
                if (Overlaps(child.bounds, checkBound))
                {
                    Collect(child, ref checkBound, result);
                }
            }
        }

        private bool Contains(Bounds bounds, Vector3 pos)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            // Both ends are inclusive, and Y is ignored for the quadtree.
            return pos.x >= min.x && pos.x <= max.x && pos.z >= min.z && pos.z <= max.z
                && (!_useY || (pos.y >= min.y && pos.y <= max.y));
        }

        private bool Overlaps(Bounds a, Bounds b)
        {
            return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.z <= b.max.z && a.max.z >= b.min.z
                && (!_useY || (a.min.y <= b.max.y && a.max.y >= b.min.y));
        }
    }

    internal class DecorationQuadtree : DecorationTree
    {
        public DecorationQuadtree(float mapSize, Vector3 mapCenter) : base(mapSize, mapCenter, false)
        {
        }
    }

    internal class DecorationOctree : DecorationTree
    {
        public DecorationOctree(float mapSize, Vector3 mapCenter) : base(mapSize, mapCenter, true)
        {
        }
    }
}
