/*
 * Shows the current scenario's title and story text, and plays its voice-over if one exists. A or
 * Enter asks the game client for its next state, and OnUpdate leaves the scene once that state
 * changes: forward to the briefing, or back on any other state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelnoVel.Lotus.Network;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Zone;

namespace TelnoVel.Lotus.Scenes
{
    #region GameStoryScene
    
    public class GameStoryScene : GameSceneBase
	{
		VoiceManager.Voice _voice;
		public GameStoryScene()
		{
			GameInfo info = GameMain.Instance.Info;
			StringTable strings = GameMain.Instance.Strings;

			// Menu
			SetMenuTitle(info.GetScenarioName(info.GameScenario));
			SetMenuButton(220, 635, "Buttons/buttonA", strings.Get("ButtonNext"));

			// Text
			string storyKey = info.GetScenarioStoryKey(info.GameScenario);
			GuiText txt = new GuiText();
			txt.SetPosition(240, 145);
			txt.SetSize(780, 490);
			txt.TextColor = Color.White;
			txt.Text = strings.Get(storyKey);
			AddChild(txt);
		}

		public override void Activate(NavigateDir navDir)
		{
			if (navDir == NavigateDir.Forward)
			{
				GameInfo info = GameMain.Instance.Info;

				string storyKey = info.GetScenarioStoryKey(info.GameScenario);
				if (GameMain.Instance.Strings.HasVoice(storyKey))
				{
					// Queued only on forward arrival, not on returning from a later scene. The
					// handle is kept so Deactivate can cancel it.
					_voice = GameMain.Instance.Voice.QueueVoice(storyKey);
				}
			}

			base.Activate(navDir);
		}

		public override void Deactivate(NavigateDir navDir)
		{
			// Stops the voice-over whenever the scene is left in either direction.
			GameMain.Instance.Voice.CancelVoice(_voice);
			base.Deactivate(navDir);
		}

		// Control
		protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
		{
			if (btn == Buttons.A)
			{
				ZoneClient client = GameMain.Instance.Client;
				// This only advances the client state. The scene change itself happens in OnUpdate
				// once the state reads briefing.
				client.NextState();
			}
			else if ((btn == Buttons.B) || (btn == Buttons.Back))
			{
				// Returning true consumes B and Back so the base class does not act on them, and
				// the player cannot back out of the story.
				return true;
			}

			return base.OnButtonUp(btn, idx);
		}

		protected override bool OnKeyUp(Keys key)
		{
			if (key == Keys.Enter)
			{
				ZoneClient client = GameMain.Instance.Client;
				client.NextState();
			}
			else if ((key == Keys.Escape) || (key == Keys.Back))
			{
				// Escape and Back are consumed the same way as the pad's B and Back buttons.
				return true;
			}

			return base.OnKeyUp(key);
		}

		protected override void OnUpdate(GameTime gameTime)
		{
			if (GameMain.Instance.Client.State == ZoneState.PreGame_Briefing)
			{
				_sceneMgr.NavigateForward(new GameBriefingScene(), true, SceneManager.TransType.Forward);
			}
			else if (GameMain.Instance.Client.State != ZoneState.PreGame_Story)
			{
				// Any state other than story or briefing, for example after leaving the session,
				// sends the player back.
				NavigateBack();
			}

			base.OnUpdate(gameTime);
		}
	}
    
    #endregion // GameStoryScene
}
