/*
 * Sets each trigger group of an entity on or off on every update. Weapons fire only during the on
 * part of a repeating on/off cycle, only while the entity has no parent, and only when some
 * available weapon in the group has something it can damage.
 */
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class WeaponTriggerBehavior : Behavior
    {
        private float           _triggerCycleOn = 1;
        private float           _triggerCycleOff = 1;

        public WeaponTriggerBehavior(Entity entity) : base(entity)            
        {
        }
        
        public WeaponTriggerBehavior(Entity entity, float on, float off)
            : base(entity)
        {
            _triggerCycleOn = on;
            _triggerCycleOff = off;
        }
        
        public override bool Update(GameTime gameTime)
        {
            float cycle_time = _triggerCycleOn + _triggerCycleOff;
            // The phase comes from total game time, so entities with the same cycle fire in step.
            // Example: on 1, off 1 at 3.4 seconds gives phase 1.4, which is off.
            float cycle_pos = (float)(gameTime.TotalGameTime.TotalSeconds) % cycle_time;
            bool cycleOn = (cycle_pos < _triggerCycleOn) &&  _entity.Parent == null;
            
            for (int i = 0; i < (int)Entity.Weapon.Trigger._Count; i++)
            {
                bool hasTarget = false;
                
                if (cycleOn)
                {
                    foreach (Entity.Weapon weapon in _entity.Weapons)
                        if (IsWeaponAvailable(weapon) && (int)weapon.trigger == i)
                        {
                            if (weapon.requireTarget)
                            {
                                Entity target = _entity.WeaponTarget(weapon);

                                if (target != null)
                                    if (target.CalculateWeaponEffectiveness(weapon) > 0)
                                    {
                                        hasTarget = true;
                                        break;
                                    }
                            }
                            else
                                foreach (Entity target in _entity.ThreatHistory)
                                    if (target.CalculateWeaponEffectiveness(weapon) > 0)
                                        if (Vector3.Distance(_entity.Position, target.Position) < 0.5f * target.Velocity.Length())
                                        {
                                            hasTarget = true;
                                            break;
                                        }
                        }
                }
                _entity.Trigger[i] = cycleOn && hasTarget;
            }
            
            return base.Update(gameTime);
        }
    }
}
