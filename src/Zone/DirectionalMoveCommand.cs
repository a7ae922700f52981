/*
 * Turns an entity toward a commanded heading and pushes it forward. Angle and Thrust are set by
 * the caller and sent over the network by Pack and Unpack in that order.
 */
using System;
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    public class DirectionalMoveCommand : Command
    {
        PIDController _angularController;

        float _angle;
        public float Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }

        float _thrust;
        public float Thrust
        {
            get { return _thrust; }
            set { _thrust = value; }
        }

        public DirectionalMoveCommand() : base()
        {
            _angularController = new PIDController(GameConstants.PIDArgs_Ship);
        }

        public override bool Execute(Entity entity, GameTime gameTime, ref Vector3 acceleration, ref float angularAcc)
        {
            // With Thrust zero or negative nothing is written, so the caller's acceleration values
            // stay as they were.
            if (_thrust > 0)
            {
                float diffAngle = _angle - entity.AngularPos;
                // Wraps the error into [-π, π] so the ship turns the short way: a target of 3.0
                // and a heading of -3.0 give 6.0, which becomes 6.0 - 2π ≈ -0.28.
                if (diffAngle > MathHelper.Pi) diffAngle -= MathHelper.TwoPi;
                else if (diffAngle < -MathHelper.Pi) diffAngle += MathHelper.TwoPi;

                angularAcc = entity.TurnRate * _thrust * MathHelper.Clamp(_angularController.Evaluate(diffAngle), -1.0f, 1.0f);

                // Forward thrust fades with misalignment: 1 at zero error, 0.5 at a right angle, 0
                // when facing the opposite way.
                float thrust = 1.0f - (Math.Abs(diffAngle) / MathHelper.Pi);
                acceleration = entity.Direction * thrust * _thrust * entity.Thrust * entity.InvMass;
            }

            return false;
        }

        public override void Pack(NetworkPacketWriter pw)
        {
            pw.Write(_angle);
            pw.Write(_thrust);
        }

        public override void Unpack(NetworkPacketReader pr)
        {
            _angle = pr.ReadSingle();
            _thrust = pr.ReadSingle();
        }
    }
}
