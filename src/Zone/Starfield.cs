/*
 * Renders a scrolling space backdrop in two passes. The first draws a full-screen background
 * texture through the starfield effect; the second draws 2048 sprite stars that shift by a
 * fraction of camera motion for parallax. The stars sit in a virtual field six viewports wide and
 * six high, spread over eight layers that each have their own speed and transparency. Draw is
 * called with the camera position on each frame, and a jump of more than 128 units re-scatters the
 * stars instead of moving them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using TelnoVel.Lotus.Gui;

namespace TelnoVel.Lotus.Zone
{
	public class Starfield
	{
		#region Private Constants

		#endregion

		#region Private Static Members

		/// <summary>
		/// Indexed by layer: layer 0 is opaque and each later layer is fainter.
		/// </summary>
		private static readonly Color[] _layerColors = new Color[]
			{
				new Color(255, 255, 255, 255),
				new Color(255, 255, 255, 216),
				new Color(255, 255, 255, 192),
				new Color(255, 255, 255, 160),
				new Color(255, 255, 255, 128),
				new Color(255, 255, 255,  96),
				new Color(255, 255, 255,  64),
				new Color(255, 255, 255,  32),
			};

		/// <summary>
		/// The share of camera motion each layer moves per frame, from 0.45 for layer 0 down to
		/// 0.10 for layer 7.
		/// </summary>
		private static readonly float[] _movementFactors = new float[] 
			{ 
				0.45f, 0.40f, 0.35f, 0.30f, 0.25f, 0.20f, 0.15f, 0.10f 
			};

		/// <summary>
		/// Shared by all instances for the initial scatter and for respawns.
		/// </summary>
		private static Random _random = new Random();

		#endregion

		#region Private Configuration Constants

		// maximum zoom is (1 / 6) = 0.1666
		private const int _maxZoom = 6;

		private const int _numberOfStars = 2048;			// number of stars in entire zone
		private const int _numberOfLayers = 8;				// number of star layers
		private const float _maximumMovementPerUpdate = 128.0f;

		#endregion

		#region Private Members

		private Vector2 _lastPosition;
		private Vector2 _position;
		private Vector2[] _stars;

		private Texture2D _starTexture;
		private Texture2D _starfieldTexture;				// quadrant starfield texture
		private Effect _starfieldEffect;
		private EffectParameter _starfieldEffectPosition;
		private EffectParameter _starfieldEffectAspectRatio;
		private EffectParameter _starfieldEffectZoom;

		#endregion

		#region Public Properties

		#endregion

		#region Public Methods

		/**
		 * C'TOR
		 */
		public Starfield(Vector2 position)
		{
			_starfieldEffect = GameMain.Instance.Assets.GetEffect("starfield");
			_starfieldEffectPosition = _starfieldEffect.Parameters["Position"];
			_starfieldEffectAspectRatio = _starfieldEffect.Parameters["AspectRatio"];
			_starfieldEffectZoom = _starfieldEffect.Parameters["Zoom"];

			_starTexture = GameMain.Instance.Assets.GetTexture("star");

			// Allocated before Reset, which fills every slot.
			_stars = new Vector2[_numberOfStars];
 
			Reset(position, true);
		}

		public void Reset(Vector2 position, bool loadTextures)
		{
			GraphicsDevice gd = GameMain.Instance.GraphicsDevice;

			// The background is chosen by scenario, with negative scenarios clamped to zero:
			// scenario 3 loads background03.
			if (loadTextures)
				_starfieldTexture = GameMain.Instance.Assets.GetTexture(
                    String.Format("background{0:00}", Math.Max(0, GameMain.Instance.Info.GameScenario)));

			// Stars are scattered over six viewports per axis, so they still cover the screen at
			// the widest zoom.
			int w = gd.Viewport.Width * _maxZoom;
			int h = gd.Viewport.Height * _maxZoom;

			for (int i = 0; i < _stars.Length; i++)
			{
				_stars[i] = new Vector2(_random.Next(0, w), _random.Next(0, h));
			}

			// Setting both positions equal makes the next Draw see zero movement.
			_lastPosition = _position = position;
		}

		public void Draw(Vector2 position, float zoom)
		{
			GraphicsDevice gd = GameMain.Instance.GraphicsDevice;

			_lastPosition = _position;
			_position = position;
			Vector2 movement = position - _lastPosition;

			Rectangle size = new Rectangle(0, 0, gd.Viewport.Width, gd.Viewport.Height);

			SpriteBatch sprite = GameMain.Instance.SpriteBatch;

			sprite.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

			_starfieldEffectPosition.SetValue(position);
			_starfieldEffectAspectRatio.SetValue(gd.Viewport.AspectRatio);
			// The background zooms much less than the scene: zoom 3 gives 1.3.
			_starfieldEffectZoom.SetValue(1 + ((zoom - 1) * 0.15f));

			_starfieldEffect.Begin();
			_starfieldEffect.CurrentTechnique.Passes[0].Begin();

			sprite.Draw(_starfieldTexture, size, Color.White);

			_starfieldEffect.CurrentTechnique.Passes[0].End();
			_starfieldEffect.End();

			sprite.End();

			// large motion, re-scatter stars
			if (movement.Length() > _maximumMovementPerUpdate)
			{
				// Skips the star pass for this frame; the next frame starts from the fresh
				// scatter.
				Reset(position, false);
				return;
			}

			size = new Rectangle(0, 0, gd.Viewport.Width * _maxZoom, gd.Viewport.Height * _maxZoom);

			sprite.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

			Rectangle frame = new Rectangle(0, 0, 7, 7);
			Vector2 origin = new Vector2(frame.Width / 2, frame.Height / 2);

			// draw stars
			for (int i = 0; i < _stars.Length; i++)
			{
				// The layer cycles with the index, so each layer holds 256 of the 2048 stars.
				int layer = i % _movementFactors.Length;

				// scatter stars for parallax effect
				_stars[i] += movement * _movementFactors[layer];

				// A star that leaves one side reappears at a random spot along the opposite side,
				// which keeps the density constant.
				if (_stars[i].X < size.X)
				{
					_stars[i].X = size.X + size.Width;
					_stars[i].Y = size.Y + _random.Next(size.Height);
				}

				if (_stars[i].X > size.X + size.Width)
				{
					_stars[i].X = size.X;
					_stars[i].Y = size.Y + _random.Next(size.Height);
				}

				if (_stars[i].Y < size.Y)
				{
					_stars[i].X = size.X + _random.Next(size.Width);
					_stars[i].Y = size.Y + size.Height;
				}

				if (_stars[i].Y > size.Y + size.Height)
				{
					_stars[i].X = size.X + _random.Next(size.Width);
					_stars[i].Y = size.Y;
				}

				float starZoom = 1 + (zoom - 1) * 0.2f;
				int starSize = (i % 7) + 1;

				// Each star is placed relative to the field centre, shrunk by a milder zoom (zoom
				// 3 gives 1.4) and then re-centred on the viewport. With a 1280 by 720 viewport, a
				// star at (3840,2160) lands at the screen centre. Size runs from 1 to 7 pixels by
				// index, and rotation is a whole number of quarter turns.
				sprite.Draw(
					_starTexture,
					new Rectangle(
						(int)((_stars[i].X - (size.Width / 2)) / starZoom) + (gd.Viewport.Width / 2),
						(int)((_stars[i].Y - (size.Height / 2)) / starZoom) + (gd.Viewport.Height / 2),
						starSize,
						starSize
						),
					frame,
					_layerColors[layer],
					(float)(Math.PI / 2) * (i % 5),
					origin,
					SpriteEffects.None,
					0.0f
					);
			}

			sprite.End();
		}

		#endregion
	}
}
