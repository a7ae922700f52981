using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using TelnoVel.Lotus.Zone;
using Xunit;

namespace TelnoVel.Lotus.Tests
{
    /// <summary>
    /// One game run in this process (GameMain is a singleton): Program's GameMain runs its loop on
    /// a thread of its own, at the main menu, so that the rules can be driven directly through
    /// GameMain.Instance and a ZoneServer as the game's threads use them.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        readonly GameMain _game;
        readonly Thread _thread;

        public GameFixture()
        {
            Console.SetIn(TextReader.Null);
            Environment.SetEnvironmentVariable("LOTUS_STORAGE", Directory.CreateTempSubdirectory().FullName);
            _game = new GameMain();
            _thread = new Thread(() => _game.Run());
            _thread.Start();
            // the entity templates load with the assets, behind the logo
            while (GameMain.Instance.Assets == null || !GameMain.Instance.Assets.IsLoaded)
                Thread.Sleep(10);
        }

        public GameInfo Info { get { return GameMain.Instance.Info; } }

        /// <summary>
        /// Starts a scenario on a new ZoneServer and takes it through the pre-game screens to play.
        /// </summary>
        public ZoneServer StartScenario(GameType type, int scenario)
        {
            Info.gameType = type;
            Info.GameScenario = scenario;
            // the scenario list's trial check holds here too
            Assert.False(Guide.IsTrialMode && scenario > Info.GameTrialMaxScenario, "withheld from the trial");
            ZoneServer server = new ZoneServer();
            server.ScenarioStart();
            foreach (ZoneState state in new[] { ZoneState.Idle, ZoneState.PreGame_Story, ZoneState.PreGame_Briefing, ZoneState.PreGame_Objectives })
                server.ProcessNextState(state);
            return server;
        }

        /// <summary>
        /// Runs the server at 60 frames a second of game time until the scenario has a result or
        /// the time is up; returns the player's stats.
        /// </summary>
        public static ZonePlayerStats Run(ZoneServer server, double seconds)
        {
            TimeSpan step = TimeSpan.FromSeconds(1.0 / 60), total = TimeSpan.Zero;
            while (total.TotalSeconds < seconds && server.Scenario != null)
            {
                total += step;
                server.Update(new GameTime(total, step, total, step));
            }
            return server.Players[0].Stats;
        }

        /// <summary>
        /// Plays as a purchased copy until disposed: trial mode is switched off by this test code.
        /// </summary>
        public IDisposable Purchased()
        {
            TrialOffLauncher.SetTrialMode(false);
            return new TrialAgain();
        }

        sealed class TrialAgain : IDisposable
        {
            public void Dispose()
            {
                TrialOffLauncher.SetTrialMode(true);
            }
        }

        public void Dispose()
        {
            _game.Exit();
            _thread.Join();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
