/*
 * Brings an entity down onto one land point of a host and attaches it there. Update checks each
 * tick whether the entity is within 5 units of the point, and until then keeps a LandMoveCommand
 * in place. On arrival it parents the entity to the host, clears the launch/land host, and
 * notifies the scenario and every behavior of the entity.
 */
using System;
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    public class LandBehavior : Behavior
    { 
        const float _landTolerance = 5.0f;  

        ZoneServer _server;
        Entity _landHost;
        Entity.LandPoint _landPoint;

        public LandBehavior(ZoneServer server, Entity landHost, Entity.LandPoint landPoint, Entity entity)
            : base(entity)
        {
            _server = server;
            _landHost = landHost;
            _landPoint = landPoint;
        }

        public override bool Update(GameTime gameTime)
        {
            // The point is placed with the host's non-rotating transform, so host rotation does
            // not move the target.
            Vector3 targetpos = Vector3.Transform(_landPoint.position, _landHost.TransformNoRotate);

            if ((Vector3.Distance(_entity.Position, targetpos) < _landTolerance))
            {
                _terminate = true;

                _entity.Parent = _landHost;
                _entity.ParentRelativePos = _landPoint.position;
                _server.SendUpdateParent(_entity);
                _entity.LaunchLandHost = null;
                _server.SendUpdateLaunchLand(_entity);

                if (_server.Scenario != null)
                {
                    _server.Scenario.OnLandingComplete(_entity);
                }

                foreach (var b in _entity.Behaviors)
                {
                    b.OnLanded();
                }
            }
            else if (_entity.Command == null || !(_entity.Command is LandMoveCommand))
            {
                // Comparing against the current host makes the launch/land update and
                // OnLandingStart fire only once, while the command is reissued whenever something
                // else has replaced it.
                if (_entity.LaunchLandHost != _landHost)
                {
                    _entity.LaunchLandHost = _landHost;
                    _server.SendUpdateLaunchLand(_entity);
                    if (_server.Scenario != null)
                    {
                        _server.Scenario.OnLandingStart(_entity);
                    }
                }
                
                _entity.Command = new LandMoveCommand(_landHost.LandPoints.IndexOf(_landPoint));
                _entity.Afterburner = 0.0f; //in case entity was still starting
                _server.SendUpdateEntity(_entity);
            }

            base.Update(gameTime);
            return true;
        }
    }
}
