/*
 * Base for menu scenes. It adds the menu background and the logo, and requests the looping menu
 * song on every activation. Its helpers build a title, a button icon with label grouped under one
 * container, text sized to its string, and a labelled horizontal spinner list with arrows. It also
 * maps the current game type to a header string.
 */
using TelnoVel.Lotus.Gui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Scenes
{
	public class MenuSceneBase : Scene
	{
		public MenuSceneBase ()
		{
			// Add the menu background.
            GuiImage background = new GuiImage();
            background.ImageName = "background_menu";
            background.SetPosition (0, 0);
            background.SetSize (1280, 720);
            AddChild (background);
            
            // Add the game logo.
            GuiImage gameLogo = new GuiImage();
            gameLogo.ImageName = "lotus_title";
            gameLogo.SetPosition (215, 50);
            gameLogo.SetSize (418, 94);
			AddChild(gameLogo);
		}
		
		public override void Activate (NavigateDir navDir)
		{
			// Runs on both forward and back activation, so the menu song is requested again each
			// time. Subclasses that override Activate without calling this base method, such as
			// GameJoinScene, get no music.
			SetMenuMusic ();
			base.Activate (navDir);
		}
		
		protected void SetMenuMusic ()
		{
			GameMain.Instance.Assets.PlayMusic("song1", true);
		}
		
		protected void SetMenuTitle (string titleText)
		{
			GuiText menuTitle = new GuiText();
			// y=165 places the title below the logo, which ends at 50+94=144.
			menuTitle.SetPosition (230, 165);
			menuTitle.SetSize (820, 50);
			menuTitle.Text = titleText;
			menuTitle.TextFont = "Miramo18B";
			AddChild (menuTitle);
		}
		
		protected GuiObject SetMenuButton (int x, int y, string btnImage, string btnText)
		{
			// The icon and label become children of one container, which is returned so the caller
			// can handle the pair as a single object. The container has Clip turned off and is
			// given no size.
			GuiObject menuBtnObj = new GuiObject ();
			menuBtnObj.Clip = false;
			AddChild (menuBtnObj);
			
			// Add the button's icon.
			GuiImage btnGui = new GuiImage();
			btnGui.ImageName = btnImage;
			btnGui.SetPosition (x, y);
			btnGui.SetSize (40, 40);
			menuBtnObj.AddChild(btnGui);

			// Add the button's text label.
			GuiText textGui = new GuiText();
			textGui.SetPosition (x + 50, y - 10);
			textGui.SetSize (145, 60);
			textGui.TextAlignment = TextAlignment.VCenter;
			textGui.Text = btnText;
			menuBtnObj.AddChild (textGui);
			
			return menuBtnObj;
		}
		
		protected void SetText (int x, int y, string t, Color c)
		{
			SpriteFont font = GameMain.Instance.Assets.GetFont (GuiDefaults.TextFont);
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
		
		protected GuiList SetSpinnerList (int x, int y, string t)
		{
			GuiText txtParamGui = new GuiText ();
			txtParamGui.SetPosition (x, y);
			txtParamGui.SetSize (150, 40);
			txtParamGui.Text = t;
			txtParamGui.TextAlignment = TextAlignment.VCenter;
			AddChild (txtParamGui);

			// Layout from x: the 150-wide label, the left arrow at x+149, the list from x+170 to
			// x+440, and the right arrow from x+445 to x+461. The arrows sit at y+6 and are 32
			// tall, so their middle (y+22) matches the middle of the 44-tall list.
			GuiImage scrollLeft = new GuiImage ();
			scrollLeft.ImageName = "scroll_left";
			scrollLeft.ImageColor = GameColors.ScrollEnd;
			scrollLeft.SetPosition (x + 149, y + 6);
			scrollLeft.SetSize (16, 32);
			AddChild (scrollLeft);

			GuiImage scrollRight = new GuiImage ();
			scrollRight.ImageName = "scroll_right";
			scrollRight.ImageColor = GameColors.ScrollEnd;
			scrollRight.SetPosition (x + 445, y + 6);
			scrollRight.SetSize (16, 32);
			AddChild (scrollRight);

			GuiList list = new GuiList ();
			list.SetPosition (x + 170, y);
			list.SetSize (270, 44);
			list.ListItemLayout = GuiList.Layout.HorizontalScroll;
			// The item width equals the list's own 270-pixel width.
			list.ListItemWidth = 270;
			// The arrows are added to the scene above and also handed to the list as its previous
			// and next markers.
			list.ListScrollPrev = scrollLeft;
			list.ListScrollNext = scrollRight;
			AddChild (list);
			
			return list;
		}
		
		public string GetGameTypeText ()
		{
			switch (GameMain.Instance.Info.gameType)
			{
				case GameType.SinglePlayerCampaign:
					return GameMain.Instance.Strings.Get ("HeaderSinglePlayerCampaign");
				case GameType.CooperativeCampaign:
					return GameMain.Instance.Strings.Get ("HeaderCooperativeCampaign");
				case GameType.SinglePlayerSkirmish:
					return GameMain.Instance.Strings.Get ("HeaderSinglePlayerSkirmish");
				case GameType.MultiplayerSkirmish:
					return GameMain.Instance.Strings.Get ("HeaderMultiplayerSkirmish");
			}
			// Any game type not matched above yields an empty header.
			return string.Empty;
		}
	}
}
