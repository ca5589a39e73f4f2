/*
 * A sizeX by sizeZ grid placed at (offsetX, offsetZ): the indexer takes world grid coordinates and
 * subtracts the offset. Refill moves the cells of an older grid into this one where they overlap,
 * so a moving window keeps what it already holds.
 */
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    public class Matrix2<T> where T : class
    {
        public int sizeX;
        public int sizeZ;
        public int offsetX;
        public int offsetZ;

        private T[,] _cells;

        public Matrix2(int sizeX, int sizeZ)
        {
            this.sizeX = sizeX;
            this.sizeZ = sizeZ;
            _cells = new T[sizeX, sizeZ];
        }

        public T this[int x, int z]
        {
            get { return _cells[x - offsetX, z - offsetZ]; }
            set { _cells[x - offsetX, z - offsetZ] = value; }
        }

        public bool Contains(int x, int z)
        {
            return x >= offsetX && x < offsetX + sizeX && z >= offsetZ && z < offsetZ + sizeZ;
        }

        /// <summary>
        /// Takes over every non-null cell of old that lies inside this grid; the cells that fall
        /// outside are added to removed.
        /// </summary>
        public void Refill(Matrix2<T> old, List<T> removed)
        {
            for (int i = 0; i < old.sizeX; i++)
            {
                for (int j = 0; j < old.sizeZ; j++)
                {
                    T cell = old._cells[i, j];
                    if (cell == null)
                    {
                        continue;
                    }
                    int x = i + old.offsetX;
                    int z = j + old.offsetZ;
                    if (Contains(x, z))
                    {
                        this[x, z] = cell;
                    }
                    else
                    {
                        removed.Add(cell);
                    }
                }
            }
        }
    }
}
