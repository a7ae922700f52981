namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Receives notification when an entity takes damage
    /// </summary>
    public interface IEntityEventSink
    {
        void EntityDamageEvent(Entity damagedEntity, Entity sourceEntity, Entity.DamageType damageType,
            float damageToShields, float damageToHull, float damageToHardpoints, int hardpointsDestroyed);
    }
}
