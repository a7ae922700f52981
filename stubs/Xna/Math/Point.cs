// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Point.
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Lacks XNA's Point(x, y) constructor.
    /// </summary>
    public struct Point
    {
        public int X;
        public int Y;

        public static Point Zero => new Point();
    }
}
