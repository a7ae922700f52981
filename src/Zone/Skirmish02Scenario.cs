/*
 * Sets up a free-for-all skirmish with one planet, four corner entities linked into a ring, and
 * one team per configured team count, each with the same ship list and its own spawn point. The
 * base carrier-destroyed and ships-destroyed end checks are turned off. Instead, Update ends the
 * scenario once at most one team is still active or no active team has a player. Players whose
 * team has no ships fail and the others succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;


namespace TelnoVel.Lotus.Zone
{
    public class Skirmish02Scenario : SkirmishBaseScenario
    {
        System.Random _rand;
        /// <summary>
        /// Spawn points are indexed by team number, so more than eight teams would throw in
        /// ScenarioStart.
        /// </summary>
        List<Vector3> _spawnPoints;
        /// <summary>
        /// These are the corners of a square from -750 to 750 on X and Z, listed in order around
        /// the edge.
        /// </summary>
        List<Vector3> _boundsPoints;

        List<string> _shipList;

        public Skirmish02Scenario(ZoneServer server)
            : base(server)
        {
            _rand = new System.Random();

            _spawnPoints = new List<Vector3>() 
            {
                new Vector3(-500, 0, -500),
                new Vector3(-500, 0, 0),
                new Vector3(-500, 0, 500),
                new Vector3(0, 0, -500),
                new Vector3(0, 0, 500),
                new Vector3(500, 0, -500),
                new Vector3(500, 0, 0),
                new Vector3(500, 0, 500),
           };

            _boundsPoints = new List<Vector3>() 
            {
                new Vector3(-750, 0, -750),
                new Vector3(750, 0, -750),
                new Vector3(750, 0, 750),
                new Vector3(-750, 0, 750),
            };

            _shipList = new List<string>()
            {
                "ship1",
                "ship3",
                "ship4",
                "ship2",
                "ship5"
            };
        }

        /// <summary>
        /// Makes a two-way link in which each side's target and targetLink point to the other side.
        /// Both link indices must already exist in the Links collections.
        /// </summary>
        private void AddLink(Entity e1, int l1, Entity e2, int l2)
        {
            e1.Links[l1].target = e2;
            e1.Links[l1].targetLink = e2.Links[l2];
            e2.Links[l2].target = e1;
            e2.Links[l2].targetLink = e1.Links[l1];
        }

        public override void ScenarioStart()
        {
            base.ScenarioStart();

            _server.AddEntity(PlayerNetworkIds.All, "planet04", new Vector3(0, -775, 0));

            List<Entity> boundsEntities = new List<Entity>();
            for (int i = 0; i < _boundsPoints.Count; i++)
            {
                // Each corner is rotated a further quarter turn back: corner 0 at 0, corner 1 at
                // -Pi/2, and so on. Its SpringMoveCommand gets the same position and angle.
                boundsEntities.Add(_server.AddEntity(
                    PlayerNetworkIds.All, 
                    "lotusdevice_part_corner", 
                    _boundsPoints[i], 
                    -i * MathHelper.PiOver2, 
                    new SpringMoveCommand(_boundsPoints[i], -i * MathHelper.PiOver2)));
            }

            // Link 0 of each corner joins link 1 of the next corner, and the last pair closes the
            // ring from corner 3 back to 0.
            AddLink(boundsEntities[0], 0, boundsEntities[1], 1);
            AddLink(boundsEntities[1], 0, boundsEntities[2], 1);
            AddLink(boundsEntities[2], 0, boundsEntities[3], 1);
            AddLink(boundsEntities[3], 0, boundsEntities[0], 1);

            foreach (Entity e in boundsEntities)
            {
                // Links are sent only after the ring is complete, because each AddLink call
                // changes two entities.
                _server.SendUpdateLinks(e);
            }

            for (int i=0; i<GameMain.Instance.Info.GameScenarioNumTeams; i++)
            {
                Team t = new Team();
                t._teamNum = i;
                // All teams share this one list instance rather than separate copies.
                t._shipNames = _shipList;
                // With five ships in the list, each team gets four respawns.
                t._respawns = _shipList.Count - 1;
                t._spawnPoint = _spawnPoints[i];
                _teams.Add(t);
            }

            AddPlayerEntities();
        }

        /// <summary>
        /// Returning false stops the base class from ending the game on carrier loss or on ships
        /// lost.
        /// </summary>
        public override bool EndScenarioTrigger_TeamCarrierDestroyed()
        {
            return false;
        }

        public override bool EndScenarioTrigger_TeamShipsDestroyed()
        {
            return false;
        }

        protected override void UpdateRemainingShips()
        {
            int activeTeams = 0;
            foreach (Team t in _teams)
            {
                // A team counts as active while it has ships, respawns left, or respawns pending.
                if (t._ships.Count > 0 || t._respawns > 0 || t._pendingRespawns > 0)
                {
                    activeTeams++;
                }
            }

            foreach (ZonePlayer p in _server.Players)
            {
                // Indexing _teams by TeamId works because each team's _teamNum equals its position
                // in the list.
                _server.SendShowProgressToPlayer(p, "S02_RemainingPlayersRespawns", activeTeams, _teams[p.TeamId]._respawns);
            }
        }

        public override void Update(GameTime gameTime)
        {
            int activeTeams = 0;
            int activePlayerTeams = 0;

            foreach (Team t in _teams)
            {
                if (t._ships.Count > 0 || t._respawns > 0 || t._pendingRespawns > 0)
                {
                    activeTeams++;
                    foreach (ZonePlayer p in _server.Players)
                    {
                        // This adds one per matching player, so a team with two players counts
                        // twice.
                        if (p.TeamId == t._teamNum)
                        {
                            activePlayerTeams++;
                        }
                    }
                }
            }
            // For example, with three teams of which only one is active the game ends. It also
            // ends with two active teams when neither has a player.
            if (activeTeams <= 1 || activePlayerTeams <= 0)
            {
                foreach (ZonePlayer p in _server.Players)
                {
                    // The result depends only on the ships alive now; respawns left are not
                    // considered.
                    if (_teams[p.TeamId]._ships.Count == 0)
                    {
                        p.Stats.scenarioResult = ZonePlayerStats.ScenarioResult.Failure;
                        p.Stats.scenarioResultText = "S02_Failure";
                    }
                    else
                    {
                        p.Stats.scenarioResult = ZonePlayerStats.ScenarioResult.Success;
                        p.Stats.scenarioResultText = "S02_Success";
                    }
                }

                ScenarioComplete();
            }
            else
            {
                // The base update runs only while the scenario continues.
                base.Update(gameTime);
            }
        }


    }
}
