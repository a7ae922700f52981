/*
 * Builds a mine-laying mission. It places the player fleet and carrier move order, four waypoints
 * at the corners of a square around an enemy battleship, and a landing waypoint. Each corner
 * waypoint has a circle objective that succeeds once two mines lie inside it. There are eight fuel
 * depots: four on the corners and four distractors inside the square. Eight defense satellites
 * ring the square. A radius trigger sends one log message when the battleship is spotted. Each
 * objective success logs progress and activates the next waypoint. Update fails the mission as
 * soon as any depot is marked for termination, first terminating everything within 500 units of
 * it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Zone
{
    public class Mission06Scenario : MissionBaseScenario
    {
        Entity _battlecruiser;
        /// <summary>
        /// This holds all eight depots, distractors included, so destroying any of them fails the
        /// mission.
        /// </summary>
        List<Entity> _fuelDepot = new List<Entity>();

        enum FuelDepotHardpointTargets
        {
            None,
            Top,
            Bottom,
        }

        public Mission06Scenario(ZoneServer server) : base(server)
        {
        }

        /// <summary>
        /// Every depot gets the same targeting and firing behaviors. Top sets _weapon2 and _weapon3
        /// as default hardpoint targets, and Bottom sets _weapon0 and _weapon1, each followed by an
        /// update to the server. None sends no update.
        /// </summary>
        private Entity AddFuelDepot(Vector3 position, FuelDepotHardpointTargets hpTargets)
        {
            Entity entity;
            entity = _server.AddEntity(1, "depot1", position);
            entity.Behaviors.Add(new WeaponTargetBehavior(_server, entity, WeaponTargetBehavior.Filter.AllEnemies));
            entity.Behaviors.Add(new WeaponTriggerBehavior(entity));

            switch (hpTargets)
            {
                case FuelDepotHardpointTargets.Top:
                    entity.HardPointDefaultTargets.Add(entity.GetHardPoint("_weapon2"));
                    entity.HardPointDefaultTargets.Add(entity.GetHardPoint("_weapon3"));
                    _server.SendUpdateHardPointDefaultTargets(entity);
                    break;
                case FuelDepotHardpointTargets.Bottom:
                    entity.HardPointDefaultTargets.Add(entity.GetHardPoint("_weapon0"));
                    entity.HardPointDefaultTargets.Add(entity.GetHardPoint("_weapon1"));
                    _server.SendUpdateHardPointDefaultTargets(entity);
                    break;
            }

            // Depots are registered whatever their hardpoint case, so Update watches every one.
            _fuelDepot.Add(entity);
            return entity;
        }


        private Entity AddEnemyBattleship(Vector3 position)
        {
            Entity entity;
            entity = _server.AddEntity(1, "capital3", position);
            entity.Behaviors.Add(new WeaponTargetBehavior(_server, entity, WeaponTargetBehavior.Filter.AllEnemies));
            entity.Behaviors.Add(new WeaponTriggerBehavior(entity));
            return entity;
        }

        private Entity AddDefenseSatellite(Vector3 position)
        {
            Entity entity;
            entity = _server.AddEntity(1, "satellite2", position);
            entity.Behaviors.Add(new WeaponTargetBehavior(_server, entity, WeaponTargetBehavior.Filter.AllEnemies));
            entity.Behaviors.Add(new WeaponTriggerBehavior(entity));
            return entity;
        }

        public override void ScenarioStart()
        {
            base.ScenarioStart();

            // Create background planets
            _server.AddEntity(-1, "planet01", new Vector3(-2000, -1000, -2500));

            // Add Player Entities
            List<string> entityNames = new List<string>();
            entityNames.Add("capital2");
            entityNames.Add("ship6");
            entityNames.Add("ship4");

            AddPlayerEntities(entityNames, 2, 2, false, (float)Math.PI*0.4f);
           // The carrier is ordered to (500, 0, -2750), and the new command is sent with
           // SendUpdateEntity.
           _playerCarrier.Command = new TargetedMoveCommand(new Vector3(500f, 0f, -2750f));
           _server.SendUpdateEntity(_playerCarrier);

           // Add waypoints
            AddWaypoint(new Vector3(-1500f, 0f, -2000f));
            AddWaypoint(new Vector3(-2500f, 0f, -2000f));
            AddWaypoint(new Vector3(-2500f, 0f, -3000f));
            AddWaypoint(new Vector3(-1500f, 0f, -3000f));
            AddLandWaypoint();

            // Add waypoint objectives
            MissionObjectiveMinesInCircle objective1 = new MissionObjectiveMinesInCircle(this, _server.AddEntity(-1, "circle100", _waypoints[0].Position));
            objective1.OnSuccess += new MissionObjectiveEvent(objective1_OnSuccess);
            objective1.Waypoint = _waypoints[0];
            // HandleObjectiveComplete reads _objectives[0] to [3] as these four, so they are added
            // before the landing objective.
            AddObjective(objective1);

            MissionObjectiveMinesInCircle objective2 = new MissionObjectiveMinesInCircle(this, _server.AddEntity(-1, "circle100", _waypoints[1].Position));
            objective2.OnSuccess += new MissionObjectiveEvent(objective2_OnSuccess);
            objective2.Waypoint = _waypoints[1];
            AddObjective(objective2);

            MissionObjectiveMinesInCircle objective3 = new MissionObjectiveMinesInCircle(this, _server.AddEntity(-1, "circle100", _waypoints[2].Position));
            objective3.OnSuccess += new MissionObjectiveEvent(objective3_OnSuccess);
            objective3.Waypoint = _waypoints[2];
            AddObjective(objective3);

            MissionObjectiveMinesInCircle objective4 = new MissionObjectiveMinesInCircle(this, _server.AddEntity(-1, "circle100", _waypoints[3].Position));
            objective4.OnSuccess += new MissionObjectiveEvent(objective4_OnSuccess);
            objective4.Waypoint = _waypoints[3];
            AddObjective(objective4);


            AddLandingObjective();

            // Create Fuel Depots
            AddFuelDepot(_waypoints[0].Position, FuelDepotHardpointTargets.Bottom);
            AddFuelDepot(_waypoints[1].Position, FuelDepotHardpointTargets.Bottom);
            AddFuelDepot(_waypoints[2].Position, FuelDepotHardpointTargets.Top);
            AddFuelDepot(_waypoints[3].Position, FuelDepotHardpointTargets.Top);
            
            // the distractors
            AddFuelDepot(new Vector3(-1750f, 0f, -2250f), FuelDepotHardpointTargets.None);
            AddFuelDepot(new Vector3(-1750f, 0f, -2750f), FuelDepotHardpointTargets.None);
            AddFuelDepot(new Vector3(-2250f, 0f, -2250f), FuelDepotHardpointTargets.None);
            AddFuelDepot(new Vector3(-2250f, 0f, -2750f), FuelDepotHardpointTargets.None);


            // Add the battleship
            _battlecruiser = AddEnemyBattleship(new Vector3(-2000f, 0f, -2500f));
            // The trigger is built with the battleship and a radius of 2000.
            MissionTriggerEntityRadius battleCruiserTrigger = new MissionTriggerEntityRadius(this, _battlecruiser, 2000);
            battleCruiserTrigger.OnTriggerActivate += new ScenarioTriggerEvent(battleCruiserTrigger_OnTriggerActivate);
            AddTrigger(battleCruiserTrigger);

            // Add defense satellites
            AddDefenseSatellite(new Vector3(-1200f, 0f, -2000f));
            AddDefenseSatellite(new Vector3(-1200f, 0f, -3000f));
            AddDefenseSatellite(new Vector3(-2800f, 0f, -2000f));
            AddDefenseSatellite(new Vector3(-2800f, 0f, -3000f));
            AddDefenseSatellite(new Vector3(-1500f, 0f, -1700f));
            AddDefenseSatellite(new Vector3(-1500f, 0f, -3300f));
            AddDefenseSatellite(new Vector3(-2500f, 0f, -1700f));
            AddDefenseSatellite(new Vector3(-2500f, 0f, -3300f));
        }

        private void battleCruiserTrigger_OnTriggerActivate(ScenarioTrigger trigger)
        {
            // The message is addressed to the first wingman's Id, and removing the trigger makes
            // it fire only once.
            _server.SendLogMessage("M06_LeviathanSpotted", string.Empty, _playerWingman[0].Id);
            RemoveTrigger(trigger);
        }
        
        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);

            // When gameplay begins, both instruction messages are logged before the first waypoint
            // is activated.
            if (state == ZoneState.GamePlay)
            {
                _server.SendLogMessage("M06_Instructions1");
                _server.SendLogMessage("M06_Instructions2");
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

        void objective3_OnSuccess()
        {
            HandleObjectiveComplete();
        }

        void objective4_OnSuccess()
        {
            HandleObjectiveComplete();
        }

        /// <summary>
        /// The check covers all four objectives whichever one just succeeded. After the third
        /// success one is still incomplete, so M06_MinesPlaced is logged; after the fourth,
        /// M06_MinesPlacedFinal is logged. Either way the waypoint advances one step per success,
        /// regardless of which circle was mined.
        /// </summary>
        private void HandleObjectiveComplete()
        {
            if (_objectives[0].ObjectiveResult == MissionObjective.Result.Succeeded &&
                _objectives[1].ObjectiveResult == MissionObjective.Result.Succeeded &&
                _objectives[2].ObjectiveResult == MissionObjective.Result.Succeeded &&
                _objectives[3].ObjectiveResult == MissionObjective.Result.Succeeded)
            {
                _server.SendLogMessage("M06_MinesPlacedFinal");
            }
            else
            {
                _server.SendLogMessage("M06_MinesPlaced");
            }
            SetNextActiveWaypoint();
        }

        public override void Update(GameTime gameTime)
        {
            // Check for fuel depot destruction failure condition
            foreach (Entity fd in _fuelDepot)
            {
                if (fd.Terminate)
                {
                    // Destroy nearby entities to avoid lighting damage afterwards
                    foreach (Entity entity in _server.Entities)
                    {
                        // For example, the satellite at (-1200, -2000) is 300 units by position
                        // from the depot at (-1500, -2000), so losing that depot also terminates
                        // that satellite. The depot itself is within range too.
                        if (entity.DistanceToEntity(fd) < 500f)
                        {
                            entity.Terminate = true;
                        }
                    }

                    MissionFailed("M06_FailedFuelDepotDestroyed");
                    // The scan stops at the first terminated depot and skips base.Update for this
                    // frame.
                    return;
                }
            }

            base.Update(gameTime);
        }
    }
}
