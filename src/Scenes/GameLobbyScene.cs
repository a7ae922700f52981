/*
 * Runs the multiplayer lobby screen. The constructor lays out the title, the button prompts, a
 * scenario label and two player columns, and Activate copies the session's properties into the
 * shared GameInfo. Each frame OnUpdate acts on the network state: it moves forward to gameplay,
 * refreshes the lobby, or leaves once the session is gone. In the lobby state, UpdateList sizes
 * and fills both columns from the session's gamers and open slots, and UpdateScenario picks up
 * mission changes made by the host. Button and key handlers toggle readiness, open the host's
 * mission picker or request a team switch, and the host starts the match once everyone is ready.
 */
using System;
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
    public class GameLobbyScene : MenuSceneBase
    {
        private GuiText _textScenario;
        /// <summary>
        /// These are two display columns, not one per team. UpdateList assigns team i to column i %
        /// 2, so with more than two teams several teams share a column.
        /// </summary>
        private GuiList[] _listPlayers = new GuiList[2];

        public GameLobbyScene()
            : base()
        {
            StringTable strings = GameMain.Instance.Strings;
            NetworkManager network = GameMain.Instance.Network;

            // header
            SetMenuTitle(GetGameTypeText() + strings.Get("HeaderSpacer") + strings.Get("HeaderGameLobby"));

            // buttons
            SetMenuButton(220, 635, "Buttons/buttonA", strings.Get("ButtonReadyToStart"));
            SetMenuButton(450, 635, "Buttons/buttonB", strings.Get("ButtonLeaveGame"));

            // ShowSelectScenario checks IsHost again, so pressing X on a client does nothing even
            // though the prompt is simply not shown there.
            if (network.IsHost)
            {
                // host only
                SetMenuButton(650, 635, "Buttons/buttonX", strings.Get("ButtonSelectMission"));
            }

            if (network.SessionMaxTeams > 1)
            {
                // if there are more than 1 team
                SetMenuButton(850, 635, "Buttons/buttonY", strings.Get("ButtonSwitchTeams"));
            }

            // scenario text
            _textScenario = new GuiText();
            _textScenario.SetPosition(250, 250);
            _textScenario.SetSize(400, 50);
            _textScenario.TextFont = "Miramo16BI";
            AddChild(_textScenario);

            // create team 1 list
            _listPlayers[0] = new GuiList();
            _listPlayers[0].SetPosition(230, 300);
            _listPlayers[0].SetSize(420, 300);
            _listPlayers[0].ListItemWidth = 420;
            _listPlayers[0].ListItemHeight = 70;
            _listPlayers[0].ListItemSpacing = 5;
            AddChild(_listPlayers[0]);

            // create team2 list
            _listPlayers[1] = new GuiList();
            _listPlayers[1].SetPosition(655, 300);
            _listPlayers[1].SetSize(420, 300);
            _listPlayers[1].ListItemWidth = 420;
            _listPlayers[1].ListItemHeight = 70;
            _listPlayers[1].ListItemSpacing = 5;
            AddChild(_listPlayers[1]);
        }

        /// <summary>
        /// Going back is allowed only in the lobby state. In other states the scene stays put until
        /// OnUpdate moves it on.
        /// </summary>
        public override bool AllowNavigateBack()
        {
            return (GameMain.Instance.Network.State == NetworkState.GameLobby);
        }

        public override void Activate(NavigateDir navDir)
        {
            NetworkManager network = GameMain.Instance.Network;
            GameInfo info = GameMain.Instance.Info;

            // These property indices must agree with UpdateScenario, which also reads the scenario
            // from index 3 each frame to detect changes.
            info.gameType = (GameType)network.Session.SessionProperties[NumProp.GameType].Value;
            info.gameDifficulty = (GameDifficulty)network.Session.SessionProperties[NumProp.GameDifficulty].Value;
            info.GameScenario = network.Session.SessionProperties[NumProp.GameScenario].Value;
            info.gameControls = (GameControls)network.Session.SessionProperties[NumProp.GameControls].Value;

            _textScenario.Text = info.GetScenarioName(info.GameScenario);
            // For skirmish games, the player count follows the session's gamer capacity rather
            // than any local setting.
            if (info.IsSkirmish)
                info.skirmishNumPlayers = network.Session.MaxGamers;

            GameMain.Instance.SetPresence((GamerPresenceMode)43);

            base.Activate(navDir);
        }

        /// <summary>
        /// OnUpdate also calls this when the network state drops to Idle, so the session is always
        /// left before the scene is popped.
        /// </summary>
        public override void NavigateBack()
        {
            GameMain.Instance.Network.LeaveGame();
            base.NavigateBack();
        }

        /// <summary>
        /// Builds a row's text in this order: indent label, gamertag, at most one voice label, then
        /// the ready or not-ready label. Voice labels take priority as talking, then muted, then
        /// has-voice, so a talking gamer never shows the mute label.
        /// </summary>
        private string GetPlayerString(NetworkGamer gamer)
        {
            StringTable strings = GameMain.Instance.Strings;

            string s = strings.Get("LabelLobbyIndent") + gamer.Gamertag;

            if (gamer.IsTalking)
            {
                // talking icon
                DateTime now = DateTime.Now;
                // The talking label cycles through three frames by the millisecond of the current
                // second: 0–333 gives frame 1, 334–666 frame 2, and the rest frame 3. Because rows
                // are rewritten every lobby frame, this animates once per second.
                if (now.Millisecond <= 333)
                    s += strings.Get("LabelLobbyVoiceTalking1");
                else if (DateTime.Now.Millisecond <= 666)
                    s += strings.Get("LabelLobbyVoiceTalking2");
                else
                    s += strings.Get("LabelLobbyVoiceTalking3");
            }
            else if (gamer.IsMutedByLocalUser)
                // muted icon
                s += strings.Get("LabelLobbyVoiceMute");
            else if (gamer.HasVoice)
                // has voice connected icon
                s += strings.Get("LabelLobbyVoice");

            if (gamer.IsReady)
                // ready text
                s += strings.Get("LabelLobbyReady");
            else
                // not ready text
                s += strings.Get("LabelLobbyNotReady");
            return s;
        }

        /// <summary>
        /// Runs every lobby frame. It works out how many rows each column needs (gamers plus open
        /// slots), rebuilds a column only when that count changes, and then rewrites every row's
        /// text, tag and opacity in team order.
        /// </summary>
        private void UpdateList()
        {
            NetworkManager network = GameMain.Instance.Network;
            StringTable strings = GameMain.Instance.Strings;

            if (!network.IsInSession)
            {
                // clean up lists
                _listPlayers[0].Children.Clear();
                _listPlayers[1].Children.Clear();
                return;
            }

            // Starts from the session's total capacity and subtracts one per gamer present,
            // leaving the number of open slots to show.
            int maxFreeSlots = network.SessionMaxPlayers;

            // count how many are on each team and get max blank slots
            int[] teamPlayers = new int[network.SessionMaxTeams];
            foreach (NetworkGamer gamer in network.Session.AllGamers)
            {
                // Each gamer's Tag must hold a NetworkGamerInfo whose team lies in
                // 0..SessionMaxTeams-1, or the cast or the array index throws.
                int team = (gamer.Tag as NetworkGamerInfo).team;
                teamPlayers[team]++;
                maxFreeSlots--;
            }

            // fill in blank slots evenly
            for (int i = 0; i < network.SessionMaxTeams; i++)
            {
                // Open slots are handed out team by team, topping each team up to the per-team
                // maximum before moving on, so lower-numbered teams fill first. Example: capacity
                // 8, 4 per team, teams holding 3 and 1 gamers gives 4 free slots; team 0 takes 1
                // to reach 4, and team 1 takes 3 to reach 4.
                while (maxFreeSlots > 0 && teamPlayers[i] < network.SessionMaxPlayersPerTeam)
                {
                    teamPlayers[i]++;
                    maxFreeSlots--;
                }
            }

            // count how many on each list
            int[] listPlayers = new int[2];
            // Folds team row counts into the two columns by parity: even teams go left and odd
            // teams go right.
            for (int i = 0; i < network.SessionMaxTeams; i++)
                listPlayers[i % 2] += teamPlayers[i];

            // items in queues don't match?
            for (int i = 0; i < 2; i++)
            {
                // Rebuilding only on a count change keeps the same row objects, with their picture
                // and team-colour children, across frames. Otherwise rows are just rewritten in
                // place below.
                if (listPlayers[i] != _listPlayers[i].Children.Count)
                {
                    // rebuild queue
                    _listPlayers[i].Children.Clear();
                    for (int j = 0; j < listPlayers[i]; j++)
                    {
                        GuiListItem item = _listPlayers[i].AddListItem(String.Empty, null);
                        item.AddChild(new GameLobbyGamerPic());
                        item.AddChild(new GameLobbyTeamColor());
                    }
                    _listPlayers[i].UpdateListItems();
                }
            }

            // update queues
            listPlayers = new int[2];
            for (int i = 0; i < network.SessionMaxTeams; i++)
            {
                // which list to update
                int idx = i % 2;

                foreach (NetworkGamer gamer in network.Session.AllGamers)
                {
                    // Gamers are placed in session order within their team. Each one uses up one
                    // of the team's counted rows, so whatever count remains is the number of blank
                    // rows.
                    if (i == (gamer.Tag as NetworkGamerInfo).team)
                    {
                        // gamer on this team - update list item
                        GuiListItem item = _listPlayers[idx].GetListItem(listPlayers[idx]++);
                        item.Text = GetPlayerString(gamer);
                        // Blank rows below set Tag to null, so a reused row never keeps a gamer
                        // who has left.
                        item.Tag = gamer;
                        item.Opacity = 1.0f;
                        teamPlayers[i]--;
                    }
                }

                // The remaining rows for this team are open slots, drawn at half opacity with the
                // empty label.
                while (teamPlayers[i] > 0)
                {
                    // gamer slot still open - fill in blank slot
                    GuiListItem item = _listPlayers[idx].GetListItem(listPlayers[idx]++);
                    item.Text = strings.Get("LabelLobbyEmpty");
                    item.Tag = null;
                    item.Opacity = 0.5f;
                    teamPlayers[i]--;
                }
            }
        }

        /// <summary>
        /// Compares session property 3 with the local copy and acts only when it differs. It then
        /// updates GameInfo and the label, and on the host also the team count.
        /// </summary>
        private void UpdateScenario()
        {
            NetworkManager network = GameMain.Instance.Network;
            GameInfo info = GameMain.Instance.Info;

            if (info.GameScenario != (network.Session.SessionProperties[NumProp.GameScenario].Value))
            {
                info.GameScenario = network.Session.SessionProperties[NumProp.GameScenario].Value;

                // Resizing the team count changes SessionMaxTeams, which UpdateList reads on the
                // next frame to redistribute rows and open slots.
                if (network.IsHost)
                {
                    // resize teams
                    network.SessionMaxTeams = info.GameScenarioNumTeams;
                }

                _textScenario.Text = info.GetScenarioName(info.GameScenario);
            }
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            NetworkManager network = GameMain.Instance.Network;

            switch (network.State)
            {
                // Once the network reports gameplay, every machine still in the lobby moves
                // forward to the game scene.
                case NetworkState.GamePlay:
                    _sceneMgr.NavigateForward(new GamePlayScene());
                    break;

                case NetworkState.GameLobby:
                    // update ready icons
                    UpdateList();

                    // update scenario
                    UpdateScenario();

                    // Only the host starts the match, and only when at least two gamers are all
                    // ready, so a lone ready host keeps waiting.
                    if (network.Session.IsHost && network.Session.IsEveryoneReady && network.Session.AllGamers.Count >= 2)
                    {
                        // start game
                        network.StartGame();
                    }
                    break;

                // If the session has ended or been lost, NavigateBack leaves the game and returns
                // to the previous scene.
                case NetworkState.Idle:
                    // kick user back to main menu
                    NavigateBack();
                    break;
            }

            base.OnUpdate(gameTime);
        }

        /// <summary>
        /// Toggles rather than sets the flag, so pressing A or Enter a second time withdraws
        /// readiness.
        /// </summary>
        private void ReadyToStart()
        {
            try
            {
                NetworkManager network = GameMain.Instance.Network;
                network.LocalGamer.IsReady = !network.LocalGamer.IsReady;
            }
            catch (Exception)
            {
                // prevents starting game simultaneously
            }
        }

        /// <summary>
        /// Opens the mission picker as a focused child panel over the lobby.
        /// </summary>
        private void ShowSelectScenario()
        {
            // host only
            if (GameMain.Instance.Network.IsHost)
            {
                GameLobbyScenarioSelect scenarioSelect = new GameLobbyScenarioSelect();
                scenarioSelect.SetPosition(450, 115);
                scenarioSelect.SetSize(460, 490);
                AddChildWithFocus(scenarioSelect);
            }
        }

        /// <summary>
        /// A readies, X opens the mission picker and Y requests a team switch. Any other button
        /// falls through to the base menu handling.
        /// </summary>
        protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
        {
            switch (btn)
            {
                case Buttons.A:
                    ReadyToStart();
                    return true;

                case Buttons.X:
                    ShowSelectScenario();
                    return true;

                case Buttons.Y:
                    GameMain.Instance.Network.RequestSwitchTeam();
                    return true;
            }

            return base.OnButtonUp(btn, idx);
        }

        /// <summary>
        /// The keyboard mirrors the pad: Enter acts as A, and X and Y behave as their pad buttons.
        /// </summary>
        protected override bool OnKeyUp(Keys key)
        {
            switch (key)
            {
                case Keys.Enter:
                    ReadyToStart();
                    return true;

                case Keys.X:
                    ShowSelectScenario();
                    return true;

                case Keys.Y:
                    GameMain.Instance.Network.RequestSwitchTeam();
                    return true;
            }

            return base.OnKeyUp(key);
        }
    }
}
