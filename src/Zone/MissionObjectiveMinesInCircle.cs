/*
 * Succeeds once two or more entities whose names start with "mine" lie within the circle entity's
 * bounding radius of its center. The count is taken each update while the objective is still
 * incomplete.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
	public class MissionObjectiveMinesInCircle : MissionObjective
	{
		Entity _circle;

		public MissionObjectiveMinesInCircle(MissionBaseScenario mission, Entity circle) : base(mission)
		{
            _circle = circle;
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

            // Counting stops after success, so mines later leaving or exploding do not undo it.
            if (ObjectiveResult == Result.Incomplete)
            {
                int count = 0;
                float radius = _circle.Bounds.Radius;

                foreach (Entity entity in _mission.Server.Entities)
                {
                    if (entity.Name.StartsWith("mine") &&
                        Vector3.Distance(_circle.Position, entity.Position) < radius)
                    {
                        count++;
                    }
                }

                // Need at least 2 mines to destroy the base
                if (count >= 2)
                {
                    ObjectiveResult = Result.Succeeded;
                }
            }
		}
	}
}
