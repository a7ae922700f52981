/*
 * Drives the game in two ways. CampaignTests starts the game as its own process through
 * GameProcess, types keys on its input and waits for printed screens that hold the opening words
 * of string-table texts. MissionRuleTests shares the "game" collection's GameFixture and starts
 * campaign scenarios on new ZoneServers. It sets private MissionBaseScenario fields by reflection
 * to force objective results or lose entities, then runs the server for up to a second of game
 * time and checks the player's stats. Behavior checks skip the server and call one behavior's
 * Update directly through RunTimer.
 */
using TelnoVel.Lotus.Zone;
using Xunit;
using static TelnoVel.Lotus.Tests.GameProcess;

namespace TelnoVel.Lotus.Tests
{
    public class CampaignTests
    {
        [Fact]
        public void PlaysAMissionFromTheMainMenuWithPauseAndMap()
        {
            using (var game = StartToMainMenu())
            {
                game.Type(Enter);
                game.WaitFor(Text("HeaderSettings"));
                game.Type(Enter);
                game.WaitFor(Text("HeaderMissions"), Text("M00_Name"));
                // the trial limit: M03 is withheld from the trial
                game.Type(Down, Down, Down);
                game.WaitFor(Text("LabelMissionLockedTrial"));
                // Three Ups go back from the fourth entry to the first, so the briefing that
                // follows is M00's.
                game.Type(Up, Up, Up, Enter);
                game.WaitFor(Text("M00_Briefing"));
                game.Type(Enter);
                game.WaitFor(Text("M00_Objectives"));
                game.Type(Enter);
                // Waiting for "HULL" as well marks that the objectives screen has given way to
                // play.
                game.WaitFor(Text("Mission_ProceedFirstWaypoint"), "HULL");
                game.Type(Escape);
                game.WaitFor(Text("HeaderPauseMenu"), Text("MenuItemResumeGame"));
                game.Type(Enter);
                // WaitUntil only sees screens printed since the last wait, so the earlier pause
                // screen cannot pass this; the test needs the HUD back and the pause header gone.
                game.WaitUntil(s => s.Contains("HULL") && !s.Contains(Text("HeaderPauseMenu")), "play resumed");
                // the map numbers the waypoints
                game.Type("m");
                // Waypoint numbers are matched as whole lines, so "\n1\n" does not match a digit
                // inside other text.
                game.WaitUntil(s => s.Contains("\n1\n") && s.Contains("\n2\n"), "map");
                game.Type("m");
                // The map counts as closed when the line "2" is gone and the HUD text shows again.
                game.WaitUntil(s => s.Contains("HULL") && !s.Contains("\n2\n"), "map closed");
            }
        }
    }

    /// <summary>
    /// Being in the "game" collection gives the class the one shared GameFixture, and xUnit does
    /// not run tests of one collection in parallel.
    /// </summary>
    [Collection("game")]
    public class MissionRuleTests
    {
        readonly GameFixture _game;

        public MissionRuleTests(GameFixture game)
        {
            _game = game;
        }

        static MissionBaseScenario Mission(ZoneServer server)
        {
            return (MissionBaseScenario)server.Scenario;
        }

        /// <summary>
        /// Reads a private instance field declared on MissionBaseScenario; a wrong name makes
        /// GetField return null so GetValue throws, and a wrong T throws on the cast.
        /// </summary>
        static T Field<T>(object scenario, string name)
        {
            return (T)typeof(MissionBaseScenario).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(scenario);
        }

        [Fact]
        public void SucceedsWhenEveryObjectiveSucceeds()
        {
            ZoneServer server = _game.StartScenario(GameType.SinglePlayerCampaign, 0);
            foreach (MissionObjective objective in Field<System.Collections.Generic.List<MissionObjective>>(Mission(server), "_objectives"))
                objective.ObjectiveResult = MissionObjective.Result.Succeeded;
            // Run stops as soon as Scenario is null, so one second is only the upper bound on how
            // long the result takes.
            ZonePlayerStats stats = GameFixture.Run(server, 1);
            Assert.Equal(ZonePlayerStats.ScenarioResult.Success, stats.scenarioResult);
            Assert.Equal("Mission_Success", stats.scenarioResultText);
        }

        [Fact]
        public void FailsWhenAnObjectiveFails()
        {
            ZoneServer server = _game.StartScenario(GameType.SinglePlayerCampaign, 0);
            // Only the first objective is failed and the others are left untouched, so a single
            // failure is expected to give Failure.
            Field<System.Collections.Generic.List<MissionObjective>>(Mission(server), "_objectives")[0].ObjectiveResult = MissionObjective.Result.Failed;
            Assert.Equal(ZonePlayerStats.ScenarioResult.Failure, GameFixture.Run(server, 1).scenarioResult);
        }

