// Stand-in for XNA 3.1's Microsoft.Xna.Framework.MathHelper, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float PiOver2 = (float)(Math.PI / 2.0);
        public const float TwoPi = (float)(Math.PI * 2.0);

        public static float Clamp(float value, float min, float max)
        {
            value = value > max ? max : value;
            return value < min ? min : value;
        }

        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        public static float SmoothStep(float value1, float value2, float amount)
        {
            float t = Clamp(amount, 0f, 1f);
            return Lerp(value1, value2, t * t * (3f - 2f * t));
        }

        public static float ToDegrees(float radians)
        {
            return (float)(radians * (180.0 / Math.PI));
        }

        public static float ToRadians(float degrees)
        {
            return (float)(degrees * (Math.PI / 180.0));
        }
    }
}
