/*
 * A proportional-integral-derivative controller that turns successive error samples into a
 * correction. Gains are passed singly or as a vector (X, Y, Z).
 */
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class PIDController
    {
        private float _integral;
        private float _lastError;
        private float _kp, _ki, _kd;
        
        public PIDController(float kp, float ki, float kd)
        {
            _kp = kp;
            _ki = ki;
            _kd = kd;
        }

        public PIDController(Vector3 k)
            : this(k.X, k.Y, k.Z)
        {
        }

        public float Evaluate(float error)
        {
            // The integral leaks 1% per call and the derivative is the difference between calls,
            // so both depend on how often this is called. Example: gains (1, 0.1, 0.5) and a first
            // error of 2 give 2 + 0.2 + 1 = 3.2.
            _integral = _integral * 0.99f + error;
            float dedt = error - _lastError;
            _lastError = error;
            return _kp * error + _ki * _integral + _kd * dedt;
        }
    }
}
