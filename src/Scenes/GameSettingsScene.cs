/*
 * Builds a settings menu of spinner lists stacked 50 pixels apart starting at y=240, creating only
 * the rows that apply to the current game type: difficulty for a campaign or single-player
 * skirmish, controls always, private game for Xbox Live multiplayer, and max players for
 * multiplayer skirmish. The first row created takes focus. The help text beside the menu follows
 * the focused row and is refreshed after construction and after each direction input. Selection
 * changes write straight into the shared GameInfo; difficulty and control changes also mark the
 * settings dirty so that Deactivate saves storage. Pressing any row moves forward to scenario
 * selection.
 */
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
using TelnoVel.Lotus.Zone;

namespace TelnoVel.Lotus.Scenes
{
    public class GameSettingsScene : MenuSceneBase
    {
        private GuiText _textHelp = null;
        /// <summary>
        /// Each list field stays null when its row is not built for this game type, which is why
        /// UpdateMenuHelp null-checks before reading HasFocus.
        /// </summary>
        private GuiList _listDifficulty = null;
        private GuiList _listControls = null;
        private GuiList _listPrivateGame = null;
        private GuiList _listMaxPlayers = null;
        /// <summary>
        /// Set only by difficulty and control changes, so private game and player count changes
        /// never trigger a save here.
        /// </summary>
        private bool _settingsDirty = false;

        public GameSettingsScene()
        {
            GameInfo info = GameMain.Instance.Info;

            // Title is the game type text, a spacer string and the settings header.
            SetMenuTitle(GetGameTypeText() + GameMain.Instance.Strings.Get("HeaderSpacer") + GameMain.Instance.Strings.Get("HeaderSettings"));
            SetMenuButton(220, 635, "Buttons/buttonA", GameMain.Instance.Strings.Get("ButtonSelect"));
            SetMenuButton(420, 635, "Buttons/buttonB", GameMain.Instance.Strings.Get("ButtonBack"));

            // Help text area
            _textHelp = new GuiText();
            _textHelp.SetPosition(730, 240);
            _textHelp.SetSize(320, 200);
            _textHelp.TextColor = Color.White;
            AddChild(_textHelp);

            // Game settings
            int menuItemY = 240;
            // Ensures only the first row created gets focus: a campaign focuses difficulty, while
            // a multiplayer skirmish skips difficulty and focuses controls.
            bool settingFocus = false;
            if (info.IsCampaign || (info.IsSkirmish && info.IsSinglePlayer))
            {
                // Game Difficulty
                _listDifficulty = SetSpinnerList(250, menuItemY, GameMain.Instance.Strings.Get("LabelDifficulty"));
                _listDifficulty.AddListItem(GameMain.Instance.Strings.Get("MenuItemEasy"), GameDifficulty.Easy);
                _listDifficulty.AddListItem(GameMain.Instance.Strings.Get("MenuItemNormal"), GameDifficulty.Normal);
                _listDifficulty.AddListItem(GameMain.Instance.Strings.Get("MenuItemHard"), GameDifficulty.Hard);
                _listDifficulty.OnSelectionChanged += new GuiListSelectionChangedEventHandler(listDifficulty_OnSelectionChanged);
                _listDifficulty.OnPressed += new GuiListPressedEventHandler(list_OnPressed);
                // Selects the stored value after items and handlers are in place; the handler only
                // marks the settings dirty when the value differs, so reselecting the current
                // value cannot cause a save.
                _listDifficulty.SetSelectedByTag(GameMain.Instance.Info.gameDifficulty);
                _listDifficulty.UpdateListItems();
                if (!settingFocus)
                {
                    SetChildFocus(_listDifficulty);
                    settingFocus = true;
                }

                // Move to next line for next item
                menuItemY += 50;
            }

            // Control Method
            _listControls = SetSpinnerList(250, menuItemY, GameMain.Instance.Strings.Get("LabelControls"));
            _listControls.AddListItem(GameMain.Instance.Strings.Get("MenuItemSimple"), GameControls.Simple);
            _listControls.AddListItem(GameMain.Instance.Strings.Get("MenuItemAdvanced"), GameControls.Advanced);
            _listControls.OnSelectionChanged += new GuiListSelectionChangedEventHandler(listControls_OnSelectionChanged);
            _listControls.OnPressed += new GuiListPressedEventHandler(list_OnPressed);
            // Shows the stored control method as the initial selection.
            _listControls.SetSelectedByTag(GameMain.Instance.Info.gameControls);
            _listControls.UpdateListItems();
            if (!settingFocus)
            {
                SetChildFocus(_listControls);
                settingFocus = true;
            }

            // Move to next line for next item
            menuItemY += 50;

            // Rows below shift down only when earlier optional rows were built, since menuItemY
            // grows by 50 per created row.
            if (info.IsMultiplayer && info.IsXboxLive)
            {
                // Private Game
                _listPrivateGame = SetSpinnerList(250, menuItemY, GameMain.Instance.Strings.Get("LabelPrivateGame"));
                _listPrivateGame.AddListItem(GameMain.Instance.Strings.Get("MenuItemNo"), false);
                _listPrivateGame.AddListItem(GameMain.Instance.Strings.Get("MenuItemYes"), true);
                _listPrivateGame.OnSelectionChanged += new GuiListSelectionChangedEventHandler(listPrivateGame_OnSelectionChanged);
                _listPrivateGame.OnPressed += new GuiListPressedEventHandler(list_OnPressed);
                _listPrivateGame.SetSelectedByTag(info.privateSession);
                _listPrivateGame.UpdateListItems();
                if (!settingFocus)
                {
                    SetChildFocus(_listPrivateGame);
                    settingFocus = true;
                }

                // Move to next line for next item
                menuItemY += 50;
            }

            if (info.IsMultiplayer && info.IsSkirmish)
            {
                // Maximum Players
                _listMaxPlayers = SetSpinnerList(250, menuItemY, GameMain.Instance.Strings.Get("LabelMaxPlayers"));
                // Items are tagged with int values 2 through 8, which the selection handler casts
                // straight into skirmishNumPlayers.
                for (int i = 2; i <= 8; ++i)
                    _listMaxPlayers.AddListItem(i.ToString(), i);
                _listMaxPlayers.OnSelectionChanged += new GuiListSelectionChangedEventHandler(listMaxPlayers_OnSelectionChanged);
                _listMaxPlayers.OnPressed += new GuiListPressedEventHandler(list_OnPressed);
                _listMaxPlayers.SetSelectedByTag(info.skirmishNumPlayers);
                _listMaxPlayers.UpdateListItems();
                if (!settingFocus)
                {
                    SetChildFocus(_listMaxPlayers);
                    settingFocus = true;
                }

                // Move to next line for next item
                menuItemY += 50;
            }

            // Fills the help text for whichever row took focus during construction.
            UpdateMenuHelp();
        }

