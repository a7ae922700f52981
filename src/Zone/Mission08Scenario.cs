/*
 * Sets up a mission with three waypoints straight down negative Z and then a landing waypoint, two
 * asteroid fields, and three destroy objectives. Each objective has two enemy patrols plus a
 * satellite placed on its waypoint. When gameplay starts, the mission sends two instruction
 * messages and activates a waypoint. Each objective's success handler logs a message, sends the
 * player carrier to that objective's waypoint, adds a player AI fighter (first two only) and
 * activates the next waypoint. Objectives 1 to 3 read waypoints 0 to 2, so the order of the
 * AddWaypoint calls matters.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
	public class Mission08Scenario : MissionBaseScenario
	{
		public Mission08Scenario(ZoneServer server)
			: base(server)
		{
		}
        
		public override void ScenarioStart()
		{
			base.ScenarioStart();
			
			List<string> playerEntities = new List<string>();
			playerEntities.Add("capital2");
			playerEntities.Add("ship4");
			AddPlayerEntities(playerEntities, 2, 2, false, MathHelper.PiOver2);

			// Setup waypoints.
			AddWaypoint(new Vector3(0, 0, -2000));
			AddWaypoint(new Vector3(0, 0, -4000));
			AddWaypoint(new Vector3(0, 0, -6000));
			AddLandWaypoint();

			// The fixed seed gives the same asteroid placement on every run. Both fields draw from
			// this one generator, so their order also shapes the result.
			Random rnd = new Random (100);
			// The two 2500x5000 fields cover x -4600 to -2100 and x 2100 to 4600, leaving a
			// 4200-wide gap around the waypoint line at x=0. Both share the second range from
			// -6500 to -1500.
			AddAsteroids (rnd, 50, new Rectangle (-4600, -6500, 2500, 5000));
			AddAsteroids (rnd, 50, new Rectangle (2100, -6500, 2500, 5000));
			
			// Add objectives to destroy patrols and satellites at waypoints.
			MissionObjectiveDestroyEntities objective1 = new MissionObjectiveDestroyEntities (this);
			// The two patrol routes pass each waypoint in opposite directions, at z=-2100 and
			// z=-1900 around the waypoint at z=-2000. The later objectives repeat this at -4000
			// and -6000.
			objective1.AddEntity(AddPatrol(Team.Enemy, "ship3", 1, 
				new List<Vector3>() { new Vector3(-2000, 0, -2100), new Vector3(1000, 0, -2100) }));
			objective1.AddEntity(AddPatrol(Team.Enemy, "ship1", 1, 
				new List<Vector3>() { new Vector3(2000, 0, -1900), new Vector3(-1000, 0, -1900) }));
			// Indexing _waypoints here works only because the waypoints were added above.
			objective1.AddEntity (_server.AddEntity (1, "satellite3", _waypoints [0].Position, -MathHelper.PiOver2));
			objective1.OnSuccess += objective1_OnSuccess;
			objective1.Waypoint = _waypoints [0];
			AddObjective (objective1);
			
			MissionObjectiveDestroyEntities objective2 = new MissionObjectiveDestroyEntities (this);
			objective2.AddEntity(AddPatrol(Team.Enemy, "ship1", 1, 
				new List<Vector3>() { new Vector3(-2000, 0, -4100), new Vector3(1000, 0, -4100) }));
			objective2.AddEntity(AddPatrol(Team.Enemy, "ship3", 2, 
				new List<Vector3>() { new Vector3(2000, 0, -3900), new Vector3(-1000, 0, -3900) }));
			objective2.AddEntity (_server.AddEntity (1, "satellite3", _waypoints [1].Position, -MathHelper.PiOver2));
			objective2.OnSuccess += objective2_OnSuccess;
			objective2.Waypoint = _waypoints [1];
			AddObjective (objective2);
			
			MissionObjectiveDestroyEntities objective3 = new MissionObjectiveDestroyEntities (this);
			objective3.AddEntity(AddPatrol(Team.Enemy, "ship3", 2, 
				new List<Vector3>() { new Vector3(-2000, 0, -6100), new Vector3(1000, 0, -6100) }));
			objective3.AddEntity(AddPatrol(Team.Enemy, "ship3", 2, 
				new List<Vector3>() { new Vector3(2000, 0, -5900), new Vector3(-1000, 0, -5900) }));
			objective3.AddEntity (_server.AddEntity (1, "satellite3", _waypoints [2].Position, -MathHelper.PiOver2));
			objective3.OnSuccess += objective3_OnSuccess;
			objective3.Waypoint = _waypoints [2];
			AddObjective (objective3);

			AddLandingObjective ();
		}
				
		public override void OnStateChange (ZoneState state)
		{
			base.OnStateChange (state);
			
			if (state == ZoneState.GamePlay)
			{
				_server.SendLogMessage ("M08_Instructions1");
				_server.SendLogMessage ("M08_Instructions2");
				// Activates the first waypoint. Each success handler calls this again to advance.
				SetNextActiveWaypoint ();
			}
		}
		
		private void objective1_OnSuccess ()
		{
			_server.SendLogMessage ("M08_PatrolDestroyed1");
			// The carrier is ordered to the waypoint just cleared, and the entity update is sent
			// so clients get the new command.
			_playerCarrier.Command = new TargetedMoveCommand (_waypoints [0].Position);
			_server.SendUpdateEntity (_playerCarrier);
			
			Entity newFighter = AddPlayerAIEntity ("ship4");
			// The new fighter's Id goes with the log message.
			_server.SendLogMessage ("M08_NewFighter1", string.Empty, newFighter.Id);
			
			SetNextActiveWaypoint ();
		}
		
		private void objective2_OnSuccess ()
		{
			_server.SendLogMessage ("M08_PatrolDestroyed2");
			_playerCarrier.Command = new TargetedMoveCommand (_waypoints [1].Position);
			_server.SendUpdateEntity (_playerCarrier);
			
			Entity newFighter = AddPlayerAIEntity ("ship4");
			_server.SendLogMessage ("M08_NewFighter2", string.Empty, newFighter.Id);
			
			SetNextActiveWaypoint ();
		}
		
		private void objective3_OnSuccess ()
		{
			_server.SendLogMessage ("M08_PatrolDestroyed3");
			_playerCarrier.Command = new TargetedMoveCommand (_waypoints [2].Position);
			_server.SendUpdateEntity (_playerCarrier);
			
			// Unlike the first two handlers, this one adds no fighter before advancing.
			SetNextActiveWaypoint ();
		}
	}
}
