/*
 * Defines triggers whose Update recomputes a Triggered flag. Changing that flag raises
 * OnTriggerActivate or OnTriggerDeactivate. One subclass is set while any player ship is within a
 * radius of an entity. Another counts down once every watched entity is terminated and sets the
 * flag when the delay runs out.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    // Determines a way for the mission to activate triggers.
    public class ScenarioTrigger
    {
        protected Scenario _scenario;
        bool _triggered;
        object _tag;

        public event ScenarioTriggerEvent OnTriggerActivate;
        public event ScenarioTriggerEvent OnTriggerDeactivate;

        public ScenarioTrigger(Scenario scenario)
        {
            _scenario = scenario;
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public bool Triggered
        {
            get { return _triggered; }
            // Assigning the current value again does nothing, so events fire only on a change, not
            // on every update.
            set 
            { 
                if (_triggered != value)
                {
                    _triggered = value;
                    if (_triggered && OnTriggerActivate != null)
                        OnTriggerActivate(this);
                    else if (!_triggered && OnTriggerDeactivate != null)
                        OnTriggerDeactivate(this);
                }
            }
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    public class MissionTrigger : ScenarioTrigger
    {
        protected MissionBaseScenario _mission
        {
            get { return _scenario as MissionBaseScenario; }
        }

        public MissionTrigger(MissionBaseScenario mission) : base(mission)
        {
        }
    }

    public class MissionTriggerEntityRadius : MissionTrigger
    {
        Entity _entity;
        float _radius;

        public MissionTriggerEntityRadius(MissionBaseScenario mission, Entity entity, float radius) : base(mission)
        {
            _entity = entity;
            _radius = radius;
        }

        public override void Update(GameTime gameTime)
        {
            // Trigger if any player ship flies within a distance of the given entity
            bool isTriggered = false;

            foreach (Entity playerShip in _mission.PlayerShips)
            {
                if (Vector3.Distance(playerShip.Position, _entity.Position) <= _radius)
                {
                    isTriggered = true;
                    break;
                }
            }

            // Assigned every update, so the last ship leaving the radius raises
            // OnTriggerDeactivate.
            Triggered = isTriggered;

            base.Update(gameTime);
        }
    }

    public class MissionTriggerRespawn : MissionTrigger
    {
        List<Entity> _entities;
        float _respawnTimer;

        public MissionTriggerRespawn(MissionBaseScenario mission, List<Entity> entities, float respawnTimer) : base(mission)
        {
            _entities = entities;
            _respawnTimer = respawnTimer;
        }

        /// <summary>
        /// The list is kept, not copied, and terminated entries are removed from it in Update.
        /// </summary>
        public void Reset(List<Entity> entities, float respawnTimer)
        {
            _entities = entities;
            _respawnTimer = respawnTimer;
        }

        public override void Update(GameTime gameTime)
        {
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            bool respawn = false;

            // Walking backwards keeps RemoveAt from shifting entries not yet checked.
            for (int i = _entities.Count - 1; i >= 0; i--)
            {
                if (_entities[i].Terminate)
                    _entities.RemoveAt(i);
            }

            if (_entities.Count == 0)
            {
                // Example: with 30 s left and a 1/60 s frame, the timer counts down one frame.
                // Once a frame's delta reaches the time left, the timer clamps to 0 and respawn is
                // set. The countdown pauses while any watched entity survives.
                if (delta < _respawnTimer)
                {
                    _respawnTimer -= delta;
                }
                else
                {
                    _respawnTimer = 0.0f;
                    respawn = true;
                }
            }

            // Since events fire only on change, the activate handler must Reset with live
            // entities; the next update then clears the flag, so a later wipe-out can activate
            // again.
            Triggered = respawn;

            base.Update(gameTime);
        }
    }
}
