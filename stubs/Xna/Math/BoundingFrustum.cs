// Stand-in for XNA 3.1 Microsoft.Xna.Framework.BoundingFrustum (the view volume of a view * projection matrix).
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public class BoundingFrustum
    {
        private Matrix _matrix;
        private readonly N.Plane[] _planes = new N.Plane[6];

        public BoundingFrustum(Matrix value)
        {
            Matrix = value;
        }

        public Matrix Matrix
        {
            get { return _matrix; }
            set
            {
                _matrix = value;
                // Row vectors: clip = (p, 1) * M, inside when -w <= x <= w, -w <= y <= w, 0 <= z <= w.
                // Each plane below has its normal pointing inwards: Dot(normal, p) + D >= 0 inside.
                N.Vector4 x = new N.Vector4(value.M11, value.M21, value.M31, value.M41);
                N.Vector4 y = new N.Vector4(value.M12, value.M22, value.M32, value.M42);
                N.Vector4 z = new N.Vector4(value.M13, value.M23, value.M33, value.M43);
                N.Vector4 w = new N.Vector4(value.M14, value.M24, value.M34, value.M44);
                N.Vector4[] sides = { z, w - z, w + x, w - x, w + y, w - y };
                for (int i = 0; i < 6; i++)
                {
                    _planes[i] = N.Plane.Normalize(new N.Plane(sides[i]));
                }
            }
        }

        public ContainmentType Contains(BoundingSphere sphere)
        {
            ContainmentType result = ContainmentType.Contains;
            foreach (N.Plane plane in _planes)
            {
                float distance = N.Plane.DotCoordinate(plane, sphere.Center.Num);
                if (distance < -sphere.Radius)
                {
                    return ContainmentType.Disjoint;
                }
                if (distance < sphere.Radius)
                {
                    result = ContainmentType.Intersects;
                }
            }
            return result;
        }
    }
}
