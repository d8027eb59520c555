/*
 * Computes fractional days from a source time, by default local now, to a target; past targets
 * give negatives.
 */
using System;

namespace TorvoTor.Licensing.Core.Extensions
{
    public static class DateTimeExtensions
    {
        public static double DaysUntil(this DateTime target)
        {
            return target.DaysUntil(DateTime.Now);
        }

        public static double DaysUntil(this DateTime target, DateTime source)
        {
            return target.Subtract(source).TotalDays;
        }
    }
}
