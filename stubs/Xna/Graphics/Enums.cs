// Stand-in for the XNA 3.1 graphics enumerations (the values the game names).
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Only the members in use are present; XNA's Blend has many more, such as Zero and
    /// DestinationColor.
    /// </summary>
    public enum Blend
    {
        One,
        SourceAlpha,
        InverseSourceAlpha
    }

    public enum BufferUsage
    {
        WriteOnly
    }

    public enum DepthFormat
    {
        Depth24Stencil8
    }

    public enum PrimitiveType
    {
        PointList,
        TriangleList,
        TriangleStrip
    }

    public enum SaveStateMode
    {
        None
    }

    public enum SpriteBlendMode
    {
        None,
        AlphaBlend
    }

    public enum SpriteEffects
    {
        None
    }

    public enum SpriteSortMode
    {
        Deferred,
        Immediate
    }

    public enum SurfaceFormat
    {
        Color
    }

    public enum VertexElementFormat
    {
        Single,
        Vector2,
        Vector3,
        Color
    }

    public enum VertexElementMethod
    {
        Default
    }

    public enum VertexElementUsage
    {
        Position,
        Normal,
        Color,
        TextureCoordinate
    }
}
