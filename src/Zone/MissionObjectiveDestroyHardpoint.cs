/*
 * An objective that succeeds as soon as either the given entity or the given hardpoint is marked
 * Terminate, checked on each Update while still incomplete.
 */
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class MissionObjectiveDestroyHardpoint : MissionObjective
    {
        private Entity          _entity;
        private Entity.HardPoint _hardpoint;
        
        public MissionObjectiveDestroyHardpoint(MissionBaseScenario mission, Entity entity, Entity.HardPoint hardpoint)
            : base(mission)
        {
            _entity = entity;
            _hardpoint = hardpoint;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            
            if (ObjectiveResult == Result.Incomplete)
                if (_entity.Terminate || _hardpoint.Terminate)
                    ObjectiveResult = Result.Succeeded;
        }
    }
}
