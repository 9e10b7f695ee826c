/*
 * Compares doubles as equal when they differ by at most Double.Epsilon, the smallest positive
 * double.
 */
using System;

namespace TelroVo.Kleos.Outlook.Commons
{
    public static class DoubleExtensions
    {
        public static Boolean IsEqualTo(this Double a, Double b)
        {
            return Math.Abs(a - b) <= Double.Epsilon;
        }
        public static Boolean IsNotEqualTo(this Double a, Double b) => !IsEqualTo(a, b);
    }
}
