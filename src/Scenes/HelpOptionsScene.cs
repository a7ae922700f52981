/*
 * Builds a help-and-options menu with three parts. A main list of four actions opens other scenes.
 * Three No/Yes spinners hold the vibrate, voice and music flags in GameMain.Instance.Info. A help
 * text follows whichever list has focus, or the main list's selection when none of the spinners
 * does. Spinner changes are written to Info at once and set _settingsDirty. Deactivate then calls
 * Storage.Save once, however many flags changed, and skips the save when nothing changed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TelnoVel.Lotus.Gui;

namespace TelnoVel.Lotus.Scenes
{
    public class HelpOptionsScene : MenuSceneBase
    {
        /// <summary>
        /// Used as the main list's item tags and cast back in UpdateMenuHelp and list_OnPressed;
        /// items are matched by tag, so the enum order need not match the display order.
        /// </summary>
        enum Actions
        {
            ShipLibrary, Controls, HowToPlay, Stats
        }

        GuiText _textHelp;
        GuiList _listMenu;

        GuiList _listVibrate;
        GuiList _listVoice;
        GuiList _listMusic;

        /// <summary>
        /// Set only when a spinner handler finds the chosen value differs from the stored flag;
        /// cleared after the save in Deactivate.
        /// </summary>
        Boolean _settingsDirty;

        public HelpOptionsScene()
        {
            SetMenuTitle(GameMain.Instance.Strings.Get("HeaderHelpOptions"));
            SetMenuButton(220, 635, "Buttons/buttonA", GameMain.Instance.Strings.Get("ButtonSelect"));
            SetMenuButton(420, 635, "Buttons/buttonB", GameMain.Instance.Strings.Get("ButtonBack"));


            _textHelp = new GuiText();
            _textHelp.SetPosition(675, 230);
            _textHelp.SetSize(350, 200);
            _textHelp.TextColor = Color.White;
            AddChild(_textHelp);


            // Main info list
            _listMenu = new GuiList();
            _listMenu.SetPosition(250, 230);
            _listMenu.SetSize(400, 190);

            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemControls"), Actions.Controls);
            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemHowToPlay"), Actions.HowToPlay);
            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemShipLibrary"), Actions.ShipLibrary);
            _listMenu.AddListItem(GameMain.Instance.Strings.Get("MenuItemStats"), Actions.Stats);

            _listMenu.UpdateListItems();
            // Index 0 is the first item added, Controls, so the screen opens with the
            // control-layout help rather than ShipLibrary's.
            _listMenu.Selected = 0;           
            _listMenu.OnPressed +=new GuiListPressedEventHandler(list_OnPressed);
            _listMenu.OnSelectionChanged +=new GuiListSelectionChangedEventHandler(list_OnSelectionChanged);
            // The main list takes the initial focus, so the UpdateMenuHelp call at the end of the
            // constructor falls through to the switch on the menu selection.
            AddChildWithFocus(_listMenu);

            // Settings
            _listVibrate = SetSpinnerList(250, 430, GameMain.Instance.Strings.Get("LabelVibrate"));
            // The tags are bools, false for No and true for Yes; the selection handlers cast Tag
            // back to bool.
            _listVibrate.AddListItem(GameMain.Instance.Strings.Get("MenuItemNo"), false);
            _listVibrate.AddListItem(GameMain.Instance.Strings.Get("MenuItemYes"), true);
            _listVibrate.OnSelectionChanged += new GuiListSelectionChangedEventHandler(listVibrate_OnSelectionChanged);
            // The handler is attached before the stored value is selected. If this selection
            // raises OnSelectionChanged, the handler finds the tag equal to Info.vibrate and
            // leaves _settingsDirty false.
            _listVibrate.SetSelectedByTag(GameMain.Instance.Info.vibrate);
            _listVibrate.UpdateListItems();

            _listVoice = SetSpinnerList(250, 480, GameMain.Instance.Strings.Get("LabelVoice"));
            _listVoice.AddListItem(GameMain.Instance.Strings.Get("MenuItemNo"), false);
            _listVoice.AddListItem(GameMain.Instance.Strings.Get("MenuItemYes"), true);
            _listVoice.OnSelectionChanged += new GuiListSelectionChangedEventHandler(listVoice_OnSelectionChanged);
            _listVoice.SetSelectedByTag(GameMain.Instance.Info.voice);
            _listVoice.UpdateListItems();

            _listMusic = SetSpinnerList(250, 530, GameMain.Instance.Strings.Get("LabelMusic"));
            _listMusic.AddListItem(GameMain.Instance.Strings.Get("MenuItemNo"), false);
            _listMusic.AddListItem(GameMain.Instance.Strings.Get("MenuItemYes"), true);
            _listMusic.OnSelectionChanged += new GuiListSelectionChangedEventHandler(listMusic_OnSelectionChanged);
            _listMusic.SetSelectedByTag(GameMain.Instance.Info.music);
            _listMusic.UpdateListItems();

            SetText(250, 585, GameMain.Instance.Strings.Get("VisitUs"));

            // Runs last because it reads the focus of all three spinners and _listMenu's selected
            // item, so every list must exist first.
            UpdateMenuHelp();
        }


        public override void Deactivate(NavigateDir navDir)
        {
            // The save runs before base.Deactivate, whatever the navigation direction.
            if (_settingsDirty)
            {
                GameMain.Instance.Storage.Save();
                _settingsDirty = false;
            }

            base.Deactivate(navDir);
        }


        /// <summary>
        /// Spinner focus is checked first, in the order vibrate, voice, music. Only when none has
        /// focus does the main list's selected tag pick the text, and a tag outside the enum clears
        /// the text.
        /// </summary>
        private void UpdateMenuHelp()
        {
            StringTable table = GameMain.Instance.Strings;

            if (_listVibrate.HasFocus)
            {
                _textHelp.Text = table.Get("LabelHelpVibrate");
            }
            else if (_listVoice.HasFocus)
            {
                _textHelp.Text = table.Get("LabelHelpVoice");
            }
            else if (_listMusic.HasFocus)
            {
                _textHelp.Text = table.Get("LabelHelpMusic");
            }
            else
            {
                // This cast expects a selected item whose Tag is an Actions value, which the
                // constructor sets up with Selected = 0.
                switch ((Actions)_listMenu.SelectedListItem.Tag)
                {
                    case Actions.ShipLibrary:
                        _textHelp.Text = table.Get("LabelHelpShipLibrary");
                        break;
                    case Actions.Controls:
                        _textHelp.Text = table.Get("LabelHelpControlLayout");
                        break;
                    case Actions.HowToPlay:
                        _textHelp.Text = table.Get("LabelHelpHowToPlay");
                        break;
                    case Actions.Stats:
                        _textHelp.Text = table.Get("LabelHelpStats");
                        break;
                    default:
                        _textHelp.Text = string.Empty;
                        break;
                }
            }
        }


        /// <summary>
        /// Help is refreshed after every direction press, whatever the base did, so it also follows
        /// focus moving between lists and not only selection changes in _listMenu. The base's
        /// return value is passed through unchanged.
        /// </summary>
        protected override bool OnDirection(Direction dir)
        {
            bool retVal = base.OnDirection(dir);

            UpdateMenuHelp();

            return retVal;
        }


        void listVibrate_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
        {
            // The value is read from the list rather than from newSelItem. It is compared with the
            // stored flag so that reselecting the same value does not mark the settings dirty.
            bool newVibrate = (bool)_listVibrate.SelectedListItem.Tag;
            if (GameMain.Instance.Info.vibrate != newVibrate)
            {
                GameMain.Instance.Info.vibrate = newVibrate;
                _settingsDirty = true;
            }
        }

        void listVoice_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
        {
            bool newVoice = (bool)_listVoice.SelectedListItem.Tag;
            if (GameMain.Instance.Info.voice != newVoice)
            {
                GameMain.Instance.Info.voice = newVoice;
                _settingsDirty = true;
            }
        }

        void listMusic_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
        {
            bool newMusic = (bool)_listMusic.SelectedListItem.Tag;
            if (GameMain.Instance.Info.music != newMusic)
            {
                GameMain.Instance.Info.music = newMusic;
                // SetMenuMusic runs after Info.music already holds the new value.
                SetMenuMusic();
                _settingsDirty = true;
            }
        }

        void list_OnPressed(GuiListItem item, PlayerIndex idx)
        {
            // Each press pushes a newly built scene. A tag that no case matches does nothing.
            switch ((Actions)item.Tag)
            {
                case Actions.ShipLibrary:
                    _sceneMgr.NavigateForward(new ShipLibraryScene());
                    break;
                case Actions.Controls:
                    _sceneMgr.NavigateForward(new ControlsScene());
                    break;
                case Actions.HowToPlay:
                    _sceneMgr.NavigateForward(new HowToPlayScene());
                    break;
                case Actions.Stats:
                    _sceneMgr.NavigateForward(new StatsScene());
                    break;
            }
        }

        void list_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
        {
            UpdateMenuHelp();
        }
    }
}
