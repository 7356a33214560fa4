/*
 * Intersects treats both ranges as closed, so intervals that only touch at one instant intersect.
 */
using System;

namespace Synoro.Products.Common.Util
{
    public static class DateTimeTools
    {
        public static bool Intersects(DateTime start1, DateTime end1, DateTime start2, DateTime end2)
        {
            return start1 <= end2 && end1 >= start2;
        }
    }
}
