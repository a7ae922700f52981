// Stand-in for XNA 3.1 GraphicsDevice, GraphicsAdapter, RenderState, TextureCollection and the vertex streams: state is kept, nothing is drawn; the text drawn on its surfaces is tracked.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice
    {
        readonly int _backBufferWidth;
        readonly int _backBufferHeight;
        readonly SurfaceText _backBufferText = new SurfaceText();
        readonly RenderState _renderState = new RenderState();
        readonly TextureCollection _textures = new TextureCollection();
        readonly VertexStreamCollection _vertices = new VertexStreamCollection();
        RenderTarget2D _renderTarget;

        internal GraphicsDevice(int backBufferWidth, int backBufferHeight)
        {
            _backBufferWidth = backBufferWidth;
            _backBufferHeight = backBufferHeight;
            DepthStencilBuffer = new DepthStencilBuffer(this, backBufferWidth, backBufferHeight, DepthFormat.Depth24Stencil8);
        }

        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public Rectangle ScissorRectangle { get; set; }
        public RenderState RenderState { get { return _renderState; } }
        public TextureCollection Textures { get { return _textures; } }
        public VertexStreamCollection Vertices { get { return _vertices; } }

        /// <summary>
        /// The whole of the current render target, or of the back buffer when none is set.
        /// </summary>
        public Viewport Viewport
        {
            get
            {
                Viewport viewport = new Viewport();
                viewport.Width = _renderTarget != null ? _renderTarget.Width : _backBufferWidth;
                viewport.Height = _renderTarget != null ? _renderTarget.Height : _backBufferHeight;
                return viewport;
            }
        }

        public void Clear(Color color)
        {
            CurrentText.Items.Clear();
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
        }

        /// <summary>
        /// Setting another target resolves the one set before into its texture; the new target's
        /// contents are discarded. Null returns to the back buffer. Only target 0 holds text.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            if (renderTargetIndex != 0)
                return;
            if (_renderTarget != null)
                _renderTarget.Resolve();
            _renderTarget = renderTarget;
            if (_renderTarget != null)
                _renderTarget.Text.Items.Clear();
        }

        public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
        {
            if (resolveTarget == null)
                throw new ArgumentNullException("resolveTarget");
            resolveTarget.Text = _backBufferText.Copy();
        }

        // the surface being drawn on: the render target set, or the back buffer
        internal SurfaceText CurrentText { get { return _renderTarget != null ? _renderTarget.Text : _backBufferText; } }

        /// <summary>
        /// Puts a string on the current surface if it shows within the surface and, when the
        /// scissor test is on, within the scissor rectangle.
        /// </summary>
        internal void AddText(TextItem item)
        {
            Viewport viewport = Viewport;
            if (!item.Overlaps(0, 0, viewport.Width, viewport.Height))
                return;
            Rectangle scissor = ScissorRectangle;
            if (_renderState.ScissorTestEnable && !item.Overlaps(scissor.X, scissor.Y, scissor.Width, scissor.Height))
                return;
            CurrentText.Add(item);
        }

        /// <summary>
        /// End of a drawn frame (Game calls it after Draw, as Present): hands the back buffer's
        /// text to the screen printer, then starts the next frame on an empty back buffer.
        /// </summary>
        internal void EndFrame()
        {
            ScreenText.EndFrame(_backBufferText);
            _backBufferText.Items.Clear();
        }
    }

    public sealed class GraphicsAdapter
    {
        static readonly GraphicsAdapter _default = new GraphicsAdapter();

        GraphicsAdapter()
        {
        }

        public static GraphicsAdapter DefaultAdapter { get { return _default; } }
        // the stand-in's display is 16:9
        public bool IsWideScreen { get { return true; } }
    }

    public sealed class RenderState
    {
        internal RenderState()
        {
        }

        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool PointSpriteEnable { get; set; }
        public bool ScissorTestEnable { get; set; }
        public bool SeparateAlphaBlendEnabled { get; set; }
    }

    public sealed class TextureCollection
    {
        readonly Texture[] _textures = new Texture[16];

        internal TextureCollection()
        {
        }

        public Texture this[int index]
        {
            get { return _textures[index]; }
            set { _textures[index] = value; }
        }
    }

    public sealed class VertexStream
    {
        internal VertexStream()
        {
        }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
        }
    }

    public sealed class VertexStreamCollection
    {
        readonly VertexStream[] _streams = new VertexStream[16];

        internal VertexStreamCollection()
        {
            for (int i = 0; i < _streams.Length; i++)
                _streams[i] = new VertexStream();
        }

        public VertexStream this[int index] { get { return _streams[index]; } }
    }
}
