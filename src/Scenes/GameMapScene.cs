/*
 * Shows a 600 by 600 pixel map during gameplay. PreDraw draws the zone client's map into an
 * off-screen render target, and a GUI panel on the scene displays that texture. The render target
 * and a matching depth-stencil buffer are created on the first PreDraw that has a client, then
 * kept until Dispose releases them. OnUpdate leaves the scene as soon as the client is missing or
 * has left the GamePlay state. Input is handled on release: Start, Back key and Escape open the
 * pause scene, while the Back button and the M key go back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Zone;

namespace TelnoVel.Lotus.Scenes
{
	//--------------------------------------------
	public class GameMapScene : GameSceneBase
	{
		/// <summary>
		/// Edge length in pixels shared by the on-screen map panel, the render target and its depth
		/// buffer, so the rendered texture fills the panel at one texel per pixel.
		/// </summary>
		private const int _sizeMap = 600;

        /// <summary>
        /// Created lazily in PreDraw; null before the first draw with a client and again after
        /// Dispose.
        /// </summary>
        private RenderTarget2D                _renderTarget;
        /// <summary>
        /// Depth buffer sized to the 600 by 600 render target rather than to the back buffer,
        /// swapped onto the device only while the map is drawn.
        /// </summary>
        private DepthStencilBuffer      _depthStencil;

		/// <summary>
		/// Panel at (340, 60) that shows the map once PreDraw assigns the render target as its
		/// visual; before that it has no map visual.
		/// </summary>
		private GuiObject               _objMap;

        public override void Dispose()
        {
            // Each resource is disposed only if present and then set to null, so a second Dispose
            // call skips what was already released.
            if (_renderTarget != null)
            {
                _renderTarget.Dispose();
                _renderTarget = null;
            }
            if (_depthStencil != null)
            {
                _depthStencil.Dispose();
                _depthStencil = null;
            }
            base.Dispose();
        }

		public GameMapScene()
		{
            // Starts from an empty child list, so the map panel is the only child this constructor
            // adds.
            RemoveAllChildren();
            _objMap			= new GuiObject();
            _objMap.SetPosition(340, 60);
            _objMap.SetSize(_sizeMap, _sizeMap);
            AddChild(_objMap);
		}

		//----------------------------------------
		// Navigate to pause scene.
		//----------------------------------------
		private void PauseGame()
		{
			_sceneMgr.NavigateForward( new GamePauseScene(), true, SceneManager.TransType.Forward );
		}

		//----------------------------------------
		// Handle button up.
		//----------------------------------------
		protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
		{
			// Returns true for every button, including ones this scene ignores.
			if(btn == Buttons.Start)
			{
				PauseGame();
			}
            else if (btn == Buttons.Back)
            {
                NavigateBack();
            }
			return true;
		}

		//----------------------------------------
		// Handle key up.
		//----------------------------------------
		protected override bool OnKeyUp(Keys key)
		{
			// Keyboard mapping differs from the gamepad: Back and Escape pause, while M goes back.
			if(key == Keys.Back || key == Keys.Escape)
			{
				PauseGame();
			}
			else if(key == Keys.M)
			{
				NavigateBack();
			}
			return true;
		}

		//----------------------------------------
		// Handle update.
		//----------------------------------------
		protected override void OnUpdate(GameTime gameTime)
		{
			ZoneClient client = GameMain.Instance.Client;

			// Checked on every update, so a dropped connection or a state change away from
			// GamePlay ends the scene on the next frame.
			if(client == null || client.State != ZoneState.GamePlay)
			{
				// Something has gone wrong, leave this scene.
				NavigateBack();
			}

			// Update remaining children.
			base.OnUpdate(gameTime);
		}

        //----------------------------------------
        // Render the map into its render target.
        //----------------------------------------
        public override void PreDraw(GameTime gameTime)
        {
            // Runs before the scene is drawn, so the panel's texture already holds the current map
            // when the GUI draws it.
            ZoneClient		client = GameMain.Instance.Client;
            GraphicsDevice device = GameMain.Instance.GraphicsDevice;
            
            // Without a client nothing is drawn; if the target already exists, the panel keeps
            // showing the last map rendered into it.
            if (client == null)
            {
                return;
            }

            if (_depthStencil == null)
            {
                // Uses the device's current depth format so the new buffer matches what the rest
                // of the drawing expects.
                _depthStencil = new DepthStencilBuffer(device, _sizeMap, _sizeMap, device.DepthStencilBuffer.Format);
            }
            // The device's buffer is saved here and restored at the end, so later drawing to the
            // back buffer goes back to its own depth buffer.
            DepthStencilBuffer oldBuffer = device.DepthStencilBuffer;
            device.DepthStencilBuffer = _depthStencil;
            
            if (_renderTarget == null)
            {
                _renderTarget = new RenderTarget2D(device, _sizeMap, _sizeMap, 1, SurfaceFormat.Color);
                // The panel wraps this one target object, so later frames only redraw into it and
                // never reassign the visual.
                _objMap.Visual = new XnaVisualRenderTarget(_renderTarget);
            }
            device.SetRenderTarget(0, _renderTarget);
            // Transparent clear leaves pixels the map does not cover see-through over the scene
            // behind the panel.
            device.Clear(Color.TransparentBlack);
            // Drawn in target-local coordinates from 0 to 600 on both axes, not at the panel's
            // screen position.
            client.DrawMap(new Rectangle(0, 0, _sizeMap, _sizeMap), true);
            // Detaching the target makes its contents usable as a texture and sends later drawing
            // back to the back buffer.
            device.SetRenderTarget(0, null);
            device.DepthStencilBuffer = oldBuffer;
        }
	}
}
