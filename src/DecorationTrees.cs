/*
 * The spatial indexes of placed decorations: a quadtree on the ground plane for height-map terrain
 * and an octree for voxel terrain, each covering a cube of mapSize around mapCenter.
 */
using System;
using UnityEngine;

namespace VoxelTerrainCore
{
    internal class DecorationQuadtree : IDecorationTree
    {
        private const string IssueTitle = "Decorations: templates, placing and editing, streaming by camera area, combining, groups, saving and loading";

        private float _mapSize;
        private Vector3 _mapCenter;

        public DecorationQuadtree(float mapSize, Vector3 mapCenter)
        {
            _mapSize = mapSize;
            _mapCenter = mapCenter;
        }

        public void Add(DecorationObject deObject)
        {
            throw new NotImplementedException(IssueTitle);
        }

        public DecorationObject[] GetInside(ref Bounds checkBound)
        {
            throw new NotImplementedException(IssueTitle);
        }

        public bool Remove(DecorationObject obj)
        {
            throw new NotImplementedException(IssueTitle);
        }
    }

    internal class DecorationOctree : IDecorationTree
    {
        private const string IssueTitle = "Decorations: templates, placing and editing, streaming by camera area, combining, groups, saving and loading";

        private float _mapSize;
        private Vector3 _mapCenter;

        public DecorationOctree(float mapSize, Vector3 mapCenter)
        {
            _mapSize = mapSize;
            _mapCenter = mapCenter;
        }

        public void Add(DecorationObject deObject)
        {
            throw new NotImplementedException(IssueTitle);
        }

        public DecorationObject[] GetInside(ref Bounds checkBound)
        {
            throw new NotImplementedException(IssueTitle);
        }

        public bool Remove(DecorationObject obj)
        {
            throw new NotImplementedException(IssueTitle);
        }
    }
}
