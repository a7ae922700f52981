/*
 * Steers a missile at its target every tick, with thrust scaled by how closely it faces the
 * target; with no target it leaves the outputs untouched.
 */
using System;
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    public class MissileMoveCommand : Command
    {
        PIDController _angularController;

        public MissileMoveCommand() : base()
        {
            _angularController = new PIDController(GameConstants.PIDArgs_Missile);
        }

        public override bool Execute(Entity entity, GameTime gameTime, ref Vector3 acceleration, ref float angularAcc)
        {
            if (entity.Target != null)
            {
                // A set sub-target is a point on the target, turned into world space with the
                // target's full transform; otherwise the target's position is used.
                Vector3 desiredLookTarget = (entity.SubTarget != null) ? Vector3.Transform(entity.SubTarget.position, entity.Target.Transform) : entity.Target.Position;

                float targetAngle = Helpers.AngleToTarget(entity.Position, desiredLookTarget);
                float diffAngle = targetAngle - entity.AngularPos;
                if (diffAngle > MathHelper.Pi) diffAngle -= MathHelper.TwoPi;
                else if (diffAngle < -MathHelper.Pi) diffAngle += MathHelper.TwoPi;

                angularAcc = entity.TurnRate * MathHelper.Clamp(_angularController.Evaluate(diffAngle), -1.0f, 1.0f);
                // There is no commanded thrust factor here, so a missile aligned with its target
                // always burns at full thrust.
                float thrust = 1.0f - (Math.Abs(diffAngle) / MathHelper.Pi);
                acceleration = entity.Direction * thrust * entity.Thrust * entity.InvMass;
            }

            return false;
        }
    }
}
