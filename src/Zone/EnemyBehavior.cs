
/*
 * Gives an enemy chatter. Every 5 seconds it taunts the wing of the first player it finds targeted
 * by one of its weapons. After each hit from a player, other than a collision, it reports damage
 * for every further drop of 25 or more hit-point percentage points.
 */
namespace TelnoVel.Lotus.Zone
{
    public class EnemyBehavior : Behavior
    {
        ZoneServer _server;
        /// <summary>
        /// This is the hit-point percentage at the last damage report, starting at full health.
        /// </summary>
        float _lastDamageReport = 100f; 

        public EnemyBehavior(ZoneServer server, Entity entity) : base(entity)
        {
            _server = server;
            SetTimer(5);
        }

        protected override void OnTimer()
        {
            foreach (Entity.Weapon weapon in _entity.Weapons)
            {
                if (weapon.target != null && weapon.target.Player != null)
                {
                    SendChatterToWing(_server, weapon.target, "Chatter_EnemyTaunt_variant", string.Empty);
                    break;
                }
            }

            // The timer is re-armed here, so taunts repeat every 5 seconds.
            SetTimer(5);
        }

        public override void OnDamage(Entity source, Entity.DamageType damageType, float damage)
        {
            if (damageType != Entity.DamageType.Collision)
            {
                if (source.Player != null)
                {
                    // For example, at 74 of 100 hit points the percentage is 74. That is 26 below
                    // the starting 100, so a report is sent and 74 becomes the baseline; the next
                    // report needs 49 or less.
                    float percentage = 100f*_entity.CurrentHitPoints/_entity.MaxHitPoints;

                    if (_lastDamageReport - percentage >= 25f)
                    {
                        _lastDamageReport = percentage;
                        SendChatterToWing(_server, source, "Chatter_EnemyDamage_variant", string.Empty);
                    }
                }
            }

            base.OnDamage(source, damageType, damage);
        }
    }
}
