/*
 * A GUI visual that draws a RenderTarget2D's texture stretched over its owning GUI object's width
 * and height, faded by the owner's opacity. OnInit must run before OnDraw, because drawing reads
 * the owner's rectangle. When the render target is null, drawing does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Gui
{
	// Draws a render target.
    public class XnaVisualRenderTarget : GuiVisual
    {
        protected GuiObject _guiObj;
        protected RenderTarget2D _renderTarget;

        public RenderTarget2D RenderTarget
        {
            get { return _renderTarget; }
            set { _renderTarget = value; }
        }

        public XnaVisualRenderTarget(RenderTarget2D renderTarget)
            : base()
        {
			_renderTarget = renderTarget;
        }

        public override void OnInit(GuiObject obj)
        {
            _guiObj = obj;
        }

        public override void OnDraw(GameTime gameTime, Matrix matWorld, float opacity)
        {
            if (_renderTarget != null)
            {
                // White tint with alpha set to opacity, so the texture keeps its own colors and
                // only fades.
                Color myColor = new Color(1f, 1f, 1f, opacity);
                // The rectangle starts at the origin because matWorld already places the owner.
                // Only the owner's size is used, and the texture is scaled to fill it.
                Rectangle rect = new Rectangle(0, 0, _guiObj.Rect.Width, _guiObj.Rect.Height);

                SpriteBatch spriteBatch = GameMain.Instance.SpriteBatch;
                // Each draw opens and ends its own batch on the shared SpriteBatch with the world
                // transform, so it cannot run while another Begin on that batch is still open.
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, matWorld);
                spriteBatch.Draw(_renderTarget.GetTexture(), rect, myColor);
                spriteBatch.End();
            }
        }
    }
}
