/*
 * Renders a GuiWindow as a nine-slice frame sized to the window, with a focus highlight that fades
 * in and out. OnUpdate looks up both textures by the window's image names. OnDraw advances the
 * fade from elapsed time, then draws the normal frame and the highlight frame over it in one
 * SpriteBatch pass placed by the world matrix.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Gui
{
    // A visual that renders a GuiObject.
    public class XnaVisualWindow : GuiVisual
    {
        enum WindowState
        {
            Normal,
            Focus,
        }

        const float _highlightFadeRate = 2.0f; // amount of time a state completes transition; 2.0f for half a second

        GuiWindow _guiWindow;
        Texture2D _texNormal, _texHighlight;
        WindowState _state;
        /// <summary>
        /// Highlight strength from 0 to 1, which rises while focused and falls otherwise at
        /// _highlightFadeRate per second; it scales the highlight frame's alpha.
        /// </summary>
        float _highlight;

        public override void OnInit(GuiObject obj)
        {
            _guiWindow = (GuiWindow)obj;
        }

        public override void OnUpdate()
        {
            _texNormal = GameMain.Instance.Assets.GetTexture(_guiWindow.ImageNameNormal);
            _texHighlight = GameMain.Instance.Assets.GetTexture(_guiWindow.ImageNameHighlight);
        }

        /// <summary>
        /// Copies the texture's e-by-e corners unscaled, stretches the edge strips along one axis
        /// and the centre along both, with e taken from the window's Edge. Example: with e = 16, a
        /// 64x64 texture and a 200x100 rect, the top strip maps source width 32 onto destination
        /// width 168, and the centre maps 32x32 onto 168x68. Drawing starts at (0,0) because the
        /// world matrix does the placement.
        /// </summary>
        private void Draw9SegmentSprite(SpriteBatch spriteBatch, Texture2D tex, Rectangle rect, Color color)
        {
            int e = _guiWindow.Edge;

            spriteBatch.Draw(tex, new Rectangle(0, 0, e, e), new Rectangle(0, 0, e, e), color);
            spriteBatch.Draw(tex, new Rectangle(e, 0, rect.Width - 2 * e, e), new Rectangle(e, 0, tex.Width - 2 * e, e), color);
            spriteBatch.Draw(tex, new Rectangle(rect.Width - e, 0, e, e), new Rectangle(tex.Width - e, 0, e, e), color);

            spriteBatch.Draw(tex, new Rectangle(0, e, e, rect.Height - 2 * e), new Rectangle(0, e, e, tex.Height - 2 * e), color);
            spriteBatch.Draw(tex, new Rectangle(e, e, rect.Width - 2 * e, rect.Height - 2 * e), new Rectangle(e, e, tex.Width - 2 * e, tex.Height - 2 * e), color);
            spriteBatch.Draw(tex, new Rectangle(rect.Width - e, e, e, rect.Height - 2 * e), new Rectangle(tex.Width - e, e, e, tex.Height - 2 * e), color);

            spriteBatch.Draw(tex, new Rectangle(0, rect.Height - e, e, e), new Rectangle(0, tex.Height - e, e, e), color);
            spriteBatch.Draw(tex, new Rectangle(e, rect.Height - e, rect.Width - 2 * e, e), new Rectangle(e, tex.Height - e, tex.Width - 2 * e, e), color);
            spriteBatch.Draw(tex, new Rectangle(rect.Width - e, rect.Height - e, e, e), new Rectangle(tex.Width - e, tex.Height - e, e, e), color);
        }

        public override void OnDraw(GameTime gameTime, Matrix matWorld, float opacity)
        {
            SpriteBatch spriteBatch = GameMain.Instance.SpriteBatch;

            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Rectangle rect = new Rectangle(0, 0, _guiWindow.Rect.Width, _guiWindow.Rect.Height);

            // Update state.
            if (_guiWindow.HasFocus)
            {
                _state = WindowState.Focus;
                _highlight = Math.Min(1.0f, _highlight + (_highlightFadeRate * delta));
            }
            else
            {
                _state = WindowState.Normal;
                _highlight = Math.Max(0.0f, _highlight - (_highlightFadeRate * delta));
            }

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, matWorld);
            Draw9SegmentSprite(spriteBatch, _texNormal, rect, new Color(1.0f, 1.0f, 1.0f, opacity));

            // Skipped once fully faded, so no invisible extra frame is drawn.
            if (_highlight > 0.0f)
                Draw9SegmentSprite(spriteBatch, _texHighlight, rect, new Color(1.0f, 1.0f, 1.0f, _highlight * opacity));

            spriteBatch.End();
        }
    }
}
