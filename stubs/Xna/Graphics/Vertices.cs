// Stand-in for XNA 3.1 VertexBuffer, IndexBuffer, VertexDeclaration, VertexElement and VertexPositionTexture: made and set, never drawn.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexBuffer : GraphicsResource
    {
        public VertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int elementCount, BufferUsage usage)
        {
        }

        /// <summary>
        /// Discards the data, unlike XNA, which copies it into the buffer.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        internal IndexBuffer()
        {
        }
    }

    public class VertexDeclaration : GraphicsResource
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
        }
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        // 3 floats of position, 2 of texture coordinate
        public static int SizeInBytes { get { return 20; } }
    }
}
