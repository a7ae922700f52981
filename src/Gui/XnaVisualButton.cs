/*
 * Draws a GUI button as a normal texture with a highlight texture blended over it, where the
 * highlight strength follows the button's pressed and focus state. OnInit keeps the button,
 * OnUpdate looks up both textures by their image names, and OnDraw advances the highlight once per
 * frame and draws both layers under the world matrix. The highlight value carries over between
 * frames, so a change of state fades instead of jumping.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace TelnoVel.Lotus.Gui
{
	public class XnaVisualButton : GuiVisual
	{
		/// <summary>
		/// Fade step per second of elapsed game time, so a full fade between 0 and 1 takes one
		/// second.
		/// </summary>
		const float _highlightFadeRate = 1f; // per second
		GuiButton _guiButton;
		Texture2D _texNormal;
		Texture2D _texHighlight;
		ButtonState _state;
		/// <summary>
		/// Highlight opacity in the range 0..1, kept between draws.
		/// </summary>
		float _highlight;
		/// <summary>
		/// Shifts the focus pulse in time so it starts at the current highlight level.
		/// </summary>
		float _highlightTimeOffset;

		enum ButtonState
		{
			Normal,
			Focus,
			Press,
		}

		public override void OnInit(GuiObject obj)
		{
			_guiButton = (GuiButton)obj;
		}

		public override void OnUpdate()
		{
			_texNormal = GameMain.Instance.Assets.GetTexture(_guiButton.ImageNameNormal);
			_texHighlight = GameMain.Instance.Assets.GetTexture(_guiButton.ImageNameHighlight);
		}

		public override void OnDraw(GameTime gameTime, Matrix matWorld, float opacity)
		{
			SpriteBatch sb = GameMain.Instance.SpriteBatch;
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            float tnow = (float)gameTime.TotalGameTime.TotalSeconds;
            // The rectangle sits at the origin, so placement comes only from matWorld.
            Rectangle rectLocal = new Rectangle(0, 0, _guiButton.Rect.Width, _guiButton.Rect.Height);
    
            ButtonState prevState = _state;
            if (_guiButton.Pressed)
            {
                _state = ButtonState.Press;
                // Clamped ramp toward full. At 60 fps dt is about 0.0167, so going from 0 to 1
                // takes about 60 frames.
                _highlight = Math.Min(1f, _highlight + _highlightFadeRate * dt);
            }
            else if (_guiButton.HasFocus)
            {
                _state = ButtonState.Focus;
                if (prevState != ButtonState.Focus)
                    _highlightTimeOffset = tnow - ((float)Math.Asin((_highlight - 0.5f) / 0.5f) / MathHelper.TwoPi);
                // Pulses between 0 and 1 with a period of one second.
                _highlight = 0.5f + 0.5f * (float)Math.Sin((tnow - _highlightTimeOffset) * MathHelper.TwoPi);
            }
            else
            {
                _state = ButtonState.Normal;
                _highlight = Math.Max(0f, _highlight - _highlightFadeRate * dt);
            }

            sb.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, matWorld);

            sb.Draw(_texNormal, rectLocal, new Color(1f, 1f, 1f, opacity));

            // A fully faded highlight is not drawn at all.
            if (_highlight > 0f)
            {
                sb.Draw(_texHighlight, rectLocal, new Color(1f,1f,1f,_highlight * opacity));
            }

            sb.End();
		}
	}
}
