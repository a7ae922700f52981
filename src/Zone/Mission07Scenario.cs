/*
 * Sets up a carrier mission with two objectives that can finish in either order: four pre-placed
 * fighters must land on the player's carrier, and three waves of bombers attacking the carrier
 * must be destroyed. ScenarioStart spawns the player fleet first, because both the fighters and
 * the bombers reference _playerCarrier. It then builds the objectives, whose indices 0 and 1 the
 * success handlers read. The scenario and MissionObjectiveLandFighters each keep their own list of
 * the same fighters. The scenario's list suppresses the standard post-landing handling, and the
 * objective polls its list every update to count landings and detect losses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Mission 7: Land an Assault Formation of ships on the carrier and then destroy the bombers! 
    /// </summary>
    public class Mission07Scenario : MissionBaseScenario
    {
        /// <summary>
        /// Holds the fighters spawned by AddLandingFighter; OnLandingComplete checks membership
        /// here to skip the base handling for them.
        /// </summary>
        private List<Entity> _fightersToLand = new List<Entity>();

        public Mission07Scenario(ZoneServer server) : base(server) { }

        /// <summary>
        /// Adds a landing fighter that is lined up to be landed.
        /// </summary>
        private Entity AddLandingFighter(Vector3 position, int landPoint) 
        {
            // Spawned on team 0 with heading PiOver2, the reverse of the bombers' team 1 and
            // heading -PiOver2.
            Entity entity = _server.AddEntity(0, "ship4", position, MathHelper.PiOver2);

            // Add behaviors
            entity.Behaviors.Add(new WeaponTargetBehavior(_server, entity, WeaponTargetBehavior.Filter.AllEnemies));
            entity.Behaviors.Add(new WeaponTriggerBehavior(entity));
            // The behavior takes the carrier and one of its land points, so _playerCarrier must
            // already exist and landPoint must be a valid index into LandPoints.
            entity.Behaviors.Add(new LineUpForLandingBehavior(_server, _playerCarrier, _playerCarrier.LandPoints[landPoint], entity));

            // Keep fighter in internal list so we don't give it a standard land command when landing is complete
            _fightersToLand.Add(entity);

            return entity;
        }

        /// <summary>
        /// Adds a set of bomber ships all attacking the specified target
        /// </summary>
        private List<Entity> AddBomberWave(int numShips, Vector3 position, Entity target) 
        {
            List<Entity> bombers = new List<Entity>();
            // Spacing comes from the configured bounds of the ship5 type rather than from a
            // spawned entity, so it is known before the first bomber exists.
            float shipRadius = GameMain.Instance.EntityConfig.LoadEntityBounds("ship5").Radius;

            for (int i = 0; i < numShips; i++)
            {
                // Ships line up along negative X, each one diameter plus 175 further left. With a
                // radius of 25 the spacing is 225, so for a wave at x = -1000 the second bomber
                // sits at x = -1225. A numShips of zero returns an empty list.
                Vector3 pos = position - new Vector3(((shipRadius * 2) + 175) * i, 0, 0);
                Entity entity = _server.AddEntity(1, "ship5", pos, -MathHelper.PiOver2);

                // Add behaviors
                entity.Behaviors.Add(new AttackEntityBehavior(_server, entity, target, 200));
                entity.Behaviors.Add(new WeaponTargetBehavior(_server, entity, WeaponTargetBehavior.Filter.AllEnemies));
                entity.Behaviors.Add(new WeaponTriggerBehavior(entity));
                entity.Behaviors.Add(new EnemyBehavior(_server, entity));

                // Add shields as default targets
                entity.HardPointDefaultTargets.Add(entity.GetHardPoint("_shield0"));
                // The default-target change is pushed to clients right after the list is edited,
                // one send per bomber.
                _server.SendUpdateHardPointDefaultTargets(entity);

                bombers.Add(entity);
            }

            return bombers;
        }

        public override void ScenarioStart()
        {
            base.ScenarioStart();

            // Add player entities
            List<string> entities = new List<string>();
            entities.Add("capital2");
            entities.Add("ship4");
            AddPlayerEntities(entities, 2, 2, true, MathHelper.PiOver2);

            // Add additional default targets for main turrets
            _playerCarrier.HardPointDefaultTargets.Add(_playerCarrier.GetHardPoint("_shield0"));
            _playerCarrier.HardPointDefaultTargets.Add(_playerCarrier.GetHardPoint("_shield1"));
            _server.SendUpdateHardPointDefaultTargets(_playerCarrier);

            // Give back the large laser turrets
            List<Entity.Weapon> weapons = new List<Entity.Weapon>();
            // Only weapons whose fixture name starts with the capital_double_laser_light prefix
            // are collected and handed to the new targeting behavior, so that behavior gets just
            // this set.
            foreach (Entity.Weapon weapon in _playerCarrier.Weapons)
            {
                if (weapon.fixtureName.StartsWith("capital_double_laser_light"))
                {
                    weapons.Add(weapon);
                }
            }
            _playerCarrier.Behaviors.Add(new WeaponTargetBehavior(_server, _playerCarrier, WeaponTargetBehavior.Filter.AllEnemies, weapons));

            // Add waypoints
            AddWaypoint(new Vector3(0, 0, -3000));

            // 1st Objective: Land fighters
            {
                // The four fighters sit on the Z axis 2250 apart, from 3000 to 9750, and alternate
                // between land points 0 and 1 so consecutive arrivals use different points.
                MissionObjectiveLandFighters objective1 = new MissionObjectiveLandFighters(this);
                objective1.AddFighter(AddLandingFighter(new Vector3(0, 0, 3000), 0));
                objective1.AddFighter(AddLandingFighter(new Vector3(0, 0, 5250), 1));
                objective1.AddFighter(AddLandingFighter(new Vector3(0, 0, 7500), 0));
                objective1.AddFighter(AddLandingFighter(new Vector3(0, 0, 9750), 1));
                objective1.Waypoint = _waypoints[0];
                objective1.OnSuccess += new MissionObjectiveEvent(objective1_OnSuccess);
                AddObjective(objective1);

                // 2nd Objective: Destroy Bomber Wave
                {
                    // The three waves of two, two and three ships put seven bombers in this one
                    // objective, all targeting the carrier.
                    MissionObjectiveDestroyEntities objective2 = new MissionObjectiveDestroyEntities(this);

                    // Wave 1: A pair of bombers at around the 2-3k area
                    objective2.AddEntity(AddBomberWave(2, new Vector3(-1000, 0, -1500), _playerCarrier));

                    // Wave 2: A pair of bombers at around the 4-5k area that is a little off to the side from Wave 1
                    objective2.AddEntity(AddBomberWave(2, new Vector3(-3000, 0, -2000), _playerCarrier));

                    // Wave 3: A trio of bombers at around the 6-7k area that comes in from the right side
                    objective2.AddEntity(AddBomberWave(3, new Vector3(2000, 0, -4500), _playerCarrier));

                    objective2.OnSuccess += new MissionObjectiveEvent(objective2_OnSuccess);
                    AddObjective(objective2);
                }
            }
        }

        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);

            // Instructions, the first active waypoint and the chatter timer start only on the
            // switch into GamePlay, not at ScenarioStart.
            if (state == ZoneState.GamePlay)
            {
                // Send Player Instructions
                _server.SendLogMessage("M07_Instructions1");
                _server.SendLogMessage("M07_Instructions2");

                // Update waypoint
                SetNextActiveWaypoint();

                // Add delayed Jux chatter trigger
                AddTimerTrigger(new ScenarioTriggerEvent(chatterTimer_OnTriggerActivate), 20);
            }
        }

        /// <summary>
        /// Removes itself first so the chatter fires once. The message is attributed to the first
        /// wingman, so _playerWingman must hold at least one entity when the timer fires.
        /// </summary>
        private void chatterTimer_OnTriggerActivate(ScenarioTrigger trigger)
        {
            // Remove trigger
            RemoveTrigger(trigger);

            // Send message from Jux
            _server.SendLogMessage("M07_Chatter", string.Empty, _playerWingman[0].Id);
        }

        private void objective1_OnSuccess()
        {
            // The objectives can finish in either order, so the hint to do the other one is sent
            // only while that one is still pending.
            if (_objectives[1].ObjectiveResult == MissionObjective.Result.Incomplete)
            {
                _server.SendLogMessage("M07_FightersLandedNowDestroyBombers");
            }
        }

        private void objective2_OnSuccess()
        {
            if (_objectives[0].ObjectiveResult == MissionObjective.Result.Incomplete)
            {
                _server.SendLogMessage("M07_BombersDestroyedNowLandFighters");
            }
        }

        public override void OnLandingComplete(Entity entity)
        {
            // Override this funtion and only run when not a pre-sequenced fighter
            if (!_fightersToLand.Contains(entity))
            {
                // Fighters from this mission's landing objective skip the base handling, so their
                // landing counts only toward MissionObjectiveLandFighters.
                base.OnLandingComplete(entity);
            }
        }
    }

    /// <summary>
    /// Mission Objective to have fighters land on the carrier. This objective will complete once all 
    /// fighters have landed.
    /// </summary>
    public class MissionObjectiveLandFighters : MissionObjective
    {
        /// <summary>
        /// Last observed number of fighters not yet landed. It starts equal to the number added and
        /// is compared on each update to detect new landings.
        /// </summary>
        private int _fightersToLandRemaining;
        private List<Entity> _fightersToLand = new List<Entity>();

        public MissionObjectiveLandFighters(MissionBaseScenario mission) : base(mission) { }

        public void AddFighter(Entity entity)
        {
            _fightersToLand.Add(entity);
            _fightersToLandRemaining++;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // With no fighters added, the objective is never evaluated and stays pending.
            if (ObjectiveResult == Result.Incomplete && _fightersToLand.Count > 0)
            {
                int remaining = 0; 

                // Calculate remaining fighters, if one is destroyed we fail
                foreach (Entity entity in _fightersToLand)
                {
                    if (entity.Terminate)
                    {
                        ResultText = "M07_FailedFighterDestroyed";
                        ObjectiveResult = Result.Failed;
                        return;
                    }
                    else if (entity.Parent != _mission.PlayerCarrier)
                    {
                        // A fighter counts as landed once its Parent is the player carrier; any
                        // other parent, including none, keeps it in the remaining count.
                        remaining++;
                    }
                }

                // Check for a difference and send appropriate messages
                if (remaining != _fightersToLandRemaining)
                {
                    // Messages fire only when the count changes. If two fighters land in the same
                    // update, the count jumps from 4 to 2 and only the message for 2 is sent.
                    _fightersToLandRemaining = remaining;

                    // Send messages for remaining fighters
                    switch (remaining)
                    {
                        // The cases match the four fighters of this mission: counts above 3 send
                        // nothing, and reaching 0 is the only way to succeed.
                        case 3:
                            _mission.Server.SendLogMessage("M07_FighterLanded1");
                            break;
                        case 2:
                            _mission.Server.SendLogMessage("M07_FighterLanded2");
                            break;
                        case 1:
                            _mission.Server.SendLogMessage("M07_FighterLanded3");
                            break;
                        case 0:
                            _mission.Server.SendLogMessage("M07_FighterLanded4");
                            ObjectiveResult = Result.Succeeded;
                            break;
                    }
                }
            }
        }
    }
}
