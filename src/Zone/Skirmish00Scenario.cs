using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Simple skirmish style fight. Two teams in one area. Players
    /// engage one another in dogfights. The goal is to destroy
    /// the other team’s carrier or remaining ships.
    /// A ship will <see cref="SkirmishBaseScenario.Respawn"/> if 
    /// destroyed if a team has any respawns left.
    /// </summary>
    public class Skirmish00Scenario : SkirmishBaseScenario
    {
        Random _rand = new Random();

        public Skirmish00Scenario(ZoneServer server)
            : base(server)
        { }

        public override void ScenarioStart()
        {
            base.ScenarioStart();

            _teams.Add(new Team());
            _teams.Add(new Team());

            // left
            _teams[0]._teamNum = 0;
            _teams[0]._carrierName = "capital1";
            _teams[0]._shipNames = new List<string> { "ship3", "ship5" };

            // right
            _teams[1]._teamNum = 1;
            _teams[1]._carrierName = "capital1";
            _teams[1]._shipNames = new List<string> { "ship3", "ship5" };

            AddCarrier(0, new Vector3(0f, 0f, -1000f), -MathHelper.PiOver2);
            AddCarrier(1, new Vector3(0f, 0f, 1000f), MathHelper.PiOver2);

            AddAsteroids(_rand, 50, new Rectangle(-1000, -250, 2000, 500));

            AddPlayerEntities();

            foreach (Team team in _teams)
            {
                team._respawns = 10 - team._ships.Count;
            }
        }
        /// <summary>
        /// Update the respawn status to the players.
        /// </summary>
        /// <remarks>
        /// This implementation updates a simple shared numerical display that indicates
        /// how many ships are left for each side.
        /// </remarks>
        protected override void UpdateRemainingShips()
        {
            foreach (Team team in _teams)
            {
                int remainingShips = team._ships.Count + team._respawns;
                int remainingShipsEnemy = 0;

                foreach (Team enemyTeam in _teams)
                {
                    if (enemyTeam != team)
                    {
                        remainingShipsEnemy += enemyTeam._ships.Count + enemyTeam._respawns;
                    }
                }

                foreach (Entity player in team._ships)
                {
                    _server.SendShowProgressToPlayer(player.Player, "S00_RemainingShips", remainingShips, remainingShipsEnemy);
                }
            }
        }
    }
}
