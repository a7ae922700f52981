using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using TelnoVel.Lotus.Network;
using TelnoVel.Lotus.Zone;

namespace TelnoVel.Lotus.Scenes
{
	public class GamePlayScene : Scene
	{
		#region Constructor

		public GamePlayScene()
		{
		}

		#endregion

		#region Menu Handlers

		private void PauseGame()
		{
			// show pause game
			_sceneMgr.NavigateForward(new GamePauseScene());
		}

		private void ShowMap()
		{
			// show game map
			_sceneMgr.NavigateForward(new GameMapScene());
		}

		private void ExitGame()
		{
			// exit back to menus
			GameMain.Instance.Reset();
			NavigateBack();
		}

		#endregion

		#region Scene Overrides

		/* scenes that derive from this should not simply
		 * say yes or NO to navigating back. multiplayer
		 * games may not navigate until existing steps
		 * back to the lobby.
		 */
		public override bool AllowNavigateBack()
		{
			if (GameMain.Instance.Client == null)
				return false;

			return GameMain.Instance.Network.State != NetworkState.GameLobby;
		}

		public override void Activate(NavigateDir navDir)
		{
			GameInfo gameInfo = GameMain.Instance.Info;

			if (navDir == NavigateDir.Forward)
			{
				// allocate and start server
				if (gameInfo.IsSinglePlayer || GameMain.Instance.Network.IsHost)
				{
					GameMain.Instance.StartServer();
				}

				// create a client
				GameMain.Instance.Client = new ZoneClient();
			}

			int scenario = gameInfo.GameScenario;

			// play music
			GameMain.Instance.Assets.PlayMusic(
                (scenario == 0) ? "song1" : (scenario % 2 != 0) ? "song2" : "song3", true);

			// update presence
			if (gameInfo.IsCampaign)
			{
				if (gameInfo.GameScenario == 0)
				{
					// training
					GameMain.Instance.SetPresence(GamerPresenceMode.TutorialMode);
				}
				else
				{
					if (gameInfo.IsMultiplayer)
					{
						// multiplayer
						GameMain.Instance.SetPresence(GamerPresenceMode.CoOpLevel, gameInfo.GameScenario);
					}
					else
					{
						// campaign
						GameMain.Instance.SetPresence(GamerPresenceMode.CampaignMode, gameInfo.GameScenario);
					}
				}
			}
			else if (gameInfo.IsSkirmish)
			{
				// skirmish
				GameMain.Instance.SetPresence(GamerPresenceMode.Multiplayer);
			}

			base.Activate(navDir);
		}

		protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
		{
			if (btn == Buttons.B)
			{
				// ignore B
				return true;
			}

			if (btn == Buttons.Start)
			{
				// pause on start
				PauseGame();
				return true;
			}

			if (btn == Buttons.Back)
			{
				// show map on back
				ShowMap();
				return true;
			}

			return base.OnButtonUp(btn, idx);
		}

		protected override bool OnKeyUp(Keys key)
		{
			if (key == Keys.Back || key == Keys.Escape)
			{
				// pause on esc or back
				PauseGame();
				return true;
			}

			if (key == Keys.M)
			{
				ShowMap();
				return true;
			}

			return base.OnKeyUp(key);
		}

		protected override void OnUpdate(GameTime gameTime)
		{
			GameInfo gameInfo = GameMain.Instance.Info;

			// if we're multiplayer, check network state
			if (gameInfo.IsMultiplayer)
			{
				// traveled back to lobby?
				if (GameMain.Instance.Network.State == NetworkState.GameLobby)
				{
					NavigateBack();
				}
				// game exited?
				else if (GameMain.Instance.Network.State != NetworkState.GamePlay)
				{
					// exit game
					ExitGame();
					return;
				}
			}

			// get game state
			ZoneClient client = GameMain.Instance.Client;

			// if client is available and not navigating
			if (client != null && !_sceneMgr.IsInTransition)
			{
				switch (client.State)
				{
					// show story intro
					case ZoneState.PreGame_Story:
						_sceneMgr.NavigateForward(new GameStoryScene());
						break;

					// show briefing
					case ZoneState.PreGame_Briefing:
						_sceneMgr.NavigateForward(new GameBriefingScene());
						break;

					// show objectives
					case ZoneState.PreGame_Objectives:
						_sceneMgr.NavigateForward(new GameObjectivesScene());
						break;

					// game is complete
					case ZoneState.GameComplete:

						// show the epilogue after the final campaign scenario is won
						if (gameInfo.IsCampaign && gameInfo.GameScenario >= gameInfo.GameMaxScenario &&
							client.PlayerStats.scenarioResult == ZonePlayerStats.ScenarioResult.Success)
						{
							_sceneMgr.NavigateForward(new GameEpilogueScene());
						}
						else
						{
							_sceneMgr.NavigateForward(new GameCompleteScene());
						}

						break;
				}
			}

			base.OnUpdate(gameTime);
		}

		#endregion
	}
}
