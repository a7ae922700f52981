/*
 * Runs a mission where players must land at the hub of a linked, ring-shaped device within 600
 * seconds while waves of hostile lotusbee ships arrive. ScenarioStart spawns the players, builds
 * the 21-part device and registers the respawn trigger and landing objective. OnStateChange starts
 * the countdown and timed wingman chatter once play begins. Whenever a wave is wiped out and 30
 * seconds pass, five new bees appear near the players, and landing terminates any bees left.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class Mission10Scenario : MissionBaseScenario
    {
        const float _respawnInterval = 30.0f;

        /// <summary>
        /// Index 0 is the hub, 1 to 8 the inner ring and 9 to 20 the outer ring; the AddLink table
        /// relies on this order.
        /// </summary>
        List<Entity> _lotusDevice;
        bool _lotusBeeChatter;
        /// <summary>
        /// Fixed seed, so each mission instance draws the same sequence of spawn positions and
        /// headings.
        /// </summary>
        Random _rand = new Random(100);

        public Mission10Scenario(ZoneServer server) : base(server)
        {
        }

        /// <summary>
        /// Wires both ends of one connection so each link slot names the other entity and the other
        /// slot, keeping every link symmetric.
        /// </summary>
        void AddLink(Entity e1, int l1, Entity e2, int l2)
        {
            e1.Links[l1].target = e2;
            e1.Links[l1].targetLink = e2.Links[l2];
            e2.Links[l2].target = e1;
            e2.Links[l2].targetLink = e1.Links[l1];
        }

        /// <summary>
        /// Parts go on team -1, which TargetEnemiesBehavior never picks as a target, and hold a
        /// SpringMoveCommand built from their own spawn position and angle.
        /// </summary>
        Entity AddLotusPart(string name, Vector3 pos, float angPos)
        {
            return _server.AddEntity(-1, name, pos, angPos, new SpringMoveCommand(pos, angPos));
        }

        /// <summary>
        /// Spawns numShips team-1 bees and hands them out to player ships in turn: with 2 player
        /// ships, bees 0, 2 and 4 spawn near ship 0, and bees 1 and 3 spawn near ship 1. Each spawn
        /// distance is that ship's radius plus the bee's radius plus 75.
        /// </summary>
        protected List<Entity> AddLotusBees(int numShips)
        {
            List<Entity> result = new List<Entity>();

            BoundingSphere sphere = GameMain.Instance.EntityConfig.LoadEntityBounds("lotusbee");

            for (int i = 0; i < numShips; i++)
            {
                // Add drones in the same general area as the players.
                Entity player = _playerShips[i % _playerShips.Count];
                Vector3 pos = Helpers.RandomPositionNearby(_rand, player.Position, player.Bounds.Radius + sphere.Radius + 75.0f);

                if (!CanAddEntityWithoutCollision("lotusbee", pos))
                {
                    // A colliding position retries the same index with a new random draw, so the
                    // list holds exactly numShips bees.
                    i--;
                    continue;
                }

                Entity entity = _server.AddEntity(1, "lotusbee", pos, MathHelper.TwoPi * (float)_rand.NextDouble());
                entity.Behaviors.Add(new AttackEnemiesBehavior(_server, entity, 15.0f));
                entity.Behaviors.Add(new WeaponTargetBehavior(_server, entity, WeaponTargetBehavior.Filter.AllEnemies));
                entity.Behaviors.Add(new WeaponTriggerBehavior(entity));
                result.Add(entity);
            }

            // Early on, one of the drones should boast about being good at fighting bees.
            if (!_lotusBeeChatter)
            {
                // The boast is sent once, with the first wave, from the first wingman.
                _server.SendLogMessage("M10_Bees", string.Empty, _playerWingman[0].Id);
                _lotusBeeChatter = true;
            }

            return result;
        }

        public override void ScenarioStart()
        {
            base.ScenarioStart();

            // Add planets.
            _server.AddEntity(-1, "planet03", new Vector3(0f, -1000.0f, -750.0f));

            // Player ships.
            List<string> names = new List<string>();
            names.Add("capital2");
            names.Add("ship2");
            AddPlayerEntities(names, 2, 2, false, MathHelper.PiOver2);
            _playerCarrier.Behaviors.Clear();
            
            // Lotus device.
            Vector3 pos = new Vector3(0.0f, 0.0f, -1000.0f);
            float innerRadius = 250.0f;
            float outerRadius = 400.0f;

            _lotusDevice = new List<Entity>();

            Entity hub = AddLotusPart("lotusdevice_hub", pos, 0.0f);
            hub.Behaviors.Add(new RunwayBehavior(_server, hub));
            _lotusDevice.Add(hub);

            // Inner ring: eight parts 45 degrees apart at radius 250. Even slots are part5 with
            // heading equal to their angle; odd slots are part3 turned half a turn.
            for (int i = 0; i < 8; i++)
            {
                float angle = MathHelper.TwoPi * i / 8.0f;
                bool part5 = (i % 2) == 0;
                _lotusDevice.Add(AddLotusPart(part5 ? "lotusdevice_part5" : "lotusdevice_part3", pos + innerRadius * Helpers.AngleToDirection(angle), part5 ? angle : angle + MathHelper.Pi));
            }

            // Outer ring: twelve parts 30 degrees apart at radius 400. Slots 0, 3, 6 and 9 are
            // part3 turned half a turn (slot 3 at 90 degrees faces 270); the rest are part4 at
            // angle 0.
            for (int i = 0; i < 12; i++)
            {
                float angle = MathHelper.TwoPi * i / 12.0f;
                bool part3 = (i % 3) == 0;
                _lotusDevice.Add(AddLotusPart(part3 ? "lotusdevice_part3" : "lotusdevice_part4", pos + outerRadius * Helpers.AngleToDirection(angle), part3 ? angle + MathHelper.Pi : 0.0f));
            }

            // Slot numbers index each part's Links. The hub uses slots 0 to 11 to reach every
            // inner part, inner parts also join outer ones, and parts 9 to 20 close into a ring
            // with their neighbours.
            AddLink(_lotusDevice[0], 0, _lotusDevice[1], 2);
            AddLink(_lotusDevice[0], 1, _lotusDevice[8], 0);
            AddLink(_lotusDevice[0], 2, _lotusDevice[7], 3);
            AddLink(_lotusDevice[0], 3, _lotusDevice[7], 2);
            AddLink(_lotusDevice[0], 4, _lotusDevice[6], 0);
            AddLink(_lotusDevice[0], 5, _lotusDevice[5], 3);
            AddLink(_lotusDevice[0], 6, _lotusDevice[5], 2);
            AddLink(_lotusDevice[0], 7, _lotusDevice[4], 0);
            AddLink(_lotusDevice[0], 8, _lotusDevice[3], 3);
            AddLink(_lotusDevice[0], 9, _lotusDevice[3], 2);
            AddLink(_lotusDevice[0], 10, _lotusDevice[2], 0);
            AddLink(_lotusDevice[0], 11, _lotusDevice[1], 3);
            AddLink(_lotusDevice[1], 0, _lotusDevice[9], 0);
            AddLink(_lotusDevice[1], 4, _lotusDevice[10], 1);
            AddLink(_lotusDevice[2], 2, _lotusDevice[10], 2);
            AddLink(_lotusDevice[2], 1, _lotusDevice[11], 1);
            AddLink(_lotusDevice[3], 1, _lotusDevice[11], 2);
            AddLink(_lotusDevice[3], 0, _lotusDevice[12], 0);
            AddLink(_lotusDevice[3], 4, _lotusDevice[13], 0);
            AddLink(_lotusDevice[4], 2, _lotusDevice[13], 1);
            AddLink(_lotusDevice[4], 1, _lotusDevice[14], 0);
            AddLink(_lotusDevice[5], 1, _lotusDevice[14], 1);
            AddLink(_lotusDevice[5], 0, _lotusDevice[15], 0);
            AddLink(_lotusDevice[5], 4, _lotusDevice[16], 3);
            AddLink(_lotusDevice[6], 2, _lotusDevice[16], 0);
            AddLink(_lotusDevice[6], 1, _lotusDevice[17], 3);
            AddLink(_lotusDevice[7], 1, _lotusDevice[17], 0);
            AddLink(_lotusDevice[7], 0, _lotusDevice[18], 0);
            AddLink(_lotusDevice[7], 4, _lotusDevice[19], 2);
            AddLink(_lotusDevice[8], 2, _lotusDevice[19], 3);
            AddLink(_lotusDevice[8], 1, _lotusDevice[20], 2);
            AddLink(_lotusDevice[1], 1, _lotusDevice[20], 3);
            AddLink(_lotusDevice[9], 1, _lotusDevice[10], 0);
            AddLink(_lotusDevice[10], 3, _lotusDevice[11], 0);
            AddLink(_lotusDevice[11], 3, _lotusDevice[12], 2);
            AddLink(_lotusDevice[12], 1, _lotusDevice[13], 3);
            AddLink(_lotusDevice[13], 2, _lotusDevice[14], 3);
            AddLink(_lotusDevice[14], 2, _lotusDevice[15], 2);
            AddLink(_lotusDevice[15], 1, _lotusDevice[16], 2);
            AddLink(_lotusDevice[16], 1, _lotusDevice[17], 2);
            AddLink(_lotusDevice[17], 1, _lotusDevice[18], 2);
            AddLink(_lotusDevice[18], 1, _lotusDevice[19], 1);
            AddLink(_lotusDevice[19], 0, _lotusDevice[20], 1);
            AddLink(_lotusDevice[20], 0, _lotusDevice[9], 2);

            // Sent only after all links are made, since AddLink fills slots on both parts and a
            // part's links are complete only at the end.
            foreach (Entity part in _lotusDevice)
                _server.SendUpdateLinks(part);

            // The trigger starts with an empty list, so its 30-second countdown runs at once and
            // the first wave comes without any kill.
            MissionTriggerRespawn respawnTrigger = new MissionTriggerRespawn(this, new List<Entity>(), _respawnInterval);
            respawnTrigger.OnTriggerActivate += new ScenarioTriggerEvent(respawnTrigger_OnTriggerActivate);
            AddTrigger(respawnTrigger);

            // Add player waypoints and objectives.
            AddLandWaypoint(_lotusDevice[0]);
            
            MissionObjectiveLandAtCarrier objective = new MissionObjectiveLandAtCarrier(this, _lotusDevice[0]);
            objective.Waypoint = _landingWaypoint;
            objective.OnSuccess += new MissionObjectiveEvent(objective_OnSuccess);
            AddObjective(objective);
        }

        void objective_OnSuccess()
        {
            // Kill all lotus bees.
            foreach (Entity entity in _server.Entities)
            {
                if (entity.Name.StartsWith("lotusbee"))
                    entity.Terminate = true;
            }
        }

        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);

            if (state == ZoneState.GamePlay)
            {
                _server.SendLogMessage("M10_Instructions1");
                _server.SendLogMessage("M10_Instructions2");
                // The shown timer and the objective's failure timeout both use 600 seconds and
                // must change together.
                _server.SendShowTimer("M00_TimeRemaining", 600f);

                _objectives[0].SetTimer(MissionObjective.Result.Failed, "M10_FailedTimeout", 600f);

                SetNextActiveWaypoint();

                // Both handlers remove their own trigger, so each message fires once, 15 and 180
                // seconds after play starts.
                AddTimerTrigger(chatterTimer_OnTriggerActivate, 15.0f);
                AddTimerTrigger(chatterTimer2_OnTriggerActivate, 180.0f);
            }
        }

        void chatterTimer_OnTriggerActivate(ScenarioTrigger trigger)
        {
            RemoveTrigger(trigger);
            _server.SendLogMessage("M10_Chatter", string.Empty, _playerWingman[0].Id);
        }

        void chatterTimer2_OnTriggerActivate(ScenarioTrigger trigger)
        {
            RemoveTrigger(trigger);

            // The platform hint is sent only if no device part has been terminated by then.
            bool partDestroyed = false;
            foreach (Entity entity in _lotusDevice)
            {
                if (entity.Terminate)
                {
                    partDestroyed = true;
                    break;
                }
            }

            if (!partDestroyed)
                _server.SendLogMessage("M10_MoveThePlatforms", string.Empty, _playerWingman[0].Id);
        }

        void respawnTrigger_OnTriggerActivate(ScenarioTrigger trigger)
        {
            // Spawns five bees and hands them to the trigger with a fresh 30-second delay, so the
            // next wave waits until these are all terminated.
            MissionTriggerRespawn respawn = trigger as MissionTriggerRespawn;

            List<Entity> enemies = AddLotusBees(5);
            respawn.Reset(enemies, _respawnInterval);
        }
    }
}
