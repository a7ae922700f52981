// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Quaternion (the work is done by System.Numerics.Quaternion).
using System.Runtime.CompilerServices;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// There is no Slerp, Normalize, Conjugate, Inverse or CreateFromYawPitchRoll, all of which
    /// XNA's Quaternion has.
    /// </summary>
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        internal N.Quaternion Num => Unsafe.BitCast<Quaternion, N.Quaternion>(this);
        internal static Quaternion From(N.Quaternion q) => Unsafe.BitCast<N.Quaternion, Quaternion>(q);

        public static Quaternion Identity => From(N.Quaternion.Identity);

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle) => From(N.Quaternion.CreateFromAxisAngle(axis.Num, angle));
        public static Quaternion Lerp(Quaternion quaternion1, Quaternion quaternion2, float amount) => From(N.Quaternion.Lerp(quaternion1.Num, quaternion2.Num, amount));

        public static Quaternion operator *(Quaternion quaternion1, Quaternion quaternion2) => From(quaternion1.Num * quaternion2.Num);
    }
}
