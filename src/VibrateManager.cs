using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TelnoVel.Lotus
{
	// Manages a timed, fading vibration on the Xbox 360 controller.
    public class VibrateManager
    {
        // Are we currently vibrating?
        private bool _fVibrate = false;

        // The controller we're vibrating.
        private PlayerIndex _idxVibrate;

        // Rumble levels.
        private float _left, _right;

        // Total vibrate time.
        private float _totalTime;

        // Elapsed vibrate time.
        private float _elapsedTime;

        // Retry stopping vibration.
        private bool _fRetryStop = false;

        // Start vibrating the xbox controller.
        public void Play(float time, float leftMotor, float rightMotor)
        {
            if (GameMain.Instance.Info.vibrate && GameMain.Instance.LockedToActivePlayer)
            {
                PlayerIndex idxPlayer = GameMain.Instance.ActivePlayer;

                // If we're already vibrating a different controller, stop.
                if (_fVibrate && idxPlayer != _idxVibrate)
                {
                    Stop();
                }

                _fRetryStop = false;
                _fVibrate = true;
                _idxVibrate = idxPlayer;
                _left = leftMotor;
                _right = rightMotor;
                _totalTime = time;
                _elapsedTime = 0;

                // Start vibrating the controller.
                GamePad.SetVibration(_idxVibrate, _left, _right);
            }
        }

        // Stop vibrating the controller.
        public void Stop()
        {
            _fRetryStop = !GamePad.SetVibration(_idxVibrate, 0, 0);
            _fVibrate = false;
        }

        // Fade out the vibration and stop it when its time is up.
        public void Update(GameTime gameTime)
        {
            // Keep slamming on the brakes.
            if (_fRetryStop)
            {
                Stop();
            }

            // If we're vibrating...
            if (_fVibrate)
            {
                _elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

				// Should we stop vibrating?
				if (_elapsedTime > _totalTime)
				{
					Stop();
					return;
				}

				float factor = 1f - (_elapsedTime / _totalTime);
                GamePad.SetVibration(_idxVibrate, factor * _left, factor * _right);
            }
        }
	}
}