        [Fact]
        public void FailsWhenTheCarrierOrThePlayersShipIsLost()
        {
            // Scenario 1 is used for the carrier loss; the ship-loss half below starts scenario 0
            // again on a new server.
            ZoneServer server = _game.StartScenario(GameType.SinglePlayerCampaign, 1);
            Field<Entity>(Mission(server), "_playerCarrier").Terminate = true;
            Assert.Equal("Mission_FailedCarrierLost", GameFixture.Run(server, 1).scenarioResultText);

            server = _game.StartScenario(GameType.SinglePlayerCampaign, 0);
            // The player's own ship is the entry whose Player is set; Find returns null if there
            // is none, which throws here.
            Field<System.Collections.Generic.List<Entity>>(Mission(server), "_playerShips").Find(e => e.Player != null).Terminate = true;
            ZonePlayerStats stats = GameFixture.Run(server, 1);
            Assert.Equal(ZonePlayerStats.ScenarioResult.Failure, stats.scenarioResult);
            Assert.Equal("Mission_FailedShipLost", stats.scenarioResultText);
        }

        // a behavior's one-second timer, run as the server runs it once the time is up
        static void RunTimer(Entity entity, System.Type behavior)
        {
            // An elapsed time of 1.5 seconds passes the one-second timer in a single Update; all
            // four GameTime values take it.
            System.TimeSpan elapsed = System.TimeSpan.FromSeconds(1.5);
            entity.GetBehavior(behavior).Update(new Microsoft.Xna.Framework.GameTime(elapsed, elapsed, elapsed, elapsed));
        }

        [Fact]
        public void RescuingTheStrandedPilotMakesHimAWingman()
        {
            ZoneServer server = _game.StartScenario(GameType.SinglePlayerCampaign, 2);
            Field<System.Collections.Generic.List<MissionObjective>>(Mission(server), "_objectives")[0].ObjectiveResult = MissionObjective.Result.Succeeded;
            // _victim is declared on Mission02Scenario, not MissionBaseScenario, so Field cannot
            // read it.
            Entity victim = (Entity)typeof(Mission02Scenario).GetField("_victim", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(server.Scenario);
            // Setting the first objective's result alone, with no server update, is expected to
            // add WingmanBehavior.
            Assert.True(victim.HasBehavior(typeof(WingmanBehavior)));
        }

        [Fact]
        public void AttackersPassOverDestroyedAndDockedEnemies()
        {
            ZoneServer server = _game.StartScenario(GameType.SinglePlayerCampaign, 2);
            Entity attacker = server.Entities.Find(e => e.HasBehavior(typeof(AttackEnemiesBehavior)));
            bool dock = false;
            foreach (Entity e in server.Entities)
                if (e.Team >= 0 && e.Team != attacker.Team)
                {
                    // The assignment flips dock before it is tested, so enemies alternate: with
                    // enemies A, B, C, A and C are docked under the attacker and B is terminated;
                    // teams below zero are skipped.
                    if (dock = !dock)
                        e.Parent = attacker;
                    else
                        e.Terminate = true;
                }
            RunTimer(attacker, typeof(AttackEnemiesBehavior));
            // No enemy is left that is neither docked nor terminated, so the timer must pick no
            // target.
            Assert.Null(attacker.Target);
        }

        [Fact]
        public void AFighterOutOfMissilesLinesUpToLandOnOneCarrier()
        {
            ZoneServer server = _game.StartScenario(GameType.SinglePlayerCampaign, 1);
            // The fighter needs both RearmBehavior and a missile weapon with ammo capacity, so
            // that emptying its ammo gives the rearm timer a reason to act.
            Entity fighter = server.Entities.Find(e => e.HasBehavior(typeof(RearmBehavior)) && e.Weapons.Exists(w => w.maxAmmo > 0 && w.category == Entity.Weapon.Category.Missile));
            // a second carrier of the fighter's team
            server.AddEntity(fighter.Team, "capital1", new Microsoft.Xna.Framework.Vector3(0, 0, 3000), 0f);
            foreach (Entity.Weapon weapon in fighter.Weapons)
                weapon.currentAmmo = 0;
            RunTimer(fighter, typeof(RearmBehavior));
            // Even with two carriers, exactly one LineUpForLandingBehavior must be added.
            Assert.Single(fighter.Behaviors, b => b is LineUpForLandingBehavior);
        }

        [Fact]
        public void SuccessUnlocksTheNextMissionUpToTheLast()
        {
            // Info is the fixture's shared GameInfo, so these values stay set for later tests in
            // the collection.
            GameInfo info = _game.Info;
            info.gameType = GameType.SinglePlayerCampaign;
            info.GameScenario = 3;
            info.GameScenarioUnlocked = 3;
            // From scenario 3 with 3 unlocked, NextScenario moves to 4 and raises the unlocked
            // count to 4; at GameMaxScenario it stays put.
            info.NextScenario();
            Assert.Equal(4, info.GameScenario);
            Assert.Equal(4, info.GameScenarioUnlocked);
            info.GameScenario = info.GameMaxScenario;
            info.NextScenario();
            Assert.Equal(info.GameMaxScenario, info.GameScenario);
        }
    }
}
