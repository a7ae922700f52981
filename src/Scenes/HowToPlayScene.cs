/*
 * Shows the localized how-to-play text in a scrolling viewport with up and down end markers, and a
 * Back button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelnoVel.Lotus.Gui;

namespace TelnoVel.Lotus.Scenes
{
    #region HowToPlayScene
    
    public class HowToPlayScene : MenuSceneBase
	{
		public HowToPlayScene()
		{
			SetMenuTitle(GameMain.Instance.Strings.Get("HeaderHowToPlay"));
			SetMenuButton(220, 635, "Buttons/buttonB", GameMain.Instance.Strings.Get("ButtonBack"));

			GuiText txt = new GuiText();
			// The text is far taller (2450) than the 410-pixel viewport below, so it is reached by
			// scrolling.
			txt.SetSize(780, 2450);
			txt.TextColor = Color.White;
			txt.Text = GameMain.Instance.Strings.Get("HowToPlay");

			GuiImage scrollEndUp = new GuiImage();
			scrollEndUp.ImageName = "scroll_up";
			scrollEndUp.ImageColor = GameColors.ScrollEnd;
			scrollEndUp.SetPosition(951, 632);
			scrollEndUp.SetSize(32, 16);
			AddChild(scrollEndUp);

			GuiImage scrollEndDown = new GuiImage();
			scrollEndDown.ImageName = "scroll_down";
			scrollEndDown.ImageColor = GameColors.ScrollEnd;
			scrollEndDown.SetPosition(988, 632);
			scrollEndDown.SetSize(32, 16);
			AddChild(scrollEndDown);

			// The scroll wraps the text and is given the two marker images. Adding it with focus
			// lets it receive input when the scene opens.
			GuiScroll scroll = new GuiScroll(txt);
			scroll.SetPosition(240, 215);
			scroll.SetSize(780, 410);
			scroll.ScrollEndUp = scrollEndUp;
			scroll.ScrollEndDown = scrollEndDown;
			AddChildWithFocus(scroll);
		}
	}

	#endregion // HowToPlayScene
}
