/*
 * Base for in-game scenes. It lays a 60%-opaque black layer over the whole 1280x720 screen and
 * offers helpers that add a title, a button icon with its label, and text boxes sized to the
 * measured string. In multiplayer, each update checks the network state. Once that state is
 * neither GamePlay nor GameLobby, the scene resets the game and navigates back instead of
 * updating.
 */
using TelnoVel.Lotus.Gui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Scenes
{
	public class GameSceneBase : Scene
	{
		public GameSceneBase()
		{
			// Add the darker menu background.
			GuiImage background = new GuiImage ();
			background.SetPosition (0, 0);
			background.SetSize (1280, 720);
			background.ImageName = "pixel_black";
			background.Opacity = 0.6f;
			AddChild (background);
		}
		
		protected void SetMenuTitle (string titleText)
		{
			// The in-game title sits at 230,80, higher than the menu title position used by
			// MenuSceneBase.
			SetMenuTitle (230, 80, titleText);
		}
		
		protected void SetMenuTitle (int x, int y, string titleText)
		{
			GuiText menuTitle = new GuiText();
			menuTitle.SetPosition (x, y);
			menuTitle.SetSize (820, 50);
			menuTitle.Text = titleText;
			menuTitle.TextFont = "Miramo18B";
			AddChild (menuTitle);
		}
		
		protected void SetMenuButton (int x, int y, string btnImage, string btnText)
		{
			// Add the button's icon.
			GuiImage btnGui = new GuiImage();
			btnGui.ImageName = btnImage;
			btnGui.SetPosition (x, y);
			btnGui.SetSize (40, 40);
			AddChild(btnGui);

			// Add the button's text label.
			GuiText textGui = new GuiText();
			// The label sits 50 pixels right of the 40-pixel icon, 10 higher and 60 tall, so its
			// vertical centre matches the icon's. For example, an icon at y=635 spans 635 to 675
			// (centre 655), and its label spans 625 to 685 (centre 655).
			textGui.SetPosition (x + 50, y - 10);
			textGui.SetSize (145, 60);
			textGui.TextAlignment = TextAlignment.VCenter;
			textGui.Text = btnText;
			AddChild (textGui);
		}
		
		protected void SetText (int x, int y, string t, Color c)
		{
			SpriteFont font = GameMain.Instance.Assets.GetFont (GuiDefaults.TextFont);
			// The box is sized to the string as measured in GuiDefaults.TextFont, with the width
			// and height truncated to whole pixels.
			Vector2 v = font.MeasureString (t);

			GuiText guiText = new GuiText();
			guiText.SetPosition (x, y);
			guiText.SetSize ((int) v.X, (int) v.Y);
			guiText.Text = t;
			guiText.TextColor = c;
			AddChild (guiText);
		}

		protected void SetText (int x, int y, string t)
		{
			SetText (x, y, t, GuiDefaults.TextColor);
		}

		protected void ExitGame()
		{
			GameMain.Instance.Reset();
			NavigateBack();
		}

		public override bool AllowNavigateBack ()
		{
			// Don't allow for the server session because it calls EndGame on deactivate.
			return GameMain.Instance.Client != null;
		}

		protected override void OnUpdate (Microsoft.Xna.Framework.GameTime gameTime)
		{
			if (GameMain.Instance.Info.IsMultiplayer)
			{
				NetworkState state =  GameMain.Instance.Network.State;
				// Any state other than these two, Idle for example, is treated as the session
				// having ended.
				if (state != NetworkState.GamePlay && state != NetworkState.GameLobby)
				{
					ExitGame ();
					return; // Don't bother updating. The scene is about to be destroyed.
				}
			}
			
			base.OnUpdate (gameTime);
		}
	}
}
