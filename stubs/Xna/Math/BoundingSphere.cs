// Stand-in for XNA 3.1 Microsoft.Xna.Framework.BoundingSphere.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework
{
    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        // A sphere holding every point: centred on their bounding box, reaching the farthest point. Throws on no points.
        public static BoundingSphere CreateFromPoints(IEnumerable<Vector3> points)
        {
            List<System.Numerics.Vector3> list = points.Select(p => p.Num).ToList();
            if (list.Count == 0)
            {
                throw new ArgumentException("No points to bound.", nameof(points));
            }
            System.Numerics.Vector3 min = list.Aggregate(System.Numerics.Vector3.Min);
            System.Numerics.Vector3 max = list.Aggregate(System.Numerics.Vector3.Max);
            System.Numerics.Vector3 center = (min + max) / 2;
            return new BoundingSphere(Vector3.From(center), list.Max(p => System.Numerics.Vector3.Distance(center, p)));
        }

        // The smallest sphere holding both.
        public static BoundingSphere CreateMerged(BoundingSphere original, BoundingSphere additional)
        {
            Vector3 offset = additional.Center - original.Center;
            float distance = offset.Length();
            if (distance + additional.Radius <= original.Radius)
            {
                return original;
            }
            if (distance + original.Radius <= additional.Radius)
            {
                return additional;
            }
            float radius = (distance + original.Radius + additional.Radius) / 2;
            return new BoundingSphere(original.Center + offset * ((radius - original.Radius) / distance), radius);
        }

        /// <summary>
        /// Only the sphere overload; XNA also has Contains for a point, a box and a frustum, plus
        /// Intersects methods, none of which this stub has.
        /// </summary>
        public ContainmentType Contains(BoundingSphere sphere)
        {
            float distance = Vector3.Distance(Center, sphere.Center);
            if (distance > Radius + sphere.Radius)
            {
                return ContainmentType.Disjoint;
            }
            return distance + sphere.Radius <= Radius ? ContainmentType.Contains : ContainmentType.Intersects;
        }
    }
}
