/*
 * An objective that succeeds when every player ship has the carrier as its parent and every other
 * objective of the mission has succeeded.
 */
using System.Collections.Generic;

namespace TelnoVel.Lotus.Zone
{
    public class MissionObjectiveLandAtCarrier : MissionObjective
    {
        private Entity _carrier;
        private List<Entity> _landed = new List<Entity>();
        
        public MissionObjectiveLandAtCarrier(MissionBaseScenario mission, Entity carrier)
            : base(mission)
        {
            _carrier = carrier;
        }

        public Entity Carrier
        {
            get { return _carrier; }
        }
        
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Update(gameTime);
            
            if (ObjectiveResult == Result.Incomplete)
            {
                // With no player ships this check passes. A single ship elsewhere defers success
                // to a later Update.
                foreach (Entity entity in _mission.PlayerShips)
                    if (entity.Parent != _carrier)
                        return;
                        
                // Only this objective may still be unfinished, so it completes last.
                foreach (MissionObjective obj in _mission.Objectives)
                    if (obj != this && obj.ObjectiveResult != Result.Succeeded)
                        return;
                
                ObjectiveResult = Result.Succeeded;
            }
        }
    }
}
