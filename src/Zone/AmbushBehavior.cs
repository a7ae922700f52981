/*
 * Keeps an entity stealthed until an enemy is found near it or damages it, then reveals it and
 * ends the behavior. The constructor hides the entity and broadcasts its visibility. A one-second
 * timer scans every server entity, and Stop sets _terminate, clears stealth and broadcasts again.
 */
using System;
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    public class AmbushBehavior : Behavior
    {
        ZoneServer _server;

        /// <summary>
        /// A target counts only within 150 units. The angle limit is 0.6666667π, about 120 degrees,
        /// and is compared against the absolute value of Helpers.AngleToTarget.
        /// </summary>
        const float _targetAcquireDist = 150.0f;
        const float _targetAcquireAngle = MathHelper.Pi * 0.6666667f;

        public AmbushBehavior(ZoneServer server, Entity entity)
            : base(entity)
        {
            _server = server;

            //Notes: AmbushBehavior would probably be a good thing to look for if we
            //start to see serious lag on dedicated servers due to stealth computations.
                                                                     
            entity.Stealth = true;
            _server.SendUpdateVisible(entity);

            SetTimer(1.0f);
        }
        
        protected override void OnTimer()
        {
            foreach (var e in _server.Entities)
            {
                if (IsValidTarget(e) && IsEnemy(e))
                {
                    if (_entity.DistanceToEntity(e) < _targetAcquireDist)
                    {
                        if (Math.Abs(Helpers.AngleToTarget(_entity.Position, e.Position)) < _targetAcquireAngle)
                        {
                            //Found a target.
                            Stop();
                        }
                    }
                }
            }
            SetTimer(1.0f);
        }

        /// <summary>
        /// Any hit from a valid enemy source reveals the entity at once, whatever its distance.
        /// </summary>
        public override void OnDamage(Entity source, Entity.DamageType damageType, float damage)
        {
            if (IsValidTarget(source) && IsEnemy(source))
            {
                Stop();
            }
        }

        private void Stop()
        {
            _terminate = true;
            _entity.Stealth = false;
            _server.SendUpdateVisible(_entity);
        }

        public override bool Update(GameTime gameTime)
        {
            base.Update(gameTime);
            return true;
        }
    }
}
