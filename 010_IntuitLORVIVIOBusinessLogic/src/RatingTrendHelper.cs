/*
 * Holds two numeric formatting helpers. GetHexString turns a signed int into an 8-digit hex string
 * prefixed with "$". DecimalRoundDown rounds a double to a given number of decimal digits, or to
 * tens, hundreds and so on when that number is negative.
 */
namespace Intuit.LORVIVIO.BusinessLogic
{
    using System;

    public class RatingTrendHelper
    {
        /// <summary>
        /// Flipping the top bit makes the text order match signed order: 0 gives "$80000000", -1
        /// gives "$7FFFFFFF" and int.MinValue gives "$00000000". Zero padding keeps exactly 8
        /// digits.
        /// </summary>
        public static string GetHexString(int ikey)
        {
            string format;
            uint value = unchecked((uint)ikey);
            if ((value & 0x80000000u) > 0u)
            {
                value &= 0x7FFFFFFFu;
            }
            else
            {
                value |= 0x80000000u;
            }
            format = string.Format("{0:X}", value);
            format = "00000000" + format;
            format = "$" + format.Substring(format.Length - 8);
            return format;
        }

        /// <summary>
        /// Rounds the magnitude to the nearest unit, and the tolerance pushes exact halves up; 1.25
        /// with NDFD 1 gives 1.3, and 1250 with NDFD -2 gives 1300. The sign is restored
        /// afterwards, so -1.25 gives -1.3, and NaN is returned unchanged.
        /// </summary>
        public static double DecimalRoundDown(double value, int NDFD)
        {
            long rounded;
            int digit;
            double multiplier, scaled, tolerance, result;
            const double doubleEpsilon = 2.2204460493e-16;
            const double t_doublez = 1.234375e0;
            const double t_doublen = 2e0;
            double precisionEpsilon = doubleEpsilon * t_doublez * t_doublen;
            if (double.IsNaN(value))
            {
                result = value;
                return result;
            }
            multiplier = 1;
            for (digit = 1; digit <= Math.Abs(NDFD); digit++)
            {
                multiplier = multiplier * 10;
            }
            if (NDFD >= 0)
            {
                scaled = value * multiplier;
                tolerance = Math.Abs((precisionEpsilon * value)) * multiplier;
            }
            else
            {
                scaled = value / multiplier;
                tolerance = Math.Abs((precisionEpsilon * value)) / multiplier;
            }
            rounded = (long)Math.Round(Math.Abs(scaled) + (tolerance - 0));
            if (NDFD >= 0)
            {
                result = rounded / multiplier;
            }
            else
            {
                result = rounded * multiplier;
            }
            if (value < 0)
            {
                result = -result;
            }
            return result;
        }

    }

}
