/*
 * The tunable values of a particle system, filled in by each system's InitializeSettings.
 * Velocities are in units per second, sizes in units, and the colour and size of each particle
 * are picked at random between the Min and Max values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.ParticleSystems
{
    public class ParticleSettings
    {
        public string TextureName = null;

        public int MaxParticles = 100;

        // A particle lives for Duration; DurationRandomness lets the shader end some of them sooner.
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        public float DurationRandomness = 0;

        // Added to the emitter's velocity: horizontal in a random direction in the XZ plane,
        // vertical along Y.
        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;
        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;

        public Vector3 Gravity = Vector3.Zero;

        // The fraction of its start velocity a particle has left at the end of its life.
        public float EndVelocity = 1;

        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;

        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;

        public float MinStartSize = 1;
        public float MaxStartSize = 1;
        public float MinEndSize = 1;
        public float MaxEndSize = 1;

        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
    }
}
