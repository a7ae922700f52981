using System;
using Microsoft.Xna.Framework;


namespace TelnoVel.Lotus.Zone
{
    public class LandMoveCommand : Command
    {
        // constants
        private const float _decDist = 25;
        private const float _fullAccDist = 100;
        
        private PIDController _angularController;
        private int _landPointIndex;

        public LandMoveCommand()
        {
            _angularController = new PIDController(GameConstants.PIDArgs_Ship);
        }

        public LandMoveCommand(int landPointIndex) : this()
        {
            _landPointIndex = landPointIndex;
        }

        public override bool Execute(Entity entity, GameTime gameTime, ref Vector3 acceleration, ref float angularAcc)
        {
            // if no launch host or the land hard point doesn't exist then end command
            if (entity.LaunchLandHost == null || entity.LaunchLandHost.LandPoints.Count == 0 ||
                _landPointIndex < 0 || _landPointIndex >= entity.LaunchLandHost.LandPoints.Count)
            {
                return true;
            }

            Entity.HardPoint closestHardPoint = entity.LaunchLandHost.LandPoints[_landPointIndex];
            
            // calculate nearest offset position on the host landing deck
            Vector3 offsetPosition = Vector3.Transform(closestHardPoint.position, entity.LaunchLandHost.TransformNoRotate);

            // calculate distance vector from hardpoint to current position
            float dist = Vector3.Distance(entity.Position, offsetPosition);

            if (dist < _decDist)
            {
                // stop rotation
                angularAcc = -entity.AngularVel;

                // set acceleration so that current position matches offset position
                acceleration = (offsetPosition - entity.Position) - (entity.Velocity - entity.LaunchLandHost.Velocity);
            }
            else
            {
                // calculate angle to position
                float positionAngle = (float)Math.Atan2(
                    entity.Position.Z - offsetPosition.Z,
                    offsetPosition.X - entity.Position.X);

                // calculate angular error
                float chi = positionAngle - entity.AngularPos;
                if (chi > MathHelper.Pi)
                {
                    chi -= MathHelper.TwoPi;
                }
                else if (chi < -MathHelper.Pi)
                {
                    chi += MathHelper.TwoPi;
                }

                angularAcc = entity.TurnRate * MathHelper.Clamp( _angularController.Evaluate(chi), -1, 1);

                // calculate throttle
                float throttle = 1.0f - (Math.Abs(chi) / MathHelper.Pi);

                // calculate acceleration along direction vector
                acceleration = entity.Direction * throttle * entity.Thrust * entity.InvMass;

                // kill velocity because of friction
                if (dist < _fullAccDist)
                {
                    acceleration -= (entity.Velocity - entity.LaunchLandHost.Velocity);
                }

                // since we are landing, stop and move down
                acceleration.Y = offsetPosition.Y - entity.Position.Y - entity.Velocity.Y;

                // calculate velocity error in heading line x axis
                // heading vector
                Vector3 headingVec = entity.LaunchLandHost.Direction;
                Vector3 headingXVec = new Vector3(-headingVec.Z, 0, headingVec.X);

                float cross = headingVec.X * (offsetPosition.Z - entity.Position.Z) -
                    headingVec.Z * (offsetPosition.X - entity.Position.X);

                Vector3 xDest = headingXVec * cross;
                acceleration += (xDest - Vector3.Dot(entity.Velocity, headingXVec) * headingXVec);
            }

            return false;
        }

        public override void Pack(Network.NetworkPacketWriter pw)
        {
            pw.WritePackedInt(_landPointIndex);
        }

        public override void Unpack(Network.NetworkPacketReader pr)
        {
            _landPointIndex = pr.ReadPackedInt();
        }
    }
}
