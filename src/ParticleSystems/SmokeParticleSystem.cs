/*
 * Supplies smoke settings through the InitializeSettings override: up to 1000 particles, each
 * living two seconds, starting with 10 to 20 units of vertical velocity and growing from a 5–10
 * start size to a 10–25 end size.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.ParticleSystems
{
	public class SmokeParticleSystem : ParticleSystem
	{
		public SmokeParticleSystem()
		{
		}

		protected override void InitializeSettings(ParticleSettings settings)
		{
			settings.TextureName = "smoke";
			
			settings.MaxParticles = 1000;
			
			settings.Duration = TimeSpan.FromSeconds(2);
			
			settings.MinHorizontalVelocity = 0;
			settings.MaxHorizontalVelocity = 15;
			
			settings.MinVerticalVelocity = 10;
			settings.MaxVerticalVelocity = 20;
			
			// Gravity points along negative X as well as negative Y, so particles also drift
			// sideways.
			settings.Gravity = new Vector3(-20, -5, 0);
			
			settings.EndVelocity = 0.75f;
			
			settings.MinRotateSpeed = -1;
			settings.MaxRotateSpeed = 1;
			
			settings.MinStartSize = 5;
			settings.MaxStartSize = 10;
			settings.MinEndSize = 10;
			settings.MaxEndSize = 25;
		}
	}
}
