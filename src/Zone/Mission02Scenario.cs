/*
 * Sets up an ambush: the player carrier and wing spawn, a stranded friendly ship waits near the
 * first waypoint with two enemy ships close by, and five more enemies are placed beside asteroids.
 * Destroying the first pair completes objective 1, which turns a surviving ship into a wingman and
 * starts a ships-remaining display. Objective 2 covers the five hidden ships. While it runs,
 * Update watches the remaining count, and on each change the objective's waypoint is moved near
 * the nearest survivor. Objectives are read back by index, so the two destroy objectives must be
 * added first and second.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System;

namespace TelnoVel.Lotus.Zone
{
    public class Mission02Scenario : MissionBaseScenario
    {
        private Entity _victim;

        /// <summary>
        /// These two counts are cached so that Update sends progress only when the remaining count
        /// changes. The flag is true only between the success of objective 1 and the success of
        /// objective 2.
        /// </summary>
        private int _remainingEnemyShips;
        private int _totalEnemyShips;
        private bool _showEnemyShipsProgress=false;

        /// <summary>
        /// The fixed seed of 100 gives the same random sequence on each run, and this one generator
        /// drives the asteroid field, the spawn spots and the waypoint jitter.
        /// </summary>
        private Random _rand = new Random(100);

        public Mission02Scenario(ZoneServer server)
            : base(server)
        {
        }

        public override void ScenarioStart()
        {
            base.ScenarioStart();

            //Players
            List<string> players = new List<string>();
            players.Add("capital2");
            players.Add("ship4");

            AddPlayerEntities(players, 2, 2, false, MathHelper.PiOver2);

            //Move carrier
            _playerCarrier.Command = new TargetedMoveCommand(new Vector3(0, 0, -2000));
            // Each change of Command is followed by SendUpdateEntity so the server sends out the
            // new state.
            _server.SendUpdateEntity(_playerCarrier);

            //Add our victim
            _victim = AddWing(Team.Player, "ship4", 1, new Vector3(-200, 0, -1500))[0];
            MissionTriggerEntityRadius victimGreetingTrigger = new MissionTriggerEntityRadius(this, _victim, 250f);
            victimGreetingTrigger.OnTriggerActivate += new ScenarioTriggerEvent(victimGreetingTrigger_OnTriggerActivate);
            // The handler removes this trigger, so the greeting is sent at most once.
            AddTrigger(victimGreetingTrigger);

            //Waypoints
            AddWaypoint(new Vector3(-300, 0, -1500));
            AddWaypoint(new Vector3(-500, 0, -500));
            AddLandWaypoint();

            //Objective 1: Rescue the stranded wingman.   Triggers the ambush.
            MissionObjectiveDestroyEntities objective1 = new MissionObjectiveDestroyEntities(this);
            // Two enemy "ship3" ships spawn at x -600, 400 units from the victim at x -200.
            objective1.AddEntity(AddWing(Team.Enemy, "ship3", 2, new Vector3(-600, 0, -1500)));
            objective1.OnSuccess += new MissionObjectiveEvent(objective1_OnSuccess);
            objective1.Waypoint = _waypoints[0];
            AddObjective(objective1);

            //Objective 2: Kill all enemy fighters - Spawns a bunch of asteroids, some marginally dangerous enemy reinforcements
            MissionObjectiveDestroyEntities objective2 = new MissionObjectiveDestroyEntities(this);
            objective2.OnSuccess += new MissionObjectiveEvent(objective2_OnSuccess);
            objective2.Waypoint = _waypoints[1];
            AddObjective(objective2);

            //Triggered by success of objective 1
            List<Entity> asteroids = AddAsteroids(_rand, 100, new Rectangle(-1000, -1500, 500, 2000));
            for (int i = 0; i < 5; ++i)
            {
                // With i < 2, indices 0 and 1 spawn "ship5" and indices 2 to 4 spawn "ship3".
                bool capital = i < 2;
                string entityName = capital ? "ship5" : "ship3";

                //Make sure we don't spawn on top of entities
                BoundingSphere bounds = GameMain.Instance.EntityConfig.LoadEntityBounds(entityName);
                // The spacing is the asteroid radius plus the ship's bounding radius plus 5. For
                // example, 20 + 15 + 5 gives 40.
                Vector3 position = Helpers.RandomPositionNearby(_rand, asteroids[i].Position, asteroids[i].Bounds.Radius + bounds.Radius + 5.0f);
                if (!this.CanAddEntityWithoutCollision(entityName, position))
                {
                    // Decrementing i retries the same asteroid with a fresh random position until
                    // a spot is free.
                    i--;
                    continue;
                }

                //Add the ship, make sure he'll open fire and attack our wing
                Entity entity = _server.AddEntity((int)Team.Enemy, entityName, position, (float)(_rand.NextDouble() * Math.PI * 2));
                entity.Behaviors.Add(new AmbushBehavior(_server, entity));
                entity.Behaviors.Add(new AttackEnemiesBehavior(_server, entity));
                entity.Behaviors.Add(new WeaponTargetBehavior(_server, entity, WeaponTargetBehavior.Filter.AllEnemies));
                entity.Behaviors.Add(new WeaponTriggerBehavior(entity));
                entity.Behaviors.Add(new EnemyBehavior(_server, entity));

                //Capital blocks shots with his shield.   Won't block when a player destroys him, but this will only tick upwards in value
                if (capital)
                {
                    entity.HardPointDefaultTargets.Add(entity.GetHardPoint("_shield0"));
                    _server.SendUpdateHardPointDefaultTargets(entity);
                }

                //Add to kill list
                objective2.AddEntity(entity);
            }

            //LANDING TRIGGER
            AddLandingObjective();
        }

        private void victimGreetingTrigger_OnTriggerActivate(ScenarioTrigger trigger)
        {
            // The trigger is removed first; the greeting is skipped if the victim was destroyed
            // before it fired.
            RemoveTrigger(trigger);
            if (!_victim.Terminate)
            {
                _server.SendLogMessage("M02_VictimGreeting", string.Empty, _victim.Id);
            }
        }

        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);

            // Entering GamePlay sends the opening messages and activates the first waypoint.
            if (state == ZoneState.GamePlay)
            {
                _server.SendLogMessage("M02_Ambushed");
                _server.SendLogMessage("M02_DestroyEnemyFighters");
                SetNextActiveWaypoint();
            }
        }

        private void objective1_OnSuccess()
        {
            //If we succeeded, fix up our wingman, and set him to follow the wingLeader.   Also get the amount of remaining ships
            if (_objectives[0].ObjectiveResult == MissionObjective.Result.Succeeded)
            {
                if (_victim.Terminate)
                {
                    _server.SendLogMessage("M02_VictimKilled");
                }
                else
                {
                    _server.SendLogMessage("M02_VictimSurvived", string.Empty, _victim.Id);

                    //Fix up our wingman behaviors
                    _victim.RemoveBehavior(typeof(AttackEnemiesBehavior));
                    _victim.Behaviors.Add(new WingmanBehavior(this._server, _victim));

                    _victim.Leader = _playerWingLeader;
                    _server.SendUpdateLeader(_victim);
                }

                //More chatter
                _server.SendLogMessage("M02_SeekAndDestroy1");
                _server.SendLogMessage("M02_SeekAndDestroy2");
                _server.SendLogMessage("M02_SeekAndDestroy3");

                //Start checking for ship updates, to update remaining entity markers
                MissionObjectiveDestroyEntities objective = Objectives[1] as MissionObjectiveDestroyEntities;
                _totalEnemyShips = objective.EntitiesTotal;
                _remainingEnemyShips = objective.EntitiesRemaining;
                _showEnemyShipsProgress = true;
                UpdateEnemyShipsRemaining();
            }

            SetNextActiveWaypoint();
        }

        private void objective2_OnSuccess()
        {
            _showEnemyShipsProgress = false;
            // The progress display is cleared by sending an empty key with zero counts.
            _server.SendShowProgress(string.Empty, 0, 0);
            SetNextActiveWaypoint();
        }

        private void UpdateEnemyShipsRemaining()
        {
            MissionObjectiveDestroyEntities objective = Objectives[1] as MissionObjectiveDestroyEntities;

            // The nearest remaining enemy to the wing leader is found. Objective 2's waypoint
            // moves to a random point near it, using distance arguments 0 and 50. If no enemy
            // remains, only the progress is sent.
            Entity nearestEntity = objective.GetNearestRemainingEntity(_playerWingLeader.Position);
            if (nearestEntity != null)
            {
                objective.Waypoint.Position = Helpers.RandomPositionNearby(_rand, nearestEntity.Position, 0.0f, 50.0f);
                _server.SendUpdateEntity(objective.Waypoint);
            }
            _server.SendShowProgress("M02_ShipsRemaining", _remainingEnemyShips, _totalEnemyShips);
        }

        public override void Update(GameTime gameTime)
        {
            if (_showEnemyShipsProgress)
            {
                MissionObjectiveDestroyEntities objective = Objectives[1] as MissionObjectiveDestroyEntities;
                int remaining = objective.EntitiesRemaining;
                // The count is compared each frame, so a drop from 5 to 4 sends exactly one
                // update.
                if (remaining != _remainingEnemyShips)
                {
                    _remainingEnemyShips = remaining;
                    UpdateEnemyShipsRemaining();
                }
            }

            base.Update(gameTime);
        }
    }
}
