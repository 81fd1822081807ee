using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Extensions
{
    public static class RandomExtensions
    {
        /// <summary>
        /// Returns a number between two floating point values.
        /// Since it starts at zero on the left of the range, if your range is -10 to 10, then it will count up from zero, since 20 is the distance the number has to travel.
        /// </summary>
        /// <param name="Min">Left value</param>
        /// <param name="Max">Right value</param>
        /// <returns>Returns a value that is below the Max and above the Min.</returns>
        public static float NextFloat(this Random random, float Min, float Max)
        {
            // NextDouble is in [0, 1), so the result is in [Min, Max). For example, with Min =
            // -10, Max = 10 and NextDouble = 0.25, the result is 0.25 * 20 - 10 = -5.
            return (float)random.NextDouble() * (Max - Min) + Min;
        }
    }
}
