/*
 * Picks each weapon's target once per second. It collects every valid target that is an enemy or a
 * threat, according to the filter. Then, for each available weapon (the given weapon list, or all
 * of the entity's weapons), it chooses the in-arc, in-range target with the highest positive
 * weapon effectiveness. The server is told only when a weapon's target changes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Picks the most effective target for each of an entity's weapons.
    /// </summary>
    public class WeaponTargetBehavior : Behavior
    {

        public enum Filter { AllEnemies, Threats };

        ZoneServer _server;
        Filter _filter;
        /// <summary>
        /// When null, the entity's own Weapons list is used; otherwise only these weapons are
        /// retargeted.
        /// </summary>
        List<Entity.Weapon> _weaponFilter;

        public WeaponTargetBehavior(ZoneServer server, Entity entity, Filter filter) : this(server, entity, filter, null)
        {
        }
        public WeaponTargetBehavior(ZoneServer server, Entity entity, Filter filter, List<Entity.Weapon> weaponFilter) : base(entity)
        {
            _server = server;
            _filter = filter;
            _weaponFilter = weaponFilter;

            SetTimer(1);
        }

        protected override void OnTimer()
        {
            List<Entity> potentialTargets = new List<Entity>();

            // Collect potential targets;
            foreach (Entity e in _server.Entities)
            {
                if (IsValidTarget(e))
                {
                    if ((_filter == Filter.AllEnemies && IsEnemy(e)) ||
                        (_filter == Filter.Threats && IsThreat(e)))
                    {
                        potentialTargets.Add(e);
                    }
                 }
            }


            // Evaluate each weapon's best target  
            List<Entity.Weapon> weaponList = (_weaponFilter != null) ? _weaponFilter : _entity.Weapons;
            foreach (Entity.Weapon w in weaponList)
            {
                if (IsWeaponAvailable(w))
                {
                    Entity weaponTarget = null;
                    // The comparison is strict against 0, so a target whose effectiveness is 0 or
                    // less is never chosen. When no target qualifies, the weapon's target becomes
                    // null. With scores of 0.3 and 0.8 the 0.8 target wins; with equal scores, the
                    // one earlier in potentialTargets is kept.
                    const float WEAPON_EFFECTIVENESS_THRESH = 0f;
                    float maxWeaponEffectiveness = WEAPON_EFFECTIVENESS_THRESH;

                    foreach (Entity target in potentialTargets)
                    {
                        if (Helpers.CheckWeaponArcAndRange(_entity, w, target, null, false))
                        {
                            float effectiveness = target.CalculateWeaponEffectiveness(w);
                            if (effectiveness > maxWeaponEffectiveness)
                            {
                                weaponTarget = target;
                                maxWeaponEffectiveness = effectiveness;
                            }
                        }
                    }

                    // Clearing a target to null is also sent. Weapons that are not available keep
                    // their old target untouched.
                    if (weaponTarget != w.target)
                    {
                        w.target = weaponTarget;
                        _server.SendUpdateWeapon(_entity, w);
                    }
                }
            }

            SetTimer(1);
        }
    }
}
