// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Vector3 (the work is done by System.Numerics.Vector3).
using System.Runtime.CompilerServices;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Lacks XNA's One, Down, Left, Forward, LengthSquared, DistanceSquared, Min, Max and Clamp.
    /// </summary>
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        internal N.Vector3 Num => Unsafe.BitCast<Vector3, N.Vector3>(this);
        internal static Vector3 From(N.Vector3 v) => Unsafe.BitCast<N.Vector3, Vector3>(v);

        public static Vector3 Zero => new Vector3();
        public static Vector3 UnitX => new Vector3(1, 0, 0);
        public static Vector3 UnitY => new Vector3(0, 1, 0);
        public static Vector3 UnitZ => new Vector3(0, 0, 1);
        public static Vector3 Up => new Vector3(0, 1, 0);
        public static Vector3 Right => new Vector3(1, 0, 0);
        public static Vector3 Backward => new Vector3(0, 0, 1);

        public static Vector3 Cross(Vector3 vector1, Vector3 vector2) => From(N.Vector3.Cross(vector1.Num, vector2.Num));
        public static float Dot(Vector3 vector1, Vector3 vector2) => N.Vector3.Dot(vector1.Num, vector2.Num);
        public static float Distance(Vector3 value1, Vector3 value2) => N.Vector3.Distance(value1.Num, value2.Num);
        public static Vector3 Lerp(Vector3 value1, Vector3 value2, float amount) => From(N.Vector3.Lerp(value1.Num, value2.Num, amount));
        public static Vector3 Normalize(Vector3 value) => From(N.Vector3.Normalize(value.Num));
        public static Vector3 Transform(Vector3 position, Matrix matrix) => From(N.Vector3.Transform(position.Num, matrix.Num));
        public static Vector3 TransformNormal(Vector3 normal, Matrix matrix) => From(N.Vector3.TransformNormal(normal.Num, matrix.Num));

        public float Length() => Num.Length();

        public void Normalize()
        {
            this = Normalize(this);
        }

        public static Vector3 operator *(Vector3 value, float scaleFactor) => From(value.Num * scaleFactor);
        public static Vector3 operator *(float scaleFactor, Vector3 value) => From(value.Num * scaleFactor);
        public static Vector3 operator /(Vector3 value, float divider) => From(value.Num / divider);
        public static Vector3 operator +(Vector3 value1, Vector3 value2) => From(value1.Num + value2.Num);
        public static Vector3 operator -(Vector3 value1, Vector3 value2) => From(value1.Num - value2.Num);
        public static Vector3 operator -(Vector3 value) => From(-value.Num);
        public static bool operator ==(Vector3 value1, Vector3 value2) => value1.Num == value2.Num;
        public static bool operator !=(Vector3 value1, Vector3 value2) => value1.Num != value2.Num;
    }
}
