/*
 * Guides a missile's hit handling. Each frame it caps the remaining lifetime at 2 seconds once the
 * missile loses its target or runs low on energy. It treats coming within 5 units in the XZ plane
 * of a platform hardpoint subtarget as a hit. It sums flight time. A collision counts only against
 * the missile's own target: stats are recorded on both sides, damage is applied, and the missile
 * is marked for termination.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
	public class MissileBehavior : Behavior
	{
		const float _selfDestruct = 2f;		// No. of secs after failed to hit

		ZoneServer _server;
        float _damage;
        Entity.DamageType _damageType;
        float _flightTime = 0;

        public MissileBehavior(ZoneServer server, Entity entity, Entity.DamageType damageType, float damage) : base(entity)
        {
            _server = server;
            _damage = damage;
            _damageType = damageType;
        }

        public override bool Update(GameTime gameTime)
        {
            // self-destruct if we missed
            if (_entity.Target == null || _entity.CurrentEnergy.X < 0.1f)
            {
                if (_entity.Lifetime > _selfDestruct)
                {
                    _entity.Lifetime = _selfDestruct;
                }
            }

            // urgh, hacky hardpoint
            if (_entity.Target != null && _entity.Target.Category == Entity.CategoryEnum.Platform && _entity.SubTarget != null)
            {
                // The subtarget's position is local to the target, so it is transformed into world
                // space before the XZ distance test.
                Vector3 targetPos = Vector3.Transform(_entity.SubTarget.position, _entity.Target.Transform);
                if (Helpers.DistanceXZ(_entity.Position, targetPos) < 5f)
                {
                    OnCollision(_entity.Target, targetPos);
                }
            }

            // The total is added to the owner's missilesFlightTime when a hit lands.
            _flightTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            
            return base.Update(gameTime);
        }

        public override void OnCollision(Entity collider, Vector3 collidePoint)
        {
            // Collisions with anything but the target are ignored, and the missile flies on.
            if (collider == _entity.Target)
            {
                Entity.HardPoint hardPointHit = _entity.SubTarget;
                float hitScale = 0.7f;

                // 20% of the time, hard points can't be targeted
                if (hardPointHit == null && _damageType == Entity.DamageType.ExplosiveWeapon && 
                    _server.Random.NextDouble() < 0.2) 
                {
                    hardPointHit = collider.GetNearestHardpoint(collidePoint);
                }

                // Important: record hit BEFORE collider terminated
                if (collider.Player != null && collider.Player.Stats != null)
                {
                    collider.Player.Stats.incomingMissilesHit++;
                }

                if (_entity.Owner != null && _entity.Owner.Player != null && _entity.Owner.Player.Stats != null)
                {
                    _entity.Owner.Player.Stats.missilesHit++;
                    _entity.Owner.Player.Stats.missilesFlightTime += _flightTime;
                }

                collider.DoDamage(_entity.Owner, hardPointHit, hitScale, _damageType, _damage);

                _entity.Terminate = true;
            }
        }
	}
}
