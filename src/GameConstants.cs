/*
 * Holds the tuning numbers for explosions, damage, movement damping, camera view range, radar and
 * steering, with separate Simple and Advanced sets. The fields are static but not readonly, so
 * code can change them while the game runs.
 */
namespace TelnoVel.Lotus
{
    static class GameConstants
    {
        internal static int SmallExplosionParticles = 5;
        internal static int BigExplosionParticles = 25;

        internal static float LotusLinkDamage = 2500;

        internal static float VelocityDamp_Simple = 0.97f;
        internal static float AngularVelocityDamp_Simple = 0.95f;
        internal static float AccelerationMultiplier_Simple = 4.0f;
        internal static float AngularAccelerationMultiplier_Simple = 8.0f;
        internal static float EngineEnergyConsumptionMultiplier_Simple = 0.75f;
        internal static float DecoyRate_Simple = 0.7f;

        /// <summary>
        /// The Advanced damping values are closer to 1 than their Simple counterparts, and the
        /// Advanced set has no acceleration or energy multipliers of its own.
        /// </summary>
        internal static float VelocityDamp_Advanced = 0.995f;
        internal static float AngularVelocityDamp_Advanced = 0.98f;
        internal static float DecoyRate_Advanced = 0.5f;

        internal static float FixupDamp = 0.95f;
        internal static float AngularFixupDamp = 0.95f;

        internal static float MinViewRadius = 50;
        internal static float MaxViewRadius = 275;

        internal static float RadarRadius = 1000;
        internal static int MaxSmartTargets = 6;

        // proportional, integral, derivative
        internal static Microsoft.Xna.Framework.Vector3 PIDArgs_Missile = new Microsoft.Xna.Framework.Vector3(1, 0.01f, 1);
        /// <summary>
        /// The ship's PID uses no integral term and a derivative gain ten times the missile's.
        /// </summary>
        internal static Microsoft.Xna.Framework.Vector3 PIDArgs_Ship = new Microsoft.Xna.Framework.Vector3(1, 0, 10);
    }
}
