/*
 * Base for objective-driven missions. It builds the player side: a carrier, ships assigned to
 * connected players and AI wingmen up to a minimum count. It also builds waypoint entities and an
 * ordered objective list. Each frame Update first checks for a lost carrier or player ship, then
 * updates the objectives, ends the mission on failure or when every objective has succeeded, and
 * sends free ships that are out of missiles and torpedoes back to the landing waypoint. Landing,
 * rearm and relaunch go through the landing hooks and a 10-second timer trigger. The order of the
 * objective list decides where SetNextActiveWaypoint sends ships and whether AllowRelaunch lets a
 * player launch again. The AddPatrol and AddWing helpers spawn AI groups with standard behavior
 * sets.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Zone
{
    public class MissionBaseScenario : Scenario
    {
        /// <summary>
        /// Parented to the carrier. Ships already heading here are left alone when waypoints are
        /// reassigned.
        /// </summary>
        protected Entity _landingWaypoint;
        /// <summary>
        /// Counts every player-side ship created through AddPlayerEntity or AddPlayerAIEntity,
        /// human or AI, and is compared against minPlayers and maxPlayers.
        /// </summary>
        protected int _playerNum = 0;
        protected Entity _playerCarrier;
        /// <summary>
        /// The first non-carrier player ship, or the carrier when a player is given it. Later
        /// player ships and AI wingmen follow it.
        /// </summary>
        protected Entity _playerWingLeader;
        protected List<Entity> _waypoints = new List<Entity>();
        protected List<Entity> _playerShips = new List<Entity>();
        protected List<Entity> _playerWingman = new List<Entity>();
        protected List<MissionObjective> _objectives = new List<MissionObjective>();
                
        /// <summary>
        /// Cast to int as the team number: Player is 0 and Enemy is 1.
        /// </summary>
        protected enum Team
        {
            Player,
            Enemy
        };

        public MissionBaseScenario(ZoneServer server) : base(server)
        {
        }

        public override bool HasBriefing()
        {
            return true;
        }

        public override bool HasStory()
        {
            return true;
        }

        public override bool HasObjectives()
        {
            return true;
        }

        public List<Entity> PlayerShips
        {
            get { return _playerShips; }
        }
        
        public Entity PlayerCarrier
        {
            get { return _playerCarrier; }
        }

        public List<MissionObjective> Objectives
        {
            get { return _objectives; }
        }

        /// <summary>
        /// Every player gets the same result before the scenario is reported complete.
        /// </summary>
        protected void MissionSucceeded()
        {
            foreach (var player in _server.Players)
            {
                player.Stats.scenarioResult = ZonePlayerStats.ScenarioResult.Success;
                player.Stats.scenarioResultText = "Mission_Success";
            }
            ScenarioComplete();
        }
        
        protected void MissionFailed(string resultText)
        {
            foreach (var player in _server.Players)
            {
                player.Stats.scenarioResult = ZonePlayerStats.ScenarioResult.Failure;
                player.Stats.scenarioResultText = resultText;
            }
            ScenarioComplete();
        }

        protected void MissionFailedShipLost(Entity entity)
        {
            foreach (var player in _server.Players)
            {
                player.Stats.scenarioResult = ZonePlayerStats.ScenarioResult.Failure;
                // The owner of the lost ship gets the ship-lost text; every other player gets the
                // wingman-lost text.
                player.Stats.scenarioResultText = (entity.Player == player) ? "Mission_FailedShipLost" : "Mission_FailedWingmanLost";
            }
            ScenarioComplete();
        }

        /// <summary>
        /// _playerCarrier is null here only when AddPlayerEntities was called with playerIsCarrier
        /// true. The first player then receives the carrier at the origin, and later players get
        /// ships at the carrier's next launch point that launch from it.
        /// </summary>
        private void AddPlayerEntity(ZonePlayer player, string entityName, float entityAngPos)
        {
            if (_playerCarrier == null)
            {
                _playerCarrier = _server.AddEntity((int)Team.Player, entityName, Vector3.Zero, entityAngPos);
                _playerCarrier.Behaviors.Add(new RunwayBehavior(_server, _playerCarrier));
                if (_playerWingLeader == null)
                {
                    _playerWingLeader = _playerCarrier;
                }
                _server.AssignEntityToPlayer(player, _playerCarrier);
                _playerShips.Add(_playerCarrier);
                _playerNum++;
            }
            else
            {
                Entity entity = _server.AddEntity((int)Team.Player, entityName, _playerCarrier.GetNextLaunchPointPosition(), entityAngPos);
                if (_playerWingLeader == null)
                {
                    _playerWingLeader = entity;
                }
                else
                {
                    _playerWingman.Add(entity);
                    entity.Leader = _playerWingLeader;
                    _server.SendUpdateLeader(entity);
                }
                entity.Behaviors.Add(new LaunchBehavior(_server, _playerCarrier, entity));
                _server.AssignEntityToPlayer(player, entity);
                _playerShips.Add(entity);
                _playerNum++;
            }
        }

        /// <summary>
        /// Needs _playerCarrier to exist already. The AI wingman follows the wing leader, fires
        /// only at threats and can rearm.
        /// </summary>
        protected Entity AddPlayerAIEntity(string entityName)
        {
            Entity entity = _server.AddEntity((int)Team.Player, entityName, _playerCarrier.GetNextLaunchPointPosition(), _playerCarrier.AngularPos);
            _playerWingman.Add(entity);
            entity.Leader = _playerWingLeader;
            _server.SendUpdateLeader(entity);
            entity.Behaviors.Add(new LaunchBehavior(_server, _playerCarrier, entity));
            entity.Behaviors.Add(new WingmanBehavior(_server, entity));
            entity.Behaviors.Add(new WeaponTargetBehavior(_server, entity, WeaponTargetBehavior.Filter.Threats));
            entity.Behaviors.Add(new WeaponTriggerBehavior(entity));
            entity.Behaviors.Add(new RearmBehavior(_server, entity));
            _playerNum++;
            return entity;
        }

        protected List<string> _playerEntityNames;
        protected int _idxPlayerEntityNames;
        
        /// <summary>
        /// The index stops at the last name, so extra ships reuse it. For example,
        /// ["capital2","ship4"] yields capital2, ship4, ship4, and so on.
        /// </summary>
        protected string GetNextPlayerEntityName()
        {
            return _playerEntityNames[Math.Min(_idxPlayerEntityNames++, _playerEntityNames.Count-1)];
        }

        protected void AddPlayerEntities(List<string> entityNames, int minPlayers, int maxPlayers, bool playerIsCarrier)
        {
            AddPlayerEntities(entityNames, minPlayers, maxPlayers, playerIsCarrier, 0.0f);
        }

        /// <summary>
        /// Names are consumed in order: the AI carrier (if any) first, then player ships, then AI
        /// fill-ins.
        /// </summary>
        protected void AddPlayerEntities(List<string> entityNames, int minPlayers, int maxPlayers, bool playerIsCarrier, float entityAngPos)
        {
            _playerEntityNames = entityNames;
            _idxPlayerEntityNames = 0;
            
            if (!playerIsCarrier)
            {
                // The AI carrier does not add to _playerNum, so minPlayers and maxPlayers count
                // only the ships around it.
                _playerCarrier = _server.AddEntity((int)Team.Player, GetNextPlayerEntityName(), Vector3.Zero, entityAngPos);
                _playerCarrier.Behaviors.Add(new WeaponTargetBehavior(_server, _playerCarrier, WeaponTargetBehavior.Filter.AllEnemies));
                _playerCarrier.Behaviors.Add(new WeaponTriggerBehavior(_playerCarrier));
                _playerCarrier.Behaviors.Add(new RunwayBehavior(_server, _playerCarrier));
            }

            foreach (var player in _server.Players)
            {
                AddPlayerEntity(player, GetNextPlayerEntityName(), entityAngPos);
                // The limit is checked after adding, so the first connected player always gets a
                // ship.
                if (_playerNum >= maxPlayers)
                {
                    break;
                }
            }

            // Fills remaining slots with AI wingmen.
            while (_playerNum < minPlayers)
            {
                AddPlayerAIEntity(GetNextPlayerEntityName());
            }
        }

        protected Entity AddWaypoint(Vector3 waypointPos)
        {
            // Team -1, so waypoints are never treated as enemies.
            Entity waypoint = _server.AddEntity(-1, "waypoint", waypointPos, 0.0f);
            _waypoints.Add(waypoint);
            return waypoint;
        }

        /// <summary>
        /// Later waypoints shift up by one. Objectives hold entity references, so their waypoints
        /// are unaffected.
        /// </summary>
        protected Entity InsertWaypoint(int index, Vector3 waypointPos)
        {
            Entity waypoint = _server.AddEntity(-1, "waypoint", waypointPos, 0.0f);
            _waypoints.Insert(index, waypoint);
            return waypoint;
        }

        protected Entity AddLandWaypoint()
        {
            return AddLandWaypoint(_playerCarrier);
        }

        protected Entity AddLandWaypoint(Entity carrier)
        {
            // Puts the point just outside the carrier's bounding sphere on its -X side. With
            // center X 0 and radius 200 it becomes (-237.5, 0, 0), which is then placed in world
            // space with the carrier's transform without rotation.
            Vector3 waypointLocalPos = new Vector3(carrier.Bounds.Center.X - carrier.Bounds.Radius - 37.5f, 0, 0);
            Vector3 waypointGlobalPos = Vector3.Transform(waypointLocalPos, carrier.TransformNoRotate);
            _landingWaypoint = AddWaypoint(waypointGlobalPos);
            // The parent link and relative position make the waypoint follow the carrier as it
            // moves.
            _landingWaypoint.Parent = carrier;
            _landingWaypoint.ParentRelativePos = waypointLocalPos;
            _server.SendUpdateParent(_landingWaypoint);
            return _landingWaypoint;
        }

        protected void SetActiveWaypoint(Entity player, Entity waypoint)
        {
            // Clients are only updated when the waypoint actually changes.
            if (player.Waypoint != waypoint)
            {
                player.Waypoint = waypoint;
                _server.SendUpdateWaypoint(player);
            }
        }

        /// <summary>
        /// Only the first objective that has not succeeded is considered. If it has no waypoint,
        /// nothing changes. Otherwise each free ship is pointed at its waypoint. A free ship is one
        /// that is not already on that waypoint, not returning to land, not launching or landing,
        /// and not docked.
        /// </summary>
        protected void SetNextActiveWaypoint()
        {
            bool first = true;
            foreach (var objective in _objectives)
            {
                if (objective.ObjectiveResult != MissionObjective.Result.Succeeded)
                {
                    if (objective.Waypoint == null)
                    {
                        break;
                    }
                    foreach (var ship in _playerShips)
                    {
                        if (ship.Waypoint != objective.Waypoint && 
                            ship.Waypoint != _landingWaypoint &&
                            ship.LaunchLandHost == null &&
                            ship.Parent == null)
                        {
                            SetActiveWaypoint(ship, objective.Waypoint);
                            // Players hear "return to carrier" for the carrier landing waypoint,
                            // "first waypoint" when the list's first objective is still open, and
                            // "next waypoint" otherwise.
                            if (objective.Waypoint == _landingWaypoint && 
                                objective.Waypoint.Parent == _playerCarrier)
                            {
                                _server.SendLogMessageToPlayer(ship.Player, "Mission_ReturnToCarrier");
                            }
                            else if (first)
                            {
                                _server.SendLogMessageToPlayer(ship.Player, "Mission_ProceedFirstWaypoint");
                            }
                            else
                            {
                                _server.SendLogMessageToPlayer(ship.Player, "Mission_ProceedNextWaypoint");
                            }
                        }
                    }
                    break;
                }
                first = false;
            }
        }

        protected void AddObjective(MissionObjective objective)
        {
            _objectives.Add(objective);
        }

        protected void AddLandingObjective()
        {
            var objective = new MissionObjectiveLandAtCarrier(this, _playerCarrier);
            objective.Waypoint = _landingWaypoint;
            AddObjective(objective);
        }

        /// <summary>
        /// AI ships may always relaunch. For players, the objectives are walked in order. A landing
        /// objective for the carrier the ship is docked on is skipped; a landing objective for
        /// another carrier, or any other unfinished objective, allows relaunch. The result is false
        /// once every objective other than that landing one has succeeded.
        /// </summary>
        protected bool AllowRelaunch(Entity entity)
        {
            if (entity.Player == null)
            {
                return true;
            }

            foreach (var objective in _objectives)
            {
                if (objective is MissionObjectiveLandAtCarrier)
                {
                    if ((objective as MissionObjectiveLandAtCarrier).Carrier == entity.Parent)
                    {
                        continue;
                    }
                    return true;
                }
                else if (objective.ObjectiveResult != MissionObjective.Result.Succeeded)
                {
                    return true;
                }
            }

            return false;
        }

        public override void OnLandingStart(Entity entity)
        {
            _server.SendLogMessageToPlayer(entity.Player, "Mission_LandingStart");
        }

        public override void OnLandingComplete(Entity entity)
        {
            _server.SendLogMessageToPlayer(entity.Player, "Mission_LandingComplete");

            // Clears the landing waypoint so SetNextActiveWaypoint can give this ship a new one
            // after relaunch.
            if (entity.Waypoint == _landingWaypoint)
            {
                SetActiveWaypoint(entity, null);
            }

            if (AllowRelaunch(entity))
            {
                // The trigger's Tag carries the entity to OnRelaunchTimer. The 10 seconds match
                // the countdown shown to the player.
                var trigger = new ScenarioTriggerTimer(this, 10);
                trigger.OnTriggerActivate += new ScenarioTriggerEvent(OnRelaunchTimer);
                trigger.Tag = entity;
                AddTrigger(trigger);
                _server.SendLogMessageToPlayer(entity.Player, "Mission_RearmAndLaunchMessage");
                _server.SendShowTimerToPlayer(entity.Player, "Mission_RearmAndLaunchTimer", 10);
            }
        }

        public override void OnLaunchComplete(Entity entity)
        {
            SetNextActiveWaypoint();
        }

        /// <summary>
        /// Runs once: the trigger removes itself. The carrier is taken from entity.Parent, so the
        /// entity must still be docked. Empty text with 0 hides the player's countdown.
        /// </summary>
        void OnRelaunchTimer(ScenarioTrigger trigger)
        {
            var entity = trigger.Tag as Entity;
            RemoveTrigger(trigger);
            _server.SendShowTimerToPlayer(entity.Player, string.Empty, 0);
            foreach (var weapon in entity.Weapons)
            {
                weapon.currentAmmo = weapon.maxAmmo;
                _server.SendUpdateWeapon(entity, weapon);
            }
            var carrier = entity.Parent;
            entity.Position = carrier.GetNextLaunchPointPosition();
            _server.SendUpdateEntity(entity);
            // Inserting at index 0 places the launch behavior first in the entity's behavior list.
            entity.Behaviors.Insert(0, new LaunchBehavior(_server, carrier, entity));
        }

        protected void InsertObjective(int index, MissionObjective objective)
        {
            _objectives.Insert(index, objective);
        }

        /// <summary>
        /// Losses are checked before objectives, and each end-of-mission call returns at once, so
        /// at most one result is reported per frame and triggers are not updated on that frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (_playerCarrier != null && _playerCarrier.Terminate)
            {
                MissionFailed("Mission_FailedCarrierLost");
                return;
            }
            else
            {
                foreach (var playerEntity in _playerShips)
                {
                    if (playerEntity.Terminate)
                    {
                        MissionFailedShipLost(playerEntity);
                        return;
                    }
                }
            }
            
            if (_objectives.Count > 0)
            {
                bool complete = true;
                
                // Iterates over a copy because an objective's update can fire handlers that insert
                // objectives (see InsertObjective), which would break enumeration of the live
                // list.
                foreach (var objective in new List<MissionObjective>(_objectives))
                {
                    objective.Update(gameTime);
                    if (objective.ObjectiveResult == MissionObjective.Result.Failed)
                    {
                        MissionFailed(string.IsNullOrEmpty(objective.ResultText) ? "Mission_FailedGeneric" : objective.ResultText);
                        return;
                    }
                    else if (objective.ObjectiveResult != MissionObjective.Result.Succeeded)
                    {
                        complete = false;
                    }
                }
                
                if (complete)
                {
                    MissionSucceeded();
                    return;
                }

                // For free ships, totals current and maximum ammo over working missile and torpedo
                // weapons. Example: racks at 0/4 and 0/2 give 0 of 6, and the ship is sent back to
                // rearm. Ships with no such weapons (total 0) are never sent. Once a ship's
                // waypoint is the landing waypoint it is excluded, so the message is sent once.
                foreach (var playerEntity in _playerShips)
                {
                    if (playerEntity.Waypoint != _landingWaypoint &&
                        playerEntity.LaunchLandHost == null &&
                        playerEntity.Parent == null)
                    {
                        int ammoLeft = 0;
                        int ammoTotal = 0;
                        foreach (var weapon in playerEntity.Weapons)
                        {
                            if (weapon.state != Entity.Weapon.State.Destroyed &&
                                weapon.state != Entity.Weapon.State.Disabled &&
                                (weapon.category == Entity.Weapon.Category.Missile || weapon.category == Entity.Weapon.Category.Torpedo))
                            {
                                ammoLeft += weapon.currentAmmo;
                                ammoTotal += weapon.maxAmmo;
                            }
                        }
                        if (ammoLeft == 0 && ammoTotal > 0)
                        {
                            SetActiveWaypoint(playerEntity, _landingWaypoint);
                            _server.SendLogMessageToPlayer(playerEntity.Player, "Mission_ReturnToCarrierToRearm");
                        }
                    }
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Each wingman follows the ship created just before it (leader is reassigned at the end of
        /// each pass), which forms a chain rather than all following the first. Offsets run along
        /// -X from the first patrol point by (2 × previous ship's radius + 10) × j. EnemyBehavior
        /// is added only to enemy ships whose name does not start with "drone".
        /// </summary>
        protected List<Entity> AddPatrol(Team team, string shipName, int numShips, List<Vector3> patrolPoints)
        {
            var ret = new List<Entity>();
            Entity leader = _server.AddEntity((int)team, shipName, patrolPoints[0]);
            leader.Behaviors.Add(new PatrolBehavior(_server, leader, patrolPoints));
            leader.Behaviors.Add(new WeaponTargetBehavior(_server, leader, WeaponTargetBehavior.Filter.AllEnemies));
            leader.Behaviors.Add(new WeaponTriggerBehavior(leader));
            leader.Behaviors.Add(new RearmBehavior(_server, leader));
            if (team == Team.Enemy && !shipName.StartsWith("drone"))
            {
                leader.Behaviors.Add(new EnemyBehavior(_server, leader));
            }
            ret.Add(leader);
            
            for (int j = 1; j < numShips; j++)
            {
                Entity wingman = _server.AddEntity((int)team, shipName, patrolPoints[0] - new Vector3((leader.Bounds.Radius*2 + 10) * j, 0, 0));
                wingman.Leader = leader;
                _server.SendUpdateLeader(wingman);
                wingman.Behaviors.Add(new WingmanBehavior(_server, wingman));
                wingman.Behaviors.Add(new WeaponTargetBehavior(_server, wingman, WeaponTargetBehavior.Filter.AllEnemies));
                wingman.Behaviors.Add(new WeaponTriggerBehavior(wingman));
                wingman.Behaviors.Add(new RearmBehavior(_server, wingman));
                leader = wingman;
                if (team == Team.Enemy && !shipName.StartsWith("drone"))
                {
                    wingman.Behaviors.Add(new EnemyBehavior(_server, wingman));
                }
                ret.Add(wingman);
            }
            
            return ret;
        }

        protected List<Entity> AddWing(Team team, string shipName, int numShips, Vector3 position)
        {
            return AddWing(team, shipName, numShips, position, null, null);
        }

        protected List<Entity> AddWing(Team team, string shipName, int numShips, Vector3 position, Entity target)
        {
            return AddWing(team, shipName, numShips, position, target, null);
        }

        /// <summary>
        /// With a carrier, every ship spawns at the carrier's next launch point with the carrier's
        /// angle and launches from it. Without one, ships are offset along -X from position. All
        /// wingmen follow the first ship. With no target, the leader attacks any enemy and fires at
        /// all enemies; with a target, it attacks that entity and fires only at threats.
        /// </summary>
        protected List<Entity> AddWing(Team team, string shipName, int numShips, Vector3 position, Entity target, Entity carrier)
        {
            var ret = new List<Entity>();
            
            Vector3 entityPos = (carrier != null) ? carrier.GetNextLaunchPointPosition() : position;
            float entityAngPos = (carrier != null) ? carrier.AngularPos : 0.0f;
            
            Entity leader = _server.AddEntity((int)team, shipName, entityPos, entityAngPos);

            if (carrier != null)
            {
                leader.Behaviors.Add(new LaunchBehavior(_server, carrier, leader));
            }

            if (target == null)
            {
                leader.Behaviors.Add(new AttackEnemiesBehavior(_server, leader));
                leader.Behaviors.Add(new WeaponTargetBehavior(_server, leader, WeaponTargetBehavior.Filter.AllEnemies));
            }
            else
            {
                leader.Behaviors.Add(new AttackEntityBehavior(_server, leader, target));
                leader.Behaviors.Add(new WeaponTargetBehavior(_server, leader, WeaponTargetBehavior.Filter.Threats));
            }
            leader.Behaviors.Add(new WeaponTriggerBehavior(leader));
            leader.Behaviors.Add(new RearmBehavior(_server, leader));
            if (team == Team.Enemy && !shipName.StartsWith("drone"))
            {
                leader.Behaviors.Add(new EnemyBehavior(_server, leader));
            }

            ret.Add(leader);
            
            for (int j = 1; j < numShips; j++)
            {
                Vector3 wingmanPos = (carrier != null) ? carrier.GetNextLaunchPointPosition() : position - new Vector3((leader.Bounds.Radius*2 + 10) * j, 0, 0);
                Entity wingman = _server.AddEntity((int)team, shipName, wingmanPos, entityAngPos);
                wingman.Leader = leader;
                _server.SendUpdateLeader(wingman);
                if (carrier != null)
                {
                    wingman.Behaviors.Add(new LaunchBehavior(_server, carrier, wingman));
                }
                wingman.Behaviors.Add(new WingmanBehavior(_server, wingman));
                wingman.Behaviors.Add(new WeaponTargetBehavior(_server, wingman, WeaponTargetBehavior.Filter.Threats));
                wingman.Behaviors.Add(new WeaponTriggerBehavior(wingman));
                wingman.Behaviors.Add(new RearmBehavior(_server, wingman));
                if (team == Team.Enemy && !shipName.StartsWith("drone"))
                {
                    wingman.Behaviors.Add(new EnemyBehavior(_server, wingman));
                }
                ret.Add(wingman);
            }
            
            return ret;
        }
    }
}
