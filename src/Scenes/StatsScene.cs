/*
 * Builds the statistics screen from the counters in GameMain.Instance.Info, with campaign figures
 * in a left column at x = 240 and skirmish figures in a right column at x = 640. Each row is a
 * string-table entry used as a format string and filled with one counter or a few related
 * counters. Sub-rows are indented 30 pixels under their heading.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Scenes
{
    public class StatsScene : MenuSceneBase
    {
        public StatsScene()
        {
            GameInfo info = GameMain.Instance.Info;
            StringTable st = GameMain.Instance.Strings;

            SetMenuTitle(st.Get("HeaderStats"));
            SetMenuButton(220, 635, "Buttons/buttonB", st.Get("ButtonBack"));

            // Campaign stats.
            SetText(240, 245, st.Get("LabelCampaignStats"), Color.White);
            // With no scenarios played, the won/played/percent row is replaced by a separate fixed
            // string.
            if (info.campaignGameStats.scenariosPlayed > 0)
            {
                // Arguments fill the format in order: {0} won, {1} played, {2} win percentage.
                SetText(240, 280, String.Format(st.Get("LabelStatGamesPlayed"), 
                    info.campaignGameStats.scenariosWon, 
                    info.campaignGameStats.scenariosPlayed, 
                    info.campaignGameStats.scenariosWonPercent));
            }
            else
            {
                SetText(240, 280, st.Get("LabelStatGamesPlayedZero"));
            }

            // totalPlayTime is read as seconds. Hours come from TotalHours rather than Hours so
            // play beyond a day keeps counting up: 93784 seconds shows 26 hours, 3 minutes, 4
            // seconds instead of dropping the day.
            TimeSpan campaignPlayTime = TimeSpan.FromSeconds(info.campaignGameStats.totalPlayTime);
            SetText(240, 310, String.Format(st.Get("LabelStatTotalPlayTime"), (int)campaignPlayTime.TotalHours, campaignPlayTime.Minutes, campaignPlayTime.Seconds));
            SetText(240, 340, String.Format(st.Get("LabelStatPlayerDeaths"), info.campaignGameStats.playerDeaths));
            // Campaign enemy figures are single totals, while the skirmish column splits them into
            // AI and human opponents.
            SetText(240, 380, st.Get("LabelStatEnemyShips"));
            SetText(270, 410, String.Format(st.Get("LabelStatDestroyed"), info.campaignGameStats.enemyShipsTotalDestroyed));
            SetText(270, 440, String.Format(st.Get("LabelStatAssists"), info.campaignGameStats.enemyShipsTotalAssists));

            // Skirmish stats.
            SetText(640, 245, st.Get("LabelSkirmishStats"), Color.White);
            if (info.skirmishGameStats.scenariosPlayed > 0)
            {
                SetText(640, 280, String.Format(st.Get("LabelStatGamesPlayed"), 
                    info.skirmishGameStats.scenariosWon, 
                    info.skirmishGameStats.scenariosPlayed,
                    info.skirmishGameStats.scenariosWonPercent));
            }
            else
            {
                SetText(640, 280, st.Get("LabelStatGamesPlayedZero"));
            }

            TimeSpan skirmishPlayTime = TimeSpan.FromSeconds(info.skirmishGameStats.totalPlayTime);
            // Same hour formatting as the campaign row.
            SetText(640, 310, String.Format(st.Get("LabelStatTotalPlayTime"), (int)skirmishPlayTime.TotalHours, skirmishPlayTime.Minutes, skirmishPlayTime.Seconds));
            SetText(640, 340, String.Format(st.Get("LabelStatPlayerDeaths"), info.skirmishGameStats.playerDeaths));
            SetText(640, 380, st.Get("LabelStatEnemyShipsAI"));
            SetText(670, 410, String.Format(st.Get("LabelStatDestroyed"), info.skirmishGameStats.enemyShipsAiDestroyed));
            SetText(670, 440, String.Format(st.Get("LabelStatAssists"), info.skirmishGameStats.enemyShipsAiAssists));
            SetText(640, 480, st.Get("LabelStatEnemyShipsHuman"));
            SetText(670, 510, String.Format(st.Get("LabelStatDestroyed"), info.skirmishGameStats.enemyShipsHumanDestroyed));
            SetText(670, 540, String.Format(st.Get("LabelStatAssists"), info.skirmishGameStats.enemyShipsHumanAssists));
        }
    }
}
