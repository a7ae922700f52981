/*
 * Base scenario run by the zone server. Subclasses override the capability flags, ScenarioStart,
 * the state-change hook and the launch, land and damage hooks. Entering GamePlay records
 * wall-clock start time, and ScenarioComplete reports the elapsed seconds to the server. Timed
 * events are ScenarioTrigger objects kept in a list that Update advances each frame. Helpers place
 * asteroids at random spots where they do not overlap existing entities.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TelnoVel.Lotus.Zone
{
    public class Scenario
    {
        protected ZoneServer _server;
        protected DateTime _startTime;

        public ZoneServer Server
        {
            get { return _server; }
        }

        protected List<ScenarioTrigger> _triggers = new List<ScenarioTrigger>();

        public Scenario(ZoneServer server)
        {
            _server = server;
        }

        public virtual bool HasStory()
        {
            return false;
        }

        public virtual bool HasBriefing()
        {
            return false;
        }

        public virtual bool HasObjectives()
        {
            return false;
        }

        public virtual void ScenarioStart()
        {
        }

        protected void ScenarioComplete()
        {
            // Measured in wall-clock time from when GamePlay began, not in game time.
            TimeSpan duration = DateTime.Now - _startTime;
            _server.ScenarioComplete((float)duration.TotalSeconds);
        }

        public virtual void OnStateChange(ZoneState state)
        {
            if (state == ZoneState.GamePlay)
            {
                _startTime = DateTime.Now;
            }
        }

        public virtual void OnLandingStart(Entity entity)
        {
        }

        public virtual void OnLandingComplete(Entity entity)
        {
        }

        public virtual void OnLaunchStart(Entity entity)
        {
        }

        public virtual void OnLaunchComplete(Entity entity)
        {
        }

        public virtual void OnEntityDamaged(Entity damagedEntity, Entity sourceEntity)
        {
        }

        protected void AddTrigger(ScenarioTrigger trigger)
        {
            _triggers.Add(trigger);
        }

        protected void AddTimerTrigger(ScenarioTriggerEvent e, float time)
        {
            ScenarioTriggerTimer trigger = new ScenarioTriggerTimer(this, time);
            // The trigger calls the given delegate when it activates.
            trigger.OnTriggerActivate += e.Invoke;
            AddTrigger(trigger);
        }

        protected void RemoveTrigger(ScenarioTrigger trigger)
        {
            _triggers.Remove(trigger);
        }

        public virtual void Update(GameTime gameTime)
        {
            // Walking backwards lets a trigger remove itself during its update, as OnRelaunchTimer
            // does, without skipping triggers not yet visited. Triggers added during the loop are
            // appended past i and first run next frame.
            for (int i = _triggers.Count - 1; i >= 0; i--)
            {
                _triggers[i].Update(gameTime);
            }
        }
        
        /// <summary>
        /// Treats every existing entity, waypoints included, and the new one as spheres. Placement
        /// is refused when the centers are closer than the sum of the radii.
        /// </summary>
        protected bool CanAddEntityWithoutCollision(string entityName, Vector3 position)
        {
            var bounds = GameMain.Instance.EntityConfig.LoadEntityBounds(entityName);

            foreach (var entity in _server.Entities)
            {
                float dist = Vector3.Distance(entity.Position, position);

                if (dist < entity.Bounds.Radius + bounds.Radius)
                {
                    return false;
                }
            }
            
            return true;
        }
        
        protected List<Entity> AddAsteroids(Random rand, int numAsteroids, Rectangle rect)
        {
            var asteroids = new List<Entity>();
            string[] entNames = new string[] { "asteroid_small1", "asteroid_small2", "asteroid_small3", "asteroid_large1", "asteroid_large2" };
            
            for (int i = 0; i < numAsteroids; i++)
            {
                string entName = entNames[rand.Next(0, entNames.Length)];
                // Picks a point uniformly in rect, mapping rect X to world X and rect Y to world
                // Z, with the height kept at 0.
                float x = rect.X + rect.Width * (float)rand.NextDouble();
                float y = rect.Y + rect.Height * (float)rand.NextDouble();
                Vector3 pos = new Vector3(x, 0, y);

                if (!CanAddEntityWithoutCollision(entName, pos))
                {
                    // A blocked spot does not count: i is stepped back, so the loop keeps drawing
                    // until numAsteroids have been placed.
                    i--;
                    continue;
                }
                
                // Team -1 with a random rotation between 0 and 2π.
                Entity ast = _server.AddEntity(-1, entName, pos, (float)rand.NextDouble() * MathHelper.TwoPi);
                
                asteroids.Add(ast);
            }

            return asteroids;
        }
    }
}
