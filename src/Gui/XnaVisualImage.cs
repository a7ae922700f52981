////////////////////////////////////////////////////////////////////////////////
// Lotus

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Gui
{

/// <summary>
/// Draws a GuiImage's texture. OnInit must run first, because OnUpdate and OnDraw dereference
/// _guiImage.
/// </summary>
public class XnaVisualImage : GuiVisual
{
	protected GuiImage _guiImage;
	protected Texture2D _tex;

	public override void OnInit(GuiObject obj)
	{
		_guiImage = (GuiImage)obj;
	}

	public override void OnUpdate()
	{
		// The texture is fetched by name on every update, so a change to ImageName shows on the
		// next frame. A null result skips drawing.
		_tex = GameMain.Instance.Assets.GetTexture(_guiImage.ImageName);
	}

	public override void OnDraw(GameTime gameTime, Matrix matWorld, float opacity)
	{
		if (_tex != null)
		{
			// Draw the image.
			Color color = new Color(_guiImage.ImageColor, (byte)(_guiImage.ImageColor.A * opacity));
			// The image is drawn at the origin with the GUI rect's size; matWorld supplies its
			// position.
			Rectangle rect = new Rectangle(0, 0, _guiImage.Rect.Width, _guiImage.Rect.Height);
			SpriteBatch batch = GameMain.Instance.SpriteBatch;

			batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, matWorld);
			batch.Draw(_tex, rect, color);
			batch.End();
		}
	}
}

}

////////////////////////////////////////////////////////////////////////////////
// End of File
