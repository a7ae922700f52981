using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Network;
using TelnoVel.Lotus.Zone;

namespace TelnoVel.Lotus.Scenes
{
	/// <summary>
	/// The game briefing scene
	/// </summary>
	public class GameBriefingScene : GameSceneBase
	{
        #region Members

        // briefing map draw scale for map "panning" and map drawing
        private const int _sizeMap = 450;

		// render target for preview
		private RenderTarget2D _renderTarget = null;
		
		// the map object
		private GuiObject _objMap;

		// voiceSample
		private VoiceManager.Voice _voice = null;

        #endregion

        #region Main Functions

		/// <summary>
		/// Dispose us
		/// </summary>
		public override void Dispose()
		{
			// dispose of preview render target
			if (_renderTarget != null)
			{
				_renderTarget.Dispose();
				_renderTarget = null;
			}
			base.Dispose();
		}

		/// <summary>
		/// Construct the briefing scene
		/// </summary>
		public GameBriefingScene()
		{
			GameInfo info = GameMain.Instance.Info;
			StringTable stringTable = GameMain.Instance.Strings;

			GuiImage background = new GuiImage();
			background.ImageName = "background_panel";
			background.SetPosition(0, 0);
			background.SetSize(1280, 720);
			AddChild(background);

			// not navigate back
			SetMenuButton(220, 635, "Buttons/buttonA", stringTable.Get("ButtonNext"));

			// map
			_objMap = new GuiObject();
			_objMap.SetPosition(600, 140);
			_objMap.SetSize(_sizeMap, _sizeMap);
			AddChild(_objMap);

			// briefing
			string key = info.GetScenarioBriefingKey(info.GameScenario);
			GuiText text = new GuiText(); 
			text.SetPosition(240, 140);
			text.SetSize(325, _sizeMap);
			text.TextColor = Color.White;
			text.Text = stringTable.Get(key);
			AddChild(text);

			// add overlay on since this is a fullscreen background
			GuiImage overlay = new GuiImage();
			overlay.ImageName = "background_panel_overlay";
			overlay.SetPosition(0, 0);
			overlay.SetSize(1280, 720);
			AddChild(overlay);
		}

		/// <summary>
		/// Start voice
		/// </summary>
		/// <param name="navDir"></param>
		public override void Activate(NavigateDir navDir)
		{
			GameInfo info = GameMain.Instance.Info;

			if (navDir == NavigateDir.Forward)
			{
				string key = info.GetScenarioBriefingKey(info.GameScenario);
				if (GameMain.Instance.Strings.HasVoice(key))
				{
					_voice = GameMain.Instance.Voice.QueueVoice(key);
				}
			}

			base.Activate(navDir);
		}

		/// <summary>
		/// Deactivation
		/// </summary>
		/// <param name="navDir"></param>
		public override void Deactivate(NavigateDir navDir)
		{
			GameMain.Instance.Voice.CancelVoice(_voice);
			base.Deactivate(navDir);
		}

		/// <summary>
		/// Do button up
		/// </summary>
		/// <param name="btn"></param>
		/// <param name="idx"></param>
		/// <returns></returns>
		protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
		{
			if (btn == Buttons.A)
			{
				// next briefing scene
				GameMain.Instance.Client.NextState();
			}
			else if (btn == Buttons.B || btn == Buttons.Back)
			{
				return true;
			}
			
			return base.OnButtonUp(btn, idx);
		}

		/// <summary>
		/// Do key up
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		protected override bool OnKeyUp(Keys key)
		{
			if (key == Keys.Enter)
			{
				// next briefing scene
				GameMain.Instance.Client.NextState();
			}
			else if (key == Keys.Escape || key == Keys.Back)
			{
				return true;
			}

			return base.OnKeyUp(key);
		}

		/// <summary>
		/// On Update
		/// </summary>
		/// <param name="gameTime"></param>
		protected override void OnUpdate(GameTime gameTime)
		{
			// check for state change
			if (GameMain.Instance.Client.State != ZoneState.PreGame_Briefing)
				NavigateBack();

			base.OnUpdate(gameTime);
		}
		
        #endregion
        
        #region Rendering
	
		/// <summary>
		/// Pre draw
		/// </summary>
		/// <param name="gameTime"></param>
		public override void PreDraw(GameTime gameTime)
		{
			// update the map
			if (_renderTarget == null)
			{
				GraphicsDevice device = GameMain.Instance.GraphicsDevice;

				// replace the depth buffer
				DepthStencilBuffer depthBuffer = new DepthStencilBuffer(device, _sizeMap, _sizeMap, device.DepthStencilBuffer.Format);
				DepthStencilBuffer currentDepthBuffer = device.DepthStencilBuffer;
				device.DepthStencilBuffer = depthBuffer;

			    _renderTarget = new RenderTarget2D(device, _sizeMap, _sizeMap, 1, SurfaceFormat.Color);
			    device.SetRenderTarget(0, _renderTarget);
				
				device.Clear(Color.TransparentBlack);
				GameMain.Instance.Client.DrawMap(new Rectangle(0, 0, _sizeMap, _sizeMap), true);

				device.SetRenderTarget(0, null);

				// restore
				device.DepthStencilBuffer = currentDepthBuffer;
				depthBuffer.Dispose();

				_objMap.Visual = new XnaVisualRenderTarget(_renderTarget);
			}
		}

        #endregion
	}
}
