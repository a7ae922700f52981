using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Scenes
{
	/// <summary>
	/// Scene just for find games functionality
	/// </summary>
	public class GameListScene : MenuSceneBase
	{
		#region Private Members

		// some of our dialog things
		private GuiList _listGames;
		private GuiText _listGamesHeader;
		private GuiText _labelNoGamesFound;

		#endregion

		/// <summary>
		/// Initialize a new find game dialog
		/// </summary>
		public GameListScene()
		{
			// title
			SetMenuTitle(GetGameTypeText() + GameMain.Instance.Strings.Get("HeaderSpacer") + GameMain.Instance.Strings.Get("HeaderFindGame"));
			
			// clear non-user specific menu buttons
			SetMenuButton(220, 635, "Buttons/buttonA", GameMain.Instance.Strings.Get("ButtonJoinGame"));
			SetMenuButton(420, 635, "Buttons/buttonB", GameMain.Instance.Strings.Get("ButtonBack"));
			SetMenuButton(620, 635, "Buttons/buttonX", GameMain.Instance.Strings.Get("ButtonRefresh"));
			SetMenuButton(820, 635, "Buttons/buttonY", GameMain.Instance.Strings.Get("ButtonCreateGame"));

			// create scroll buttons
			GuiImage listScrollPrev = new GuiImage();
			listScrollPrev.ImageName = "scroll_up";
			listScrollPrev.ImageColor = GameColors.ScrollEnd;
			listScrollPrev.SetPosition(881, 610);
			listScrollPrev.SetSize(32, 16);
			AddChild(listScrollPrev);

			GuiImage listScrollNext = new GuiImage();
			listScrollNext.ImageName = "scroll_down";
			listScrollNext.ImageColor = GameColors.ScrollEnd;
			listScrollNext.SetPosition(918, 610);
			listScrollNext.SetSize(32, 16);
			AddChild(listScrollNext);
			
			// create a new list to display a list of found games
			_listGamesHeader = new GuiText();
			_listGamesHeader.SetPosition(250, 240);
			_listGamesHeader.SetSize(700, 50);
			_listGamesHeader.Text = GameMain.Instance.Strings.Get("LabelGameListHeader");
			_listGamesHeader.TextAlignment = TextAlignment.HCenter;
			_listGamesHeader.IsShown = false;
			AddChild(_listGamesHeader);

			_listGames = new GuiList();
			_listGames.SetPosition(250, 225);
			_listGames.SetSize(700, 390);
			_listGames.ListItemWidth = 700;
			_listGames.ListScrollPrev = listScrollPrev;
			_listGames.ListScrollNext = listScrollNext;
			_listGames.UpdateListItems();
			_listGames.Selected = 0;
			_listGames.OnPressed += new GuiListPressedEventHandler(list_OnPressed);
			AddChildWithFocus(_listGames);

			_labelNoGamesFound = new GuiText();
			_labelNoGamesFound.SetPosition(400, 350);
			_labelNoGamesFound.SetSize(400, 50);
			_labelNoGamesFound.Text = GameMain.Instance.Strings.Get("StatusNoGamesFound");
			_labelNoGamesFound.IsShown = false;
			AddChild(_labelNoGamesFound);
		}

		/// <summary>
		/// Don't allow 'back'
		/// </summary>
		/// <returns></returns>
		public override bool AllowNavigateBack()
		{
			return false;
		}

		/// <summary>
		/// Search for games of our type
		/// </summary>
		private void SearchForGames()
		{
			NetworkManager network = GameMain.Instance.Network;
			GameInfo info = GameMain.Instance.Info;

			// start the search if needed
			if (network.State != NetworkState.Searching)
			{
				// create search properties and search
				NetworkSessionProperties searchProperties = new NetworkSessionProperties();
				searchProperties[NumProp.GameVersion] = info.gameVersion;
				searchProperties[NumProp.GameType] = (int)info.gameType;
				network.SearchForGames(info.sessionType, searchProperties);
			}

			// display message and clear
			_sceneMgr.ShowMessageBox(GameMain.Instance.Strings.Get("StatusSearchingForGames"));
			_listGames.Children.Clear();
			_listGamesHeader.IsShown = false;
			_labelNoGamesFound.IsShown = false;
		}

		/// <summary>
		/// Create a new game
		/// </summary>
		private void CreateGame()
		{
			_sceneMgr.NavigateForward(new GameSettingsScene());
		}

		/// <summary>
		/// Scene activate
		/// </summary>
		/// <param name="navDir"></param>
		public override void Activate(NavigateDir navDir)
		{
			// start search for games
			SearchForGames();

			// set presence for different game types
			GameMain.Instance.SetPresence(GamerPresenceMode.LookingForGames);

			base.Activate(navDir);
		}

		/// <summary>
		/// Determine if list has changed
		/// </summary>
		/// <param name="searchResults"></param>
		private void UpdateList(AvailableNetworkSessionCollection searchResults)
		{
			if (searchResults.Count != _listGames.Children.Count)
			{
				_listGames.Children.Clear();
				foreach (AvailableNetworkSession availableSession in searchResults)
					_listGames.AddListItem(GetSessionString(availableSession), availableSession);
				_listGames.UpdateListItems();
				_listGames.Selected = 0;
				SetChildFocus(_listGames);
			}
			else
			{
				// have to compare
				int i = 0;
				foreach (AvailableNetworkSession availableSession in searchResults)
				{
					GuiListItem item = _listGames.GetListItem(i++);
					item.Text = GetSessionString(availableSession);
					item.Tag = availableSession;
				}
			}
		}

		/// <summary>
		/// Key up
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		protected override bool OnKeyUp(Keys key)
		{
			if (key == Keys.X)
			{
				SearchForGames();
				return true;
			}
			else if (key == Keys.Y)
			{
				CreateGame();
				return true;
			}

			return base.OnKeyUp(key);
		}

		/// <summary>
		/// Do up
		/// </summary>
		/// <param name="btn"></param>
		/// <param name="idx"></param>
		/// <returns></returns>
		protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
		{
			if (btn == Buttons.X)
			{
				SearchForGames();
				return true;
			}
			else if (btn == Buttons.Y)
			{
				CreateGame();
				return true;
			}

			return base.OnButtonUp(btn, idx);
		}

		/// <summary>
		/// List press delegate
		/// </summary>
		/// <param name="item"></param>
		/// <param name="idx"></param>
		private void list_OnPressed(GuiListItem item, PlayerIndex idx)
		{
			// check if have a session to join
			if (item.Tag != null)
			{
				AvailableNetworkSession availableSession = item.Tag as AvailableNetworkSession;
				_sceneMgr.NavigateForward(new GameJoinScene(availableSession));
			}
		}

		/// <summary>
		/// Create a session string
		/// </summary>
		private string GetSessionString(AvailableNetworkSession availableSession)
		{
			string sceneName = GameMain.Instance.Info.GetScenarioShortName(availableSession.SessionProperties[NumProp.GameScenario].Value);
			if (availableSession.QualityOfService.IsAvailable && availableSession.QualityOfService.AverageRoundtripTime.TotalMilliseconds >= 0 && availableSession.QualityOfService.AverageRoundtripTime.TotalMilliseconds <= 1000)
				return String.Format(GameMain.Instance.Strings.Get("LabelGameListFormatQoS"), availableSession.HostGamertag, sceneName, (int)availableSession.QualityOfService.AverageRoundtripTime.TotalMilliseconds);
			else
				return String.Format(GameMain.Instance.Strings.Get("LabelGameListFormat"), availableSession.HostGamertag, sceneName);
		}

		/// <summary>
		/// Do updates and check for found games
		/// </summary>
		/// <param name="gameTime"></param>
		protected override void OnUpdate(GameTime gameTime)
		{
			NetworkManager network = GameMain.Instance.Network;

			// if idle again after searching, then list the results
			if (network.State == NetworkState.Idle)
			{
				_sceneMgr.CancelMessageBox();

				AvailableNetworkSessionCollection searchResults = network.SearchResults;
				if (searchResults == null || searchResults.Count == 0)
				{
					_listGames.Children.Clear();
					_listGamesHeader.IsShown = false;
					_labelNoGamesFound.IsShown = true;
				}
				else
				{
					UpdateList(searchResults);
					_listGamesHeader.IsShown = true;
					_labelNoGamesFound.IsShown = false;
				}
			}

			base.OnUpdate(gameTime);
		}
	}
}
