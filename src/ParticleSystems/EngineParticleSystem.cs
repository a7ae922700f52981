#region File Description
//-----------------------------------------------------------------------------
// EngineParticleSystem.cs
#endregion

#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
#endregion

namespace TelnoVel.Lotus.ParticleSystems
{
    #region Based on Fire Particle System

    /// <summary>
    /// Custom particle system for creating hot, springy looking fire.
    /// </summary>
    public class EngineParticleSystem : ParticleSystem
    {
        public EngineParticleSystem()
        { }

        /// <summary>
        /// Sets fixed values that read no instance state, so every EngineParticleSystem behaves the
        /// same.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "fire";

            settings.MaxParticles = 8000;

            settings.Duration = TimeSpan.FromSeconds(0.75);

            settings.DurationRandomness = 1;

            // The velocity ranges are symmetric around zero, so particles spread equally in both
            // directions on each axis.
            settings.MinHorizontalVelocity = -5;
            settings.MaxHorizontalVelocity = 5;

            settings.MinVerticalVelocity = -5;
            settings.MaxVerticalVelocity = 5;

            // Both colors are white, with alpha from 75 to 150 out of 255, so each particle is
            // partly transparent.
            settings.MinColor = new Color(255, 255, 255, 75);
            settings.MaxColor = new Color(255, 255, 255, 150);

            settings.MinStartSize = 2.5f;
            settings.MaxStartSize = 5.0f;

            // The end sizes are never smaller than the start sizes, so particles grow or keep
            // their size over their lifetime.
            settings.MinEndSize = 5.0f;
            settings.MaxEndSize = 10.0f;

            // Use additive blending.
            settings.SourceBlend = Blend.SourceAlpha;
            // The blend gives source times its alpha plus the destination, so overlapping
            // particles only brighten what lies behind them.
            settings.DestinationBlend = Blend.One;
        }
    }
    #endregion
}
