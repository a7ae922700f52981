/*
 * Steers an entity toward a fixed point each tick and reports completion once it has settled
 * there. Far away, it turns toward the target through a PID controller and thrusts in proportion
 * to how well it faces it. Close in, it cancels spin and eases onto the point. Pack and Unpack
 * carry only the tolerance and the target.
 */
using System;

using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    public class TargetedMoveCommand : Command
    {
        /// <summary>
        /// Inside this distance steering stops and only braking toward the target applies. Inside
        /// _fullAccDist, velocity damping is added.
        /// </summary>
        private const float _decDist = 20.0f;
        private const float _fullAccDist = 100.0f;

        private PIDController _angularController;

        private Vector3 _target;
        private float _tolerance;

        public Vector3 Target
        {
            get { return _target;  }
            set { _target = value; }
        }

        public float Tolerance
        {
            get { return _tolerance;  }
            set { _tolerance = value; }
        }

        public TargetedMoveCommand()
        {
            _angularController = new PIDController(GameConstants.PIDArgs_Ship);
            _tolerance = 0.1f;
        }

        public TargetedMoveCommand(Vector3 target)
            : this()
        {
            _target = target;
        }

        public TargetedMoveCommand(Vector3 target, float tolerance)
            : this(target)
        {
            _tolerance = tolerance;
        }

        /// <summary>
        /// Returns true only inside _decDist once speed falls below the tolerance; the remaining
        /// distance is not compared with it.
        /// </summary>
        public override bool Execute(Entity entity, GameTime gameTime, ref Vector3 acceleration, ref float angularAcc)
        {
            float dist = Vector3.Distance(entity.Position, _target);
            if (dist < _decDist)
            {
                angularAcc = -entity.AngularVel;
                // Acts as a spring toward the target with velocity damping: 5 units away while at
                // rest gives an acceleration of 5 toward it.
                acceleration = _target - entity.Position - entity.Velocity;
                if (entity.Velocity.Length() < _tolerance)
                {
                    return true;
                }
            }
            else
            {
                float targetAngle = (float)Math.Atan2(entity.Position.Z - _target.Z, _target.X - entity.Position.X);
                // A single wrap into [-π, π] picks the shorter turn: a target angle of 170° with a
                // heading of -170° gives 340°, which wraps to -20°.
                float angRot = targetAngle - entity.AngularPos;
                if (angRot > MathHelper.Pi)
                {
                    angRot -= MathHelper.TwoPi;
                }
                else if (angRot < -MathHelper.Pi)
                {
                    angRot += MathHelper.TwoPi;
                }
                // Clamping the controller output to ±1 limits angular acceleration to ±TurnRate.
                angularAcc = entity.TurnRate * MathHelper.Clamp(_angularController.Evaluate(angRot), -1.0f, 1.0f);
                // Gives full thrust when facing the target, half when it is 90° off and none when
                // it is directly behind.
                float thrust = 1.0f - Math.Abs(angRot) / MathHelper.Pi;
                acceleration = entity.Direction * thrust * entity.Thrust * entity.InvMass;
                if (dist < _fullAccDist)
                {
                    // Damping within 100 units bleeds off speed before the braking zone is
                    // reached.
                    acceleration -= entity.Velocity;
                }
            }

            return false;
        }

        /// <summary>
        /// The field order must match Unpack; the controller's state is not sent.
        /// </summary>
        public override void Pack(NetworkPacketWriter pw)
        {
            pw.Write(_tolerance);
            pw.WriteVector3(_target);
        }

        public override void Unpack(NetworkPacketReader pr)
        {
            _tolerance = pr.ReadSingle();
            _target = pr.ReadVector3();
        }
    }
}
