/*
 * Counts down the given seconds by elapsed game time on each update and reports Triggered once the
 * remainder reaches zero or less, before the base update runs.
 */
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
	public class ScenarioTriggerTimer : ScenarioTrigger
	{
        float _timeRemaining;

		public ScenarioTriggerTimer(Scenario scenario, float seconds) : base(scenario)
		{
            _timeRemaining = seconds;
		}

		public float TimeRemaining
		{ 
			get
			{
				return _timeRemaining;
			}
			set
			{
				_timeRemaining = value;
			}
		}

		public override void Update(GameTime gameTime)
		{
            _timeRemaining -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Recomputed every update; the remainder keeps going negative, so Triggered stays true
            // unless TimeRemaining is set positive again.
            Triggered = (_timeRemaining <= 0);
            
            base.Update(gameTime);
		}
	}
}
