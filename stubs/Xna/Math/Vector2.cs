// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Vector2 (the work is done by System.Numerics.Vector2).
using System.Runtime.CompilerServices;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Has fewer members than XNA's Vector2: there is no Normalize, Dot, Lerp, One or unit vectors,
    /// and no == or != operator.
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float value)
        {
            X = value;
            Y = value;
        }

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        internal N.Vector2 Num => Unsafe.BitCast<Vector2, N.Vector2>(this);
        internal static Vector2 From(N.Vector2 v) => Unsafe.BitCast<N.Vector2, Vector2>(v);

        public static Vector2 Zero => new Vector2();

        public static Vector2 Transform(Vector2 position, Matrix matrix) => From(N.Vector2.Transform(position.Num, matrix.Num));
        public static Vector2 TransformNormal(Vector2 normal, Matrix matrix) => From(N.Vector2.TransformNormal(normal.Num, matrix.Num));
        public static float Distance(Vector2 value1, Vector2 value2) => N.Vector2.Distance(value1.Num, value2.Num);
        public float Length() => Num.Length();

        public static Vector2 operator *(Vector2 value, float scaleFactor) => From(value.Num * scaleFactor);
        public static Vector2 operator *(float scaleFactor, Vector2 value) => From(value.Num * scaleFactor);
        public static Vector2 operator /(Vector2 value1, float divider) => From(value1.Num / divider);
        public static Vector2 operator +(Vector2 value1, Vector2 value2) => From(value1.Num + value2.Num);
        public static Vector2 operator -(Vector2 value1, Vector2 value2) => From(value1.Num - value2.Num);
        public static Vector2 operator -(Vector2 value) => From(-value.Num);
    }
}
