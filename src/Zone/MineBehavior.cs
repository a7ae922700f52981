/*
 * Makes a mine explode on contact. A collision with anything other than the owner or entities
 * sharing its owner deals the stored damage as explosive-weapon damage at 0.7 hit scale, then
 * marks the mine for termination.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
	public class MineBehavior : Behavior
	{
		ZoneServer _server;
        float _damage;

		public MineBehavior(ZoneServer server, Entity entity, float damage) : base(entity)
		{
            _server = server;
            _damage = damage;
		}

		public override void OnCollision(Entity collider, Vector3 collidePoint)
		{
            if (collider != _entity.Owner && collider.Owner != _entity.Owner)
            {
                const float hitScale = 0.7f;

                Entity.HardPoint hardPointHit = null;

                // 20% of the time, hard points can't be targeted
                if (_server.Random.NextDouble() < 0.2)
                {
                    hardPointHit = collider.GetNearestHardpoint(collidePoint);
                }

                collider.DoDamage(_entity.Owner, hardPointHit, hitScale, 
                    Entity.DamageType.ExplosiveWeapon, _damage);

                _entity.Terminate = true;
            }
		}
	}
}
