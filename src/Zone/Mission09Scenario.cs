/*
 * Runs a one-objective mission in which the player's carrier and wing face a single enemy
 * "capital3" battleship. The battleship spawns at the first waypoint, targets the carrier and
 * follows it. Destroying it sends the carrier to that waypoint and advances to landing. When play
 * begins, instructions are logged and two timer triggers at 20 and 40 let the first wingman
 * comment once each.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace TelnoVel.Lotus.Zone
{
    public class Mission09Scenario : MissionBaseScenario
    {
        public Mission09Scenario(ZoneServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Spawns the battleship facing -π/2 with weapon targeting and firing behaviours. It
        /// returns the entity so the caller can add it to an objective.
        /// </summary>
        private Entity AddEnemyBattleship(Vector3 position)
        {
            float heading = -MathHelper.PiOver2;

            Entity levi = _server.AddEntity((int)Team.Enemy, "capital3", position, heading);
            levi.Behaviors.Add(new WeaponTargetBehavior(_server, levi, WeaponTargetBehavior.Filter.AllEnemies));
            levi.Behaviors.Add(new WeaponTriggerBehavior(levi));
            levi.Target = _playerCarrier;
            _server.SendUpdateTarget(levi);
            // As in WingmanBehavior, the FollowMoveCommand, here with distance 100, is issued
            // after Target is set and sent.
            levi.Command = new FollowMoveCommand(100);
            _server.SendUpdateEntity(levi);

            // Seven hardpoints are listed as default targets, two shields and then five weapons.
            // All of them go out in one update.
            levi.HardPointDefaultTargets.Add(levi.GetHardPoint("_shield0"));
            levi.HardPointDefaultTargets.Add(levi.GetHardPoint("_shield1"));
            levi.HardPointDefaultTargets.Add(levi.GetHardPoint("_weapon6"));
            levi.HardPointDefaultTargets.Add(levi.GetHardPoint("_weapon13"));
            levi.HardPointDefaultTargets.Add(levi.GetHardPoint("_weapon14"));
            levi.HardPointDefaultTargets.Add(levi.GetHardPoint("_weapon4"));
            levi.HardPointDefaultTargets.Add(levi.GetHardPoint("_weapon5"));
            _server.SendUpdateHardPointDefaultTargets(levi);

            return levi;
        }

        public override void ScenarioStart()
        {
            base.ScenarioStart();

            //Players
            List<string> players = new List<string>();
            players.Add("capital2");
            players.Add("ship2");

            AddPlayerEntities(players, 3, 3, false, MathHelper.PiOver2);

            //Waypoints
            AddWaypoint(new Vector3(0, 0, -3000));
            AddLandWaypoint();

            //Objective 1: Destroy stuff
            MissionObjectiveDestroyEntities objective1 = new MissionObjectiveDestroyEntities(this);
            // AddEnemyBattleship is called after AddWaypoint and AddPlayerEntities, because it
            // reads the waypoint position and targets _playerCarrier.
            objective1.AddEntity(AddEnemyBattleship(_waypoints[0].Position));
            objective1.OnSuccess += new MissionObjectiveEvent(objective1_OnSuccess);
            objective1.Waypoint = _waypoints[0];
            AddObjective(objective1);

            AddLandingObjective();
        }

        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);

            if (state == ZoneState.GamePlay)
            {
                _server.SendLogMessage("M09_Instructions1");
                _server.SendLogMessage("M09_Instructions2");

                SetNextActiveWaypoint();

                // Each handler removes its own trigger so it fires once. Both speak as
                // _playerWingman[0], the first wingman.
                AddTimerTrigger(new ScenarioTriggerEvent(chatterTimer_OnTriggerActivate), 20.0f);
                AddTimerTrigger(new ScenarioTriggerEvent(chatterTimer2_OnTriggerActivate), 40.0f);
            }
        }

        private void chatterTimer_OnTriggerActivate(ScenarioTrigger trigger)
        {
            RemoveTrigger(trigger);
            _server.SendLogMessage("M09_ThatThingIsHuge", string.Empty, _playerWingman[0].Id);
        }

        private void chatterTimer2_OnTriggerActivate(ScenarioTrigger trigger)
        {
            RemoveTrigger(trigger);
            _server.SendLogMessage("M09_IveGotABadFeeling", string.Empty, _playerWingman[0].Id);
        }

        private void objective1_OnSuccess()
        {
            _server.SendLogMessage("M09_LeviathanDestroyed");
            // The carrier is sent to waypoint 0, where the battleship spawned.
            _playerCarrier.Command = new TargetedMoveCommand(_waypoints[0].Position);
            _server.SendUpdateEntity(_playerCarrier);
            SetNextActiveWaypoint();
        }
    }
}
