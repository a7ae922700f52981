/*
 * Runs a mission and defines two timer-driven AI behaviors. Mission05Scenario sets up the player
 * carrier with its engines at zero hit points, an attacking enemy carrier, and three objectives in
 * order: destroy the carrier's heavy double laser, destroy the carrier, then land. Each objective
 * success and the start of gameplay advance the active waypoint, and a respawn trigger keeps
 * sending two-ship "ship3" enemy wings. RearmBehavior and PatrolBehavior each re-arm a one-second
 * timer at the end of every tick: the first sends an entity that is out of missiles and torpedoes
 * to land on a friendly ship, and the second cycles patrol points and chases enemies that come
 * near.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using TelnoVel.Lotus.Network;
using Microsoft.Xna.Framework;
using System.Linq;
#endregion

namespace TelnoVel.Lotus.Zone
{
    public class Mission05Scenario : MissionBaseScenario
    {  
        #region Scenario 

        /// <summary>
        /// Used both when the respawn trigger is created and on every Reset, so all wings share one
        /// interval.
        /// </summary>
        const float _respawnInterval = 110f;       
        Entity _enemyCarrier;
        /// <summary>
        /// How many more times the respawn handler will reset the trigger with a fresh wing after
        /// the first one.
        /// </summary>
        int _respawnCount = 2;

        #endregion

        #region Contructor

        public Mission05Scenario(ZoneServer server)
            : base(server)
        {

        }

        #endregion

        #region Entity Factories

        Entity AddEnemyCarrier(Vector3 position)
        {
            // Team 1 matches PlayerNetworkIds.Enemy. The attack behavior reads _playerCarrier, so
            // this must run after AddPlayerEntities has set it.
            Entity carrier = _server.AddEntity(1, "capital1", position);
            carrier.Behaviors.Add(new WeaponTargetBehavior(_server, carrier, WeaponTargetBehavior.Filter.AllEnemies));
            carrier.Behaviors.Add(new WeaponTriggerBehavior(carrier));
            carrier.Behaviors.Add(new AttackEntityBehavior(_server, carrier, _playerCarrier, 200f, MathHelper.ToRadians(30.0f)));
            // Clients are told about these default hardpoint targets by the send call below.
            // Without it they would not see the change.
            carrier.HardPointDefaultTargets.Add(carrier.GetHardPoint("_weapon4"));
            carrier.HardPointDefaultTargets.Add(carrier.GetHardPoint("_shield0"));
            carrier.HardPointDefaultTargets.Add(carrier.GetHardPoint("_shield1"));
            _server.SendUpdateHardPointDefaultTargets(carrier);

            return carrier;
        }

        #endregion

        #region Scenario

        public override void ScenarioStart()
        {
            base.ScenarioStart();

            // Player Entities
            var playerEntityNames = new List<string> { "capital2", "ship2" };
            // Must come first, because the engine loop, the carrier behaviors and AddEnemyCarrier
            // all use _playerCarrier.
            AddPlayerEntities(playerEntityNames, 2, 2, false, (float)Math.PI/2.0f);
            foreach (var engine in _playerCarrier.Engines)
            {
                // Every engine is set to zero hit points. SendUpdateHitPoints then pushes the new
                // values to clients.
                engine.currentHitPoints = 0;
            }
            _server.SendUpdateHitPoints(_playerCarrier);
            _playerCarrier.Behaviors.Add(new TargetEnemiesBehavior(_server, _playerCarrier));
            _playerCarrier.HardPointDefaultTargets.Add(_playerCarrier.GetHardPoint("_shield0"));
            _playerCarrier.HardPointDefaultTargets.Add(_playerCarrier.GetHardPoint("_shield1"));     
            _server.SendUpdateHardPointDefaultTargets(_playerCarrier);
            
            // Waypoints
            AddWaypoint(new Vector3(-1250f, 0f, -1250f));
            // Both objectives point at _waypoints[0]. The landing waypoint comes second and is
            // reached through SetNextActiveWaypoint.
            AddLandWaypoint();

            // Enemy Entities
            _enemyCarrier = AddEnemyCarrier(new Vector3(-1750f, 0f, -1750f));

           // Find the target for the objective
            Entity.Weapon cannon = null;
            // Only the first weapon whose fixture name has this prefix becomes the objective's
            // hardpoint.
            foreach (var w in _enemyCarrier.Weapons)
            {
                if (w.fixtureName.StartsWith("capital_double_laser_heavy"))
                {
                    cannon = w;
                    break;
                }
            }

            // Respawn trigger
            MissionTriggerRespawn respawnTrigger = new MissionTriggerRespawn(this, AddWing(Team.Enemy, "ship3", 2, Vector3.Zero, null, _enemyCarrier), _respawnInterval);
            // The first wing is created here. Later wings come from the handler when the trigger
            // fires.
            respawnTrigger.OnTriggerActivate += new ScenarioTriggerEvent(respawnTrigger_OnTriggerActivate);
            AddTrigger(respawnTrigger);

            // Do Enemy 0 Objective
            MissionObjectiveDestroyHardpoint objective1 = new MissionObjectiveDestroyHardpoint(this, _enemyCarrier, cannon);
            // Objectives are added in play order: cannon, carrier, then the landing objective
            // added last.
            objective1.OnSuccess += new MissionObjectiveEvent(objective1_OnSuccess);
            objective1.Waypoint = _waypoints[0];
            AddObjective(objective1);

            // Do Enemy 1 Objective
            MissionObjectiveDestroyEntities objective2 = new MissionObjectiveDestroyEntities(this);
            objective2.AddEntity(_enemyCarrier);
            objective2.OnSuccess += new MissionObjectiveEvent(objective2_OnSuccess);
            objective2.Waypoint = _waypoints[0];
            AddObjective(objective2);

            // Landing Objective
            AddLandingObjective();

        }

        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);

            // Send Scenario Instructions
            if (state == ZoneState.GamePlay)
            {
                // On entering GamePlay, the three instruction messages are sent and the first
                // waypoint is activated. A chatter timer is also started with a 30 interval.
                _server.SendLogMessage("M05_Instructions1");
                _server.SendLogMessage("M05_Instructions2");
                _server.SendLogMessage("M05_Instructions3");
                SetNextActiveWaypoint();
                AddTimerTrigger(chatterTimer_OnTriggerActivate, 30f);
            }
        }

        private void chatterTimer_OnTriggerActivate(ScenarioTrigger trigger)
        {
            // The timer removes itself before sending, so the chatter goes out once, tied to the
            // first wingman's Id.
            this.RemoveTrigger(trigger);
            _server.SendLogMessage("M05_Chatter", string.Empty, _playerWingman[0].Id);
        }

        void respawnTrigger_OnTriggerActivate(ScenarioTrigger trigger)
        {
            // With the count starting at 2, the first two activations reset the trigger with a new
            // wing and bring the count to 1, then 0. A third activation leaves the trigger as it
            // is.
            if (_respawnCount > 0)
            {
                (trigger as MissionTriggerRespawn).Reset(AddWing(Team.Enemy, "ship3", 2, Vector3.Zero, null, _enemyCarrier), _respawnInterval);
                _respawnCount--;
            }
        }

        #endregion

        #region Objective events

        void objective1_OnSuccess()
        {

            _server.SendLogMessage("M05_CannonDestroyedSuccess");
            // Each success moves the active waypoint on by one, ending at the landing waypoint.
            SetNextActiveWaypoint();
        }

        void objective2_OnSuccess()
        {

            _server.SendLogMessage("M05_CarrierDestroyedSuccess");
        
            SetNextActiveWaypoint();
        }

       
        #endregion

        
    }

    /// <summary>
    /// Once a second, checks whether the entity has used up all its missile and torpedo ammo. If
    /// so, it queues a landing on a friendly ship that has land points.
    /// </summary>
    public class RearmBehavior : Behavior
    {
        ZoneServer _server;
        private bool _rearmInProgress;

        public RearmBehavior(ZoneServer server, Entity entity)
            : base(entity)
        {
            _server = server;
            SetTimer(1.0f);
        }

        private void DoRearm()
        {
            foreach (Entity entity in _server.Entities)
            {
                // Takes the first same-team entity with land points and picks one of its land
                // points at random. Inserting at index 0 puts landing ahead of the entity's other
                // behaviors.
                if ((entity.LandPoints.Count > 0) && (entity.Team == _entity.Team))
                {
                    _entity.Behaviors.Insert(0, new LineUpForLandingBehavior(_server, entity, entity.LandPoints[_server.Random.Next(entity.LandPoints.Count)], _entity));
                    SendChatterToWing(_server, _entity, "Chatter_OutOfAmmo", string.Empty);
                    // Blocks further ammo checks until OnLaunched clears the flag.
                    _rearmInProgress = true;
                    break;
                }
            }
        }

        public override void OnLaunched()
        {
            _rearmInProgress = false;
        }

        override protected void OnTimer()
        {
            //find our total ammo count
            if (!_rearmInProgress)
            {
                // Only working missile and torpedo weapons count. Two racks at 0/4 give 0 of 8,
                // which triggers a rearm. An entity with only lasers has a max of 0 and never
                // rearms.
                int currentAmmo = 0;
                int maxAmmo = 0;
                foreach (Entity.Weapon weapon in _entity.Weapons)
                {
                    if ((weapon.state != Entity.Weapon.State.Destroyed) && (weapon.state != Entity.Weapon.State.Disabled))
                    {
                        if (weapon.category == Entity.Weapon.Category.Missile || weapon.category == Entity.Weapon.Category.Torpedo)
                        {
                            currentAmmo += weapon.currentAmmo;
                            maxAmmo += weapon.maxAmmo;
                        }
                    }
                }
                if ((currentAmmo == 0) && (maxAmmo > 0))
                {
                    //look for rearm points
                    if ((_entity.Leader == null || _entity.Leader.ThreatHistory.Count == 0))
                    {
                        DoRearm();
                    }
                }
            }
            SetTimer(1.0f);
        }
    }

    /// <summary>
    /// Once a second, moves between patrol points in a loop. It locks onto the first valid enemy
    /// within 250, follows it, and returns to where it broke off the patrol once the target is
    /// released.
    /// </summary>
    public class PatrolBehavior : Behavior
    {
        const float _targetAcquireDist = 250;
        /// <summary>
        /// Measured from _returnToPatrolPoint, not from this entity. A target that stays near the
        /// patrol spot is kept even when it is far from the chaser.
        /// </summary>
        const float _targetReleaseDist = 400;
        const float _targetFollowDist = 50;
        const float _patrolPointTolerance = 25;

        ZoneServer _server;
        int _nextPatrolPoint = 0;
        List<Vector3> _patrolPoints = new List<Vector3>();
        Vector3 _returnToPatrolPoint = Vector3.Zero;
        bool _patrol = true;

        public PatrolBehavior(ZoneServer server, Entity entity)
            : base(entity)
        {
            _server = server;
            SetTimer(1.0f);
        }

        public PatrolBehavior(ZoneServer server, Entity entity, List<Vector3> patrolPoints)
            : this(server, entity)
        {
            _patrolPoints = patrolPoints;
        }

        public void AddPatrolPoint(Vector3 patrolPoint)
        {
            _patrolPoints.Add(patrolPoint);
        }

        override protected void OnTimer()
        {

            // Should we NOT do anything
            if (_patrolPoints.Count == 0)
                return;

            // Kept so the new commands and network updates are sent only when the target actually
            // changes.
            Entity oldTarget = _entity.Target;

            // Has the target drifted too far from our patrol point
            if (_entity.Target != null && Vector3.Distance(_entity.Target.Position, _returnToPatrolPoint) > _targetReleaseDist)
                _entity.Target = null;

            // Find new target if we do not have one
            if (_entity.Target == null)
            {
                foreach (Entity entity in _server.Entities)
                {
                    if (IsValidTarget(entity) && IsEnemy(entity) && _entity.DistanceToEntity(entity) < _targetAcquireDist)
                    {
                        _entity.Target = entity;
                        if (_patrol)
                        {
                            // Recorded only when leaving patrol, so moving from one target to the
                            // next keeps the original return spot.
                            _returnToPatrolPoint = _entity.Position;
                            _patrol = false;
                        }
                        break;
                    }
                }
            }

            // Target changed, update the move command
            if (oldTarget != _entity.Target)
            {
                if (_entity.Target != null)
                {
                    _entity.Command = new FollowMoveCommand(_targetFollowDist);
                }
                else
                {
                    // When the target is lost, the entity heads back to the spot where it broke
                    // off, within 25 units.
                    _entity.Command = new TargetedMoveCommand(_returnToPatrolPoint, _patrolPointTolerance);
                }

                SendUpdateEntityAndTarget();
            }


            // Get next patrol point
            if (_entity.Target == null && _entity.Command == null)
            {
                // Runs only with no target and no command. The modulo cycles the points: with 3
                // points, a counter of 4 gives index 1.
                _entity.Command = new TargetedMoveCommand(_patrolPoints[_nextPatrolPoint % _patrolPoints.Count], _patrolPointTolerance);
                _server.SendUpdateEntity(_entity);

                _nextPatrolPoint++;
                _patrol = true;
            }

            SetTimer(1.0f);
        }

        private void SendUpdateEntityAndTarget()
        {
            // The sub-target is the target's default hardpoint, or null when there is no target.
            _entity.SubTarget = _entity.Target != null ? _entity.Target.GetHardPointDefaultTarget() : null;
            _server.SendUpdateTarget(_entity);
            _server.SendUpdateEntity(_entity);

            if (_entity.Target != null)
                _server.SendUpdateEntity(_entity.Target); // for target health bar
        }
    }
}
