/*
 * Keeps an entity flying with its Leader. Beyond FollowDist it steers and thrusts toward the
 * leader; within it, it copies the leader's heading and bleeds off relative velocity. Only
 * FollowDist is packed for the network.
 */
using System;
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    public class WingmanMoveCommand : Command
    {
        PIDController _angularController;

        /// <summary>
        /// With the parameterless constructor this stays 0 until it is set or unpacked, so any
        /// separation counts as too far.
        /// </summary>
        float _followDist;
        public float FollowDist
        {
            get { return _followDist; }
            set { _followDist = value; }
        }

        public WingmanMoveCommand() : base()
        {
            _angularController = new PIDController(GameConstants.PIDArgs_Ship);
        }

        public WingmanMoveCommand(float followDist) : this()
        {
            _followDist = followDist;
        }

        public override bool Execute(Entity entity, GameTime gameTime, ref Vector3 acceleration, ref float angularAcc)
        {
            // Nothing is written while there is no leader, or while the leader is launching,
            // landing or attached to a parent.
            if (entity.Leader != null && (entity.Leader.LaunchLandHost == null && entity.Leader.Parent == null))
            {
                Vector3 targetpos = entity.Leader.Position;
                float distToTarget = entity.DistanceToEntity(entity.Leader);

                if (distToTarget > _followDist)
                {
                    // Heading is atan2 of the negated Z difference over the X difference: a leader
                    // straight along +X gives 0, and a leader along -Z gives π/2.
                    float targetAngle = (float)( Math.Atan2(entity.Position.Z - targetpos.Z, targetpos.X - entity.Position.X));
                    float diffAngle = targetAngle - entity.AngularPos;
                    if (diffAngle > MathHelper.Pi) diffAngle -= MathHelper.TwoPi;
                    else if (diffAngle < -MathHelper.Pi) diffAngle += MathHelper.TwoPi;

                    // Same wrapped, clamped PID turn and alignment-scaled thrust as the other move
                    // commands.
                    angularAcc = entity.TurnRate * MathHelper.Clamp(_angularController.Evaluate(diffAngle), -1.0f, 1.0f);
                    float thrust = 1.0f - (Math.Abs(diffAngle) / MathHelper.Pi);
                    acceleration = entity.Direction * thrust * entity.Thrust * entity.InvMass;
                }
                else
                {
                    float targetAngle = entity.Leader.AngularPos;
                    float diffAngle = targetAngle - entity.AngularPos;
                    if (diffAngle > MathHelper.Pi) diffAngle -= MathHelper.TwoPi;
                    else if (diffAngle < -MathHelper.Pi) diffAngle += MathHelper.TwoPi;

                    angularAcc = entity.TurnRate * MathHelper.Clamp(_angularController.Evaluate(diffAngle), -1.0f, 1.0f);
                    // Damps toward the leader's velocity: a relative velocity of (10,0,0) gives an
                    // acceleration of (-5,0,0). Unlike the chase branch, this is not scaled by
                    // Thrust or InvMass.
                    acceleration = -0.5f * (entity.Velocity - entity.Leader.Velocity);
                }
            }

            return false;
        }

        public override void Pack(NetworkPacketWriter pw)
        {
            pw.Write(_followDist);
        }

        public override void Unpack(NetworkPacketReader pr)
        {
            _followDist = pr.ReadSingle();
        }
    }
}
