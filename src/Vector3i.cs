/*
 * Integer 3-D position of a block, chunk or area. A mutable struct compared by value, so it can key
 * dictionaries and sets, and a protobuf contract, so saved water areas keep their cells. The named
 * directions follow Unity's axes: right is +x, up is +y, forward is +z.
 */
using System;
using ProtoBuf;
using UnityEngine;

namespace VoxelTerrainCore
{
    [ProtoContract]
    public struct Vector3i : IEquatable<Vector3i>
    {
        /// <summary>
        /// The ProtoMember numbers 1, 2 and 3 are the protobuf field tags of x, y and z; saved data
        /// is read back by these numbers, so they must stay as they are.
        /// </summary>
        [ProtoMember(1)]
        public int x;
        [ProtoMember(2)]
        public int y;
        [ProtoMember(3)]
        public int z;

        /// <summary>
        /// These fields are readonly, so calling Set on one of them changes only a copy and the
        /// shared value stays as declared.
        /// </summary>
        public static readonly Vector3i zero = new Vector3i(0, 0, 0);
        public static readonly Vector3i one = new Vector3i(1, 1, 1);
        public static readonly Vector3i left = new Vector3i(-1, 0, 0);
        public static readonly Vector3i right = new Vector3i(1, 0, 0);
        public static readonly Vector3i down = new Vector3i(0, -1, 0);
        public static readonly Vector3i up = new Vector3i(0, 1, 0);
        public static readonly Vector3i back = new Vector3i(0, 0, -1);
        public static readonly Vector3i forward = new Vector3i(0, 0, 1);

        // 两轴、三轴的组合方向
        public static readonly Vector3i up_right = new Vector3i(1, 1, 0);
        public static readonly Vector3i forward_right = new Vector3i(1, 0, 1);
        public static readonly Vector3i forward_up = new Vector3i(0, 1, 1);
        /// <summary>
        /// forward_right_up holds the same value as one.
        /// </summary>
        public static readonly Vector3i forward_right_up = new Vector3i(1, 1, 1);
        public static readonly Vector3i down_left = new Vector3i(-1, -1, 0);
        public static readonly Vector3i back_left = new Vector3i(-1, 0, -1);
        public static readonly Vector3i back_down = new Vector3i(0, -1, -1);
        public static readonly Vector3i back_left_down = new Vector3i(-1, -1, -1);

        /// <summary>
        /// The six face neighbours.
        /// </summary>
        public static readonly Vector3i[] allDirections = { left, right, down, up, back, forward };

        public Vector3i(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Each component is rounded down, so a world position maps to the cell that contains it.
        /// </summary>
        public Vector3i(Vector3 v)
        {
            // FloorToInt rounds toward negative infinity, so (-0.5, 1.9, 2.0) becomes (-1, 1, 2),
            // where a plain cast would give 0 for x.
            x = Mathf.FloorToInt(v.x);
            y = Mathf.FloorToInt(v.y);
            z = Mathf.FloorToInt(v.z);
        }

        public void Set(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// The arithmetic is int, so results above int.MaxValue overflow; a gap of 50000 on one
        /// axis already squares to 2.5 billion.
        /// </summary>
        public int DistanceSquared(Vector3i other)
        {
            int dx = x - other.x;
            int dy = y - other.y;
            int dz = z - other.z;
            return dx * dx + dy * dy + dz * dz;
        }

        public float Distance(Vector3i other)
        {
            // For (0, 0, 0) and (1, 2, 2) the squared distance is 9 and the distance is 3.
            return Mathf.Sqrt(DistanceSquared(other));
        }

        public static Vector3i RoundVector3(Vector3 v)
        {
            // Rounds to nearest instead of down; Mathf.RoundToInt sends halves to the even
            // integer, so 2.5 becomes 2 and 3.5 becomes 4.
            return new Vector3i(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));
        }

        public static Vector3i operator +(Vector3i a, Vector3i b)
        {
            return new Vector3i(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3i operator -(Vector3i a, Vector3i b)
        {
            return new Vector3i(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3i operator -(Vector3i a)
        {
            return new Vector3i(-a.x, -a.y, -a.z);
        }

        public static Vector3i operator *(Vector3i a, int d)
        {
            return new Vector3i(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3i operator *(int d, Vector3i a)
        {
            return new Vector3i(a.x * d, a.y * d, a.z * d);
        }

        /// <summary>
        /// Scaling by a float leaves the grid and returns a Vector3, so (1, 2, 3) * 0.5f gives
        /// (0.5, 1, 1.5).
        /// </summary>
        public static Vector3 operator *(Vector3i a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static bool operator ==(Vector3i a, Vector3i b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Vector3i a, Vector3i b)
        {
            return !(a == b);
        }

        /// <summary>
        /// The conversion is implicit, so a Vector3i can go wherever a Vector3 is expected; the way
        /// back is explicit, through the flooring constructor or RoundVector3.
        /// </summary>
        public static implicit operator Vector3(Vector3i v)
        {
            return new Vector3(v.x, v.y, v.z);
        }

        public bool Equals(Vector3i other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3i && this == (Vector3i)obj;
        }

        public override int GetHashCode()
        {
            // Hashes the same components that == compares, so equal values share a hash as
            // dictionary keys; HashCode.Combine is seeded per process, so hashes differ between
            // runs.
            return HashCode.Combine(x, y, z);
        }

        public override string ToString()
        {
            // Prints as "(1, 2, 3)".
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }
}
