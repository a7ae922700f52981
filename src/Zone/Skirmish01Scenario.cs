/*
 * Runs a two-team capture-the-flag skirmish. ScenarioStart places a planet, one station carrier
 * per team, and a flag near each carrier with its FlagBehavior. That behavior reports flag events
 * back through the IFlagBehaviorNotify methods, which message players and then call
 * UpdatePointsAndFlags. Update scores each tick: a team whose own flag is home scores when the
 * opponent's flag is within 200 units of its carrier, and the first team to reach 3 points ends
 * the scenario. UpdatePointsAndFlags refreshes every score display, player waypoint and AI
 * strategy from the flag states.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    public class Skirmish01Scenario : SkirmishBaseScenario, IFlagBehaviorNotify
    {
        const int _maxPoints = 3;
        /// <summary>
        /// Serves both as the home radius given to FlagBehavior and as the scoring distance from
        /// the carrier in Update.
        /// </summary>
        const float _flagHomeDist = 200.0f;

        Random _rand = new Random();

        /// <summary>
        /// Per-team capture-the-flag state; _teams holds these, and every access casts back from
        /// Team.
        /// </summary>
        protected class CtfTeam : Team
        {
            public int _points;

            public Entity _flag;
            public Entity _flagWaypoint;
            public Entity _flagCircle;
            public FlagBehavior _flagBehavior;

            public Entity _homeWaypoint;
            public Entity _homeCircle;
        }

        public Skirmish01Scenario(ZoneServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Works only for exactly two teams stored at the index equal to their _teamNum: team 0
        /// gets _teams[1], team 1 gets _teams[0].
        /// </summary>
        CtfTeam GetOpponentTeam(CtfTeam team)
        {
            return (CtfTeam)_teams[1 - team._teamNum];
        }

        /// <summary>
        /// Reads team._carrier, so AddCarrier for that team must have run first. The home marker
        /// and circle are placed at the carrier's position at this moment and are not parented, so
        /// they do not follow the carrier.
        /// </summary>
        void AddFlag(CtfTeam team, string entityName, Vector3 entityPosition)
        {
            team._homeWaypoint = _server.AddEntity(-1, "waypoint", team._carrier.Position);
            team._homeCircle = _server.AddEntity(-1, "circle200", team._carrier.Position);

            // The flag belongs to the team, while the markers use team -1 and are parented to the
            // flag so they travel with it.
            team._flag = _server.AddEntity(team._teamNum, entityName, entityPosition);
            team._flagBehavior = new FlagBehavior(_server, team._flag, team._carrier.Position, _flagHomeDist, this);
            team._flag.Behaviors.Add(team._flagBehavior);

            team._flagWaypoint = _server.AddEntity(-1, "waypoint", entityPosition);
            team._flagWaypoint.Parent = team._flag;
            _server.SendUpdateParent(team._flagWaypoint);

            team._flagCircle = _server.AddEntity(-1, "circle25", entityPosition);
            team._flagCircle.Parent = team._flag;
            _server.SendUpdateParent(team._flagCircle);
        }

        public override void ScenarioStart()
        {
            base.ScenarioStart();

            _server.AddEntity(-1, "planet00", new Vector3(0, -1000, 0));

            // Added in order so each team's index in _teams matches its _teamNum, which
            // GetOpponentTeam and the TeamId lookups rely on.
            _teams.Add(new CtfTeam());
            _teams.Add(new CtfTeam());

            _teams[0]._teamNum = 0;
            _teams[0]._carrierName = "station1";
            _teams[0]._shipNames = new List<string>() { "ship4" };
            _teams[1]._teamNum = 1;
            _teams[1]._carrierName = "station1";
            _teams[1]._shipNames = new List<string>() { "ship4" };

            // The carriers face each other along Z, 2000 units apart.
            AddCarrier(0, new Vector3(0, 0, -1000), -(MathHelper.PiOver2));
            AddCarrier(1, new Vector3(0, 0, 1000), MathHelper.PiOver2);

            // Each flag starts about 158 units from its carrier (offsets of 50 and 150), inside
            // the 200-unit home radius.
            AddFlag((CtfTeam)_teams[0], "soccerball", new Vector3(50, 0, -1150));
            AddFlag((CtfTeam)_teams[1], "soccerball", new Vector3(-50, 0, 1150));
        
            AddPlayerEntities();
        }

        /// <summary>
        /// The CaptureTheFlagBehavior strategy is not set here; UpdatePointsAndFlags assigns it
        /// whenever flag state changes.
        /// </summary>
        protected override void AddBehaviorsForAI(Entity entity)
        {
            entity.Behaviors.Add(new CaptureTheFlagBehavior(_server, entity));
            entity.Behaviors.Add(new WeaponTargetBehavior(_server, entity, WeaponTargetBehavior.Filter.AllEnemies));
            entity.Behaviors.Add(new WeaponTriggerBehavior(entity));
            entity.Behaviors.Add(new RearmBehavior(_server, entity));
        }

        /// <summary>
        /// Refreshes on entering play so displays, waypoints and AI roles start from the initial
        /// flag states.
        /// </summary>
        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);
            if (state == ZoneState.GamePlay)
            {
                UpdatePointsAndFlags();
            }
        }

        /// <summary>
        /// Only the owning team is told that its flag left home.
        /// </summary>
        public void OnFlagLeaveHome(FlagBehavior behavior, Entity flag)
        {
            foreach (ZonePlayer player in _server.Players)
            {
                if (player.TeamId == flag.Team)
                {
                    _server.SendLogMessageToPlayer(player, "S01_YourTeamFlagIsNotAtHome");
                }
            }

            UpdatePointsAndFlags();
        }

        public void OnFlagReturnHome(FlagBehavior behavior, Entity flag)
        {
            foreach (ZonePlayer player in _server.Players)
            {
                if (player.TeamId == flag.Team)
                {
                    _server.SendLogMessageToPlayer(player, "S01_YourTeamFlagIsHome");
                }
                else
                {
                    _server.SendLogMessageToPlayer(player, "S01_OtherTeamFlagIsHome");
                } 
            }
            
            UpdatePointsAndFlags();
        }

        /// <summary>
        /// The flag's owners are checked first, then the capturing player gets a personal message
        /// and everyone else gets the general one.
        /// </summary>
        public void OnFlagCaptured(FlagBehavior behavior, Entity flag, Entity capturedBy)
        {
            foreach (ZonePlayer player in _server.Players)
            {
                if (player.TeamId == flag.Team)
                {
                    _server.SendLogMessageToPlayer(player, "S01_YourTeamFlagIsCaptured");
                }
                else if (player.EntityId == capturedBy.Id)
                {
                    _server.SendLogMessageToPlayer(player, "S01_OtherTeamFlagIsCapturedByYou");
                }
                else
                {
                    _server.SendLogMessageToPlayer(player, "S01_OtherTeamFlagIsCaptured");
                }
            }

            UpdatePointsAndFlags();
            
            // The circle around the taken flag is hidden while the flag is carried, and
            // OnFlagReleased shows it again.
            var team = (CtfTeam)_teams[flag.Team];
            team._flagCircle.Visible = false;
            _server.SendUpdateVisible(team._flagCircle);
        }

        public void OnFlagReleased(FlagBehavior behavior, Entity flag)
        {
            UpdatePointsAndFlags();

            var team = (CtfTeam)_teams[flag.Team];
            team._flagCircle.Visible = true;
            _server.SendUpdateVisible(team._flagCircle);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            foreach (var team in _teams)
            {
                var ctfteam = ((CtfTeam)team);
                // A team can score only while its own flag is at home.
                if (ctfteam._flagBehavior.IsAtHomeBase)
                {
                    var opponentteam = GetOpponentTeam(ctfteam);
                    // For example, team 0's flag is home and team 1's flag is carried to 150 units
                    // from team 0's carrier: team 1's flag is sent home, team 0 gains a point, and
                    // every player gets the matching message.
                    if (Vector3.Distance(opponentteam._flag.Position, ctfteam._carrier.Position) < _flagHomeDist)
                    {
                        opponentteam._flagBehavior.ReturnHome(false);

                        foreach (ZonePlayer player in _server.Players)
                        {
                            if (player.TeamId == team._teamNum)
                            {
                                _server.SendLogMessageToPlayer(player, "S01_YourTeamScoredPoint");
                            }
                            else
                            {
                                _server.SendLogMessageToPlayer(player, "S01_OtherTeamScoredPoint");
                            }
                         }

                        ctfteam._points++;
                        UpdatePointsAndFlags();
                    }
                }

                // The win check runs inside the team loop; break ends the loop after
                // ScenarioComplete, so the other team's stats are not rewritten in the same tick.
                if (ctfteam._points >= _maxPoints)
                {
                    foreach (ZonePlayer player in _server.Players)
                    {
                        if (player.TeamId == team._teamNum)
                        {
                            player.Stats.scenarioResult = ZonePlayerStats.ScenarioResult.Success;
                            player.Stats.scenarioResultText = "S01_Success";
                        }
                        else
                        {
                            player.Stats.scenarioResult = ZonePlayerStats.ScenarioResult.Failure;
                            player.Stats.scenarioResultText = "S01_Failure";
                        }
                    }
                    ScenarioComplete();
                    break;
                }
            }
        }

        /// <summary>
        /// Three passes: the score display per team, the waypoint per human player, and the roles
        /// for AI ships.
        /// </summary>
        private void UpdatePointsAndFlags()
        {
            foreach (var team in _teams)
            {
                var ctfTeam = ((CtfTeam)team);
                var opponentteam = GetOpponentTeam(ctfTeam);
               
                // f0 means this team's own flag is home and f1 the opponent's. Both home picks
                // S01_PointsF0F1, only its own picks S01_PointsF0, only the opponent's picks
                // S01_PointsF1, and neither keeps S01_Points; this team's points are sent first.
                bool f0 = ctfTeam._flagBehavior.IsAtHomeBase;
                bool f1 = opponentteam._flagBehavior.IsAtHomeBase;
               
                String scoreStr = "S01_Points";
               
                if (f0 && f1) scoreStr = "S01_PointsF0F1";
                else if (f0) scoreStr = "S01_PointsF0";
                else if (f1) scoreStr = "S01_PointsF1";

                foreach (var e in ctfTeam._ships)
                   _server.SendShowProgressToPlayer(e.Player, scoreStr, ctfTeam._points, opponentteam._points);
            }

            foreach (ZonePlayer player in _server.Players)
            {
                // Indexes _teams by TeamId, so each player's TeamId must be 0 or 1.
                var team = ((CtfTeam)_teams[player.TeamId]);
                var opponentteam = GetOpponentTeam(team);
                var entity = _server.FindEntityWithId(player.EntityId);

                if (entity == null)
                    continue;

                var oldwaypoint = entity.Waypoint;

                // The opponent flag's Target is treated as its carrier. Carrying it sends the
                // player home; otherwise a missing own flag must be fetched; otherwise the enemy
                // flag is the goal.
                if (opponentteam._flagBehavior.IsCaptured && opponentteam._flag.Target == entity)
                {
                    entity.Waypoint = team._homeWaypoint;
                }
                else if (!team._flagBehavior.IsAtHomeBase)
                {
                    entity.Waypoint = team._flagWaypoint; //our flag - pick up
                }
                else
                {
                    entity.Waypoint = opponentteam._flagWaypoint; //enemy flag - capture
                }

                // The update is sent only when the waypoint actually changed.
                if (entity.Waypoint != oldwaypoint)
                {
                    _server.SendUpdateWaypoint(entity);
                }
            }

            foreach (var team in _teams)
            {
                var opponentteam = GetOpponentTeam((CtfTeam)team);

                // Per team, at most two AI ships are sent to return their own flag and two to
                // capture the enemy flag, and the rest attack; the order of _ships decides who
                // gets which role, and ships with a human player are skipped.
                int captureassist = 2;
                int returnassist = 2;

                foreach (var entity in team._ships)
                {
                    if (entity.Player == null)
                    {
                        CaptureTheFlagBehavior ctfb = entity.GetBehavior(typeof(CaptureTheFlagBehavior)) as CaptureTheFlagBehavior;
                        if (ctfb != null)
                        {
                            // An AI ship carrying the enemy flag always heads for its home circle,
                            // ahead of any assist role.
                            if (opponentteam._flagBehavior.IsCaptured && opponentteam._flag.Target == entity)
                            {
                                ctfb.SetStrategy(CaptureTheFlagBehavior.Strategy.Score, ((CtfTeam)team)._homeCircle);
                            }
                            else if (!((CtfTeam)team)._flagBehavior.IsAtHomeBase && returnassist > 0)
                            {
                                ctfb.SetStrategy(CaptureTheFlagBehavior.Strategy.ReturnFlag, ((CtfTeam)team)._flagCircle);
                                returnassist--;
                            }
                            else if (!opponentteam._flagBehavior.IsCaptured && captureassist > 0)
                            {
                                ctfb.SetStrategy(CaptureTheFlagBehavior.Strategy.CaptureFlag, opponentteam._flagCircle);
                                captureassist--;
                            }
                            else
                            {
                                ctfb.SetStrategy(CaptureTheFlagBehavior.Strategy.AttackEnemies, null);
                            }
                        }
                    }
                }
            }

        }
    }
}
