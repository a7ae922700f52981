// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Rectangle.
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// There is no Location, Center, Intersects, Offset or Empty, unlike XNA's Rectangle.
    /// </summary>
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int Left => X;
        public int Top => Y;
        public int Right => X + Width;
        public int Bottom => Y + Height;

        // The right and bottom edges lie outside.
        public bool Contains(int x, int y) => x >= X && x < X + Width && y >= Y && y < Y + Height;
        public bool Contains(Point value) => Contains(value.X, value.Y);
    }
}
