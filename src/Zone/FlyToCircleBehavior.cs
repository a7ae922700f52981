/*
 * Steers an entity into a circle entity's radius. Outside it, the entity gets a move command
 * toward the circle; inside it, its command is cleared. Each change is sent through the server,
 * and the check runs each second and after every completed command.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class FlyToCircleBehavior : Behavior
    {
        ZoneServer _server;
        Entity _circle;

        public FlyToCircleBehavior(ZoneServer server, Entity entity, Entity circle) : base(entity)
        {
            _server = server;
            _circle = circle;
            SetTimer(0.0f);
        }

        private void UpdateMoveCommand()
        {
            if (Vector3.Distance(_entity.Position, _circle.Position) < _circle.Bounds.Radius)
            {
                if (_entity.Command != null)
                {
                    _entity.Command = null;
                    _server.SendUpdateEntity(_entity);
                }
            }
            else
            {
                if (!(_entity.Command is TargetedMoveCommand))
                {
                    // The goal lies halfway from the centre toward the entity: a circle at the
                    // origin with radius 100 and an entity at (300, 0, 0) gives (50, 0, 0).
                    _entity.Command = new TargetedMoveCommand(_circle.Position + 0.5f * _circle.Bounds.Radius * Vector3.Normalize(_entity.Position - _circle.Position));
                    _server.SendUpdateEntity(_entity);
                }
            }
        }

        protected override void OnTimer()
        {
            UpdateMoveCommand();
            SetTimer(1.0f);
        }

        public override void OnCommandComplete(Command cmd)
        {
            UpdateMoveCommand();
        }
    }
}
