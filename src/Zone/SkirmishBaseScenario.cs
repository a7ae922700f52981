/*
 * Runs team-against-team skirmishes. Derived scenarios fill _teams, place carriers with AddCarrier
 * and then call AddPlayerEntities, which gives each connected player a ship and fills open slots
 * with AI ships. Each Update removes destroyed ships, starts a 10-second respawn timer while the
 * team's respawn budget allows, and ends the match when a carrier is destroyed or a team has no
 * ships and no respawns pending. Landing on a carrier starts the same kind of timer, after which
 * that ship is rearmed and relaunched. RespawnInfo rides on each timer's Tag, and _pendingRespawns
 * counts timers not yet fired.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Base class for skirmish scenarios. 
    /// </summary>
    /// <remarks>
    /// This base supports interchangeable attributes for number of teams, carriers, etc.
    /// Default Behavior: USE ALL THE ATTRIBUTES!
    /// </remarks>
    public class SkirmishBaseScenario : Scenario
    {
        /// <summary>
        /// Marks a team with unlimited respawns; Update checks for it before the budget branch, so
        /// the count is never decremented.
        /// </summary>
        const int _infiniteRespawn = -1;

        protected List<Team> _teams = new List<Team>();
        /// <summary>
        /// _teamNum must equal the team's index in _teams, because entity team numbers and player
        /// TeamIds are used both to index _teams and to compare against _teamNum.
        /// </summary>
        protected class Team
        {
            public int _teamNum = 0;
            /// <summary>
            /// With no carrier, ships spawn at _spawnPoint with angle 0 and get no launch
            /// behaviour.
            /// </summary>
            public Entity _carrier = null;
            public string _carrierName = string.Empty;
            public List<Entity> _ships = new List<Entity>();
            /// <summary>
            /// Must hold at least one name, since GetNextShipName takes the index modulo its count.
            /// </summary>
            public List<string> _shipNames;
            public int _idxShipName = 0;
            public int _respawns = _infiniteRespawn;
            /// <summary>
            /// Raised when a respawn or relaunch timer is started and lowered when it fires, so a
            /// team with an empty _ships list is not judged beaten while a ship is on its way.
            /// </summary>
            public int _pendingRespawns = 0;
            public Vector3 _spawnPoint = Vector3.Zero;
        }

        /// <summary>
        /// A non-null entity means an existing ship is relaunched when the timer fires; a null
        /// entity means a new ship is created then.
        /// </summary>
        protected class RespawnInfo
        {
            public ZonePlayer player;
            public Team team;
            public Entity entity;

            public RespawnInfo(ZonePlayer player, Team team, Entity entity)
            {
                this.player = player;
                this.team = team;
                this.entity = entity;
            }
        }

        public SkirmishBaseScenario(ZoneServer server)
            : base(server)
        { }
        protected void AddLandWaypoint(Entity carrier)
        {
            // Sits 37.5 units past the edge of the carrier's bounding sphere on the negative x
            // side; a centre X of 0 and radius 100 give x = -137.5.
            Vector3 relativePos = new Vector3(carrier.Bounds.Center.X - carrier.Bounds.Radius - 37.5f, 0f, 0f);
            Vector3 worldPos = Vector3.Transform(relativePos, carrier.TransformNoRotate);
            Entity waypoint = _server.AddEntity(-1, "waypoint", worldPos, 0f);
            // Parenting with the stored relative offset keeps the waypoint at that spot as the
            // carrier moves.
            waypoint.Parent = carrier;
            waypoint.ParentRelativePos = relativePos;
            _server.SendUpdateParent(waypoint);
        }
        /// <summary>
        /// _teams[teamNum] must already exist with _carrierName set, and teamNum also becomes the
        /// carrier's entity team.
        /// </summary>
        protected void AddCarrier(Int32 teamNum, Vector3 position, float angle)
        {
            Team team = _teams[teamNum];

            Entity carrier = _server.AddEntity(teamNum, team._carrierName, position, angle);
            carrier.Behaviors.Add(new WeaponTargetBehavior(_server, carrier, WeaponTargetBehavior.Filter.AllEnemies));
            carrier.Behaviors.Add(new WeaponTriggerBehavior(carrier));
            carrier.Behaviors.Add(new RunwayBehavior(_server, carrier));
            team._carrier = carrier;

            AddLandWaypoint(carrier);

            // only make the shield hardpoints the auto targets
            carrier.HardPointDefaultTargets.Add(carrier.GetHardPoint("_shield0"));
            carrier.HardPointDefaultTargets.Add(carrier.GetHardPoint("_shield1"));
            
            // Sent once, after both shield hardpoints are added, so clients receive the complete
            // target list.
            _server.SendUpdateHardPointDefaultTargets(carrier);
        }
        protected string GetNextShipName(Team team)
        {
            // The postfix increment cycles through the names: with {ship3, ship5}, calls return
            // ship3, ship5, ship3 and so on.
            return team._shipNames[team._idxShipName++ % team._shipNames.Count];
        }
        /// <summary>
        /// Creates the players’ entities. This base implementation assumes that 
        /// no NPC entities will be present and each team has the same number of 
        /// ships specified by the attribute GameScenarioNumPlayersPerTeam.
        /// </summary>
        /// <remarks>
        /// This implementation does not support adding multi-membered teams.
        /// </remarks>
        protected void AddPlayerEntities()
        {
            GameInfo gameInfo = GameMain.Instance.Info;
            int numPlayersAdded = 0;
            foreach (ZonePlayer player in _server.Players)
            {
                AddPlayerEntity(player);
                numPlayersAdded++;
            }

            // Human players come first, then AI fills each team in order up to the per-team count
            // until the total is reached; with 2 teams of 2, 4 players in all and one human on
            // team 0, AI gets one slot on team 0 and two on team 1.
            for (int teamId = 0; numPlayersAdded < gameInfo.GameScenarioNumPlayers && teamId < gameInfo.GameScenarioNumTeams; )
            {
                if (_teams[teamId]._ships.Count < gameInfo.GameScenarioNumPlayersPerTeam)
                {
                    AddPlayerEntityForAI(teamId);
                    numPlayersAdded++;
                }
                else
                {
                    ++teamId;
                }
            }
        }
        protected void AddPlayerEntity(ZonePlayer player)
        {
            Team team = _teams[player.TeamId];
            // With a carrier, the ship starts at its next launch point facing the carrier's
            // heading, and the launch behaviour below moves it off the carrier.
            Vector3 position = team._carrier == null ? team._spawnPoint : team._carrier.GetNextLaunchPointPosition();
            float angle = team._carrier == null ? 0f : team._carrier.AngularPos;
            Entity entity = _server.AddEntity(player.TeamId, GetNextShipName(team), position, angle);
            if (team._carrier != null)
            {
                entity.Behaviors.Add(new LaunchBehavior(_server, team._carrier, entity));
            }
            _server.AssignEntityToPlayer(player, entity);
            team._ships.Add(entity);
        }
		/// <summary>
		/// Same placement as AddPlayerEntity, but no player is assigned and AI behaviours are added
		/// instead.
		/// </summary>
		protected void AddPlayerEntityForAI(int teamId)
        {
            Team team = _teams[teamId];
            Vector3 position = team._carrier == null ? team._spawnPoint : team._carrier.GetNextLaunchPointPosition();
            float angle = team._carrier == null ? 0f : team._carrier.AngularPos;
            Entity entity = _server.AddEntity(teamId, GetNextShipName(team), position, angle);
            if (team._carrier != null)
            {
                entity.Behaviors.Add(new LaunchBehavior(_server, team._carrier, entity));
            }

            AddBehaviorsForAI(entity);
            _teams[teamId]._ships.Add(entity);
        }

        /// <summary>
        /// Add behaviors for AI player.
        /// </summary>
        /// <param name="entity"></param>
        protected virtual void AddBehaviorsForAI(Entity entity)
        {
            // Virtual so derived scenarios can give AI ships different behaviour; the base set
            // attacks, aims, fires and rearms.
            entity.Behaviors.Add(new AttackEnemiesBehavior(_server, entity));
            entity.Behaviors.Add(new WeaponTargetBehavior(_server, entity, WeaponTargetBehavior.Filter.AllEnemies));
            entity.Behaviors.Add(new WeaponTriggerBehavior(entity));
            entity.Behaviors.Add(new RearmBehavior(_server, entity));

        }
        public override void OnLandingStart(Entity entity)
        {
            _server.SendLogMessageToPlayer(entity.Player, "Mission_LandingStart");
        }
        public override void OnLandingComplete(Entity entity)
        {
            _server.SendLogMessageToPlayer(entity.Player, "Mission_LandingComplete");

            // The landed entity goes into RespawnInfo, so OnRespawnTimer takes the relaunch branch
            // and rearms this same ship after 10 seconds.
            ScenarioTriggerTimer trigger = new ScenarioTriggerTimer(this, 10f);
            trigger.OnTriggerActivate += new ScenarioTriggerEvent(OnRespawnTimer);
            trigger.Tag = new RespawnInfo(entity.Player, _teams[entity.Team], entity);

            AddTrigger(trigger);
            // Counted as pending so the team is not judged out of ships while the ship is docked.
            _teams[entity.Team]._pendingRespawns++;

            _server.SendLogMessageToPlayer(entity.Player, "Mission_RearmAndLaunchMessage");
            _server.SendShowTimerToPlayer(entity.Player, "Mission_RearmAndLaunchTimer", 10f);
        }
        public override void OnEntityDamaged(Entity damagedEntity, Entity sourceEntity)
        {
            // Only kills count here: the entity must be on a real team (team 0 or above) and
            // already marked for termination.
            if (damagedEntity.Team >= 0 && damagedEntity.Terminate)
            {
                if (damagedEntity.Category == Entity.CategoryEnum.Fighter ||
                    damagedEntity.Category == Entity.CategoryEnum.Bomber ||
                    damagedEntity.Category == Entity.CategoryEnum.Capital ||
                    damagedEntity.Category == Entity.CategoryEnum.Platform)
                {
                    // Both sides human: each player is told the other's name; otherwise only the
                    // human side gets a message, chosen by whether the victim was friendly.
                    if (sourceEntity.Player != null && damagedEntity.Player != null)
                    {
                        _server.SendLogMessageToPlayer(sourceEntity.Player, "Skirmish_YouDestroyedPlayer", damagedEntity.Player.Name);
                        _server.SendLogMessageToPlayer(damagedEntity.Player, "Skirmish_YouWereDestroyedByPlayer", sourceEntity.Player.Name);
                    }
                    else if (sourceEntity.Player != null)
                    { 
                        if (sourceEntity.Team == damagedEntity.Team)
                        {
                            _server.SendLogMessageToPlayer(sourceEntity.Player, "Skirmish_YouDestroyedCpuFriendly");
                        }
                        else
                        {
                            _server.SendLogMessageToPlayer(sourceEntity.Player, "Skirmish_YouDestroyedCpuEnemy");
                        }
                    }
                    else if (damagedEntity.Player != null)
                    {
                        _server.SendLogMessageToPlayer(damagedEntity.Player, "Skirmish_YouWereDestroyedByCpu");
                    }
                }
            }
        }

        /// <summary>
        /// Handles both the post-landing relaunch and the post-loss respawn; removing the trigger
        /// makes each timer fire once.
        /// </summary>
        private void OnRespawnTimer(ScenarioTrigger trigger)
        {
            RespawnInfo respawnInfo = trigger.Tag as RespawnInfo;

            RemoveTrigger(trigger);

            _server.SendShowTimerToPlayer(respawnInfo.player, string.Empty, 0f);

            // respawn at currently docked carrier
            if (respawnInfo.entity != null)
            {
                // reset ammo
                foreach (Entity.Weapon weapon in respawnInfo.entity.Weapons)
                {
                    // Ammo is refilled and each weapon is sent to clients one by one.
                    weapon.currentAmmo = weapon.maxAmmo;
                    _server.SendUpdateWeapon(respawnInfo.entity, weapon);
                }

                // send the current entity back to last parent with launch
                Entity parent = respawnInfo.entity.Parent;
                // Relies on the entity having a parent, which landing or Respawn set to the
                // carrier.
                respawnInfo.entity.Position = parent.GetNextLaunchPointPosition();
                _server.SendUpdateEntity(respawnInfo.entity);

                // Placed first in the behaviour list, ahead of the ship's existing behaviours.
                respawnInfo.entity.Behaviors.Insert(0, new LaunchBehavior(_server, parent, respawnInfo.entity));
            }
            // launch new entity
            else
            {
                // Without a carrier, Respawn created no entity, so the new ship is created only
                // after the delay, at the team spawn point.
                CreateEntityForRespawn(respawnInfo.team, respawnInfo.player);
            }
            // Balances the increment made in OnLandingComplete or Respawn.
            respawnInfo.team._pendingRespawns--;
        }
        Entity CreateEntityForRespawn(Team team, ZonePlayer player)
        {
            // Unlike first launch, a respawned ship starts at the carrier's position rather than a
            // launch point; the relaunch in OnRespawnTimer then moves it to one.
            Vector3 position = team._carrier == null ? team._spawnPoint : team._carrier.Position;
            float angle = team._carrier == null ? 0f : team._carrier.AngularPos;
            Entity entity = _server.AddEntity(team._teamNum, GetNextShipName(team), position, angle);
            // Added to _ships at once, so a team with a carrier has a ship listed again before the
            // timer fires.
            team._ships.Add(entity);

            // A null player means an AI ship, which gets AI behaviours in place of a player.
            if (player != null)
            {
                _server.AssignEntityToPlayer(player, entity);
            }
            else
            {
                AddBehaviorsForAI(entity);
            }

            return entity;
        }
        private void Respawn(Team team, ZonePlayer player)
        {
            Entity entity = null;
            // With a carrier, the ship is created at once and parented to it, and the timer later
            // relaunches it; without one, entity stays null and creation waits for the timer.
            if (team._carrier != null)
            {
                // launch the new entity
                entity = CreateEntityForRespawn(team, player);
                entity.Parent = team._carrier;
                _server.SendUpdateParent(entity);
            }
            ScenarioTriggerTimer trigger = new ScenarioTriggerTimer(this, 10f);
            trigger.OnTriggerActivate += new ScenarioTriggerEvent(OnRespawnTimer);
            trigger.Tag = new RespawnInfo(player, team, entity);
            AddTrigger(trigger);

            // AI respawns show no message or countdown.
            if (player != null)
            {
                _server.SendLogMessageToPlayer(player, "Skirmish_RespawnMessage");
                _server.SendShowTimerToPlayer(player, "Skirmish_RespawnTimer", 10f);
            }

            team._pendingRespawns++;
        }

        /// <summary>
        /// Updates the user interface to reflect the number of ships in the battle.
        /// Any derived scenario that uses this method should call it in the
        /// derived class’ OnStateChange() method.
        /// 
        /// This method does not have an effect unless implemented in the derived class.
        /// </summary>
        protected virtual void UpdateRemainingShips()
        { }

        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);
            // Gives players the initial ship counts once gameplay begins.
            if (state == ZoneState.GamePlay)
            {
                UpdateRemainingShips();
            }
        }
        /// <summary>
        /// Determines whether the match is over due to a team’s carrier
        /// being destroyed.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// Derived classes may override this method to provide a different
        /// end-of-match rule.
        /// </remarks>
        public virtual bool EndScenarioTrigger_TeamCarrierDestroyed()
        {
            // Enabled by default; a derived class returning false turns off the carrier-loss end
            // condition.
            return true;
        }
        /// <summary>
        /// Determine whether the match is over due to a team ran out of
        /// respawning players.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// Derived classes may override this method to provide a different 
        /// end-of-match rule.
        /// </remarks>
        public virtual bool EndScenarioTrigger_TeamShipsDestroyed()
        {
            // Enabled by default; a derived class returning false turns off the no-ships end
            // condition.
            return true;
        }

        /// <summary>
        /// This method handles the respawing of ships, provides updates
        /// to the players of status, and determines the end-of-match trigger.
        /// 
        /// This base class will call <see cref="EndScenarioTrigger_TeamCarrierDestroyed"/>
        /// and <see cref="EndScenarioTrigger_TeamShipsDestroyed"/> to determine
        /// if the match has ended.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // Declared outside the team loop, so once any team loses a ship, the remaining-ship
            // update also runs for every team checked after it in the same pass.
            bool teamShipsDestroyed = false;

            foreach (Team team in _teams)
            {
                // check for end of scenario
                if (EndScenarioTrigger_TeamCarrierDestroyed() && team._carrier != null && team._carrier.Terminate)
                {
                    // Every player on the carrier's team fails and every other player succeeds;
                    // the match ends at the first destroyed carrier found.
                    foreach (ZonePlayer player in _server.Players)
                    {
                        if (player.TeamId == team._teamNum)
                        {
                            player.Stats.scenarioResult = ZonePlayerStats.ScenarioResult.Failure;
                            player.Stats.scenarioResultText = "Skirmish_FriendlyCarrierWasDestroyed";
                        }
                        else
                        {
                            player.Stats.scenarioResult = ZonePlayerStats.ScenarioResult.Success;
                            player.Stats.scenarioResultText = "Skirmish_EnemyCarrierWasDestroyed";
                        }
                    }
                    ScenarioComplete();
                    // Returning skips the rest of the teams and base.Update for this frame.
                    return;
                }

                // remove destroyed players
                for (int idx = team._ships.Count - 1; idx >= 0; --idx)
                {
                    // The loop runs from the end so RemoveAt does not shift entries not yet
                    // visited.
                    Entity entity = team._ships[idx];
                    if (entity.Terminate)
                    {
                        teamShipsDestroyed = true;
                        team._ships.RemoveAt(idx);

                        ZonePlayer player = entity.Player;
                        // The unlimited case must come before the budget check, because -1 would
                        // otherwise fall through to the no-more-respawns branch.
                        if (team._respawns == _infiniteRespawn)
                        {
                            Respawn(team, player);
                        }
                        // do we respawn?
                        else if (team._respawns > 0)
                        {
                            Respawn(team, player);
                            // A budget of 1 allows one more respawn and drops to 0, so the next
                            // loss reaches the branch below.
                            team._respawns--;
                        }
                        // see no more respawns and notify player
                        else if (player != null)
                        {
                            // A lost AI ship with no respawns left is dropped without any message.
                            _server.SendLogMessageToPlayer(player, "Skirmish_NoMoreRespawnsMessage");
                            _server.SendShowTimerToPlayer(player, string.Empty, 0f);
                        }
                    }
                }

                // update respawn status 
                if (teamShipsDestroyed)
                {
                    UpdateRemainingShips();
                }

                // Both checks are needed: a team with no ships but a timer still pending is not
                // beaten yet.
                if (EndScenarioTrigger_TeamShipsDestroyed() && team._ships.Count == 0 && team._pendingRespawns == 0)
                {
                    foreach (ZonePlayer player in _server.Players)
                    {
                        if (player.TeamId == team._teamNum)
                        {
                            player.Stats.scenarioResult = ZonePlayerStats.ScenarioResult.Failure;
                            player.Stats.scenarioResultText = "Skirmish_FriendlyShipsWereDestroyed";
                        }
                        else
                        {
                            player.Stats.scenarioResult = ZonePlayerStats.ScenarioResult.Success;
                            player.Stats.scenarioResultText = "Skirmish_EnemyShipsWereDestroyed";
                        }
                    }
                    ScenarioComplete();
                    return;
                }
            }

            // Reached only when no end condition fired this frame.
            base.Update(gameTime);
        }
    }
}
