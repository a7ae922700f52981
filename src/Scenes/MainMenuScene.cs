/*
 * Shows the main menu: a list of actions, a help panel whose text follows the selected entry, and
 * an X button for choosing a storage device. UpdateMenuItems rebuilds the list from scratch when
 * the scene is built or activated, and when it is told that trial mode or the storage device
 * changed; each rebuild moves selection back to the first entry. Pressing an entry writes the game
 * type and scenario 0 into the shared game info, locks input to the pressing player and navigates
 * forward. In trial mode the cooperative and multiplayer entries, and the exit entry, go to a sell
 * scene instead.
 */
using System;
using TelnoVel.Lotus.Gui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace TelnoVel.Lotus.Scenes
{
    public class MainMenuScene : LotusDeviceScene
    {
        /// <summary>
        /// Each list item carries one of these as its Tag, and both list handlers cast the Tag
        /// back, so the menu acts on the action and not on the item's position.
        /// </summary>
        private enum Actions
        {
            SinglePlayerCampaign,
            CooperativeCampaign,
            SinglePlayerSkirmish,
            MultiplayerSkirmish,
            HelpAndOptions,
            UnlockFullGame,
            ExitGame,
        }

        GuiText _textHelp;
        GuiList _listMenu;
        /// <summary>
        /// Kept so UpdateMenuItems can show or hide it and the input handlers can check whether X
        /// should do anything.
        /// </summary>
        GuiObject _selectStorageDeviceBtn;

        public MainMenuScene()
            : base()
        {
            SetMenuTitle(GameMain.Instance.Strings.Get("HeaderMainMenu"));
            SetMenuButton(220, 635, "Buttons/buttonA", GameMain.Instance.Strings.Get("ButtonSelect"));
            SetText(950, 645, GameMain.Instance.Strings.Get("Version"));

            _selectStorageDeviceBtn = SetMenuButton(420, 635, "Buttons/buttonX", GameMain.Instance.Strings.Get("ButtonSelectStorageDevice"));

            _textHelp = new GuiText();
            _textHelp.SetPosition(675, 240);
            _textHelp.SetSize(350, 200);
            _textHelp.TextColor = Color.White;
            AddChild(_textHelp);

            _listMenu = new GuiList();
            _listMenu.SetPosition(250, 240);
            _listMenu.SetSize(400, 400);            
            // Called before the handlers are attached, so the first help text comes from the
            // direct UpdateMenuHelp call inside it rather than from the selection event.
            UpdateMenuItems();
            _listMenu.OnPressed += new GuiListPressedEventHandler(list_OnPressed);
            _listMenu.OnSelectionChanged += new GuiListSelectionChangedEventHandler(list_OnSelectionChanged);
            AddChildWithFocus(_listMenu);
        }

        /// <summary>
        /// The order of the AddListItem calls is the on-screen order. Index 0 is always the
        /// single-player campaign, which is why selection 0 is paired with that action's help text
        /// below.
        /// </summary>
        private void UpdateMenuItems()
        {
            _listMenu.RemoveAllChildren();
            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemSinglePlayerCampaign"), Actions.SinglePlayerCampaign);
            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemCooperativeCampaign"), Actions.CooperativeCampaign);
            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemSinglePlayerSkirmish"), Actions.SinglePlayerSkirmish);
            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemMultiplayerSkirmish"), Actions.MultiplayerSkirmish);
            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemHelpOptions"), Actions.HelpAndOptions);
            // The unlock entry exists only in trial mode, so the list has seven entries in trial
            // mode and six otherwise, and the exit entry's index shifts; the handlers rely on Tag,
            // not index.
            if (Guide.IsTrialMode) _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemUnlockFullGame"), Actions.UnlockFullGame);
            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemExitGame"), Actions.ExitGame);
            _listMenu.UpdateListItems();

            // Selection is reset on every rebuild, so a trial-mode or storage change while the
            // menu is open puts the cursor back on the top entry.
            _listMenu.Selected = 0;
            UpdateMenuHelp(Actions.SinglePlayerCampaign);

            var sm = GameMain.Instance.Storage;
            // Shown only while storage is allowed but no valid device is chosen; once a device is
            // selected, OnStorageDeviceChanged rebuilds the menu and this hides it.
            _selectStorageDeviceBtn.IsShown = (sm.IsStorageAllowed && !sm.IsStorageDeviceValid);
        }

        public override void OnTrialModeChanged(bool trialMode)
        {
            UpdateMenuItems();
        }

        public override void OnStorageDeviceChanged()
        {
            UpdateMenuItems();
        }

        public override void OnStorageLoaded()
        {
            SetMenuMusic();
        }

        /// <summary>
        /// Runs each time the menu becomes active, including on return from a later scene, so the
        /// player lock set by list_OnPressed is reset here before the menu is rebuilt and base
        /// activation proceeds.
        /// </summary>
        public override void Activate(NavigateDir navDir)
        {
            GameMain.Instance.ResetLockedToActivePlayer();
            GameMain.Instance.SetPresence(GamerPresenceMode.AtMenu);
            GameMain.Instance.ReleaseSignIn();

            UpdateMenuItems();
            base.Activate(navDir);
        }

        /// <summary>
        /// Any value without a case falls to the default and blanks the help panel.
        /// </summary>
        private void UpdateMenuHelp(Actions action)
        {
            StringTable strings = GameMain.Instance.Strings;

            switch (action)
            {
                case Actions.SinglePlayerCampaign: _textHelp.Text = strings.Get("LabelHelpSinglePlayerCampaign"); break;
                case Actions.CooperativeCampaign: _textHelp.Text = strings.Get("LabelHelpCooperativeCampaign"); break;
                case Actions.SinglePlayerSkirmish: _textHelp.Text = strings.Get("LabelHelpSinglePlayerSkirmish"); break;
                case Actions.MultiplayerSkirmish: _textHelp.Text = strings.Get("LabelHelpMultiplayerSkirmish"); break;
                case Actions.HelpAndOptions: _textHelp.Text = strings.Get("LabelHelpHelpAndOptions"); break;
                case Actions.UnlockFullGame: _textHelp.Text = strings.Get("LabelHelpUnlockFullGame"); break;
                case Actions.ExitGame: _textHelp.Text = strings.Get("LabelHelpExitGame"); break;
                default: _textHelp.Text = string.Empty; break;
            }
        }
 
        /// <summary>
        /// Assumes every item's Tag is an Actions value, which holds because UpdateMenuItems adds
        /// every item with one.
        /// </summary>
        void list_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
        {
            UpdateMenuHelp((Actions)newSelItem.Tag);
        }

        /// <summary>
        /// idx is the controller that pressed the entry; the game paths and options lock it with
        /// SetLockedToActivePlayer before moving on, and Activate resets that lock when the menu
        /// returns.
        /// </summary>
        void list_OnPressed(GuiListItem item, PlayerIndex idx)
        {
            switch ((Actions)item.Tag)
            {
                case Actions.SinglePlayerCampaign:
                    GameMain.Instance.SetLockedToActivePlayer(idx);
                    GameMain.Instance.Info.gameType = GameType.SinglePlayerCampaign;
                    GameMain.Instance.Info.GameScenario = 0;
                    _sceneMgr.NavigateForward(new GameSettingsScene());
                    break;

                case Actions.CooperativeCampaign:
                    // In trial mode this entry only opens the sell scene; no player is locked and
                    // the game info is left as it was.
                    if (Guide.IsTrialMode)
                    {
                        _sceneMgr.NavigateForward(new GameSellScene(false));
                    }
                    else
                    {
                        GameMain.Instance.SetLockedToActivePlayer(idx);
                        GameMain.Instance.Info.gameType = GameType.CooperativeCampaign;
                        GameMain.Instance.Info.GameScenario = 0;
                        _sceneMgr.NavigateForward(new GameNetworkScene());
                    }
                    break;

                case Actions.SinglePlayerSkirmish:
                    GameMain.Instance.SetLockedToActivePlayer(idx);
                    GameMain.Instance.Info.gameType = GameType.SinglePlayerSkirmish;
                    GameMain.Instance.Info.GameScenario = 0;
                    _sceneMgr.NavigateForward(new GameSettingsScene());
                    break;


                case Actions.MultiplayerSkirmish:
                    if (Guide.IsTrialMode)
                    {
                        _sceneMgr.NavigateForward(new GameSellScene(false));
                    }
                    else
                    {
                        GameMain.Instance.SetLockedToActivePlayer(idx);
                        GameMain.Instance.Info.gameType = GameType.MultiplayerSkirmish;
                        GameMain.Instance.Info.GameScenario = 0;
                        _sceneMgr.NavigateForward(new GameNetworkScene());
                    }
                    break;

                case Actions.HelpAndOptions:
                    GameMain.Instance.SetLockedToActivePlayer(idx);
                    _sceneMgr.NavigateForward(new HelpOptionsScene());
                    break;

                case Actions.UnlockFullGame:
                    // The marketplace is opened only for a signed-in idx; otherwise the sign-in
                    // guide opens with one pane restricted to online profiles.
                    if (GameMain.Instance.IsSignedIn(idx, true))
                        Guide.ShowMarketplace(idx);
                    else
                        Guide.ShowSignIn(1, true);
                    break;

                case Actions.ExitGame:
                    // Quitting from trial mode passes through the sell scene, with GameSellScene
                    // given true here and false for the locked modes.
                    if (Guide.IsTrialMode)
                    {
                        _sceneMgr.NavigateForward(new GameSellScene(true));
                    }
                    else
                    {
                        _sceneMgr.NavigateForward(new ExitScene(), false, SceneManager.TransType.FastFade);
                    }
                    break;
            }
        }

        /// <summary>
        /// X is consumed only while the storage button is visible; otherwise it falls through to
        /// the base handler.
        /// </summary>
        protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
        {
            if ((btn == Buttons.X) && _selectStorageDeviceBtn.IsShown)
            {
                GameMain.Instance.Storage.SelectStorageDevice();
                return true;
            }

            return base.OnButtonUp(btn, idx);
        }

        /// <summary>
        /// Escape goes straight to ExitScene even in trial mode, skipping the sell scene that the
        /// Exit entry uses.
        /// </summary>
        protected override bool OnKeyUp(Keys key)
        {
            if (key == Keys.Escape)
            {
                _sceneMgr.NavigateForward(new ExitScene(), false, SceneManager.TransType.FastFade);
                return true;
            }
            else if ((key == Keys.X) && _selectStorageDeviceBtn.IsShown)
            {
                GameMain.Instance.Storage.SelectStorageDevice();
                return true;
            }

            return base.OnKeyUp(key);
        }
    }
}
