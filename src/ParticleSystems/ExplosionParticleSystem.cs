/*
 * Sets up a particle system for explosions by filling its settings with fixed values: up to 500
 * grey particles lasting about two seconds, which spread sideways and up or down, spin, and grow
 * from 10 to between 100 and 200 units.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelnoVel;

namespace TelnoVel.Lotus.ParticleSystems
{
    /// <summary>
    /// Custom particle system for creating an explosion effect.
    /// </summary>
    public class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem()
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "explosion";

            settings.MaxParticles = 500;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 1; // 0 - 1 - randomness from 0 - 100% in duration

            settings.MinHorizontalVelocity = 20;
            settings.MaxHorizontalVelocity = 30;

            settings.MinVerticalVelocity = -20;
            settings.MaxVerticalVelocity = 20;

            settings.EndVelocity = 0;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 10;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;

            // Use additive blending.
            settings.SourceBlend = Blend.SourceAlpha;
            // With SourceAlpha as the source factor and One as the destination factor, each
            // particle's alpha-weighted colour is added to what is already drawn, so overlapping
            // particles brighten.
            settings.DestinationBlend = Blend.One;
        }
    }
}
