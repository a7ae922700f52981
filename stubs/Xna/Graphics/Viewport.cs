// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics.Viewport: size, aspect ratio and the projection to and from the screen (depth range 0..1).
namespace Microsoft.Xna.Framework.Graphics
{
    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public float AspectRatio { get { return Height == 0 ? 0 : (float)Width / Height; } }

        /// <summary>
        /// World position to screen pixels (X, Y) and depth (Z, 0 near .. 1 far).
        /// </summary>
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix m = world * view * projection;
            Vector3 v = Divide(Vector3.Transform(source, m), source, m);
            v.X = (v.X + 1) * 0.5f * Width + X;
            v.Y = (1 - v.Y) * 0.5f * Height + Y;
            return v;
        }

        /// <summary>
        /// Screen pixels (X, Y) and depth (Z) back to a world position.
        /// </summary>
        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix m = Matrix.Invert(world * view * projection);
            Vector3 clip = new Vector3((source.X - X) / Width * 2 - 1, 1 - (source.Y - Y) / Height * 2, source.Z);
            return Divide(Vector3.Transform(clip, m), clip, m);
        }

        // perspective divide by the w the row vector (p, 1) gets from m
        static Vector3 Divide(Vector3 transformed, Vector3 p, Matrix m)
        {
            float w = p.X * m.M14 + p.Y * m.M24 + p.Z * m.M34 + m.M44;
            return w == 0 ? transformed : transformed / w;
        }
    }
}
