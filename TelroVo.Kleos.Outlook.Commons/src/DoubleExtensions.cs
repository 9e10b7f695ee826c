using System;

namespace TelroVo.Kleos.Outlook.Commons
{
    public static class DoubleExtensions
    {
        public static Boolean IsEqualTo(this Double a, Double b)
        {
            // Double.Epsilon is the smallest positive double, so this is effectively exact
            // equality; NaN never compares equal.
            var result = Math.Abs(a - b) <= Double.Epsilon;

            return result;
        }
        public static Boolean IsNotEqualTo(this Double a, Double b) => !IsEqualTo(a, b);
    }
}
