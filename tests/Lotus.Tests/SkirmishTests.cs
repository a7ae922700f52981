/*
 * Checks skirmish rules. One test starts a separate process and plays from the main menu into the
 * first skirmish. The others start scenarios on the shared fixture's server and use reflection to
 * reach private state: the scenario's team list, and each team's carrier, ships, respawns and
 * points. After changing that state, a test runs the server and checks the ZonePlayerStats result
 * and its text. The rules covered are carrier battle's two ways to end, capture the flag ending on
 * the third capture, and free-for-all going to the last team with ships.
 */
using System.Collections;
using System.Reflection;
using TelnoVel.Lotus.Zone;
using Xunit;
using static TelnoVel.Lotus.Tests.GameProcess;

namespace TelnoVel.Lotus.Tests
{
    public class SkirmishTests
    {
        [Fact]
        public void StartsTheFirstSkirmishFromTheMainMenu()
        {
            using (var game = StartToMainMenu())
            {
                // Two Downs open the skirmish settings, Enter opens the missions, and Enter again
                // starts the first one.
                game.Type(Down, Down, Enter);
                game.WaitFor(Text("HeaderSettings"));
                game.Type(Enter);
                game.WaitFor(Text("HeaderMissions"), Text("S00_Name"), Text("S02_Name"));
                game.Type(Enter);
                game.WaitFor("Ships left:", "HULL");
            }
        }
    }

    [Collection("game")]
    public class SkirmishRuleTests
    {
        readonly GameFixture _game;

        public SkirmishRuleTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// Walks up the base types, because GetField on a derived type does not return private
        /// fields declared in a base class. It throws MissingFieldException if no type in the chain
        /// has the field.
        /// </summary>
        static object Get(object obj, string name)
        {
            for (System.Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    return field.GetValue(obj);
            }
            throw new System.MissingFieldException(name);
        }

        /// <summary>
        /// Unlike Get, this finds only public instance fields.
        /// </summary>
        static void Set(object obj, string name, object value)
        {
            obj.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance).SetValue(obj, value);
        }

        /// <summary>
        /// Indexes the scenario's private _teams list. Team 0 is the player's side, since losing
        /// its carrier counts as Failure.
        /// </summary>
        static object Team(ZoneServer server, int team)
        {
            return ((IList)Get(server.Scenario, "_teams"))[team];
        }

        // the team runs out of ships: no respawns left and every ship destroyed
        static void DestroyShips(ZoneServer server, int team)
        {
            // Respawns are zeroed first so that terminated ships are not replaced.
            Set(Team(server, team), "_respawns", 0);
            foreach (Entity ship in (IList)Get(Team(server, team), "_ships"))
                ship.Terminate = true;
        }

        [Fact]
        public void CarrierBattleEndsWhenACarrierIsLostOrATeamIsOutOfShips()
        {
            ZoneServer server = _game.StartScenario(GameType.SinglePlayerSkirmish, 0);
            ((Entity)Get(Team(server, 0), "_carrier")).Terminate = true;
            // The player's carrier lost means Failure.
            ZonePlayerStats stats = GameFixture.Run(server, 1);
            Assert.Equal(ZonePlayerStats.ScenarioResult.Failure, stats.scenarioResult);
            Assert.Equal("Skirmish_FriendlyCarrierWasDestroyed", stats.scenarioResultText);

            // A fresh scenario for the second way to end: the enemy team is out of ships, which
            // means Success.
            server = _game.StartScenario(GameType.SinglePlayerSkirmish, 0);
            DestroyShips(server, 1);
            stats = GameFixture.Run(server, 1);
            Assert.Equal(ZonePlayerStats.ScenarioResult.Success, stats.scenarioResult);
            Assert.Equal("Skirmish_EnemyShipsWereDestroyed", stats.scenarioResultText);
        }

        [Fact]
        public void CaptureTheFlagIsWonWithTheThirdCapture()
        {
            ZoneServer server;
            // Only the first mission starts in trial, so the copy counts as purchased while this
            // scenario starts.
            using (_game.Purchased())
                server = _game.StartScenario(GameType.SinglePlayerSkirmish, 1);
            // Two points for team 1 leave the game Incomplete; three points end it as a Failure
            // for the player.
            Set(Team(server, 1), "_points", 2);
            Assert.Equal(ZonePlayerStats.ScenarioResult.Incomplete, GameFixture.Run(server, 0.1).scenarioResult);
            Set(Team(server, 1), "_points", 3);
            ZonePlayerStats stats = GameFixture.Run(server, 0.1);
            Assert.Equal(ZonePlayerStats.ScenarioResult.Failure, stats.scenarioResult);
            Assert.Equal("S01_Failure", stats.scenarioResultText);
        }

        [Fact]
        public void FreeForAllIsWonByTheLastTeamWithShips()
        {
            ZoneServer server;
            using (_game.Purchased())
                server = _game.StartScenario(GameType.SinglePlayerSkirmish, 2);
            int teams = ((IList)Get(server.Scenario, "_teams")).Count;
            // Every team but team 0 runs out of ships, which leaves the player's team as the last
            // one standing.
            for (int team = 1; team < teams; team++)
                DestroyShips(server, team);
            ZonePlayerStats stats = GameFixture.Run(server, 1);
            Assert.Equal(ZonePlayerStats.ScenarioResult.Success, stats.scenarioResult);
            Assert.Equal("S02_Success", stats.scenarioResultText);
        }
    }
}
