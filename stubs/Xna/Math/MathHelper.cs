// Stand-in for XNA 3.1 Microsoft.Xna.Framework.MathHelper.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Holds a subset of XNA's MathHelper: ToDegrees, WrapAngle, SmoothStep and others are absent.
    /// </summary>
    public static class MathHelper
    {
        public const float Pi = MathF.PI;
        public const float TwoPi = MathF.PI * 2;
        public const float PiOver2 = MathF.PI / 2;
        public const float PiOver4 = MathF.PI / 4;

        // Unlike Math.Clamp, never throws: when min > max the result is min.
        public static float Clamp(float value, float min, float max) => MathF.Max(min, MathF.Min(value, max));
        public static float Lerp(float value1, float value2, float amount) => value1 + (value2 - value1) * amount;
        public static float Max(float value1, float value2) => MathF.Max(value1, value2);
        public static float Min(float value1, float value2) => MathF.Min(value1, value2);
        public static float ToRadians(float degrees) => degrees * (Pi / 180);
    }
}
