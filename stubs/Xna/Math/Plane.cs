// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Plane (points p with Dot(Normal, p) + D = 0).
namespace Microsoft.Xna.Framework
{
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(float a, float b, float c, float d)
        {
            Normal = new Vector3(a, b, c);
            D = d;
        }
    }
}
