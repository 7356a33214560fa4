using System;

namespace Synoro.Products.Common.Util
{
    /// <summary>
    /// Common Date/Time Helper Class
    /// </summary>
    public static class DateTimeTools
    {
        /// <summary>
        /// The two date ranges [start1,end1] and [start2,end2] intersect.
        /// </summary>
        /// <param name="start1">The start time 1.</param>
        /// <param name="end1">The end time 1.</param>
        /// <param name="start2">The start time 2.</param>
        /// <param name="end2">The end time 2.</param>
        /// <returns></returns>
        public static bool Intersects(DateTime start1,DateTime end1, DateTime start2, DateTime end2)
        {
            // Both ends are inclusive, so ranges that only touch, e.g. one ending at 10:00 and the
            // next starting at 10:00, count as intersecting.
            return start1 <= end2 && end1 >= start2;

        }
    }
}
