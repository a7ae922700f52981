/*
 * Runs a training sequence: the player pushes crates out of a circle, destroys crates with lasers,
 * then destroys crates with missiles, then fights a drone and lands. Each of the first three tasks
 * is armed by a radius trigger at its waypoint. The trigger posts instructions, starts any timeout
 * and enables only the weapon kind that task needs. Every success goes through
 * HandleObjectiveComplete, which clears the timer and advances the waypoint. Once all three have
 * succeeded, it unlocks all weapons and launches the drone into the fourth objective. Two
 * objective subclasses add the mission-specific rules: failing when missiles run out, and tracking
 * crates against the circle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelnoVel.Lotus.Gui;

namespace TelnoVel.Lotus.Zone
{
    public class Mission00Scenario : MissionBaseScenario
    {
        public Mission00Scenario(ZoneServer server) : base(server) { }

        public override bool HasStory()
        {
            return false;
        }

        public override void ScenarioStart()
        {
            base.ScenarioStart();

            // Add planet
            _server.AddEntity(-1, "planet00", new Vector3(0, -1000, 0));

            // Add player entities
            List<string> entities = new List<string>();
            entities.Add("station1");
            entities.Add("ship4");
            AddPlayerEntities(entities, 1, 2, false, -MathHelper.PiOver2);

            // Remove auto weapon controls from player ships
            _playerCarrier.RemoveBehavior(typeof(WeaponTargetBehavior));
            // Only the carrier loses these behaviors; the other player ships keep whatever
            // AddPlayerEntities gave them.
            _playerCarrier.RemoveBehavior(typeof(WeaponTriggerBehavior));

            // Add standard waypoints
            AddWaypoint(new Vector3(0, 0, 650));
            AddWaypoint(new Vector3(-600, 0, -600));
            AddWaypoint(new Vector3(600, 0, -600));
            // Waypoint indexes 0 to 2 feed objectives 1 to 3 and triggers 1 to 3, and the land
            // waypoint comes last.
            AddLandWaypoint();

            // 1st Objective: Push a group of crates
            // Crates start inside a circle and must all be pushed out of it
            MissionObjectiveCratesInCircle objective1 = new MissionObjectiveCratesInCircle(this, _server.AddEntity(-1, "circle50", _waypoints[0].Position));

            // Add inmates
            objective1.AddCrate(_server.AddEntity(-1, "crate",_waypoints[0].Position + new Vector3(-26, 0, -23)));
            // The ten crates form rows of 4, 3, 2 and 1 at Z offsets -23, -8, 7 and 22 from the
            // circle's center, about 17 apart in X, making a triangle that narrows toward +Z.
            objective1.AddCrate(_server.AddEntity(-1, "crate",_waypoints[0].Position + new Vector3(-9, 0, -23)));
            objective1.AddCrate(_server.AddEntity(-1, "crate",_waypoints[0].Position + new Vector3(8, 0, -23)));
            objective1.AddCrate(_server.AddEntity(-1, "crate",_waypoints[0].Position + new Vector3(25, 0, -23)));

            objective1.AddCrate(_server.AddEntity(-1, "crate",_waypoints[0].Position + new Vector3(-18, 0, -8)));
            objective1.AddCrate(_server.AddEntity(-1, "crate",_waypoints[0].Position + new Vector3(-1, 0, -8)));
            objective1.AddCrate(_server.AddEntity(-1, "crate",_waypoints[0].Position + new Vector3(17, 0, -8)));

            objective1.AddCrate(_server.AddEntity(-1, "crate",_waypoints[0].Position + new Vector3(-9, 0, 7)));
            objective1.AddCrate(_server.AddEntity(-1, "crate",_waypoints[0].Position + new Vector3(8, 0, 7)));

            objective1.AddCrate(_server.AddEntity(-1, "crate",_waypoints[0].Position + new Vector3(0, 0, 22)));

            objective1.OnSuccess += new MissionObjectiveEvent(objective1_OnSuccess);
            objective1.Waypoint = _waypoints[0];
            AddObjective(objective1);

            // Fires when the player comes within 200 of waypoint 0. Its handler starts the 90
            // timeout, so the clock runs only after arrival, not from mission start.
            MissionTriggerEntityRadius trigger1 = new MissionTriggerEntityRadius(this, _waypoints[0], 200);
            trigger1.OnTriggerActivate += new ScenarioTriggerEvent(trigger1_OnTriggerActivate);
            AddTrigger(trigger1);

            // 2nd Objective: Destroy Crates with lasers
            MissionObjectiveDestroyEntities objective2 = new MissionObjectiveDestroyEntities(this);
            // These crates are on team 1, unlike the circle crates on team -1, and stand at the
            // four corners of a 100-by-100 square around waypoint 1.
            objective2.AddEntity(_server.AddEntity(1, "crate", _waypoints[1].Position + new Vector3(-50, 0, -50)));
            objective2.AddEntity(_server.AddEntity(1, "crate", _waypoints[1].Position + new Vector3(50, 0, -50)));
            objective2.AddEntity(_server.AddEntity(1, "crate", _waypoints[1].Position + new Vector3(50, 0, 50)));
            objective2.AddEntity(_server.AddEntity(1, "crate", _waypoints[1].Position + new Vector3(-50, 0, 50)));
            objective2.OnSuccess += new MissionObjectiveEvent(objective2_OnSuccess);
            objective2.Waypoint = _waypoints[1];
            AddObjective(objective2);

            MissionTriggerEntityRadius trigger2 = new MissionTriggerEntityRadius(this, _waypoints[1], 200);
            trigger2.OnTriggerActivate += new ScenarioTriggerEvent(trigger2_OnTriggerActivate);
            AddTrigger(trigger2);

            // 3rd Objective: Destroy Crates with missiles
            MissionObjectiveDestroyEntitiesWithMissiles objective3 = new MissionObjectiveDestroyEntitiesWithMissiles(this);
            // Same square layout around waypoint 2. This objective has no timer and fails instead
            // when the missiles run out.
            objective3.AddEntity(_server.AddEntity(1, "crate", _waypoints[2].Position + new Vector3(-50, 0, -50)));
            objective3.AddEntity(_server.AddEntity(1, "crate", _waypoints[2].Position + new Vector3(50, 0, -50)));
            objective3.AddEntity(_server.AddEntity(1, "crate", _waypoints[2].Position + new Vector3(50, 0, 50)));
            objective3.AddEntity(_server.AddEntity(1, "crate", _waypoints[2].Position + new Vector3(-50, 0, 50)));
            objective3.OnSuccess += new MissionObjectiveEvent(objective3_OnSuccess);
            objective3.Waypoint = _waypoints[2];
            AddObjective(objective3);

            MissionTriggerEntityRadius trigger3 = new MissionTriggerEntityRadius(this, _waypoints[2], 200);
            trigger3.OnTriggerActivate += new ScenarioTriggerEvent(trigger3_OnTriggerActivate);
            AddTrigger(trigger3);

            // 4th Objective: Shoot training drone
            MissionObjectiveDestroyEntities objective4 = new MissionObjectiveDestroyEntities(this);
            // Objective 4 starts with no entities. HandleObjectiveComplete adds the drone later
            // and reaches this objective as _objectives[3], so these four AddObjective calls must
            // keep this order.
            objective4.OnSuccess += new MissionObjectiveEvent(objective4_OnSuccess);
            AddObjective(objective4);

            // 5th Objective: Land on Carrier
            AddLandingObjective();

            // Disable all player weapons for now, until we are ready to fire them...
            foreach (Entity ship in _playerShips)
            {
                foreach (Entity.Weapon weapon in ship.Weapons)
                {
                    // Every weapon starts disabled and each change is sent to clients; the
                    // triggers re-enable weapons task by task.
                    weapon.state = Entity.Weapon.State.Disabled;
                    _server.SendUpdateWeapon(ship, weapon);
                }
            }
        }

        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);

            if (state == ZoneState.GamePlay)
            {
                // Activates the first waypoint when play begins; later waypoints advance as
                // objectives complete.
                SetNextActiveWaypoint();
            }
        }

        // Trigger 1: Player arrives at waypoint - push crates around
        private void trigger1_OnTriggerActivate(ScenarioTrigger trigger)
        {
            _server.SendLogMessage("M00_PushCratesTrigger");
            _server.SendShowTimer("M00_TimeRemaining", 90);
            // The objective fails with this text if it is still pending after 90. The displayed
            // timer is a separate message and is given the same duration by hand.
            _objectives[0].SetTimer(MissionObjective.Result.Failed, "M00_FailedPushCratesTimeout", 90);
            RemoveTrigger(trigger);
        }

        // Objective One: Player successfully pushed all crates without destroying them
        private void objective1_OnSuccess()
        {
            _server.SendLogMessage("M00_PushCratesSuccess");
            HandleObjectiveComplete();
        }

        // Trigger 2: Player arrives at waypoint - destroy crates with lasers
        private void trigger2_OnTriggerActivate(ScenarioTrigger trigger)
        {
            _server.SendLogMessage("M00_DestroyCratesWithLasersTrigger");
            _server.SendLogMessage("M00_TargetHelp");
            _server.SendLogMessage("M00_FireLasersHelp");
            _server.SendShowTimer("M00_TimeRemaining", 90);
            _objectives[1].SetTimer(MissionObjective.Result.Failed, "M00_FailedDestroyCratesTimeout", 90);
            RemoveTrigger(trigger);

            // Enable lasers only
            foreach (Entity entity in _playerShips)
            {
                foreach (Entity.Weapon weapon in entity.Weapons)
                {
                    // Beam weapons are set back to Idle to enable them. Everything else, missiles
                    // included, is set to Disabled again.
                    if (weapon.type == Entity.Weapon.Type.Beam)
                    {
                        weapon.state = Entity.Weapon.State.Idle;
                        _server.SendUpdateWeapon(entity, weapon);
                    }
                    else
                    {
                        weapon.state = Entity.Weapon.State.Disabled;
                        _server.SendUpdateWeapon(entity, weapon);
                    }
                }
            }
        }

        // Objective Two: Player successfully destroyed all crates with lasers
        private void objective2_OnSuccess()
        {
            _server.SendLogMessage("M00_DestroyCratesWithLasersSuccess");
            HandleObjectiveComplete();
        }

        // Trigger 3: Player arrives at waypoint - destroy crates with missiles
        private void trigger3_OnTriggerActivate(ScenarioTrigger trigger)
        {
            _server.SendLogMessage("M00_DestroyCratesWithMissilesTrigger");
            _server.SendLogMessage("M00_FireMissilesHelp");
            _server.SendLogMessage("M00_BeCarefulMissiles");
            // No timer is set here; the missile objective fails instead when ammo runs out.
            RemoveTrigger(trigger);

            // Enable missiles only
            foreach (Entity entity in _playerShips)
            {
                foreach (Entity.Weapon weapon in entity.Weapons)
                {
                    // Only Entity-type weapons in the Missile category are enabled, which is the
                    // same test the missile objective uses to count ammo.
                    if (weapon.type == Entity.Weapon.Type.Entity && weapon.category == Entity.Weapon.Category.Missile)
                    {
                        weapon.state = Entity.Weapon.State.Idle;
                        _server.SendUpdateWeapon(entity, weapon);
                    }
                    else
                    {
                        weapon.state = Entity.Weapon.State.Disabled;
                        _server.SendUpdateWeapon(entity, weapon);
                    }
                }
            }
        }

        // Objective Three: Player successfully destroyed all crates with missiles
        private void objective3_OnSuccess()
        {
            _server.SendLogMessage("M00_DestroyCratesWithMissilesSuccess");
            HandleObjectiveComplete();
        }

        // Objective Four: Player successfully destroys training drone
        private void objective4_OnSuccess()
        {
            // Advances the active waypoint and posts the landing help; the landing objective
            // itself was registered in ScenarioStart.
            SetNextActiveWaypoint();
            _server.SendLogMessage("M00_LandingHelp1");
            _server.SendLogMessage("M00_LandingHelp2");
            _server.SendLogMessage("M00_LandingHelp3");
        }

        /// <summary>
        /// Shared completion path for the first three objectives. The drone launches only on a call
        /// that finds all three Succeeded, which is the call after whichever objective finishes
        /// last.
        /// </summary>
        private void HandleObjectiveComplete()
        {
            // Clear timer
            _server.SendShowTimer(string.Empty, 0);

            // Update waypoint
            SetNextActiveWaypoint();

            // If all 3 objectives succeeded, re-enabled weapons and launch training drone
            if (_objectives[0].ObjectiveResult == MissionObjective.Result.Succeeded &&
                _objectives[1].ObjectiveResult == MissionObjective.Result.Succeeded &&
                _objectives[2].ObjectiveResult == MissionObjective.Result.Succeeded)
            {
                _server.SendLogMessage("M00_DestroyTrainingDrone");

                // Enable all weapons
                foreach (Entity entity in _playerShips)
                {
                    foreach (Entity.Weapon weapon in entity.Weapons)
                    {
                        weapon.state = Entity.Weapon.State.Idle;
                        _server.SendUpdateWeapon(entity, weapon);
                    }
                }

                // Create and launch the drone
                Entity drone = _server.AddEntity(1, "ship1", _playerCarrier.GetNextLaunchPointPosition(), _playerCarrier.AngularPos);
                drone.Behaviors.Add(new LaunchBehavior(_server, _playerCarrier, drone));
                drone.Behaviors.Add(new AttackEntityBehavior(_server, drone, _playerShips[0]));
                drone.Behaviors.Add(new WeaponTargetBehavior(_server, drone, WeaponTargetBehavior.Filter.AllEnemies));
                drone.Behaviors.Add(new WeaponTriggerBehavior(drone, 1, 4));

                // Add drone to last objective
                (_objectives[3] as MissionObjectiveDestroyEntities).AddEntity(drone);
            }
        }
    }

    /// <summary>
    /// Special Destoy Entities mission for missiles. If all missiles run out of ammo, then we fail.
    /// </summary>
    public class MissionObjectiveDestroyEntitiesWithMissiles : MissionObjectiveDestroyEntities
    {
        public MissionObjectiveDestroyEntitiesWithMissiles(MissionBaseScenario mission) : base(mission) { }

        public override void Update(GameTime gameTime)
        {
            // base.Update runs first, so if it records a result this frame, the ammo check is
            // skipped.
            base.Update(gameTime);

            // Check if we are out of missiles
            if (ObjectiveResult == Result.Incomplete)
            {
                int ammo = 0;

                // Check out player missile count
                foreach (Entity entity in _mission.PlayerShips)
                {
                    foreach (Entity.Weapon weapon in entity.Weapons)
                    {
                        if (weapon.type == Entity.Weapon.Type.Entity && weapon.category == Entity.Weapon.Category.Missile)
                        {
                            // Ammo is summed over the missile weapons of all player ships, so one
                            // loaded launcher anywhere keeps the objective alive.
                            ammo += weapon.currentAmmo;
                        }
                    }
                }

                // Check missiles in the environment
                if (ammo == 0)
                {
                    // With no ammo left, missiles still in flight are counted so the last volley
                    // can still finish the crates. Any entity in the Missile category counts,
                    // whoever launched it.
                    foreach (Entity entity in _mission.Server.Entities)
                    {
                        if (entity.Category == Entity.CategoryEnum.Missile)
                        {
                            ammo++;
                        }
                    }
                }

                // The objective fails only with zero ammo and zero missiles in flight. With 0 ammo
                // and 1 missile flying, it stays pending until that missile is gone.
                if (ammo == 0)
                {
                    ResultText = "M00_FailedOutOfMissiles";
                    ObjectiveResult = Result.Failed;
                }
            }
        }
    }

    /// <summary>
    /// Special objective that places a group of crates inside a circle. The objective completes once every 
    /// crate has been pushed out of the circle, and fails if any crate is destroyed.
    /// </summary>
    public class MissionObjectiveCratesInCircle : MissionObjective
    {
        /// <summary>
        /// Its position and bounds radius define the zone the crates must leave.
        /// </summary>
        private Entity _circle;
        private List<Entity> _crates = new List<Entity>();

        public MissionObjectiveCratesInCircle(MissionBaseScenario mission, Entity circle) : base(mission)
        {
            _circle = circle;
        }

        /// <summary>
        /// Add a crate to the set of crates that need to be pushed out of the circle.
        /// </summary>
        public void AddCrate(Entity crate)
        {
            _crates.Add(crate);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (ObjectiveResult == Result.Incomplete)
            {
                float radius = _circle.Bounds.Radius;

                // Check for destroyed crates or crates still inside the circle
                foreach (Entity crate in _crates)
                {
                    // A destroyed crate fails the objective at once. However, the scan stops at
                    // the first crate still inside, so a destroyed crate later in the list is seen
                    // only once the crates before it are out.
                    if (crate.Terminate)
                    {
                        ResultText = "M00_FailedPushCratesDestroyed";
                        ObjectiveResult = Result.Failed;
                        return;
                    }
                    else if (Vector3.Distance(_circle.Position, crate.Position) < radius)
                    {
                        // Only the crate's center is tested. With a radius of 50, a crate whose
                        // center is exactly 50 away counts as out even though it still overlaps
                        // the rim.
                        return;
                    }
                }

                // All crates are outside the circle, complete objective
                _circle.CurrentHitPoints = 0;
                // Hit points of the circle and every crate are zeroed on success. Setting
                // Succeeded below makes later updates skip the scan, so these crates no longer
                // affect the result.
                foreach (Entity crate in _crates)
                {
                    crate.CurrentHitPoints = 0;
                }
                ObjectiveResult = Result.Succeeded;
            }
        }
    }
}
