// Stand-in for XNA 3.1 GraphicsResource, Texture, Texture2D, RenderTarget, RenderTarget2D, ResolveTexture2D and DepthStencilBuffer: sizes kept, no pixels; a target's texture carries the text drawn into it.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class GraphicsResource : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public abstract class Texture : GraphicsResource
    {
    }

    public class Texture2D : Texture
    {
        // a graphics device is not needed to make one: the stand-in keeps no pixels
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? "width" : "height");
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        // text drawn into the image (resolved render targets and back buffers), null for images loaded as content
        internal SurfaceText Text { get; set; }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height)
        {
        }
    }

    public abstract class RenderTarget : GraphicsResource
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }
    }

    public class RenderTarget2D : RenderTarget
    {
        readonly Texture2D _texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            _texture = new Texture2D(graphicsDevice, width, height);
            _texture.Text = new SurfaceText();
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The image last resolved from the target (when another target was set after it).
        /// </summary>
        public Texture2D GetTexture()
        {
            return _texture;
        }

        // the text drawn into the target since it was last set
        internal readonly SurfaceText Text = new SurfaceText();

        internal void Resolve()
        {
            _texture.Text = Text.Copy();
        }
    }

    public class DepthStencilBuffer : GraphicsResource
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
        {
            Format = format;
        }

        public DepthFormat Format { get; private set; }
    }
}
