/*
 * Once a second, an entity with no target and no Parent or LaunchLandHost takes the enemy with the
 * highest total weapon effectiveness, nearer first on ties. Being hit by an enemy can also switch
 * it to the attacker, at most once per tick, and each change is sent through the server.
 */
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class TargetEnemiesBehavior : Behavior
    {
        ZoneServer _server;
        bool _allowTargetSwitch;

        public TargetEnemiesBehavior(ZoneServer server, Entity entity) : base(entity)
        {
            _server = server;
            SetTimer(1.0f);
        }

        protected override void OnTimer()
        {
            Entity targetOld = _entity.Target;

            if (_entity.Target == null && _entity.Parent == null && _entity.LaunchLandHost == null)
            {
                // Find the closest and most effective target among enemies.
                Entity result = null;
                float bestEffectiveness = 0.0f;
                // Both start at zero but only matter after the first candidate, which is always
                // taken because result is null.
                float closestDist = 0.0f;

                foreach (Entity entity in _server.Entities)
                {
                    // Entities on negative teams, such as team -1, are never candidates.
                    if (IsValidTarget(entity) && entity.Team >= 0 && entity.Team != _entity.Team)
                    {
                        float effectiveness = CalculateTotalWeaponEffectiveness(_entity, entity);
                        if (effectiveness > 0)
                        {
                            float d = _entity.DistanceToEntity(entity);
                            // Example: A at effectiveness 2 and 500 away, then B at 2 and 300
                            // away, picks B; C at 3 and 900 away then wins on effectiveness.
                            if (result == null || 
                                effectiveness > bestEffectiveness || 
                                (effectiveness == bestEffectiveness && d < closestDist))
                            {
                                result = entity;
                                bestEffectiveness = effectiveness;
                                closestDist = d;
                            }
                        }
                    }
                }

                _entity.Target = result;
            }

            if (_entity.Target != targetOld)
                SendUpdateEntityAndTarget();

            SetTimer(1.0f);

            // Reopens damage-based switching; it starts false, so no switch happens before the
            // first tick.
            _allowTargetSwitch = true;
        }

        public override void OnDamage(Entity source, Entity.DamageType damageType, float damage)
        {
            // Collision damage, friendly fire and hits from the current target never cause a
            // switch.
            if (_allowTargetSwitch && source.Team != _entity.Team && source != _entity.Target && damageType != Entity.DamageType.Collision)
            {
                // Get the effectiveness of current target.
                float effectivenessCurrent = CalculateTotalWeaponEffectiveness(_entity, _entity.Target);
                float effectivenessNew = CalculateTotalWeaponEffectiveness(_entity, source);

                // If the damage source is now the most effective target, switch to that target.
                if (effectivenessNew >= effectivenessCurrent)
                {
                    _entity.Target = source;
                    SendUpdateEntityAndTarget();
                    _allowTargetSwitch = false;
                }
            }
        }

        void SendUpdateEntityAndTarget()
        {
            // The sub-target follows the new target's default hard point, and the target entity is
            // also sent when set.
            _entity.SubTarget = (_entity.Target != null) ? _entity.Target.GetHardPointDefaultTarget() : null;
            _server.SendUpdateTarget(_entity);
            _server.SendUpdateEntity(_entity);

            if (_entity.Target != null)
                _server.SendUpdateEntity(_entity.Target);
        }
    }
}
