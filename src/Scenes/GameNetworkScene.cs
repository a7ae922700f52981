/*
 * Menu where the player chooses to create or find a networked game and picks the session type. The
 * constructor builds a help panel, a two-item action list and a session-type spinner whose
 * starting choice comes from the shared GameMain.Instance.Info. Changing the spinner writes the
 * choice straight back to that shared info. Any direction input or change of action selection
 * refreshes the help text, which depends on which control has focus. Pressing an action first
 * checks sign-in and, for Xbox Live, multiplayer privilege; only then does it move to the settings
 * or game-list scene, and otherwise it opens the sign-in guide.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Zone;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace TelnoVel.Lotus.Scenes
{
    //--------------------------------------------
    public class GameNetworkScene : MenuSceneBase
    {
		/// <summary>
		/// Help panel to the right of the lists; its text is set only by UpdateMenuHelp.
		/// </summary>
		private GuiText		_textHelp;
		private GuiList		_listMenu;
		private GuiList		_listSessionType;

		//----------------------------------------
		// Actions.
		//----------------------------------------
		private enum Actions
		{
			/// <summary>
			/// Values are stored as list-item tags and cast back from the tag in UpdateMenuHelp and
			/// listMenu_OnPressed.
			/// </summary>
			CreateGame,
			FindGame
		};

        public GameNetworkScene()
        {
            // Read once for the spinner's starting selection; later changes go through the
            // selection handler.
            GameInfo info = GameMain.Instance.Info;
            SetMenuTitle(GetGameTypeText());
		    SetMenuButton( 220, 635, "Buttons/buttonA", GameMain.Instance.Strings.Get("ButtonSelect"));
		    SetMenuButton( 420, 635, "Buttons/buttonB", GameMain.Instance.Strings.Get("ButtonBack"));

		    //----------------------------------------
		    // Help text.
		    //----------------------------------------
		    _textHelp					= new GuiText();
		    _textHelp.SetPosition(675, 240);
		    _textHelp.SetSize(350, 140);
            _textHelp.TextColor			= Color.White;
		    AddChild(_textHelp);

		    //----------------------------------------
		    // Menu options.
		    //----------------------------------------
		    _listMenu					= new GuiList();
		    _listMenu.SetPosition(250, 240);
		    _listMenu.SetSize(400, 100);
            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemCreateGame"), Actions.CreateGame);
            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemFindGame"), Actions.FindGame);
            _listMenu.UpdateListItems();
		    // The first action is selected before UpdateMenuHelp runs at the end of the
		    // constructor, so that method has a selected item whose tag it can read.
		    _listMenu.Selected			= 0;
		    _listMenu.OnSelectionChanged+= new GuiListSelectionChangedEventHandler(listMenu_OnSelectionChanged);
		    _listMenu.OnPressed			+= new GuiListPressedEventHandler(listMenu_OnPressed);
		    // The action list starts with focus, so the first help text shown is for the selected
		    // action.
		    AddChildWithFocus(_listMenu);

		    //----------------------------------------
		    // Create game type.
		    //----------------------------------------
            _listSessionType = SetSpinnerList(250, 390, GameMain.Instance.Strings.Get("LabelGameType"));
            _listSessionType.AddListItem(GameMain.Instance.Strings.Get("MenuItemPlayerMatch"), NetworkSessionType.PlayerMatch);
            _listSessionType.AddListItem(GameMain.Instance.Strings.Get("MenuItemSystemLink"), NetworkSessionType.SystemLink);
		    _listSessionType.OnSelectionChanged+= new GuiListSelectionChangedEventHandler(listSessionType_OnSelectionChanged);
            // Restores the previously stored session type. The handler is already attached here,
            // so if this raises it, it only writes the same stored value back.
            _listSessionType.SetSelectedByTag(info.sessionType);
            _listSessionType.UpdateListItems();

		    //----------------------------------------
		    // Show help.
		    //----------------------------------------
		    UpdateMenuHelp();
        }

		private void UpdateMenuHelp()
		{
			StringTable strings	= GameMain.Instance.Strings;

			// Spinner focus takes priority; otherwise the help text follows the selected action.
			if(_listSessionType.HasFocus)
			{
				_textHelp.Text = strings.Get("LabelHelpSessionType");
			}
			else
			{
				// A tag outside the two actions falls to the default branch and clears the help
				// text.
				switch((Actions)_listMenu.SelectedListItem.Tag)
				{
				case Actions.CreateGame:	_textHelp.Text = strings.Get("LabelHelpCreateGame");	break;
				case Actions.FindGame:		_textHelp.Text = strings.Get("LabelHelpFindGame");		break;	
				default:					_textHelp.Text = string.Empty;							break;
				}
			}
		}
		//----------------------------------------
		// Handle direction events.
		//----------------------------------------
		protected override bool OnDirection(Direction dir)
		{
			// The base handles the direction first, and the help is refreshed afterwards so it
			// reflects any focus or selection change that resulted.
			bool handled = base.OnDirection(dir);
			UpdateMenuHelp();
			return handled;
		}

		//----------------------------------------
		// Handle menu events.
		//----------------------------------------
		private void listSessionType_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
		{
            // Reads the tag from the list's current selection rather than from the handler
            // arguments, and stores it in the shared game info for the scenes that follow.
            GameMain.Instance.Info.sessionType = (NetworkSessionType)_listSessionType.SelectedListItem.Tag;
        }

		private void listMenu_OnPressed(GuiListItem item, PlayerIndex idx)
		{
            // Decides both whether the sign-in must be an Xbox Live profile and whether the
            // multiplayer privilege is checked.
            bool isXbox = GameMain.Instance.Info.IsXboxLive;

			if(GameMain.Instance.IsSignedIn(idx, isXbox))
			{
                // The privilege is checked only for Xbox Live; otherwise being signed in is
                // enough.
                if (!isXbox || GameMain.Instance.HasMultiplayerPrivilege(idx))
                {
                    // Runs only after all checks pass, just before navigating.
                    GameMain.Instance.RequireSignIn(isXbox);

                    switch ((Actions)item.Tag)
                    {
                        case Actions.CreateGame:	_sceneMgr.NavigateForward(new GameSettingsScene());	break;
                        case Actions.FindGame:		_sceneMgr.NavigateForward(new GameListScene());		break;
                    }
                    // Returning here skips the sign-in guide below.
                    return;
                }
			}
			// Reached when the pressing controller is not signed in or lacks the privilege; opens
			// the guide with one pane, limited to online profiles when isXbox is true.
			Guide.ShowSignIn(1, isXbox);
		}

		private void listMenu_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
		{
			UpdateMenuHelp();
		}
    }
}
