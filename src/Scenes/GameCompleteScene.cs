/*
 * Builds the end-of-mission results screen from the zone client's player stats: the debrief text,
 * the elapsed time, a two-entry option list and a column of combat statistics. The constructor
 * only reads stats and lays out controls. On forward navigation, Activate advances the scenario on
 * success, lets a host end the network game and publish the scenario number, and queues a spoken
 * debrief when one exists. The first option then either sends trial players to the sell screen or
 * tears down the client and server and navigates back. Back inputs are swallowed, so the list is
 * the only way to leave.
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
using TelnoVel.Lotus.Zone;

namespace TelnoVel.Lotus.Scenes
{
    public class GameCompleteScene : GameSceneBase
    {
        /// <summary>
        /// Handle to the queued debrief voice; it stays null when the string table has no voice for
        /// the result text, and Deactivate passes it to CancelVoice either way.
        /// </summary>
        private VoiceManager.Voice _voice = null;

        public GameCompleteScene()
        {
            GameInfo info = GameMain.Instance.Info;
            StringTable str = GameMain.Instance.Strings;
            ZoneClient client = GameMain.Instance.Client;

            // The stat is read as seconds, e.g. 125.37 gives Minutes 2, Seconds 5, Milliseconds
            // 370.
            TimeSpan time = TimeSpan.FromSeconds(client.PlayerStats.scenarioTimeToComplete);
            // Decides only the campaign menu label here; Activate checks the same result again to
            // advance the scenario.
            bool success = (client.PlayerStats.scenarioResult == ZonePlayerStats.ScenarioResult.Success);

            SetMenuTitle(230, 160, str.Get("HeaderMissionResults"));
            SetMenuButton(220, 535, "Buttons/buttonA", str.Get("ButtonSelect"));

            // This is the same debrief shown on the previous Mission Results page
            GuiText labelDebrief = new GuiText();
            labelDebrief.SetPosition(250, 210);
            labelDebrief.SetSize(780, 70);
            labelDebrief.TextColor = Color.White;
            labelDebrief.Text = str.Get(client.PlayerStats.scenarioResultText);
            AddChild(labelDebrief);

            GuiText labelTime = new GuiText();
            labelTime.SetPosition(250, 280);
            labelTime.SetSize(400, 50);
            labelTime.TextColor = Color.White;
            // Milliseconds / 100 yields tenths, so 125.37 s formats with 2, 5, 3; TimeSpan.Minutes
            // excludes whole hours, so a 61-minute run shows 1 minute.
            labelTime.Text = string.Format(str.Get("LabelMissionTime"), time.Minutes, time.Seconds, time.Milliseconds / 100);
            AddChild(labelTime);

            GuiList listOptions = new GuiList();
            listOptions.SetPosition(250, 330);
            listOptions.SetSize(400, 200);
            if (info.IsCampaign)
            {
                // Both labels map to Continue; the handler does not tell them apart because
                // Activate has already advanced the scenario on success.
                listOptions.AddListItem(str.Get((success ? "MenuItemNextMission" : "MenuItemReplayMission")), Actions.Continue);
            }
            else
            {
                // Single player replays and multiplayer returns to the lobby, again through the
                // same Continue action.
                listOptions.AddListItem(str.Get((info.IsSinglePlayer ? "MenuItemReplayMission" : "MenuItemReturnToLobby")), Actions.Continue);
            }
            listOptions.AddListItem(str.Get("MenuItemExitGame"), Actions.ExitGame);
            listOptions.UpdateListItems();
            // Selection starts on the Continue entry.
            listOptions.Selected = 0;
            listOptions.OnPressed += new GuiListPressedEventHandler(list_OnPressed);
            AddChildWithFocus(listOptions);

            SetText(680, 280, string.Format(str.Get("LabelStatEnemyShipsDestroyed"), client.PlayerStats.enemyShipsTotalDestroyed, client.PlayerStats.enemyShipsTotalAssists));
            SetText(680, 310, string.Format(str.Get("LabelStatHardpointsDestroyed"), client.PlayerStats.enemyHardpointsDestroyed));
            SetText(680, 340, string.Format(str.Get("LabelStatLaserEffectiveness"), client.PlayerStats.laserEffectivenessPercent));

            // Missile hit and timing rows appear only when at least one missile was launched;
            // otherwise a single notice takes the 370 row and the 410 row stays empty.
            if (client.PlayerStats.missilesLaunched > 0)
            {
                SetText(680, 370, string.Format(str.Get("LabelStatMissileHits"), client.PlayerStats.missilesHit,
                    client.PlayerStats.missilesLaunched, client.PlayerStats.missilesHitPercent));
                SetText(680, 410, string.Format(str.Get("LabelStatMissileAvgTimeToHit"), client.PlayerStats.missilesAvgTimeToHit));
            }
            else
            {
                SetText(680, 370, str.Get("LabelStatNoMissiles"));
            }

            SetText(680, 440, string.Format(str.Get("LabelStatSurvivingFriendlyShips"), client.PlayerStats.survivingFriendlyShips,
                client.PlayerStats.possibleSurvivingFriendlyShips, client.PlayerStats.survivingFriendlyShipsPercent));
            SetText(680, 470, string.Format(str.Get("LabelStatShieldEffectiveness" ), client.PlayerStats.shieldEffectiveness));

            // The decoy row is shown only alongside the avoided-missiles row; with no incoming
            // missiles a single notice takes the 500 row.
            if (client.PlayerStats.incomingMissilesLaunched > 0)
            {
                SetText(680, 500, string.Format(str.Get("LabelStatMissilesAvoided"), client.PlayerStats.incomingMissilesAvoided,
                    client.PlayerStats.incomingMissilesLaunched, client.PlayerStats.incomingMissilesAvoidedPercent));
                SetText(680, 530, string.Format(str.Get("LabelStatSuccessfulDecoys"), client.PlayerStats.decoysSuccessful,
                    client.PlayerStats.decoysLaunched, client.PlayerStats.decoysSuccessfulPercent));
            }
            else
            {
                SetText(680, 500, str.Get("LabelStatNoIncomingMissiles"));
            }
        }

        /// <summary>
        /// Values stored as list item tags and cast back in list_OnPressed.
        /// </summary>
        enum Actions
        {
            Continue,
            ExitGame
        }

        void list_OnPressed(GuiListItem item, PlayerIndex idx)
        {
            GameInfo info = GameMain.Instance.Info;

            switch ((Actions)item.Tag)
            {
                case Actions.Continue:
                    // GameScenario here already reflects any NextScenario call made in Activate,
                    // so a successful finish can push a trial player past GameTrialMaxScenario.
                    if (Guide.IsTrialMode && info.GameScenario > info.GameTrialMaxScenario)
                    {
                        // No more trial scenarios
                        _sceneMgr.NavigateForward(new GameSellScene(false));
                        return;
                    }

                    // Single player keeps the client object but resets it and restarts the local
                    // server before going back.
                    if (info.IsSinglePlayer)
                    {
                        // Restart single player game
                        GameMain.Instance.Client.Reset();
                        GameMain.Instance.StopServer();
                        GameMain.Instance.StartServer();
                    }
                    else
                    {
                        // Must leave in Campaign and Skirmish modes
                        GameMain.Instance.Client = null;
                        GameMain.Instance.StopServer();
                    }
                    NavigateBack();
                    break;

                case Actions.ExitGame:
                    ExitGame();
                    break;
            }
        }

        public override void Activate(NavigateDir navDir)
        {
            // Limited to forward navigation, so returning to this scene from a later one does not
            // advance the scenario or end the game a second time.
            if (navDir == NavigateDir.Forward)
            {
                ZoneClient client = GameMain.Instance.Client;
                NetworkManager net = GameMain.Instance.Network;
                GameInfo info = GameMain.Instance.Info;

                if (client.PlayerStats.scenarioResult == ZonePlayerStats.ScenarioResult.Success)
                {
                    GameMain.Instance.Assets.PlayMusic("song4", true);
                    // Runs before the host writes the session property, so the published scenario
                    // number is the advanced one on success.
                    info.NextScenario();
                }

                // Only the host ends the network game and writes the scenario number into the
                // session properties.
                if (net.IsHost)
                {
                    net.EndGame();
                    net.Session.SessionProperties[NumProp.GameScenario] = info.GameScenario;
                }

                // See if we get a voice to say this
                string voiceName = client.PlayerStats.scenarioResultText;
                // The debrief string key doubles as the voice name.
                if (GameMain.Instance.Strings.HasVoice(voiceName))
                {
                    _voice = GameMain.Instance.Voice.QueueVoice(voiceName);
                }
            }

            base.Activate(navDir);
        }

        public override void Deactivate(NavigateDir navDir)
        {
            // Called whether or not a voice was queued, so a debrief still playing is stopped when
            // the scene is left.
            GameMain.Instance.Voice.CancelVoice(_voice);

            base.Deactivate(navDir);
        }

        protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
        {
            // These buttons are not permitted on this screen
            if (btn == Buttons.B || btn == Buttons.Back)
                return true;

            return base.OnButtonUp(btn, idx);
        }

        protected override bool OnKeyUp(Keys key)
        {
            // These keys are not permitted on this screen
            if (key == Keys.Back || key == Keys.Escape)
                return true;

            return base.OnKeyUp(key);
        }
    }
}
