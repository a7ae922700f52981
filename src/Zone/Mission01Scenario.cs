/*
 * Builds a mission in which the player must hold position inside a marked circle around each of
 * three satellites until a 15-second upload timer runs out, while drones guard some satellites and
 * patrol the area. ScenarioStart creates the player group and waypoints. For each satellite it
 * then creates a circle entity, the satellite, an upload objective and a radius trigger. Entering
 * a circle starts that objective's timer and leaving it cancels the timer. A success announces the
 * upload and moves the active waypoint on. The handlers index _objectives[0] to [2] for satellites
 * one to three, so these three must be the first objectives the scenario holds.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class Mission01Scenario : MissionBaseScenario
    {
        public Mission01Scenario(ZoneServer server)
            : base(server)
        { }

        /// <summary>
        /// Places a "satellite1" entity on team 1, the same team the guarding drones are put on, at
        /// the given world position.
        /// </summary>
        Entity AddSatelliteEntity(Vector3 entityPos)
        {
            return _server.AddEntity(1, "satellite1", entityPos);
        }

        /// <summary>
        /// Add an enemy drone to protect a satellite
        /// </summary>
        /// <param name="satellite"></param>
        /// <param name="relativePos"></param>
        /// <returns></returns>
        /// <remarks>This function expects AddPlayerEntity() has already been called</remarks>
        Entity AddDroneEntityProtectingSatellite(Entity satellite, Vector3 relativePos)
        {
            // The drone spawns at an offset from the satellite: a satellite at (1000, 0, -2200)
            // with offset (0, 0, 100) puts the drone at (1000, 0, -2100).
            Entity entityEnemy = _server.AddEntity(1, "drone1", satellite.Position + relativePos);
            // The protect behaviour binds the drone to this satellite, and the targeting and
            // firing behaviours after it let it engage any enemy it meets.
            entityEnemy.Behaviors.Add(new ProtectEntityBehavior(_server, entityEnemy, satellite));
            entityEnemy.Behaviors.Add(new WeaponTargetBehavior(_server, entityEnemy, WeaponTargetBehavior.Filter.AllEnemies));
            entityEnemy.Behaviors.Add(new WeaponTriggerBehavior(entityEnemy));
            return entityEnemy;
        }

        /// <summary>
        /// Order matters here: player group, waypoints, then one trigger circle, satellite,
        /// objective and radius trigger per satellite, then landing objective and patrols; the
        /// handlers below depend on the satellite order set here.
        /// </summary>
        public override void ScenarioStart()
        {
            base.ScenarioStart();

            // Add player and wingmen
            List<string> wingmen = new List<string>() { "capital2", "ship3" };
            // Runs before the carrier course below, which reads _playerCarrier.
            AddPlayerEntities(wingmen, 2, 2, false, 0.15707964f);

            // Add wing man courses
            _playerCarrier.Command = new TargetedMoveCommand(new Vector3(2000, 0, -250));
            // The course is set on the server entity first, then the entity is sent out so clients
            // learn about the new command.
            _server.SendUpdateEntity(_playerCarrier);

            // Add waypoints
            AddWaypoint(new Vector3(100f, 0f, -1500f));
            // The satellites below sit at _waypoints[0], [1] and [2], so the order of these calls
            // fixes which satellite is first, second and third.
            AddWaypoint(new Vector3(1000f, 0f, -2200f));
            AddWaypoint(new Vector3(1900f, 0f, -1500f));
            AddLandWaypoint();

            // Add satellites, drone, objective and trigger

            Entity entityTrigger;
            // Both variables are reused for all three satellites and are reassigned at the start
            // of each block before use.
            Entity entitySatellite;

            // first satellite
            entityTrigger = _server.AddEntity(-1, "circle50", _waypoints[0].Position);

            // satellite
            entitySatellite = AddSatelliteEntity(_waypoints[0].Position);

            // first objective
            MissionObjectiveUploadVirusToSatellite objective1
                = new MissionObjectiveUploadVirusToSatellite(this, entitySatellite, entityTrigger);
            // Each objective gets its own success handler, but all three lead to
            // HandleObjectiveComplete.
            objective1.OnSuccess += new MissionObjectiveEvent(objective1_OnSuccess);
            // Linking the objective to its waypoint ties the waypoint guidance to this satellite.
            objective1.Waypoint = _waypoints[0];
            AddObjective(objective1);
            
            // first objective trigger
            MissionTriggerEntityRadius trigger1 = new MissionTriggerEntityRadius(this, entityTrigger, entityTrigger.Bounds.Radius);
            // The trigger radius comes from the circle entity's bounds, the same radius the
            // objective uses to fail when the satellite drifts out.
            trigger1.OnTriggerActivate += new ScenarioTriggerEvent(trigger1_OnTriggerActivate);
            trigger1.OnTriggerDeactivate += new ScenarioTriggerEvent(trigger1_OnTriggerDeactivate);
            AddTrigger(trigger1);

            // second satellite
            entityTrigger = _server.AddEntity(-1, "circle50", _waypoints[1].Position);

            // satellite
            entitySatellite = AddSatelliteEntity(_waypoints[1].Position);

            // minor drone protection
            AddDroneEntityProtectingSatellite(entitySatellite, new Vector3(0f, 0f, 100f));

            // second objective
            MissionObjectiveUploadVirusToSatellite objective2 
                = new MissionObjectiveUploadVirusToSatellite(this, entitySatellite, entityTrigger);
            // Same wiring as the first satellite; this block differs only by the single guard
            // drone added above.
            objective2.OnSuccess += new MissionObjectiveEvent(objective2_OnSuccess);
            objective2.Waypoint = _waypoints[1];
            AddObjective(objective2);
            
            // second objective trigger
            MissionTriggerEntityRadius trigger2 = new MissionTriggerEntityRadius(this, entityTrigger, entityTrigger.Bounds.Radius);
            // Activation and deactivation read _objectives[1], which this objective becomes
            // because it is the second one added.
            trigger2.OnTriggerActivate += new ScenarioTriggerEvent(trigger2_OnTriggerActivate);
            trigger2.OnTriggerDeactivate += new ScenarioTriggerEvent(trigger2_OnTriggerDeactivate);
            AddTrigger(trigger2);

            // third satellite
            entityTrigger = _server.AddEntity(-1, "circle50", _waypoints[2].Position);

            // satellite
            entitySatellite = AddSatelliteEntity(_waypoints[2].Position);

            // major drone protection
            AddDroneEntityProtectingSatellite(entitySatellite, new Vector3(0f, 0f, -100f));
            // Two drones, 100 units either side along z, guard the last satellite; the second
            // satellite has one and the first has none.
            AddDroneEntityProtectingSatellite(entitySatellite, new Vector3(0f, 0f, 100f));

            // third objective
            MissionObjectiveUploadVirusToSatellite objective3 
                = new MissionObjectiveUploadVirusToSatellite(this, entitySatellite, entityTrigger);
            // Third objective, read back by its handlers as _objectives[2].
            objective3.OnSuccess += new MissionObjectiveEvent(objective3_OnSuccess);
            objective3.Waypoint = _waypoints[2];
            AddObjective(objective3);
            
            // third objective trigger
            MissionTriggerEntityRadius trigger3 = new MissionTriggerEntityRadius(this, entityTrigger, entityTrigger.Bounds.Radius);
            // Activation and deactivation of this trigger start and cancel the upload for the
            // third satellite.
            trigger3.OnTriggerActivate += new ScenarioTriggerEvent(trigger3_OnTriggerActivate);
            trigger3.OnTriggerDeactivate += new ScenarioTriggerEvent(trigger3_OnTriggerDeactivate);
            AddTrigger(trigger3);


            // landing objective
            AddLandingObjective();

            // patrol within area
            AddPatrol(Team.Enemy, "drone1", 3, new List<Vector3>()
            {
                new Vector3(2500, 0, -750),
                new Vector3(-500, 0, -750),
            });
            // Together with the patrol above, this covers the area with two sweeps along z = -750
            // and z = -1000, run in opposite directions.
            AddPatrol(Team.Enemy, "drone1", 3, new List<Vector3>()
            {
                new Vector3(-500, 0, -1000),
                new Vector3(2500, 0, -1000),
            });

            // patrol around all satellites
            AddPatrol(Team.Enemy, "drone1", 4, new List<Vector3>()
            {
                new Vector3(-750, 0, -1250),
                new Vector3(1000, 0, -2750),
                new Vector3(2750, 0, -1250),
            });

            // patrol around second satellite
            AddPatrol(Team.Enemy, "drone1", 2, new List<Vector3>()
            {
                new Vector3(1600, 0, -1650),
                new Vector3(1000, 0, -2000),
                new Vector3(400, 0, -1650),
            });
        }
        /// <summary>
        /// Gameplay start is when the guidance messages, the first waypoint and the chatter timers
        /// are set up.
        /// </summary>
        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);
            if (state == ZoneState.GamePlay)
            {
                _server.SendLogMessage("M01_GetCloseToSatellites");
                _server.SendLogMessage("M01_AvoidDrones");

                // set the initial waypoint target
                SetNextActiveWaypoint();

                // start the chatter
                AddTimerTrigger(chatterTimer_OnTriggerActivate, 15f);
                // Each chatter handler removes its own trigger when it first fires, so each
                // chatter line is sent only once, at 15 and at 20 seconds.
                AddTimerTrigger(chatterTimer2_OnTriggerActivate, 20f);
            }
        }

        void chatterTimer_OnTriggerActivate(ScenarioTrigger trigger)
        {
            RemoveTrigger(trigger);
            // Reads _playerWingman[0], so the player group needs at least one wingman by the time
            // this fires.
            _server.SendLogMessage("M01_WingmanLaunchChatter", string.Empty, _playerWingman[0].Id);
        }
        /// <summary>
        /// Same one-shot pattern as above, but the message goes out from the carrier.
        /// </summary>
        void chatterTimer2_OnTriggerActivate(ScenarioTrigger trigger)
        {
            RemoveTrigger(trigger);
            _server.SendLogMessage("M01_ControllerLaunchChatter", string.Empty, _playerCarrier.Id);
        }

        /// <summary>
        /// Code for taking over satellite #1
        /// </summary>
        /// <param name="trigger"></param>
        void trigger1_OnTriggerDeactivate(ScenarioTrigger trigger)
        {
            // cancel upload
            if (_objectives[0].ObjectiveResult == MissionObjective.Result.Incomplete)
            {
                // The incomplete check above means that leaving the circle after a success or
                // failure sends no cancel message and leaves the timer alone.
                _server.SendLogMessage("M01_UploadVirusCancel");
                // An empty label with zero time is what this scenario sends to take down the
                // upload countdown.
                _server.SendShowTimer(string.Empty, 0f);

                _objectives[0].CancelTimer();
            }
        }
        /// <summary>
        /// Entering the circle starts a 15-second timer that marks the objective Succeeded when it
        /// runs out; leaving first cancels it, and re-entering starts the full 15 seconds over.
        /// </summary>
        void trigger1_OnTriggerActivate(ScenarioTrigger trigger)
        {
            // start upload
            if (_objectives[0].ObjectiveResult == MissionObjective.Result.Incomplete)
            {
                _server.SendLogMessage("M01_UploadVirusStart");
                // The displayed 15 seconds matches the objective timer set on the next line.
                _server.SendShowTimer("M01_UploadVirusTimer", 15f);
                _objectives[0].SetTimer(MissionObjective.Result.Succeeded, null, 15f);
            }
        }
        void objective1_OnSuccess()
        {
            HandleObjectiveComplete();
        }

        /// <summary>
        /// Code for taking over satellite #2
        /// </summary>
        /// <param name="trigger"></param>
        void trigger2_OnTriggerDeactivate(ScenarioTrigger trigger)
        {
            // cancel upload
            if (_objectives[1].ObjectiveResult == MissionObjective.Result.Incomplete)
            {
                // Same cancel path as satellite one, against _objectives[1].
                _server.SendLogMessage("M01_UploadVirusCancel");
                _server.SendShowTimer(string.Empty, 0f);

                _objectives[1].CancelTimer();
            }
        }
        /// <summary>
        /// Same start path as satellite one, against _objectives[1].
        /// </summary>
        void trigger2_OnTriggerActivate(ScenarioTrigger trigger)
        {
            // start upload
            if (_objectives[1].ObjectiveResult == MissionObjective.Result.Incomplete)
            {
                _server.SendLogMessage("M01_UploadVirusStart");
                _server.SendShowTimer("M01_UploadVirusTimer", 15f);
                _objectives[1].SetTimer(MissionObjective.Result.Succeeded, null, 15f);
            }
        }
        void objective2_OnSuccess()
        {
            HandleObjectiveComplete();
        }

        /// <summary>
        /// Code for taking over satellite #3
        /// </summary>
        /// <param name="trigger"></param>
        void trigger3_OnTriggerDeactivate(ScenarioTrigger trigger)
        {
            // cancel upload
            if (_objectives[2].ObjectiveResult == MissionObjective.Result.Incomplete)
            {
                // Same cancel path, against _objectives[2].
                _server.SendLogMessage("M01_UploadVirusCancel");
                _server.SendShowTimer(string.Empty, 0f);

                _objectives[2].CancelTimer();
            }
        }
        /// <summary>
        /// Same start path, against _objectives[2].
        /// </summary>
        void trigger3_OnTriggerActivate(ScenarioTrigger trigger)
        {
            // start upload
            if (_objectives[2].ObjectiveResult == MissionObjective.Result.Incomplete)
            {
                _server.SendLogMessage("M01_UploadVirusStart");
                _server.SendShowTimer("M01_UploadVirusTimer", 15f);
                _objectives[2].SetTimer(MissionObjective.Result.Succeeded, null, 15f);
            }
        }
        void objective3_OnSuccess()
        {
            HandleObjectiveComplete();
        }

        /// <summary>
        /// Shared by all three success events, so whichever satellite finishes, in any order, the
        /// countdown is taken down and the next waypoint is made active.
        /// </summary>
        void HandleObjectiveComplete()
        {
            _server.SendLogMessage("M01_UploadVirusSuccess");
            _server.SendShowTimer(string.Empty, 0f);

            SetNextActiveWaypoint();
        }
    }
}
