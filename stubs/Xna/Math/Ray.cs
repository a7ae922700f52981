// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Ray.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        // Distance along the ray (in units of Direction) to the plane; null when parallel to it or the plane is behind.
        public float? Intersects(Plane plane)
        {
            const float epsilon = 1e-5f;
            float along = Vector3.Dot(plane.Normal, Direction);
            if (MathF.Abs(along) < epsilon)
            {
                return null;
            }
            float t = -(Vector3.Dot(plane.Normal, Position) + plane.D) / along;
            if (t < -epsilon)
            {
                return null;
            }
            return MathF.Max(t, 0);
        }
    }
}
