// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics.SpriteBatch: draws no pixels, but puts each string drawn (and the text inside each image drawn) on the device's current surface.
using System;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : GraphicsResource
    {
        readonly GraphicsDevice _device;
        bool _begun;
        Matrix _transform;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            _device = graphicsDevice;
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            Begin(blendMode, sortMode, stateMode, Matrix.Identity);
        }

        /// <summary>
        /// The blend, sort and state modes are ignored and no render states are changed on the
        /// device, unlike XNA, which sets up sprite states such as alpha blending.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
        {
            if (_begun)
                throw new InvalidOperationException("Begin cannot be called again until End has been successfully called.");
            _begun = true;
            _transform = transformMatrix;
        }

        /// <summary>
        /// Flushes nothing, because each string already reached the surface when it was drawn;
        /// XNA's Deferred mode draws its sprites only here, on whatever target is set at End.
        /// </summary>
        public void End()
        {
            if (!_begun)
                throw new InvalidOperationException("Begin must be called successfully before End can be called.");
            _begun = false;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Draw(texture, destinationRectangle, null, color, 0, Vector2.Zero, SpriteEffects.None, 0);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, destinationRectangle, sourceRectangle, color, 0, Vector2.Zero, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Here layerDepth and SpriteEffects are ignored, and the tint matters only in that a fully
        /// transparent one hides the text.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            Rectangle source = SourceOf(texture, sourceRectangle);
            DrawImage(texture, source, color, destinationRectangle.X, destinationRectangle.Y,
                (float)destinationRectangle.Width / source.Width, (float)destinationRectangle.Height / source.Height, rotation, origin);
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Draw(texture, position, null, color, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            DrawImage(texture, SourceOf(texture, sourceRectangle), color, position.X, position.Y, scale, scale, rotation, origin);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            DrawText(spriteFont, text, position, color);
        }

        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            DrawText(spriteFont, text.ToString(), position, color);
        }

        /// <summary>
        /// Each line of the string goes on the surface at its place, LineSpacing apart.
        /// Invisible (fully transparent) and blank strings show nothing.
        /// </summary>
        void DrawText(SpriteFont font, string text, Vector2 position, Color color)
        {
            if (font == null)
                throw new ArgumentNullException("spriteFont");
            CheckBegun();
            string[] lines = text.Replace("\r", "").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                Vector2 size = font.Measure(lines[i]);
                if (color.A != 0 && lines[i].Trim().Length > 0)
                    Put(lines[i], position.X, position.Y + i * font.LineSpacing, size.X, font.LineSpacing);
            }
        }

        /// <summary>
        /// An image that holds text (a render target's or the back buffer's) brings its strings
        /// along: the part of the image drawn (source) is moved by origin, scaled, rotated and
        /// placed at (x, y), as its pixels would be.
        /// </summary>
        void DrawImage(Texture2D texture, Rectangle source, Color color, float x, float y, float scaleX, float scaleY, float rotation, Vector2 origin)
        {
            CheckBegun();
            if (texture.Text == null || color.A == 0)
                return;
            float cos = (float)Math.Cos(rotation), sin = (float)Math.Sin(rotation);
            foreach (TextItem item in texture.Text.Items.ToArray())
            {
                if (!item.Overlaps(source.X, source.Y, source.Width, source.Height))
                    continue;
                float lx = (item.X - source.X - origin.X) * scaleX, ly = (item.Y - source.Y - origin.Y) * scaleY;
                Put(item.Text, x + lx * cos - ly * sin, y + lx * sin + ly * cos, item.Width * Math.Abs(scaleX), item.Height * Math.Abs(scaleY));
            }
        }

        // a string's box through the batch's transform, onto the device's current surface
        void Put(string text, float x, float y, float width, float height)
        {
            Vector2 a = Vector2.Transform(new Vector2(x, y), _transform);
            Vector2 b = Vector2.Transform(new Vector2(x + width, y + height), _transform);
            TextItem item = new TextItem();
            item.Text = text;
            item.X = Math.Min(a.X, b.X);
            item.Y = Math.Min(a.Y, b.Y);
            item.Width = Math.Abs(b.X - a.X);
            item.Height = Math.Abs(b.Y - a.Y);
            _device.AddText(item);
        }

        static Rectangle SourceOf(Texture2D texture, Rectangle? sourceRectangle)
        {
            if (texture == null)
                throw new ArgumentNullException("texture");
            return sourceRectangle ?? new Rectangle(0, 0, texture.Width, texture.Height);
        }

        void CheckBegun()
        {
            if (!_begun)
                throw new InvalidOperationException("Begin must be called successfully before a Draw can be called.");
        }
    }
}
