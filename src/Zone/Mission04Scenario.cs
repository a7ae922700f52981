/*
 * Sets up a mission with an AI carrier and player ships that must destroy bomber waves and then
 * land. Two waves are created at the start. The second has no waypoint, so SetNextActiveWaypoint
 * stops at it and gives no new heading while it is unfinished. When both waves have succeeded, a
 * third wave objective and its waypoint are inserted before the landing objective and waypoint.
 * HandleObjectiveComplete relies on the objective order built in ScenarioStart: index 0 and 1 are
 * the first two waves, and the landing objective starts at index 2.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Zone
{
    public class Mission04Scenario : MissionBaseScenario
    {
        public Mission04Scenario(ZoneServer server) : base(server)
        {
        }

        /// <summary>
        /// Ships are placed along -X from position at intervals of twice the ship5 radius plus 175.
        /// With radius 50, the second bomber sits 275 units left of the first.
        /// </summary>
        private List<Entity> AddBomberWave(int numShips, Vector3 position, Entity target)
        {
            var ret = new List<Entity>();
            float shipRadius = GameMain.Instance.EntityConfig.LoadEntityBounds("ship5").Radius;
            for (int i = 0; i < numShips; i++)
            {
                Vector3 pos = position - new Vector3((shipRadius * 2 + 175) * i, 0, 0);
                Entity bomber = _server.AddEntity((int)Team.Enemy, "ship5", pos);
                bomber.Behaviors.Add(new AttackEntityBehavior(_server, bomber, target, 200));
                bomber.Behaviors.Add(new WeaponTargetBehavior(_server, bomber, WeaponTargetBehavior.Filter.AllEnemies));
                bomber.Behaviors.Add(new WeaponTriggerBehavior(bomber));
                bomber.Behaviors.Add(new EnemyBehavior(_server, bomber));
                // Hard points are added in this fixed order, and the list is sent to clients once
                // all are in.
                bomber.HardPointDefaultTargets.Add(bomber.GetHardPoint("_shield0"));
                bomber.HardPointDefaultTargets.Add(bomber.GetHardPoint("_weapon3"));
                bomber.HardPointDefaultTargets.Add(bomber.GetHardPoint("_weapon2"));
                bomber.HardPointDefaultTargets.Add(bomber.GetHardPoint("_weapon0"));
                bomber.HardPointDefaultTargets.Add(bomber.GetHardPoint("_weapon5"));
                bomber.HardPointDefaultTargets.Add(bomber.GetHardPoint("_weapon1"));
                bomber.HardPointDefaultTargets.Add(bomber.GetHardPoint("_weapon4"));
                _server.SendUpdateHardPointDefaultTargets(bomber);
                ret.Add(bomber);
            }
            return ret;
        }

        public override void ScenarioStart()
        {
            base.ScenarioStart();
            var playerShipNames = new List<string>();
            playerShipNames.Add("capital2");
            playerShipNames.Add("ship4");
            // With playerIsCarrier false, "capital2" becomes an AI carrier. Because the name index
            // stops at the last entry, every player or AI ship that follows is "ship4". Exactly
            // two ships are made: with one player connected, one AI wingman is added.
            AddPlayerEntities(playerShipNames, 2, 2, false, 1.8849558f);
            _playerCarrier.Command = new TargetedMoveCommand(new Vector3(0, 0, -2000));
            _server.SendUpdateEntity(_playerCarrier);
            _playerCarrier.HardPointDefaultTargets.Add(_playerCarrier.GetHardPoint("_shield0"));
            _playerCarrier.HardPointDefaultTargets.Add(_playerCarrier.GetHardPoint("_shield1"));
            _server.SendUpdateHardPointDefaultTargets(_playerCarrier);
            // This waypoint is index 0, and the landing waypoint follows it at index 1 until
            // InsertWaypoint shifts it.
            AddWaypoint(new Vector3(-1800, 0, -1800));
            AddLandWaypoint();
            
            // Create initial objective
            var objective1 = new MissionObjectiveDestroyEntities(this);
            objective1.AddEntity(AddBomberWave(2, new Vector3(-3000, 0, -3000), _playerCarrier));
            objective1.OnSuccess += new MissionObjectiveEvent(objective1_OnSuccess);
            objective1.Waypoint = _waypoints[0];
            AddObjective(objective1);

            // Add additional objective that is hidden until the first objective completes
            var objective2 = new MissionObjectiveDestroyEntities(this);
            objective2.AddEntity(AddBomberWave(2, new Vector3(-5000, 0, -5000), _playerCarrier));
            objective2.OnSuccess += new MissionObjectiveEvent(objective2_OnSuccess);
            AddObjective(objective2);

            // Add the landing objective, which is complete when player lands successfully
            AddLandingObjective();
        }

        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);

            if (state == ZoneState.GamePlay)
            {
                _server.SendLogMessage("M04_IncomingBombers");
                _server.SendLogMessage("M04_WaypointToIntecept");
                // Points free ships at the first unfinished objective's waypoint, here the first
                // wave's.
                SetNextActiveWaypoint();
            }
        }

        void objective1_OnSuccess()
        {
            HandleObjectiveComplete();
        }

        void objective2_OnSuccess()
        {
            HandleObjectiveComplete();
        }
        
        /// <summary>
        /// Both wave objectives call this. The third wave is added only once both have succeeded.
        /// </summary>
        void HandleObjectiveComplete()
        {
            _server.SendLogMessage("M04_BombersDestroyed");
            
            if (_objectives[0].ObjectiveResult == MissionObjective.Result.Succeeded &&
                _objectives[1].ObjectiveResult == MissionObjective.Result.Succeeded)
            {
                Vector3 wpPos = new Vector3(2000, 0, -3000);
                // Midpoint between the carrier and the new wave. With the carrier at (0,0,-2000)
                // this gives (1000,0,-2500).
                Vector3 newWaypointPos = (_playerCarrier.Position + 0.5f*(wpPos - _playerCarrier.Position));
            
                // Hidden objective is visible, have players intercept
                var newObjective = new MissionObjectiveDestroyEntities(this);
                newObjective.AddEntity(AddBomberWave(2, wpPos, _playerCarrier));
                newObjective.OnSuccess += new MissionObjectiveEvent(newObjective_OnSuccess);
                // Index 1 places the intercept waypoint ahead of the landing waypoint, and
                // objective index 2 ahead of the landing objective.
                newObjective.Waypoint = InsertWaypoint(1, newWaypointPos);
                InsertObjective(2, newObjective);
                _server.SendLogMessage("M04_NewWave");
            }
            
            // Directs ships to the next unfinished objective's waypoint: the new wave if it was
            // just added, otherwise nothing while the hidden wave has no waypoint.
            SetNextActiveWaypoint();
        }
        
        void newObjective_OnSuccess()
        {
            _server.SendLogMessage("M04_NewWaveDestroyed");
            SetNextActiveWaypoint();
        }
    }
}
