/*
 * Runs a mission in which players must destroy an enemy starbase and then land. ScenarioStart
 * builds the planets, player fleet, waypoints, objectives and patrols, and it wires up the
 * triggers. A respawn trigger replaces one patrol wing up to five times, and a radius trigger
 * around the starbase starts a repeating timer that launches one parked bomber per firing. The
 * handlers share the starbase entity and the parked-bomber list. Each handler removes its trigger
 * once the starbase is terminated or its supply is used up.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using TelnoVel.Lotus.Network;


namespace TelnoVel.Lotus.Zone
{
    public class Mission03Scenario : MissionBaseScenario
    {
        /// <summary>
        /// Delay given to the launch timer when it is created, and written back to the timer after
        /// each launch to re-arm it.
        /// </summary>
        private const float _bomberLaunchInterval = 120;
        /// <summary>
        /// Delay given to the respawn trigger both at creation and on every Reset.
        /// </summary>
        private const float _respawnInterval = 90;

        private Entity _fleetHeadquarters;
        /// <summary>
        /// Remaining wing respawns. It drops by one per respawn, so at most five replacement wings
        /// appear.
        /// </summary>
        private int _respawnCount = 5;

        /// <summary>
        /// Bombers parented to the starbase. They are launched from the front of the list, so index
        /// 0 goes first.
        /// </summary>
        private List<Entity> _parkedBombers;

        public Mission03Scenario(ZoneServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Creates the enemy starbase at the given position with rotation Pi, a half turn. It adds
        /// targeting and firing behaviors, registers ten named hardpoints as default targets, and
        /// then sends the whole list in one update.
        /// </summary>
        private Entity AddFleetHeadquarters(Vector3 position)
        {
            Entity starbase = _server.AddEntity(
                PlayerNetworkIds.Enemy,
                "starbase1",
                position,
                MathHelper.Pi);                

            starbase.Behaviors.Add(new WeaponTargetBehavior(_server, starbase, WeaponTargetBehavior.Filter.AllEnemies));
            starbase.Behaviors.Add(new WeaponTriggerBehavior(starbase));

            // Shields (left & right)
            starbase.HardPointDefaultTargets.Add(starbase.GetHardPoint("_shield0"));
            starbase.HardPointDefaultTargets.Add(starbase.GetHardPoint("_shield1"));

            // Heavy Weapons (Front, Back, Left, & Right)
            starbase.HardPointDefaultTargets.Add(starbase.GetHardPoint("_weapon0"));
            starbase.HardPointDefaultTargets.Add(starbase.GetHardPoint("_weapon2"));
            starbase.HardPointDefaultTargets.Add(starbase.GetHardPoint("_weapon3"));
            starbase.HardPointDefaultTargets.Add(starbase.GetHardPoint("_weapon6"));

            // Light Weapons (Front, Back, Left, and Right)
            starbase.HardPointDefaultTargets.Add(starbase.GetHardPoint("_weapon7"));
            starbase.HardPointDefaultTargets.Add(starbase.GetHardPoint("_weapon1"));
            starbase.HardPointDefaultTargets.Add(starbase.GetHardPoint("_weapon4"));
            starbase.HardPointDefaultTargets.Add(starbase.GetHardPoint("_weapon5"));

            // This is sent only after all ten hardpoints are added, so a single update carries the
            // full list.
            _server.SendUpdateHardPointDefaultTargets(starbase);

            return starbase;
        }

        public override void ScenarioStart()
        {
            base.ScenarioStart();

            // --- add planets
            _server.AddEntity(PlayerNetworkIds.All, "planet02", new Vector3(1500, -1000, -1500));
            _server.AddEntity(PlayerNetworkIds.All, "planet04", new Vector3(650, -775, -650));

            // --- add player entities
            AddPlayerEntities(new List<string>()
            {
                "capital2",
                "ship2",
                "ship2",
                "ship4",
            }, 3, 3, false, MathHelper.PiOver4 * 1.6f);

            // The starbase waypoint is added first so that it becomes _waypoints[0], which the
            // objective and the starbase position both rely on.
            AddWaypoint(new Vector3(1500, 0, -1500));
            AddLandWaypoint();

            // add explosion objective
            MissionObjectiveDestroyEntities objective1 = new MissionObjectiveDestroyEntities(this);
            // The starbase is placed at the first waypoint, so the objective's waypoint and its
            // target share a position.
            _fleetHeadquarters = AddFleetHeadquarters(_waypoints[0].Position);
            objective1.AddEntity(_fleetHeadquarters);
            objective1.OnSuccess += objective1_OnSuccess;
            objective1.Waypoint = _waypoints[0];
            AddObjective(objective1);

            AddLandingObjective();

            // add enemy patrols
            AddPatrol(Team.Enemy, "ship3", 2, new List<Vector3>()
                {
                    new Vector3(1500, 0, -500),
                    new Vector3(0, 0, -1250)
                });

            // The returned wing is kept so the respawn trigger can watch it. The first patrol is
            // not kept and never respawns.
            List<Entity> xwingSquadron = AddPatrol(Team.Enemy, "ship3", 2, new List<Vector3>()
                {
                    new Vector3(1000, 0, -1500),
                    new Vector3(1500, 0, -2000),
                    new Vector3(2000, 0, -1500),
                    new Vector3(1500, 0, -1000)
                });

            // add respawn trigger for xwing squadron
            MissionTriggerRespawn respawnTrigger = new MissionTriggerRespawn(this, xwingSquadron, _respawnInterval);
            respawnTrigger.OnTriggerActivate += respawnTrigger_OnTriggerActivate;
            AddTrigger(respawnTrigger);

            // add enemy bombers already parked
            _parkedBombers = new List<Entity>();
            // Five bombers sit behind the starbase in a row: i = 0 is at (0, 0, -60) relative to
            // it and i = 4 is at (-128, 0, -60).
            for (int i = 0; i < 5; i++)
            {
                Entity ship5 = _server.AddEntity(PlayerNetworkIds.Enemy, "ship5", Vector3.Zero);
                ship5.Parent = _fleetHeadquarters;
                ship5.ParentRelativePos = new Vector3(
                    -i * 32.0f, 0, -60);
                _server.SendUpdateParent(ship5);

                // While parked, all energy goes to the X channel, so CurrentEnergy becomes
                // (MaxEnergy, 0, 0).
                ship5.EnergyDistribution = new Vector3(1, 0, 0);
                ship5.CurrentEnergy = ship5.EnergyDistribution * ship5.MaxEnergy;
                _server.SendUpdateEnergy(ship5);

                _parkedBombers.Add(ship5);
            }

            // add bomber alert trigger
            MissionTriggerEntityRadius bomberTrigger =
                new MissionTriggerEntityRadius(this, _fleetHeadquarters, 1000);
            // The trigger fires when its condition around the starbase, with radius 1000, is met.
            bomberTrigger.OnTriggerActivate += bomberTrigger_OnTriggerActivate;
            AddTrigger(bomberTrigger);
        }

        public override void OnStateChange(ZoneState state)
        {
            base.OnStateChange(state);

            // The opening message and first active waypoint are set only when the zone enters
            // GamePlay.
            if (state == ZoneState.GamePlay)
            {
                _server.SendLogMessage("M03_AttackStarbase");
                SetNextActiveWaypoint();
            }
        }

        private void respawnTrigger_OnTriggerActivate(ScenarioTrigger trigger)
        {
            // Each activation replaces the wing with a new two-ship wing, passing the starbase to
            // AddWing, and re-arms the trigger. From a count of 5, the sixth activation, or any
            // activation after the starbase is terminated, removes the trigger instead.
            if (_respawnCount > 0 && !_fleetHeadquarters.Terminate)
            {
                (trigger as MissionTriggerRespawn).Reset(
                    AddWing(Team.Enemy, "ship3", 2, Vector3.Zero, null, _fleetHeadquarters),
                    _respawnInterval);

                _respawnCount--;
            }
            else
            {
                RemoveTrigger(trigger);
            }
        }

        private void bomberTrigger_OnTriggerActivate(ScenarioTrigger trigger)
        {
            // The trigger is removed first so that detection is announced and the launch timer is
            // created only once.
            RemoveTrigger(trigger);
            _server.SendLogMessage("M03_DetectedByStarbase");

            ScenarioTriggerTimer launchTimer = new ScenarioTriggerTimer(this, _bomberLaunchInterval);
            launchTimer.OnTriggerActivate += bomberLaunchTrigger_OnTriggerActivate;
            AddTrigger(launchTimer);
        }

        private void bomberLaunchTrigger_OnTriggerActivate(ScenarioTrigger trigger)
        {
            if (_parkedBombers.Count > 0 && !_fleetHeadquarters.Terminate)
            {
                // The oldest parked bomber is taken from the front. It is refilled to equal
                // thirds, given launch, attack, targeting, firing and enemy behaviors, and then
                // the timer is re-armed for the next one. LaunchBehavior clears the bomber's
                // parent, which frees it from the starbase.
                Entity bomber = _parkedBombers[0];
                _parkedBombers.RemoveAt(0);

                bomber.EnergyDistribution = new Vector3(0.333f, 0.333f, 0.333f);
                bomber.CurrentEnergy = bomber.EnergyDistribution * bomber.MaxEnergy;
                _server.SendUpdateEnergy(bomber);

                bomber.Behaviors.Add(new LaunchBehavior(_server, _fleetHeadquarters, bomber));
                bomber.Behaviors.Add(new AttackEntityBehavior(_server, bomber, _playerCarrier));
                bomber.Behaviors.Add(new WeaponTargetBehavior(_server, bomber,WeaponTargetBehavior.Filter.Threats));
                bomber.Behaviors.Add(new WeaponTriggerBehavior(bomber));
                bomber.Behaviors.Add(new EnemyBehavior(_server, bomber));

                (trigger as ScenarioTriggerTimer).TimeRemaining = _bomberLaunchInterval;
            }
            else
            {
                // The timer is dropped once the bombers run out or the starbase is gone, which
                // stops further launches.
                RemoveTrigger(trigger);
            }
        }

        private void objective1_OnSuccess()
        {
            _server.SendLogMessage("M03_StarbaseDestroyed");
            // Destroying the starbase moves guidance on to the next waypoint, the landing one.
            SetNextActiveWaypoint();
        }
    }
}
