/*
 * Shows the closing story in a scrollable panel and returns to the root scene when the player
 * confirms. On forward entry it starts music, queues two voice lines and, on the host only, ends
 * the networked game. Leaving the scene cancels all queued voice. The back buttons and keys are
 * swallowed here, so the player cannot navigate backwards out of it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Scenes
{
	public class GameEpilogueScene : GameSceneBase
	{
		public GameEpilogueScene ()
		{
			SetMenuTitle (GameMain.Instance.Strings.Get("HeaderEpilogue"));
            SetMenuButton(220, 635, "Buttons/buttonA", GameMain.Instance.Strings.Get ("ButtonExitGame"));
			
            // Add the story display window.
            GuiText guiTextStory = new GuiText ();
            // The text is 900 tall, while the scroll view that wraps it is only 490 tall.
            guiTextStory.SetSize (780, 900);
            guiTextStory.TextColor = Color.White;
            guiTextStory.Text = GameMain.Instance.Strings.Get ("Epilogue");

            // Despite the left and right names, these two images show up and down arrows side by
            // side below the panel. They are later assigned to the scroll's ScrollEndUp and
            // ScrollEndDown.
            GuiImage scrollLeft = new GuiImage ();
            scrollLeft.ImageName = "scroll_up";
            scrollLeft.ImageColor = GameColors.ScrollEnd;
            scrollLeft.SetPosition (951, 642);
            scrollLeft.SetSize (32, 16);
            AddChild (scrollLeft);

            GuiImage scrollRight = new GuiImage ();
            scrollRight.ImageName = "scroll_down";
            scrollRight.ImageColor = GameColors.ScrollEnd;
            scrollRight.SetPosition (988, 642);
            scrollRight.SetSize (32, 16);
            AddChild (scrollRight);

            GuiScroll guiScrollStory = new GuiScroll (guiTextStory);
            guiScrollStory.SetPosition (240, 140);
            guiScrollStory.SetSize (780, 490);
            guiScrollStory.ScrollEndUp = scrollLeft;
            guiScrollStory.ScrollEndDown = scrollRight;
            AddChildWithFocus (guiScrollStory);
		}
		
		public override void Activate (NavigateDir navDir)
		{
			// The setup runs only on Forward, so coming back to this scene from another one does
			// not restart the music, requeue the voice or end the game again.
			if (navDir == NavigateDir.Forward)
			{
				GameMain.Instance.Assets.PlayMusic("song4", true);
				
				GameMain.Instance.Voice.QueueVoice ("Epilogue1");
				GameMain.Instance.Voice.QueueVoice ("Epilogue2");
				
				// If we reached the epilogue, end the game.
				NetworkManager network = GameMain.Instance.Network;
				// Only the host calls EndGame; other peers just show the epilogue.
				if (network.IsHost)
				{
					network.EndGame ();
				}
			}
			
			base.Activate (navDir);
		}
		
		public override void Deactivate (NavigateDir navDir)
		{
			// Runs on every deactivation, so queued epilogue lines do not carry into the next
			// scene.
			GameMain.Instance.Voice.CancelAllVoice ();
			base.Deactivate (navDir);
		}
		
		protected override bool OnButtonUp (Buttons btn, PlayerIndex idx)
		{
			if (btn == Buttons.A)
			{
				GameMain.Instance.Reset ();
				_sceneMgr.NavigateBackToRoot ();
			}
			else if (btn == Buttons.B || btn == Buttons.Back)
			{
				// Ignore these, but needs to be handled since we're not passing this up the scene hierarchy.
				return true;
			}
			
			// A falls through to this call as well, so it is acted on above and also passed to the
			// base handler.
			return base.OnButtonUp (btn, idx);
		}

		protected override bool OnKeyUp (Keys key)
		{
			// Enter mirrors the A button: reset the game, then return to the root scene.
			if (key == Keys.Enter)
			{
				GameMain.Instance.Reset ();
				_sceneMgr.NavigateBackToRoot ();
			}
			else if (key == Keys.Back || key == Keys.Escape)
			{
				// Ignore these, but needs to be handled since we're not passing this up the scene hierarchy.
				return true;
			}
			
			return base.OnKeyUp (key);
		}
	}
}
