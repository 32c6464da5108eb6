using UnityEngine;

namespace BraraVan.Base
{
    /// <summary>
    /// Grid position. Equal positions hash alike, so a position can key a dictionary.
    /// </summary>
    public struct Position3 : IPosition, System.IEquatable<Position3>
    {
        public int x, y, z;

        public Position3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3 ToVector()
        {
            return new Vector3(x, y, z);
        }

        public int GetDistanceTo(IPosition other)
        {
            return Mathf.RoundToInt(Mathf.Sqrt(GetSqrDistanceTo(other)));
        }

        public int GetSqrDistanceTo(IPosition other)
        {
            var d = other.ToVector() - ToVector();
            return (int)d.sqrMagnitude;
        }

        public int GetManhattanDistanceTo(IPosition other)
        {
            var d = other.ToVector() - ToVector();
            return (int)(Mathf.Abs(d.x) + Mathf.Abs(d.y) + Mathf.Abs(d.z));
        }

        public int GetSqrManhattanDistanceTo(IPosition other)
        {
            int m = GetManhattanDistanceTo(other);
            return m * m;
        }

        public bool Equals(Position3 other)
        {
            return x == other.x && y == other.y && z == other.z;
        }

        public override bool Equals(object obj)
        {
            return obj is Position3 && Equals((Position3)obj);
        }

        public override int GetHashCode()
        {
            return (x * 397 ^ y) * 397 ^ z;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }
}
