/*
 * In-game pause menu with Resume and Exit items. Arriving forward sets the game's paused flag, and
 * leaving backward clears it, so the flag stays set while scenes opened on top of the menu are
 * shown. In multiplayer the menu follows the network state: returning to the lobby closes it, and
 * any state other than lobby or play exits the game.
 */
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Zone;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Scenes
{
    #region GamePauseScene

    public class GamePauseScene : GameSceneBase
    {
        #region Properties

		/// <summary>
		/// Tags stored on each list item and read back in list_OnPressed.
		/// </summary>
		enum Actions
		{
			ResumeGame,
			ExitGame
		}
		#endregion // Properties

		#region Methods

		public GamePauseScene()
		{
			// Menu
			SetMenuTitle(230, 160, GameMain.Instance.Strings.Get("HeaderPauseMenu"));
			SetMenuButton(220, 535, "Buttons/buttonA", GameMain.Instance.Strings.Get("ButtonSelect"));
			SetMenuButton(420, 535, "Buttons/buttonB", GameMain.Instance.Strings.Get("ButtonResumeGame"));

			// List
			GuiList list = new GuiList();
			list.SetPosition(250, 250);
			list.SetSize(400, 300);
			list.AddListItem(GameMain.Instance.Strings.Get("MenuItemResumeGame"), Actions.ResumeGame);
			list.AddListItem(GameMain.Instance.Strings.Get("MenuItemExitGame"), Actions.ExitGame);
			list.UpdateListItems();
			// The first item, Resume, starts selected.
			list.Selected = 0;
			list.OnPressed += new GuiListPressedEventHandler(list_OnPressed);

			AddChildWithFocus(list);
		}

		private void list_OnPressed(GuiListItem item, Microsoft.Xna.Framework.PlayerIndex idx)
		{
			// Resume goes back to the game, and Deactivate then clears the paused flag.
			switch ((Actions)item.Tag)
			{
				case Actions.ResumeGame:
					NavigateBack();
					break;
				case Actions.ExitGame:
					ExitGame();
					break;
			}
		}

		#endregion // Methods

		#region Overrides

		public override void Activate(NavigateDir navDir)
		{
			if (navDir == NavigateDir.Forward)
			{
				// Set only on forward arrival, so returning to this menu from a later scene keeps
				// the flag as it was.
				GameMain.Instance.IsPaused = true;
			}

			base.Activate(navDir);
		}

		public override void Deactivate(NavigateDir navDir)
		{
			if (navDir == NavigateDir.Back)
			{
				// Cleared only when going back toward the game, not when a further scene is pushed
				// on top.
				GameMain.Instance.IsPaused = false;
			}

			base.Deactivate(navDir);
		}

		protected override void OnUpdate(GameTime gameTime)
		{
			// If the host has moved in or out of the game lobby state then the player sees the pause menu
			// Force them into or out of the game lobby
			// Don't allow pausing whilst game is not in play
			if (GameMain.Instance.Info.IsMultiplayer)
			{
				// These checks run only in multiplayer. In single-player the menu stays until the
				// player chooses an item.
				if (GameMain.Instance.Network.State == NetworkState.GameLobby)
				{
					NavigateBack();
				}
				else if (GameMain.Instance.Network.State != NetworkState.GamePlay)
				{
					ExitGame();
					return;
				}
			}

			base.OnUpdate(gameTime);
		}
		#endregion // Overrides
	}

	#endregion // GamePauseScene
}
