/*
 * An objective that succeeds once every entity added to its list is marked Terminate. It also
 * reports how many remain and which remaining one is nearest a given position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class MissionObjectiveDestroyEntities : MissionObjective
    {
        private List<Entity> _entitiesToDestroy = new List<Entity>();

        public MissionObjectiveDestroyEntities(MissionBaseScenario mission)
            : base(mission)
        {
        }
        
        public void AddEntity(Entity entity)
        {
            _entitiesToDestroy.Add(entity);
        }

        public void AddEntity(List<Entity> entities)
        {
            _entitiesToDestroy.AddRange(entities);
        }

        /// <summary>
        /// Counts entries not yet terminated; an entity added twice counts twice.
        /// </summary>
        public int EntitiesRemaining
        {
            get
            {
                int n = 0;
                foreach (Entity entity in _entitiesToDestroy)
                    if (!entity.Terminate)
                        n++;
                return n;
            }
        }
        
        /// <summary>
        /// Linear scan of the surviving entities. On equal distance the earlier one is kept, and
        /// null means none remain.
        /// </summary>
        public Entity GetNearestRemainingEntity(Vector3 position)
        {
            Entity nearest = null;
            float nearestDist = 0;
            
            foreach (Entity entity in _entitiesToDestroy)
            {
                if (!entity.Terminate)
                {
                    float dist = Vector3.Distance(entity.Position, position);
                    if (nearest == null || dist < nearestDist)
                    {
                        nearest = entity;
                        nearestDist = dist;
                    }
                }
            }
            
            return nearest;
        }

        public int EntitiesTotal
        {
            get
            {
                return _entitiesToDestroy.Count;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // An empty list never completes this way, and a result already set by the base timer
            // is left alone. Any surviving entity ends the check for this frame.
            if (ObjectiveResult == Result.Incomplete && _entitiesToDestroy.Count > 0)
            {
                foreach (Entity entity in _entitiesToDestroy)
                    if (!entity.Terminate)
                        return;
                        
                ObjectiveResult = Result.Succeeded;
            }
        }
    }
}
