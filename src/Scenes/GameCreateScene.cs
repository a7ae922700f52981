////////////////////////////////////////////////////////////////////////////////
// Lotus

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Scenes
{

/// <summary>
/// Hosts a network session from the current GameInfo settings, then waits for the network state to
/// reach the lobby or fail.
/// </summary>
public class GameCreateScene : MenuSceneBase
{
	public GameCreateScene()
	{
		SetMenuTitle(GetGameTypeText() + GameMain.Instance.Strings.Get("HeaderSpacer") + GameMain.Instance.Strings.Get("HeaderCreateGame"));
		SetMenuButton(220, 635, "Buttons/buttonB", GameMain.Instance.Strings.Get("ButtonBack"));
	}

	public override void Activate(Scene.NavigateDir navDir)
	{
		// Hosting happens only on forward navigation, so coming back to this scene does not host a
		// second session.
		if (navDir == NavigateDir.Forward)
		{
			NetworkManager network = GameMain.Instance.Network;
			GameInfo gameInfo = GameMain.Instance.Info;
			bool privateSession = gameInfo.privateSession && (gameInfo.sessionType == NetworkSessionType.PlayerMatch);
			int maxPlayers = gameInfo.GameScenarioNumPlayers;
			int maxTeams = gameInfo.GameScenarioNumTeams;

			// Create a session properties object representing the type of session we are creating.
			NetworkSessionProperties props = new NetworkSessionProperties();
			// The game settings are published as session properties so other machines can read
			// them from the session.
			props[NumProp.GameVersion] = gameInfo.gameVersion;
			props[NumProp.GameType] = (int)gameInfo.gameType;
			props[NumProp.GameDifficulty] = (int)gameInfo.gameDifficulty;
			props[NumProp.GameScenario] = gameInfo.GameScenario;
			props[NumProp.GameControls] = (int)gameInfo.gameControls;

			network.HostGame(gameInfo.sessionType, props, maxPlayers, maxTeams, privateSession);

			_sceneMgr.ShowMessageBox(GameMain.Instance.Strings.Get("StatusCreatingGame"));
		}
	}

	public override bool AllowNavigateBack()
	{
		// The user cannot back out while the session is being created; OnUpdate navigates back
		// itself when hosting fails.
		return false;
	}

	protected override void OnUpdate(GameTime gameTime)
	{
		NetworkState state = GameMain.Instance.Network.State;

		// Once hosting has started, a return to Idle is treated as failure.
		if (state == NetworkState.Idle) // Error
		{
			NavigateBack();
		}
		else if (state == NetworkState.GameLobby)
		{
			// Checked every frame, so the lobby is pushed on the first update after any running
			// transition finishes.
			if (!_sceneMgr.IsInTransition)
			{
				_sceneMgr.NavigateForward(new GameLobbyScene());
			}
		}

		base.OnUpdate(gameTime);
	}
}

}

////////////////////////////////////////////////////////////////////////////////
// End of File
