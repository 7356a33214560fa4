/*
 * Keeps one shared set of working-day rules, created lazily on first use of Instance, and shifts
 * times by durations in seconds under them. Init must run first; until then the day start, day
 * end, handling time and depot time are all zero. GetNewDateWithOvernight and the two handling
 * methods move a time forward or backward. When overnight is allowed, work that does not fit
 * before day end continues at the next day start, and backward moves continue from the previous
 * day end. DateTime.MinValue and DateTime.MaxValue act as sentinels and pass through unchanged.
 */
using System;

namespace Synoro.Products.TourPlanner.Model.Helpers
{
    public class DateTimeHelper
    {
        #region Methods
        public static DateTimeHelper Instance { get { return _instance.Value; } }
        private static readonly Lazy<DateTimeHelper> _instance =
            new Lazy<DateTimeHelper>(() => { return new DateTimeHelper(); });

        public TimeSpan DayStartTime;
        public TimeSpan DayEndTime;
        private static readonly TimeSpan OneDay = new TimeSpan(24, 0, 0);

        /// <summary>
        /// Handling and depot durations, in seconds, since the handling methods pass them to
        /// AddSeconds.
        /// </summary>
        private int HandlingTime;
        private int DepotTime;

        private DateTimeHelper()
        {
        }

        /// <summary>
        /// Only the time-of-day parts of dayStart and dayEnd are kept; their dates are discarded.
        /// </summary>
        public void Init(DateTime dayStart, DateTime dayEnd, int handlingTime, int depotTime)
        {
            this.DayStartTime = dayStart.TimeOfDay;
            this.DayEndTime = dayEnd.TimeOfDay;
            this.HandlingTime = handlingTime;
            this.DepotTime = depotTime;
        }

        /// <summary>
        /// With DayStart 08:00 and DayEnd 18:00, refTime 17:00 plus 7200 s covers one hour today,
        /// jumps to 08:00 next day and ends at 09:00. A negative duration walks backwards the same
        /// way, and zero returns refTime unchanged.
        /// </summary>
        public DateTime GetNewDateWithOvernight(DateTime refTime, int duration, bool overnightAllowed)
        {
            if (refTime == DateTime.MinValue || refTime == DateTime.MaxValue)
            {
                return refTime;
            }
            if (overnightAllowed)
            {
                var timeToCover = TimeSpan.FromSeconds(duration);

                while (timeToCover != TimeSpan.Zero)
                {
                    if (timeToCover > TimeSpan.Zero)
                    {
                        var dayTimeLeft = refTime.Date.Add(DayEndTime) - refTime;
                        // A refTime after DayEnd has no working time left, so the whole remainder
                        // moves to the next day start.
                        if (dayTimeLeft < TimeSpan.Zero) dayTimeLeft = TimeSpan.Zero;
                        if (dayTimeLeft >= timeToCover)
                        {
                            refTime = refTime.Add(timeToCover);
                            break;
                        }
                        else
                        {
                            // AddDays(1) would overflow past the last representable date, so the
                            // result saturates at MaxValue.
                            if (refTime.Date == DateTime.MaxValue.Date)
                            {
                                return DateTime.MaxValue;
                            }
                            // add remaining part of day then add rest as night

                            timeToCover = timeToCover - dayTimeLeft;
                            refTime = refTime.Date.AddDays(1).Add(DayStartTime);
                        }
                    }
                    else
                    {
                        // Working time already elapsed since DayStart, which a backward move can
                        // consume before it jumps to the previous day end.
                        var nightTimeLeft = refTime - (refTime.Date.Add(DayStartTime));
                        if (nightTimeLeft < TimeSpan.Zero) nightTimeLeft = TimeSpan.Zero;
                        if (nightTimeLeft >= -timeToCover)
                        {
                            refTime = refTime.Add(timeToCover);
                            break;
                        }
                        else
                        {
                            // Mirrors the forward guard, saturating at MinValue instead of letting
                            // AddDays(-1) overflow.
                            if (refTime.Date == DateTime.MinValue.Date)
                            {
                                return DateTime.MinValue;
                            }
                            timeToCover = timeToCover + nightTimeLeft;
                            refTime = refTime.Date.AddDays(-1).Add(DayEndTime);
                        }
                    }
                }
            }
            else
            {
                refTime = refTime.AddSeconds(duration);
            }
            return refTime;
        }

        /// <summary>
        /// With DayEnd 18:00, an arrival at 17:50 and 1200 s of handling leave 600 s of day, so
        /// with overnight allowed the end becomes 08:20 next day instead of 18:10.
        /// </summary>
        public DateTime GetNewHandlingEndDate(DateTime arrivalDate, bool overnightAllowed, bool depot = false)
        {
            var handlingTime = depot ? DepotTime : HandlingTime;

            if (arrivalDate.Ticks == DateTime.MinValue.Ticks || arrivalDate.Ticks == DateTime.MaxValue.Ticks)
            {
                return arrivalDate;
            }

            var newTime = arrivalDate.AddSeconds(handlingTime);
            var remainingDay = DayEndTime - arrivalDate.TimeOfDay;
            if (handlingTime > 0 && overnightAllowed && remainingDay.TotalSeconds < handlingTime)
            {
                var nextMorning = arrivalDate.Date.AddDays(1).Add(DayStartTime);
                newTime = nextMorning.AddSeconds(handlingTime);
            }
            return newTime;
        }

        /// <summary>
        /// Mirror of GetNewHandlingEndDate. With DayStart 08:00, an end at 08:10 and 1200 s of
        /// handling, the start falls back to 17:40 on the previous day.
        /// </summary>
        public DateTime GetNewHandlingStartDate(DateTime endDate, bool overnightAllowed, bool depot = false)
        {
            var handlingTime = depot ? DepotTime : HandlingTime;
            if (endDate.Ticks == DateTime.MinValue.Ticks || endDate.Ticks == DateTime.MaxValue.Ticks)
            {
                return endDate;
            }

            var newTime = endDate.AddSeconds(-handlingTime);
            var remainingDay = endDate.TimeOfDay - DayStartTime;
            if (handlingTime > 0 && overnightAllowed && remainingDay.TotalSeconds < handlingTime)
            {
                var nextMorning = endDate.Date.AddDays(-1).Add(DayEndTime);
                newTime = nextMorning.AddSeconds(-handlingTime);
            }
            return newTime;
        }
        /// <summary>
        /// Equal start and end count as non-empty; an end of MinValue means unset.
        /// </summary>
        public bool IsEmpty(DateTime start, DateTime end)
        {
            return ((end == DateTime.MinValue) || (end < start));
        }


        public double DaySpanSeconds()
        {
            return (DayEndTime - DayStartTime).TotalSeconds;
        }

        /// <summary>
        /// With 08:00–18:00, DaySpanSeconds is 36000 and this gives 86400 − 36000 = 50400.
        /// </summary>
        public double NightSpanSeconds()
        {
            return TimeSpan.FromDays(1).TotalSeconds - this.DaySpanSeconds();
        }


        /// <summary>
        /// Checks only date1 against DayStart and date2 against DayEnd, so callers pass the earlier
        /// time first.
        /// </summary>
        public bool SameDay(DateTime date1, DateTime date2)
        {
            if (date1.Date != date2.Date)
            {
                return false;
            }
            if (date2.TimeOfDay > DayEndTime || date1.TimeOfDay < DayStartTime)
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