        public override void Deactivate(NavigateDir navDir)
        {
            // Saves at most once per visit, and clears the flag so a later deactivation without
            // changes does not save again.
            if (_settingsDirty)
            {
                GameMain.Instance.Storage.Save();
                _settingsDirty = false;
            }

            base.Deactivate(navDir);
        }

        /// <summary>
        /// Checks rows in screen order and stops at the first focused one; if none has focus, the
        /// previous help text is left in place.
        /// </summary>
        private void UpdateMenuHelp()
        {
            StringTable str = GameMain.Instance.Strings;

            if (_listDifficulty != null && _listDifficulty.HasFocus)
            {
                _textHelp.Text = str.Get("LabelHelpDifficulty");
                return;
            }

            if (_listControls != null && _listControls.HasFocus)
            {
                _textHelp.Text = str.Get("LabelHelpControls");
                return;
            }

            if (_listPrivateGame != null && _listPrivateGame.HasFocus)
            {
                _textHelp.Text = str.Get("LabelHelpPrivateGame");
                return;
            }

            if (_listMaxPlayers != null && _listMaxPlayers.HasFocus)
            {
                _textHelp.Text = str.Get("LabelHelpMaxPlayers");
                return;
            }
        }

        protected override bool OnDirection(Direction dir)
        {
            // The base handler runs first so focus has already moved when the help text is chosen.
            bool retVal = base.OnDirection(dir);
            UpdateMenuHelp();
            return retVal;
        }

        private void listDifficulty_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
        {
            // Reads the list's current selection rather than the event arguments, and compares
            // first so an unchanged value does not mark the settings dirty.
            GameDifficulty dif = (GameDifficulty)_listDifficulty.SelectedListItem.Tag;
            if (GameMain.Instance.Info.gameDifficulty != dif)
            {
                GameMain.Instance.Info.gameDifficulty = dif;
                _settingsDirty = true;
            }
        }

        private void listControls_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
        {
            GameControls con = (GameControls)_listControls.SelectedListItem.Tag;
            if (GameMain.Instance.Info.gameControls != con)
            {
                GameMain.Instance.Info.gameControls = con;
                _settingsDirty = true;
            }
        }

        private void listPrivateGame_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
        {
            // Written without setting the dirty flag, so this choice is not saved to storage by
            // Deactivate.
            GameMain.Instance.Info.privateSession = (bool)_listPrivateGame.SelectedListItem.Tag;
        }

        private void listMaxPlayers_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
        {
            // The tag is the player count itself, from 2 to 8.
            GameMain.Instance.Info.skirmishNumPlayers = (int)_listMaxPlayers.SelectedListItem.Tag;
        }

        /// <summary>
        /// Every row shares this handler and ignores which item was pressed.
        /// </summary>
        void list_OnPressed(GuiListItem item, PlayerIndex idx)
        {
            _sceneMgr.NavigateForward(new GameSelectScenarioScene());
        }
    }
}
