/*
 * Integer 2-D position, mostly an x/z pair on the ground: chunk columns, areas and grass density
 * cells. A mutable struct compared by value, so it can key dictionaries and sets.
 */
using System;
using ProtoBuf;

namespace VoxelTerrainCore
{
    [ProtoContract]
    public struct Vector2i : IEquatable<Vector2i>
    {
        [ProtoMember(1)]
        public int x;
        [ProtoMember(2)]
        public int y;

        public static readonly Vector2i zero = new Vector2i(0, 0);

        public Vector2i(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2i operator +(Vector2i a, Vector2i b)
        {
            return new Vector2i(a.x + b.x, a.y + b.y);
        }

        public static Vector2i operator -(Vector2i a, Vector2i b)
        {
            return new Vector2i(a.x - b.x, a.y - b.y);
        }

        /// <summary>
        /// Adds d to both components.
        /// </summary>
        public static Vector2i operator +(Vector2i a, int d)
        {
            return new Vector2i(a.x + d, a.y + d);
        }

        /// <summary>
        /// Subtracts d from both components.
        /// </summary>
        public static Vector2i operator -(Vector2i a, int d)
        {
            return new Vector2i(a.x - d, a.y - d);
        }

        public static bool operator ==(Vector2i a, Vector2i b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2i a, Vector2i b)
        {
            return !(a == b);
        }

        public bool Equals(Vector2i other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2i && this == (Vector2i)obj;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
