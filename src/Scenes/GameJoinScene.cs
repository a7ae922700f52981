/*
 * Joins a chosen network session and then watches the network state. On forward entry it starts
 * the join and shows a status message. On each update an Idle state shows a failure message, and a
 * GameLobby state moves on to the lobby scene. Back navigation is refused throughout.
 */
using Microsoft.Xna.Framework.Net;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Scenes
{
	public class GameJoinScene : MenuSceneBase
	{
		private AvailableNetworkSession _sessionToJoin;
		
		public GameJoinScene(AvailableNetworkSession sessionToJoin)
		{
            // No menu music for this scene because it's so short-lived.
            SetMenuTitle(GetGameTypeText() + GameMain.Instance.Strings.Get ("HeaderSpacer") + GameMain.Instance.Strings.Get ("HeaderJoinGame"));
            SetMenuButton(220, 635, "Buttons/buttonB", GameMain.Instance.Strings.Get ("ButtonBack"));
			
			_sessionToJoin = sessionToJoin;
		}
		
		public override void Activate (NavigateDir navDir)
		{
			if (navDir == NavigateDir.Forward)
			{
				GameMain.Instance.Network.JoinGame (_sessionToJoin);
				_sceneMgr.ShowMessageBox (GameMain.Instance.Strings.Get("StatusJoiningGame"));
			}
		}
		
		public override bool AllowNavigateBack ()
		{
			return false;
		}
		
		protected override void OnUpdate (Microsoft.Xna.Framework.GameTime gameTime)
		{
			NetworkState state = GameMain.Instance.Network.State;
			// Idle after the join was started is read as the join having failed.
			if (state == NetworkState.Idle)
			{
				_sceneMgr.ShowMessageBox (GameMain.Instance.Strings.Get("StatusJoinFailed"));
			}
			else if (state == NetworkState.GameLobby)
			{
				// Navigation waits until no transition is running. The check repeats on each
				// update, so the lobby is entered once the current transition ends.
				if (!_sceneMgr.IsInTransition)
				{
					_sceneMgr.NavigateForward (new GameLobbyScene ());
				}
			}

			base.OnUpdate (gameTime);
		}
	}
}
