/*
 * Configures a short-lived white sparkle effect: star-textured particles with random lifetimes, a
 * slow random drift in both axes, partial transparency, and a size that shrinks as each particle
 * ages.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using TelnoVel.Lotus.ParticleSystems;

namespace TelnoVel.Lotus.ParticleSystems
{
    /// <summary>
    /// Custom particle system for creating sparkles.
    /// </summary>
    public class SparkleParticleSystem : ParticleSystem
    {
        public SparkleParticleSystem()
        {

        }

        /// <summary>
        /// Set the properties of the sparkles.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "star";

            settings.MaxParticles = 1000;

            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = -15;
            settings.MaxHorizontalVelocity = 15;

            settings.MinVerticalVelocity = -15;
            settings.MaxVerticalVelocity = 15;

            // Only alpha varies, from 75 to 150, so every sparkle is pure white and stays partly
            // see-through.
            settings.MinColor = new Color(255, 255, 255, 75);
            settings.MaxColor = new Color(255, 255, 255, 150);

            settings.MinStartSize = 6;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 2;
            settings.MaxEndSize = 4;

            // SourceAlpha over One adds each sparkle onto what is already drawn, so overlapping
            // sparkles brighten rather than hide each other.
            settings.SourceBlend = Blend.SourceAlpha;
            settings.DestinationBlend = Blend.One;
        }
    }
}
