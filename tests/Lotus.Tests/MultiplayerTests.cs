using System;
using Xunit;
using static TelnoVel.Lotus.Tests.GameProcess;

namespace TelnoVel.Lotus.Tests
{
    /// <summary>
    /// Two game processes, trial switched off, playing together over System Link on 127.0.0.1.
    /// </summary>
    public class MultiplayerTests
    {
        static MultiplayerTests()
        {
            // a port range of this test run's own, handed on to the game processes it starts
            Environment.SetEnvironmentVariable("LOTUS_NET_PORT", (40000 + Environment.ProcessId % 1000 * 8).ToString());
        }

        static GameProcess Start(string gamertag)
        {
            return StartToMainMenu(trialOff: true, gamertag: gamertag);
        }

        /// <summary>
        /// Takes a purchased copy to the network menu of the main menu's item, System Link chosen.
        /// </summary>
        static void ToNetworkMenu(GameProcess game, int menuItem)
        {
            for (int i = 0; i < menuItem; i++)
                game.Type(Down);
            game.Type(Enter);
            game.WaitFor("Create Game", "Find Game", "Player Match");
            game.Type(Down, Down, Right, Up, Up);
            game.WaitFor("Create Game", "System Link");
        }

        /// <summary>
        /// Create Game with the settings and the first mission as they stand, to the lobby.
        /// </summary>
        static void Host(GameProcess game, string gamertag)
        {
            game.Type(Enter);
            game.WaitFor("Game Settings");
            game.Type(Enter);
            game.WaitFor("Missions");
            game.Type(Enter);
            game.WaitFor("Game Lobby", gamertag + " - not ready", "Open slot");
        }

        [Fact]
        public void CoopHostAndJoinerPlayTheSameMissionUntilTheHostLeaves()
        {
            using (var host = Start("Alpha"))
            using (var joiner = Start("Beta"))
            {
                ToNetworkMenu(host, 1);
                ToNetworkMenu(joiner, 1);
                joiner.Type(Down, Enter);
                joiner.WaitFor("Co-op Campaign - Find Game", "No games found.");
                Host(host, "Alpha");
                // X searches again: the host's session, its mission and the round trip
                joiner.Type("x");
                joiner.WaitFor("Alpha - Training (", " ms)");
                joiner.Type(Enter);
                joiner.WaitFor("Co-op Campaign - Game Lobby", "Training", "Alpha - not ready", "Beta - not ready");
                host.WaitFor("Alpha - not ready", "Beta - not ready");
                joiner.Type(Enter);
                host.WaitFor("Alpha - not ready", "Beta - ready");
                // the host, ready too, starts the mission on both: the host's server, a client each
                host.Type(Enter);
                host.WaitFor(Text("M00_Briefing"));
                joiner.WaitFor(Text("M00_Briefing"));
                // either player moves both on
                joiner.Type(Enter);
                host.WaitFor(Text("M00_Objectives"));
                joiner.WaitFor(Text("M00_Objectives"));
                host.Type(Enter);
                host.WaitFor(Text("Mission_ProceedFirstWaypoint"), "HULL", "Alpha", "Beta");
                joiner.WaitFor(Text("Mission_ProceedFirstWaypoint"), "HULL", "Alpha", "Beta");
                // the host leaves while the joiner has paused: the session ends on the joiner,
                // which goes back to the network menu once
                joiner.Type(Escape);
                joiner.WaitFor("Resume", "Exit Game");
                host.Type(Escape);
                host.WaitFor("Resume", "Exit Game");
                host.Type(Down, Enter);
                host.WaitFor("Co-op Campaign - Missions");
                joiner.WaitFor("Co-op Campaign", "Create Game", "Find Game");
                joiner.Type(Enter);
                joiner.WaitFor("Co-op Campaign - Find Game");
            }
        }

        [Fact]
        public void SkirmishLobbyPlacesJoinerSwitchesTeamsPicksMissionAndSeesLeaving()
        {
            using (var host = Start("Alpha"))
            using (var joiner = Start("Beta"))
            {
                ToNetworkMenu(host, 3);
                ToNetworkMenu(joiner, 3);
                Host(host, "Alpha");
                joiner.Type(Down, Enter);
                joiner.WaitFor("Alpha - Carrier Battle (");
                joiner.Type(Enter);
                // rows run left to right: the joiner is put on the emptier team, the right column beside the host
                joiner.WaitFor("Multiplayer Skirmish - Game Lobby", "Carrier Battle", "Alpha - not ready\nBeta - not ready\nOpen slot", "Switch Teams");
                // Y: the host moves the joiner to the next team with room, below the host
                joiner.Type("y");
                joiner.WaitFor("Alpha - not ready\nOpen slot\nBeta - not ready");
                host.WaitFor("Alpha - not ready\nOpen slot\nBeta - not ready");
                // X: the host's pick reaches the joiner; one gamer a team, so the host moves the joiner on
                host.Type("x");
                host.WaitFor("Select Mission", "Last Team Standing");
                host.Type(Down, Down, Enter);
                joiner.WaitFor("Last Team Standing", "Alpha - not ready\nBeta - not ready");
                // Enter toggles ready; one gamer ready does not start the game
                joiner.Type(Enter);
                host.WaitFor("Alpha - not ready", "Beta - ready");
                joiner.Type(Enter);
                host.WaitFor("Alpha - not ready", "Beta - not ready");
                host.Type(Enter);
                joiner.WaitFor("Alpha - ready", "Beta - not ready");
                // the joiner leaves: gone from the host's lobby
                joiner.Type(Escape);
                joiner.WaitFor("Multiplayer Skirmish", "Create Game", "Find Game");
                string lobby = host.WaitUntil(s => s.Contains("Alpha - ready") && !s.Contains("Beta"), "the joiner gone");
                Assert.Contains("Game Lobby", lobby);
            }
        }
    }
}
