/*
 * A movement command that steers an entity toward its current target on each Execute. While the
 * entity is farther than FollowDist, it turns toward the target through a PID controller and
 * thrusts forward, with thrust cut as the heading error grows. Once within range, it stops adding
 * thrust and turns to hold FollowAngleToTarget relative to the target. Only the two follow
 * settings travel over the network, through Pack and Unpack in matching order.
 */
using System;
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    // Implements a follow command, continuously flying towards a target's position.
	public class FollowMoveCommand : Command
	{
        PIDController _angularController;

        // Distance between target and follower entity.
        private float _followDist;
        public float FollowDist
        {
            get { return _followDist; }
            set { _followDist = value; }
        }

        // The relative angle to target.
        private float _followAngleToTarget;
        public float FollowAngleToTarget
        {
            get { return _followAngleToTarget; }
            set { _followAngleToTarget = value; }
        }

        public FollowMoveCommand()
		{
            // Every constructor chains to this one, so each command owns its own controller built
            // from the ship PID settings.
            _angularController = new PIDController(GameConstants.PIDArgs_Ship);
		}

        public FollowMoveCommand(float followDist) : this()
		{
            _followDist = followDist;		
        }

        public FollowMoveCommand(float followDist, float followAngleToTarget) : this(followDist)
        {
            _followAngleToTarget = followAngleToTarget;
        }

        public override bool Execute(Entity entity, GameTime gameTime, ref Vector3 acceleration, ref float angularAcc)
		{
            // With no target, Execute leaves both acceleration and angularAcc as the caller passed
            // them.
            if (entity.Target != null)
            {
                Vector3 targetPos = entity.Target.Position;
                float angleToTarget = Helpers.AngleToTarget(entity.Position, targetPos);
                float distanceToTarget = entity.DistanceToEntity(entity.Target);
                if (distanceToTarget > _followDist)
                {
                    float angDiff = angleToTarget - entity.AngularPos;
                    // Wraps the error into -π..π so the entity turns the short way. For example, a
                    // target angle of 3.0 against a heading of -3.0 gives 6.0, which becomes
                    // 6.0-6.283 = -0.283.
                    if (angDiff > MathHelper.Pi) angDiff -= MathHelper.TwoPi;
                    else if (angDiff < -MathHelper.Pi) angDiff += MathHelper.TwoPi;

                    // The PID output is clamped to -1..1, so TurnRate is the largest angular
                    // acceleration applied.
                    angularAcc = entity.TurnRate * MathHelper.Clamp(_angularController.Evaluate(angDiff), -1f, 1f);

                    // The factor is 1 when facing the target and 0 when facing directly away; an
                    // error of π/2 gives half thrust. Multiplying by InvMass turns thrust into
                    // acceleration.
                    float dirFactor = 1f - (Math.Abs(angDiff) / MathHelper.Pi);
                    acceleration = entity.Direction * dirFactor * entity.Thrust * entity.InvMass;
                }
                else
                {
                    // On-target. Maintain current position.
                    float angDiff = angleToTarget - _followAngleToTarget - entity.AngularPos;
                    if (angDiff > MathHelper.Pi) angDiff -= MathHelper.TwoPi;
                    else if (angDiff < -MathHelper.Pi) angDiff += MathHelper.TwoPi;

                    // A proportional turn toward the held angle, minus the current angular
                    // velocity to damp spin. No thrust is set in this branch, so acceleration
                    // keeps the value passed in.
                    angularAcc = angDiff * entity.TurnRate - entity.AngularVel;
                }
            }
            // Both branches and the no-target case return false.
            return false;
        }

        public override void Pack(NetworkPacketWriter pw)
        {
            // The write order must match Unpack's read order.
            pw.Write(_followDist);
            pw.Write(_followAngleToTarget);
        }

        public override void Unpack(NetworkPacketReader pr)
        {
            _followDist = pr.ReadSingle();
            _followAngleToTarget = pr.ReadSingle();
        }
	}
}
