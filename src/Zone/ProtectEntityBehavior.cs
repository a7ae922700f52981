/*
 * Keeps an entity guarding another. Once per second it drops a target that has strayed too far
 * from the protected entity, then picks the first valid enemy close to it. The guard then chases
 * that target or returns near the protected entity. Whenever the target changes, it gives the
 * entity a new move command and sends target and entity updates through the server.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class ProtectEntityBehavior : Behavior
    {
        private const float _idleDist = 100.0f;
        private const float _targetAcquireDist = 250.0f;
        /// <summary>
        /// A target is acquired within 250 but released only beyond 400, so one near the edge is
        /// not dropped and picked up again every second.
        /// </summary>
        private const float _targetReleaseDist = 400.0f;
        private const float _targetFollowDist = 50.0f;

        private ZoneServer _server;
        private Entity _entityToProtect;
        
        public ProtectEntityBehavior(ZoneServer server, Entity entity, Entity entityToProtect)
            : base(entity)
        {
            _server = server;
            _entityToProtect = entityToProtect;

            // Set the update timer.
            SetTimer(1.0f);
        }
        
        protected override void OnTimer()
        {
            // Returns early, skipping the timer reset at the end.
            if (_entityToProtect == null)
                return;
            
            Entity lastTarget = _entity.Target;

            if (_entity.Target != null && _entityToProtect.DistanceToEntity(_entity.Target) > _targetReleaseDist)
                _entity.Target = null;

            if (_entity.Target == null)
            {
                // The first qualifying entity in server order wins, not the nearest.
                foreach (Entity entity in _server.Entities)
                {
                    if (!IsEnemy(entity) || !IsValidTarget(entity))
                        continue;
                        
                    if (_entityToProtect.DistanceToEntity(entity) < _targetAcquireDist)
                    {
                        // Target this one.
                        _entity.Target = entity;
                        break;
                    }
                }
            }
        
            if (lastTarget != _entity.Target)
            {
                if (_entity.Target != null)
                {
                    _entity.Command = new FollowMoveCommand(_targetFollowDist);
                }
                else
                {
                    // Example: with the protected entity at the origin with radius 20, a guard at
                    // (300,0,0) with radius 10 is sent to (130,0,0), on the horizontal line from
                    // the protected entity through the guard.
                    if (_entity.DistanceToEntity(_entityToProtect) > _idleDist)
                    {
                        Vector3 rel_pos = _entity.Position - _entityToProtect.Position;
                        rel_pos.Y = 0;
                        rel_pos.Normalize();
                        
                        _entity.Command = new TargetedMoveCommand(_entityToProtect.Position + (_entity.Bounds.Radius + _entityToProtect.Bounds.Radius + _idleDist) * rel_pos);
                    }
                    else
                        _entity.Command = null;
                }
                
                SendUpdateEntityAndTarget();
            }
            
            // Update again in a second.
            SetTimer(1.0f);
        }
        
        void SendUpdateEntityAndTarget()
        {
            // The sub-target becomes the target's default hardpoint, or is cleared with no target,
            // before anything is sent.
            _entity.SubTarget = (_entity.Target != null) ? _entity.Target.GetHardPointDefaultTarget() : null;
            _server.SendUpdateTarget(_entity);
            _server.SendUpdateEntity(_entity);
            
            if (_entity.Target != null)
                _server.SendUpdateEntity(_entity.Target);
        }
    }
}
