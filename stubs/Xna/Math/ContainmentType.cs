// Stand-in for XNA 3.1 Microsoft.Xna.Framework.ContainmentType.
namespace Microsoft.Xna.Framework
{
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects,
    }
}
