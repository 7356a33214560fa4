using Synoro.Products.TourPlanner.Model.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace Synoro.Products.TourPlanner.Model.Output
{
    /// <summary>
    /// represents a generated tour
    /// </summary>
    public class ReadOnlyTour
    {
        public string ID { get; protected set; }

        /// <summary>
        /// Ohne Unzulässigkeiten (Zeit, Kapazität) ist dieser Wert 0
        /// </summary>
        public double Invalidity { get; protected set; }

        protected List<AssignedShipment> mAssignments;

        protected bool mOwnAssignments;

        /// <summary>
        /// wird durch die Tour-Erstellung gesetzt, true => die Tour ist nach den Zeit-Regeln gültig (ignoriert Zulässigkeiten)
        /// </summary>
        public bool TimeValidity { get; protected set; }

        public bool IsOvernightAllowed { get; protected set; }

        public Transporter Transporter { get; protected set; }

        public DateTime TourStartDate { get; protected set; }
        public DateTime TourArrivalDate { get; protected set; }
        public DateTime TourEndDate { get; protected set; }

        public DateTime LastPossibleStart { get; protected set; }
        public int RestDrivingTimeLPS { get; protected set; }
        public int RestDrivingTime { get; protected set; }

        /// <summary>
        /// wenn der Fahrer einen Tag unterwegs ist, darf er frühestens am Folgetag nach RetourStart wieder beginnen
        /// </summary>
        public DateTime RetourStart { get; protected set; }

        public int NrAssignments { get { return mAssignments.Count; } }
        public ReadOnlyList<AssignedShipment, ReadOnlyAssignedShipment> Assignments
        {
            get { return new ReadOnlyList<AssignedShipment, ReadOnlyAssignedShipment>(mAssignments); }
        }

        public int InitialLoad { get; protected set; }
        public int EndLoad { get; protected set; }

        public int TotalDrivingTime { get; protected set; }
        public int LastDrivingTime { get; protected set; }
        public int LastDrivingTimeWithPauses { get; protected set; }
        public int LastDrivingTimeModulo { get; protected set; }

        public DateTime LatestFrom { get; protected set; }
        public DateTime EarliestTo { get; protected set; }

        // Is set when the tour has been touched and may be faulty
        public bool IsDirty { get; protected set; }

        [ScriptIgnore]
        protected InputData mInput;

        /// <summary>
        /// Standing time is total transport duration plus handling time (loading and unloading)
        /// </summary>
        public double StandingTime { get; protected set; }

        // Konstruktor für automatischen Ctor für Parameter in ReadOnlyTourPriorityComparer
        public ReadOnlyTour()
        {
            SetAssignments(new List<AssignedShipment>());
        }

        public ReadOnlyTour(InputData input, Transporter t)
            : this()
        {
            mInput = input;
            IsOvernightAllowed = mInput.IsOvernightAllowed == OvernightConfiguration.Allowed;
            TimeValidity = true;
            IsDirty = true;
            Transporter = t;
            InitialLoad = 0;
            EndLoad = 0;
            TotalDrivingTime = 0;
            LastDrivingTime = 0;
            LastDrivingTimeWithPauses = 0;
            TourStartDate = DateTime.MinValue;
            RetourStart = DateTime.MinValue;
            TourArrivalDate = DateTime.MinValue;
            TourEndDate = DateTime.MinValue;
            LatestFrom = DateTime.MinValue;
            EarliestTo = DateTime.MaxValue;
            LastPossibleStart = DateTime.MinValue;
            LastDrivingTimeModulo = 0;
            RestDrivingTime = 0;
            RestDrivingTimeLPS = 0;
         }

        /// <summary>
        /// Copy ctor. Just note that the assignments list itself was copied, but not the ID list objects.
        /// So all assignments still point to the objects in the other tour.
        /// </summary>
        public ReadOnlyTour(ReadOnlyTour tour)
        {
            IsOvernightAllowed = tour.IsOvernightAllowed;
            Invalidity = tour.Invalidity;
            TimeValidity = tour.TimeValidity;
            // The list reference is shared, not copied, so a change to the list through either
            // tour is seen by both. mOwnAssignments is left at its default of false here, while
            // SetAssignments sets it to true.
            mAssignments = tour.mAssignments;
            InitialLoad = tour.InitialLoad;
            EndLoad = tour.EndLoad;
            TotalDrivingTime = tour.TotalDrivingTime;
            LastDrivingTime = tour.LastDrivingTime;
            LastDrivingTimeWithPauses = tour.LastDrivingTimeWithPauses;
            LastDrivingTimeModulo = tour.LastDrivingTimeModulo;
            mInput = tour.mInput;
            TourStartDate = tour.TourStartDate;
            RetourStart = tour.RetourStart;
            TourArrivalDate = tour.TourArrivalDate;
            TourEndDate = tour.TourEndDate;
            IsDirty = tour.IsDirty;
            Transporter = tour.Transporter;
            StandingTime = tour.StandingTime;
            LatestFrom = tour.LatestFrom;
            EarliestTo = tour.EarliestTo;
            LastPossibleStart = tour.LastPossibleStart;
            RestDrivingTime = tour.RestDrivingTime;
            RestDrivingTimeLPS = tour.RestDrivingTimeLPS;
        }

        protected void SetAssignments(List<AssignedShipment> assignments)
        {
            mAssignments = assignments;
            mOwnAssignments = true;
        }

        public bool Equals(ReadOnlyTour t)
        {
            // Compares only the scheduling fields and the assignments in order. Invalidity,
            // StandingTime and the window bounds are not compared.
            if (IsOvernightAllowed != t.IsOvernightAllowed ||
                Transporter != t.Transporter ||
                TotalDrivingTime != t.TotalDrivingTime ||
                LastDrivingTime != t.LastDrivingTime ||
                InitialLoad != t.InitialLoad ||
                EndLoad != t.EndLoad ||
                mAssignments.Count != t.mAssignments.Count ||
                RestDrivingTime != t.RestDrivingTime ||
                TourStartDate != t.TourStartDate ||
                RetourStart != t.RetourStart ||
                TourArrivalDate != t.TourArrivalDate ||
                TourEndDate != t.TourEndDate)
                return false;
            for (int a = 0; a < mAssignments.Count; a++)
                if (!mAssignments[a].Equals(t.mAssignments[a]))
                    return false;
            return true;
        }

        /// <summary>
        /// Get the remaining capacity if an additional pickup/delivery would be added at the specified position. A later insert position makes things worse!
        /// </summary>
        /// <param name="insertPos">
        /// The position new shipment would be inserted at. For deliveries, the new shipment is assumed to be in front of the existing 
        /// shipments, for pickups, it is assumed to be after the existing shipments.
        /// </param>
        /// <param name="delivery">
        /// true : check capacitiy for delivery, false : check capacity for pickup
        /// </param>
        public int GetMaxAddLoadAt(int insertPos, bool delivery = true)
        {
            // Load is tracked as free capacity. For deliveries, this walks forward from the
            // initial load up to insertPos and keeps the minimum. For example, capacity 10,
            // InitialLoad 6 and load deltas −2 and +3 give free space 4, 6 and 3, so the result is 3.
            int maxAddLoad = Transporter.Capacity;
            if (delivery)
            {
                int load = maxAddLoad - InitialLoad;
                maxAddLoad = load;
                // all "above" insert pos must be taken into consideration
                for (int a = 0; a < insertPos; a++)
                {
                    AssignedShipment cur = mAssignments[a];
                    load -= cur.GetLoadDelta();
                    maxAddLoad = Math.Min(load, maxAddLoad);
                }
            }
            else
            {
                // For pickups, this walks backward from the end load, since a pickup is on board
                // from its stop until the depot.
                int load = maxAddLoad - EndLoad;
                maxAddLoad = load;
                // all "below" insert pos must be taken into consideration
                for (int a = mAssignments.Count - 1; a >= insertPos; a--)
                {
                    AssignedShipment cur = mAssignments[a];
                    load += cur.GetLoadDelta();
                    maxAddLoad = Math.Min(load, maxAddLoad);
                }
            }
            return maxAddLoad;
        }

        /// <summary>
        /// Returns a position <code>p</code>, so that capacity exceeds truck capacity when inserting <code>addAmount</code>
        /// at position <code>p</code>. That means: pickups may still be inserted on positions greater or equal than <code>p</code>,
        /// but at positions below <code>p</code>, the <code>addAmount</code> exceeds truck capacity.
        /// </summary>
        public int CantAddPickupAmountBefore(int addAmount)
        {
            // A result of −1 means the amount does not fit even at the very end of the tour. A
            // result of 0 means it fits anywhere.
            int load = Transporter.Capacity - addAmount - EndLoad;
            if (load < 0)
                return -1;

            for (int a = mAssignments.Count - 1; a >= 0; a--)
            {
                AssignedShipment cur = mAssignments[a];
                load += cur.GetLoadDelta();
                if (load < 0)
                    return a + 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns the first position where an added delivery would overflow. −1 means it overflows
        /// right at the depot, and Count means it fits everywhere.
        /// </summary>
        public int CantAddDeliveryAmountAfter(int addAmount)
        {
            int load = Transporter.Capacity - addAmount - InitialLoad;
            if (load < 0)
                return -1;

            for (int a = 0; a < mAssignments.Count; a++)
            {
                AssignedShipment cur = mAssignments[a];
                load -= cur.GetLoadDelta();
                if (load < 0)
                    return a;
            }

            return mAssignments.Count;
        }

        public int GetLoadAt(int tourPos)
        {
            // Returns −1 for positions outside −1..Count−1. −1 gives the load when leaving the
            // depot.
            if (tourPos < -1 || tourPos >= mAssignments.Count)
                return -1;
            if (tourPos == -1)
                return InitialLoad;
            int l = InitialLoad;
            for (int a = 0; a <= tourPos; a++)
            {
                AssignedShipment cur = mAssignments[a];
                l += cur.GetLoadDelta();
            }
            return l;
        }

        /// <summary>
        ///  There's only two possibilities left. The driver starts in the morning or he starts late and sleeps overnight.
        /// </summary>
        internal DateTime GetLastPossibleStart(DateTime tourEnd, ref int drivingTimeBeforePause, Transporter transporter = null)
        {
            int drivingTimeBeforePauseAbove = drivingTimeBeforePause;

            if (transporter == null) transporter = Transporter;

            // MinValue means "no feasible start". It is returned when the tour is time-invalid or
            // when it would have to end before LatestFrom.
            if (!TimeValidity || tourEnd < LatestFrom)
                return DateTime.MinValue;

            DateTime earliestDate = tourEnd;
            bool ovAllowedForOutOfBoundsCheck = !IsOvernightAllowed;

            // Without overnight stays, the return to the depot cannot be later than the end of the
            // working day of EarliestTo. A later tourEnd is therefore clamped to that day's end.
            if (!IsOvernightAllowed && earliestDate > EarliestTo.Date + mInput.DayEndTime())
            {
                earliestDate = EarliestTo.Date + mInput.DayEndTime();
            }

            DateTime tourDate = earliestDate.Date;
            DateTime from = tourDate + mInput.DayStartTime();
            DateTime to = tourDate + mInput.DayEndTime();
            // The previous-day retry is possible only if that day does not fall before the day of
            // LatestFrom. For example, with LatestFrom on the 10th and tourDate on the 10th, the
            // 9th is too early, so the retry is disabled.
            if (ovAllowedForOutOfBoundsCheck && tourDate.AddDays(-1) < LatestFrom.Date) ovAllowedForOutOfBoundsCheck = false;

            // Wenn gerade eine Tour beginnen würde, aber noch genug StandingTime ist, wird der FahrZeitvorGabeMarkierer zurückgesetzt
            if (HasPickups())
                earliestDate = mInput.DateTimeWorker.GetNewHandlingStartDate(earliestDate, mInput.DrawOvernights, true);
            // The pause counter resets when the gap between tourEnd and the depot handling start
            // is at least MinPauseDuration. When the night counts as a pause, it also resets when
            // handling begins exactly at day start.
            if ((drivingTimeBeforePause != 0 && (tourEnd - earliestDate.AddSeconds(mInput.DepotTime)).TotalSeconds >= mInput.MinPauseDuration) ||
                (mInput.NightIsPause && earliestDate.TimeOfDay == mInput.DayStartTime()))
            {
                drivingTimeBeforePause = 0;
            }

            // Einmalige Berechnung statt in jedem Loop-Durchlauf
            Location depot = mInput.Depot;
            int lastDrivingTime = mAssignments.Count == 0 ? 0 : transporter.GetDuration(mAssignments.Last().Shipment.Location, depot);
            int lastDrivingTimeModulo = mAssignments.Count == 0 ? 0 : transporter.GetDurationModulo(mAssignments.Last().Shipment.Location, depot);
            var maxNonStopDrivingTimeAbove = mInput.MaxNonStopDrivingTime;

            if (mInput.NightIsPause)
            {
                // Seconds between day start and the current time. If this is no more than the
                // leg's driving remainder, only that part of the leg lies in the current day, and
                // the night covers the rest.
                int nightLengthUntilTourStart = (int)(earliestDate.TimeOfDay - mInput.DayStartTime()).TotalSeconds;

                if (nightLengthUntilTourStart <= lastDrivingTimeModulo)
                {
                    drivingTimeBeforePause += nightLengthUntilTourStart;
                    maxNonStopDrivingTimeAbove += nightLengthUntilTourStart;
                }
                else
                {
                    drivingTimeBeforePause += lastDrivingTimeModulo;
                    maxNonStopDrivingTimeAbove = lastDrivingTimeModulo;
                }
            }
            else
            {
                drivingTimeBeforePause += lastDrivingTimeModulo;
            }
            if (drivingTimeBeforePause > mInput.MaxNonStopDrivingTime)
            {
                // Walking backwards, the pause moves the time earlier; a pause that leaves the
                // working day ends at the previous day end.
                earliestDate = earliestDate.AddSeconds(-mInput.MinPauseDuration);

                if (earliestDate.TimeOfDay > mInput.DayEndTime())
                    earliestDate = earliestDate.Date.Add(mInput.DayEndTime());
                else if (earliestDate.TimeOfDay < mInput.DayStartTime())
                    earliestDate = earliestDate.Date.AddDays(-1).Add(mInput.DayEndTime());

                if (mInput.NightIsPause)
                {
                    // After a pause, the remaining allowance is whichever is smaller: the
                    // modulo-based allowance or the time left until day end. For example, with a
                    // modulo of 3600, a max of 16200 and an "above" value of 3600, the allowance
                    // is 16200, unless day end is sooner.
                    drivingTimeBeforePause = Math.Min((lastDrivingTimeModulo + mInput.MaxNonStopDrivingTime) - maxNonStopDrivingTimeAbove, (int)(mInput.DayEndTime() - earliestDate.TimeOfDay).TotalSeconds);
                }
                else
                {
                    drivingTimeBeforePause = lastDrivingTimeModulo;
                }
            }
            // was when the last shipment was unloaded (or drop off the truck)
            earliestDate = mInput.DateTimeWorker.GetNewDateWithOvernight(earliestDate, -lastDrivingTime, mInput.DrawOvernights);

            int i = mAssignments.Count - 1;
            if (i < 0)
            {
                return earliestDate; // we can get the driver out of bed whenever we want
            }
            
            Shipment curShipment = mAssignments[i].Shipment;

            // one by one we check our shipments before that last one (if necessary)
            for (; i >= 0; i--)
            {
                Shipment nextShipment = curShipment;
                DateTime beforeHandlingStart = earliestDate;
                earliestDate = mInput.DateTimeWorker.GetNewHandlingStartDate(earliestDate, mInput.DrawOvernights);
                
                // A stop cannot finish after its window closes, so the backward time is pulled
                // back to the window's end.
                if (earliestDate > nextShipment.To)
                {
                    earliestDate = nextShipment.GetTo(mInput, true);
                }

                if (drivingTimeBeforePause != 0)
                {
                    if ((mInput.NightIsPause && earliestDate.TimeOfDay == mInput.DayStartTime()) ||
                        ((beforeHandlingStart - earliestDate.AddSeconds(mInput.HandlingTime)).TotalSeconds >= mInput.MinPauseDuration))
                    {
                        drivingTimeBeforePause = 0;
                    }
                }

                // Pulling back to the window end has put the time before the window opens, so no
                // start date can satisfy all of the windows.
                if (earliestDate < nextShipment.GetFrom(mInput, true)) // it won't work, it's just too stuffed
                {
                    return DateTime.MinValue;
                }

                Location otherLoc;
                if (i > 0)
                {
                    curShipment = mAssignments[i - 1].Shipment;
                    otherLoc = curShipment.Location;
                }
                else
                    otherLoc = depot;

                lastDrivingTime = transporter.GetDuration(otherLoc, nextShipment.Location);
                lastDrivingTimeModulo = transporter.GetDurationModulo(otherLoc, nextShipment.Location);
                maxNonStopDrivingTimeAbove = mInput.MaxNonStopDrivingTime;

                // drivingTimeBeforePause is necessary to check if we can still fit in another shipment, and to check if the driver has a mandatory pause
                // this functionality is passed from the last shipment to the current by adding the driving time from the last to the current
                if (mInput.NightIsPause)
                {
                    int nightLengthUntilTourStart = (int)(earliestDate.TimeOfDay - mInput.DayStartTime()).TotalSeconds;
                    if (nightLengthUntilTourStart <= lastDrivingTimeModulo)
                    {
                        drivingTimeBeforePause += nightLengthUntilTourStart;
                        maxNonStopDrivingTimeAbove += nightLengthUntilTourStart;
                    }
                    else
                    {
                        drivingTimeBeforePause += lastDrivingTimeModulo;
                        maxNonStopDrivingTimeAbove = lastDrivingTimeModulo;
                    }
                }
                else
                {
                    drivingTimeBeforePause += lastDrivingTimeModulo;
                }

                // execute pause. The old Date was necessary because we need it for the later drivingTimeBeforePause adjustment.
                if (drivingTimeBeforePause > mInput.MaxNonStopDrivingTime)
                {
                    earliestDate = earliestDate.AddSeconds(-mInput.MinPauseDuration);

                    if (earliestDate.TimeOfDay > mInput.DayEndTime())
                        earliestDate = earliestDate.Date.Add(mInput.DayEndTime());
                    else if (earliestDate.TimeOfDay < mInput.DayStartTime())
                        earliestDate = earliestDate.Date.AddDays(-1).Add(mInput.DayEndTime());

                    // Pause ist im Corridor => Continue with next shipment
                    if (mInput.NightIsPause)
                    {
                        drivingTimeBeforePause = Math.Min((lastDrivingTimeModulo + mInput.MaxNonStopDrivingTime) - maxNonStopDrivingTimeAbove, (int)(mInput.DayEndTime() - earliestDate.TimeOfDay).TotalSeconds);
                    }
                    else
                    {
                        drivingTimeBeforePause = lastDrivingTimeModulo;
                    }
                }
                // wieder Zeit abziehen
                earliestDate = mInput.DateTimeWorker.GetNewDateWithOvernight(earliestDate, -lastDrivingTime, mInput.DrawOvernights);

                // es gibt keine Überlappung des Days mit der Start-Zeit des ersten Shipments, dann utilised auch die Pause keine Zeit
                if (i == 0 && HasDeliveries())
                {
                    beforeHandlingStart = earliestDate;
                    earliestDate = mInput.DateTimeWorker.GetNewHandlingStartDate(earliestDate, mInput.DrawOvernights, true);
                    if (drivingTimeBeforePause != 0)
                    {
                        if ((mInput.NightIsPause && earliestDate.TimeOfDay == mInput.DayStartTime()) ||
                            ((beforeHandlingStart - earliestDate.AddSeconds(mInput.HandlingTime)).TotalSeconds >= mInput.MinPauseDuration))
                        {
                            drivingTimeBeforePause = 0;
                        }
                    }
                }

                if (!IsOvernightAllowed) // checked PreCond tourOvertakes MaxDay
                {
                    if (earliestDate < from || earliestDate > to)
                    {
                        if (ovAllowedForOutOfBoundsCheck)
                        {
                            // The retry on the previous day happens at most once. After this, a
                            // second time outside the day window returns MinValue.
                            ovAllowedForOutOfBoundsCheck = false;
                            // Restarts the backward walk from the last assignment, because the
                            // loop's i-- runs right after this. With Count 3, i becomes 3 and the
                            // next pass checks index 2 (its shipment as well) again, now anchored
                            // at the end of the previous day.
                            i = mAssignments.Count;
                            curShipment = mAssignments[i - 1].Shipment;
                            earliestDate = tourDate.AddDays(-1) + mInput.DayEndTime();
                            from = from.AddDays(-1);
                            to = to.AddDays(-1);
                            if (HasPickups())
                                earliestDate = mInput.DateTimeWorker.GetNewHandlingStartDate(earliestDate, mInput.DrawOvernights, true);
                            if ((drivingTimeBeforePause != 0 && (tourEnd - earliestDate.AddSeconds(mInput.DepotTime)).TotalSeconds >= mInput.MinPauseDuration) ||
                                (mInput.NightIsPause && earliestDate.TimeOfDay == mInput.DayStartTime()))
                            {
                                drivingTimeBeforePause = 0;
                            }
                            else
                            {
                                drivingTimeBeforePause = drivingTimeBeforePauseAbove;
                            }

                            // Einmalige Berechnung statt in jedem Loop-Durchlauf
                            lastDrivingTimeModulo = mAssignments.Count == 0 ? 0 : transporter.GetDurationModulo(mAssignments.Last().Shipment.Location, depot);
                            maxNonStopDrivingTimeAbove = mInput.MaxNonStopDrivingTime;

                            if (mInput.NightIsPause)
                            {
                                int nightLengthUntilTourStart = (int)(earliestDate.TimeOfDay - mInput.DayStartTime()).TotalSeconds;

                                if (nightLengthUntilTourStart <= lastDrivingTimeModulo)
                                {
                                    drivingTimeBeforePause += nightLengthUntilTourStart;
                                    maxNonStopDrivingTimeAbove += nightLengthUntilTourStart;
                                }
                                else
                                {
                                    drivingTimeBeforePause += lastDrivingTimeModulo;
                                    maxNonStopDrivingTimeAbove = lastDrivingTimeModulo;
                                }
                            }
                            else
                            {
                                drivingTimeBeforePause += lastDrivingTimeModulo;
                            }

                            if (drivingTimeBeforePause > mInput.MaxNonStopDrivingTime)
                            {
                                earliestDate = earliestDate.AddSeconds(-mInput.MinPauseDuration);

                                if (earliestDate.TimeOfDay > mInput.DayEndTime())
                                    earliestDate = earliestDate.Date.Add(mInput.DayEndTime());
                                else if (earliestDate.TimeOfDay < mInput.DayStartTime())
                                    earliestDate = earliestDate.Date.AddDays(-1).Add(mInput.DayEndTime());


                                if (mInput.NightIsPause)
                                {
                                    drivingTimeBeforePause = Math.Min((lastDrivingTimeModulo + mInput.MaxNonStopDrivingTime) - maxNonStopDrivingTimeAbove, (int)(mInput.DayEndTime() - earliestDate.TimeOfDay).TotalSeconds);
                                }
                                else
                                {
                                    drivingTimeBeforePause = lastDrivingTimeModulo;
                                }
                            }
                            // The jump back uses LastDrivingTimeWithPauses, whereas the first pass
                            // used the current transporter's GetDuration to the depot. The two
                            // values can differ when a different transporter is passed in.
                            earliestDate = mInput.DateTimeWorker.GetNewDateWithOvernight(earliestDate, -LastDrivingTimeWithPauses, mInput.DrawOvernights);
                        }
                        else
                            return DateTime.MinValue;
                    }
                }
            }
            return earliestDate;
        }

        /// <summary>
        /// Calculates the first possible Stop (exit point) on route. Regards that a truck has to stop at least some time.
        /// <para>with out parameter:<br/>
        /// drivingTimeWithPause: the drivingTime for PauseCheck</para>
        /// </summary>
        internal DateTime GetFirstPossibleStop(DateTime tourStartDate, ref int drivingTimeAfterPause, out int totalDrivingTime, Transporter transporter = null)
        {
            totalDrivingTime = 0;
            if (transporter == null) transporter = Transporter;

            if (tourStartDate > EarliestTo) // the tour has to start earlier than the first shipment
                return DateTime.MaxValue;

            bool tryNextDay = TryNextDay(ref tourStartDate, IsOvernightAllowed, EarliestTo);

            return GetStopDate(tourStartDate, tryNextDay, ref drivingTimeAfterPause, out totalDrivingTime, transporter);
        }

        internal DateTime GetFirstPossibleFlipStop(DateTime tourStartDate, ref int drivingTimeAfterPause, out int totalDrivingTime, int pos1, int pos2)
        {
            totalDrivingTime = 0;
            if (tourStartDate > EarliestTo) // the tour has to start earlier than the first shipment
                return DateTime.MaxValue;

            bool tryNextDay = TryNextDay(ref tourStartDate, IsOvernightAllowed, EarliestTo);

            return GetStopDate(tourStartDate, tryNextDay, ref drivingTimeAfterPause, out totalDrivingTime, flip: true, movePos1:pos1, movePos2:pos2);
        }

        internal DateTime GetFirstPossibleSwapStop(DateTime tourStartDate, ref int drivingTimeAfterPause, out int totalDrivingTime, int pos1,int pos2)
        {
            totalDrivingTime = 0;
            if (tourStartDate > EarliestTo) return DateTime.MaxValue;

            bool tryNextDay = TryNextDay(ref tourStartDate, IsOvernightAllowed, EarliestTo);


            return GetStopDate(tourStartDate, tryNextDay, ref drivingTimeAfterPause, out totalDrivingTime, movePos1: pos1, movePos2: pos2, swap: true);
        }

        internal DateTime GetFirstPossibleMoveStop(DateTime tourStartDate, ref int drivingTimeAfterPause, out int totalDrivingTime, int removePos, int insertPos)
        {
            totalDrivingTime = 0;
            if (tourStartDate > EarliestTo) return DateTime.MaxValue;

            bool tryNextDay = TryNextDay(ref tourStartDate, IsOvernightAllowed, EarliestTo);

            return GetStopDate(tourStartDate, tryNextDay, ref drivingTimeAfterPause, out totalDrivingTime, movePos1: removePos, movePos2: insertPos, move: true);
        }

        internal DateTime GetFirstPossibleReplacementStop(DateTime tourStartDate, ref int drivingTimeAfterPause, out int totalDrivingTime, int pos, ReadOnlyAssignedShipment replacement)
        {
            totalDrivingTime = 0;

            DateTime earliestTo = GetEarliestToWithReplacement(pos, replacement);
            if (tourStartDate > earliestTo) return DateTime.MaxValue;

            bool allowOvernightStay = IsOvernightAllowedWithReplacement(pos, replacement);

            bool tryNextDay = TryNextDay(ref tourStartDate, allowOvernightStay, earliestTo);

            return GetStopDate(tourStartDate, tryNextDay, ref drivingTimeAfterPause, out totalDrivingTime, movePos1: pos, replacement: replacement, isOvernightAllowed: allowOvernightStay);
        }
        internal DateTime GetFirstPossibleInsertStop(DateTime tourStartDate, ref int drivingTimeAfterPause, out int totalDrivingTime, int pos, ReadOnlyAssignedShipment insert)
        {
            totalDrivingTime = 0;

            DateTime earliestTo = insert.Shipment.To < EarliestTo ? insert.Shipment.To : EarliestTo;
            if (tourStartDate > earliestTo) return DateTime.MaxValue;

            bool allowOvernightStay = IsOvernightAllowedWithInsertion(insert.Shipment);

            bool tryNextDay = TryNextDay(ref tourStartDate, allowOvernightStay, earliestTo);

            return GetStopDate(tourStartDate, tryNextDay, ref drivingTimeAfterPause, out totalDrivingTime, movePos1: pos, insert: insert, isOvernightAllowed: allowOvernightStay);
        }
        internal DateTime GetFirstPossibleRemoveStop(DateTime tourStartDate, ref int drivingTimeAfterPause, out int totalDrivingTime, int pos)
        {
            totalDrivingTime = 0;

            DateTime earliestTo = GetEarliestToWithRemovement(pos);
            if (tourStartDate > earliestTo) return DateTime.MaxValue;
            
            bool allowOvernightStay = IsOvernightAllowedWithRemovement(pos);
            
            bool tryNextDay = TryNextDay(ref tourStartDate, allowOvernightStay, earliestTo);

            return GetStopDate(tourStartDate, tryNextDay, ref drivingTimeAfterPause, out totalDrivingTime, movePos1: pos, remove: true, isOvernightAllowed: allowOvernightStay);
        }
        /// <summary>
        /// Sets earliestTourStartDate to next day if necessary
        /// </summary>
        private bool TryNextDay(ref DateTime earliestTourStartDate, bool isOvernightAllowed, DateTime earliestTo)
        {
            if (!isOvernightAllowed)
            {
                // Without overnight stays, the start cannot be earlier than day start on
                // LatestFrom's date.
                DateTime from = LatestFrom.Date + mInput.DayStartTime();
                earliestTourStartDate = earliestTourStartDate < from ? from : earliestTourStartDate;

                // could be full day for other shipment with limited visiv (8-18:00 Uhr)
                if (earliestTourStartDate.AddDays(1) > earliestTo.Date)
                    return false;
            }
            return !isOvernightAllowed;
        }
        /// <summary>
        /// 1. time when depot is left ( tourStart )
        /// 2. time when each shipment is delivered or collected ( +handlingTime )
        /// 3. time when you want to leave the tour ( if not tryNextDay )
        /// <para>with out parameter:<br/>
        /// drivingTimeWithPause: tells you max drivingTime in current day = check for enough StandingTime<br/>
        /// totalDrivingTime: the realized Drivingtime</para>
        /// </summary>
        /// <param name="tourStartDate">The earliest Date, driver will leaving the ReadOnlyTour or moving</param>
        /// <param name="tryNextDay">Check for overnightStays</param>
        /// <param name="movePos1">the first Shipment for move,swap or flip</param>
        /// <param name="movePos2">the second Shipment for move,swap or flip</param>
        /// <param name="swap">whether the Check should be for swapping the tow Shipments at Position movePos1 and movePos2</param>
        /// <param name="flip">whether the Check should be for flipping the tow Shipments at Position movePos1 and movePos2</param>
        /// <param name="move">whether the Check should be for moving the Shipment at Position movePos1 to Position movePos2</param>
        /// <param name="replacement">the Assignment for replacement</param>
        /// <param name="insert">the Assignment for insertion</param>
        /// <param name="remove">whether the Check should be for removing the Shipment at Position movePos1</param>
        /// <param name="isOvernightAllowed">Is Overnight Allowed ?</param>
        private DateTime GetStopDate(DateTime tourStartDate, bool tryNextDay, ref int drivingTimeAfterPause, out int totalDrivingTime, Transporter transporter = null, int movePos1 = -1, int movePos2 = -1, bool swap = false, bool flip = false, bool move = false, ReadOnlyAssignedShipment replacement = null, ReadOnlyAssignedShipment insert = null, bool remove = false, bool? isOvernightAllowed = null)
        {
            int drivingTimeAfterPauseAbove = drivingTimeAfterPause;

            if (transporter == null) transporter = Transporter;
            if (!isOvernightAllowed.HasValue)
            {
                isOvernightAllowed = IsOvernightAllowed;
            }
            bool overnightStaysAllowed = isOvernightAllowed.Value;
            totalDrivingTime = 0;
            DateTime earliestDate = tourStartDate;
            DateTime tourDate = earliestDate.Date;
            DateTime to = tourDate + mInput.DayEndTime(); // earliest time when driver should be back
            DateTime from = tourDate + mInput.DayStartTime();


            if (HasDeliveries())
            {
                earliestDate = mInput.DateTimeWorker.GetNewHandlingEndDate(earliestDate, mInput.DrawOvernights, true); // pick the stuff up when driver starts
                // check overnightStay possibilities or skip handling time and continue to corridor 

                if (drivingTimeAfterPause != 0 && earliestDate != DateTime.MinValue)
                {
                    if ((earliestDate.AddSeconds(-mInput.DepotTime) - tourStartDate).TotalSeconds >= mInput.MinPauseDuration)
                    {
                        drivingTimeAfterPause = 0;
                    }
                }
            }

            // run through all shipments one by one and check if they will fit in
            int curPos = 0;
            Location prevLocation = mInput.Depot;
            // An insert adds one virtual position, so the loop runs Count + 1 times. A removal
            // keeps Count iterations and skips movePos1.
            int stop = insert == null ? mAssignments.Count : mAssignments.Count + 1;

            for (; curPos < stop; curPos++)
            {
                if (!remove || curPos != movePos1) // at move, swap, ... position must be skipped.
                {
                    // move, swap, flip with one ReadOnlyTour instance, but different moved positions
                    ReadOnlyAssignedShipment curAssignment = GetAssignment(curPos, movePos1, movePos2, swap, flip, move, insert);
                    if (replacement != null && curPos == movePos1) curAssignment = replacement;
                    int drivingTime = transporter.GetDuration(prevLocation, curAssignment.Shipment.Location);
                    totalDrivingTime += drivingTime;

                    if (!GetNextEndDate(ref earliestDate, curAssignment, drivingTime, ref drivingTimeAfterPause))
                        return DateTime.MaxValue;
                    prevLocation = curAssignment.Shipment.Location;
                }

                // The return to the depot is handled on the last iteration. After a removal at the
                // last position, this still happens even though that iteration skipped the stop.
                if (curPos == stop - 1) // drive back to depot
                {
                    int drivingTimeToDepot = transporter.GetDuration(prevLocation, mInput.Depot);

                    totalDrivingTime += drivingTimeToDepot;
                    var newLastDrivingTimeModulo = transporter.GetDurationModulo(prevLocation, mInput.Depot);

                    DateTime oldDate = earliestDate;
                    earliestDate = mInput.DateTimeWorker.GetNewDateWithOvernight(earliestDate, drivingTimeToDepot, mInput.DrawOvernights);

                    var newMaxNonStopDrivingTime = mInput.MaxNonStopDrivingTime;

                    if (mInput.NightIsPause)
                    {
                        int lastDrivingTimeModuloFromDayEndtime = (int)(mInput.DayEndTime() - earliestDate.AddSeconds(-transporter.GetDurationWithPauses(prevLocation, mInput.Depot)).TimeOfDay).TotalSeconds;
                        if (lastDrivingTimeModuloFromDayEndtime <= newLastDrivingTimeModulo)
                        {
                            drivingTimeAfterPause += lastDrivingTimeModuloFromDayEndtime;
                            newMaxNonStopDrivingTime += lastDrivingTimeModuloFromDayEndtime;
                        }
                        else
                        {
                            drivingTimeAfterPause += newLastDrivingTimeModulo;
                            newMaxNonStopDrivingTime = newLastDrivingTimeModulo;
                        }
                    }
                    else
                    {
                        drivingTimeAfterPause += newLastDrivingTimeModulo;
                    }

                    // pause here, reset drivingTime because in while loop could fail by far future condition
                    if (drivingTimeAfterPause > mInput.MaxNonStopDrivingTime)
                    {
                        // The pause is placed before the depot leg: the leg is restarted from the
                        // arrival time plus MinPauseDuration.
                        earliestDate = oldDate.AddSeconds(mInput.MinPauseDuration);
                        earliestDate = mInput.DateTimeWorker.GetNewDateWithOvernight(earliestDate, drivingTimeToDepot, mInput.DrawOvernights);

                        if (mInput.NightIsPause)
                        drivingTimeAfterPause = Math.Min((int)(earliestDate.TimeOfDay - mInput.DayStartTime()).TotalSeconds, newLastDrivingTimeModulo + mInput.MaxNonStopDrivingTime - newMaxNonStopDrivingTime);
                        else
                        drivingTimeAfterPause = newLastDrivingTimeModulo;
                    }

                    if (HasPickups() || (insert != null && insert.Shipment.Type == ShipmentType.Pickup))
                    {
                        oldDate = earliestDate;
                        earliestDate = mInput.DateTimeWorker.GetNewHandlingEndDate(earliestDate, mInput.DrawOvernights, true);

                        // if tour is at one day an return with pause in, there is handlingTime skip
                        if ((earliestDate.AddSeconds(mInput.DepotTime) - oldDate).TotalSeconds >= mInput.MinPauseDuration)
                        {
                            drivingTimeAfterPause = 0;
                        }
                    }
                }


                // if overnightStay cut out the drops and check next Day
                if (!overnightStaysAllowed)
                {
                    // The day window is checked after every stop and after the return. The first
                    // violation either retries once on the next day or fails with MaxValue.
                    if (earliestDate < from || earliestDate > to) // DriverCanWaitForDelivery
                    {
                        if (tryNextDay)
                        {
                            DateTime oldTourStartTime = tourStartDate;
                            // A retry starts at day start of the following day. A gap of at least
                            // MinPauseDuration counts as a pause; otherwise the caller's original
                            // counter is restored.
                            tourStartDate = tourStartDate.Date.AddDays(1) + mInput.DayStartTime();

                            if ((tourStartDate - oldTourStartTime).TotalSeconds >= mInput.MinPauseDuration)
                            {
                                drivingTimeAfterPause = 0;
                            }
                            else
                            {
                                drivingTimeAfterPause = drivingTimeAfterPauseAbove;
                            }

                            // This recursion runs with tryNextDay false, so it goes at most one
                            // level deep.
                            return GetStopDate(tourStartDate, false, ref drivingTimeAfterPause, out totalDrivingTime, transporter, movePos1, movePos2, swap, flip, move, replacement, insert, remove, isOvernightAllowed);
                        }
                        else
                            return DateTime.MaxValue;
                    }
                }
            }
            return earliestDate;
        }

        /// <summary>
        /// Determines whether overnight stays are allowed when the shipment at the given position is replaced.
        /// </summary>
        private bool IsOvernightAllowedWithReplacement(int pos, ReadOnlyAssignedShipment newS)
        {
            AssignedShipment oldS = mAssignments[pos];

            bool result = IsOvernightAllowed;

            if (mInput.IsOvernightAllowed != OvernightConfiguration.Limited)
                return result;
            
            // Under the Limited setting, overnight stays are allowed as soon as any single
            // shipment alone exceeds MaxSingleDayDuration for a single out-and-back trip. The
            // check is therefore whether the new shipment, or another remaining shipment, still
            // needs one.
            if (newS.Shipment.SingleTourDuration(mInput, Transporter) > Transporter.MaxSingleDayDuration)
                return true;

            if (IsOvernightAllowed && oldS.Shipment.SingleTourDuration(mInput, Transporter) > Transporter.MaxSingleDayDuration)
            {
                for (int i = 0; i < mAssignments.Count; i++)
                {
                    if (i != pos && mAssignments[i].Shipment.SingleTourDuration(mInput, Transporter) > Transporter.MaxSingleDayDuration)
                        return true;
                }
                return false;
            }

            // A replaced shipment that needed no overnight stay leaves the setting as it is.
            return result;
        }
        private DateTime GetEarliestToWithReplacement(int pos, ReadOnlyAssignedShipment replacement)
        {
            // Starts from the replacement's window end as returned by GetTo, then takes the
            // minimum of the raw To values of all positions.
            DateTime result = replacement.Shipment.GetTo(mInput, true);
            for (int i = 0; i < mAssignments.Count; i++)
            {
                DateTime to = i == pos ? replacement.Shipment.To : mAssignments[i].Shipment.To;
                if (to < result)
                    result = to;
            }
            return result;
        }
        private bool IsOvernightAllowedWithRemovement(int pos)
        {
            AssignedShipment oldS = mAssignments[pos];

            bool result = IsOvernightAllowed;

            if (mInput.IsOvernightAllowed != OvernightConfiguration.Limited)
                return result;
 
            if (IsOvernightAllowed && oldS.Shipment.SingleTourDuration(mInput, Transporter) > Transporter.MaxSingleDayDuration)
            {
                for (int i = 0; i < mAssignments.Count; i++)
                {
                    if (i != pos && mAssignments[i].Shipment.SingleTourDuration(mInput, Transporter) > Transporter.MaxSingleDayDuration)
                        return true;
                }
                return false;
            }

            return result;
        }
        private bool IsOvernightAllowedWithInsertion(Shipment insert)
        {
            bool result = IsOvernightAllowed;

            if (mInput.IsOvernightAllowed != OvernightConfiguration.Limited)
                return result;

            // Inserting a shipment that is too long for one day makes overnight stays allowed.
            // Otherwise the current setting is kept.
            if (IsOvernightAllowed == false && insert.SingleTourDuration(mInput, Transporter) > Transporter.MaxSingleDayDuration)
                return true;

            return IsOvernightAllowed;
        }
        private DateTime GetEarliestToWithRemovement(int pos)
        {
            DateTime result = EarliestTo;
            DateTime removedS = mAssignments[pos].Shipment.To;
            // The minimum needs recomputing only if the removed shipment set it. If the tour has
            // only that one shipment, the result is MaxValue.
            if (removedS == EarliestTo)
            {
                result = DateTime.MaxValue;
                for (int i = 0; i < mAssignments.Count; i++)
                {
                    if (i != pos && mAssignments[i].Shipment.To < result)
                        result = mAssignments[i].Shipment.To;
                }
            }
            return result;
        }

        /// <summary>
        /// This method implements swapping of shipments at positions pos1 and pos2 (use swap=true) and flipping the list 
        /// of shipments between (and including) pos1, pos2 (use flip=true).
        /// BE CAREFUL: swap=true means just swapping pos1 und pos2 in the list, flip=true means flipping the whole list 
        /// from pos1 to pos2.
        /// </summary>
        private ReadOnlyAssignedShipment GetAssignment(int pos, int pos1 = -1, int pos2 = -1, bool swap = false, bool flip = false, bool move = false, ReadOnlyAssignedShipment insert = null)
        {
            if (swap)
            {
                if (pos == pos1) pos = pos2;
                else if (pos == pos2) pos = pos1;
            }
            else
            {
                // For a flip, pos1 > pos2 means the segment wraps around the end of the list. For
                // example, with Count 5, pos1 = 3 and pos2 = 1, positions 3, 4, 0 and 1 are
                // mirrored. Position 4 maps to 3 + 1 − 4 = 0, and position 0 maps to 4 after
                // adding Count.
                if (flip && ((pos1 < pos2 && pos >= pos1 && pos <= pos2) || (pos2 < pos1 && (pos <= pos2 || pos >= pos1))))
                {
                    pos = pos1 + pos2 - pos;
                    if (pos < 0)
                        pos += mAssignments.Count;
                    else if (pos >= mAssignments.Count)
                        pos -= mAssignments.Count;
                }
                else if (move)
                {
                    // A move maps new positions to old ones. For example, with pos1 = 1 and pos2 =
                    // 3, new position 3 takes old 1, and new positions 1 and 2 take old 2 and 3.
                    if (pos == pos2) pos = pos1;
                    else if (pos >= pos1 && pos < pos2) ++pos;
                    else if (pos >= pos2 && pos < pos1) --pos;
                }
                else if (insert != null)
                {
                    // For an insert, positions after the insertion point shift back by one into
                    // the original list.
                    if (pos == pos1)
                        return insert;
                    else if (pos > pos1)
                        --pos;
                }
            }

            // Returns null for an index out of range. The callers dereference the result without
            // checking it.
            if (mAssignments.Count <= pos || pos < 0)
                return null;
            return mAssignments[pos];
        }


        /// <summary>
        /// Returns the driving time to the given position.
        /// Pos equal to the number of assignments returns the driving time back to the depot.
        /// </summary>
        public double GetDrivingTime(int pos)
        {
            if (pos == mAssignments.Count)
                return LastDrivingTime;
            else
                return mAssignments[pos].DrivingTime;
        }

        /// <summary>
        /// Computes the standing time (waiting time at Depot or Road) for a given tour at given position.
        /// An overnight-waiting time ist also a waiting time.
        /// </summary>
        public double ComputeStandingTime(int pos)
        {
            // Night length in seconds. For example, with a day from 06:00 to 20:00, this is 10 h =
            // 36000.
            double dayNightTimeWhenTruckWaits = (mInput.DayStart.AddDays(1) - mInput.DayEnd).TotalSeconds;
            double tourWaiting = 0;

            // mAssignments.Last() throws when the tour is empty and pos is 0.
            if (pos == mAssignments.Count) //last: in depot
            {
                // For the depot position, this counts the wait between the last handling and
                // RetourStart, plus one night per calendar day crossed until arrival. A further
                // wait to day end is added when arrival and tour end fall on different days.
                tourWaiting = (RetourStart - mAssignments.Last().DeliveryEndDate).TotalSeconds + ((TourArrivalDate.Date - RetourStart.Date).TotalDays * dayNightTimeWhenTruckWaits);

                if ((TourArrivalDate.Date != TourEndDate.Date))
                    tourWaiting += (mInput.DayEndTime() - TourArrivalDate.TimeOfDay).TotalSeconds;
            }
            else
            {
                tourWaiting = ((mAssignments[pos].DeliveryArrivalDate.Date - mAssignments[pos].DeliveryStartDate.Date).TotalDays * dayNightTimeWhenTruckWaits);

                if (mAssignments[pos].DeliveryArrivalDate.Date != mAssignments[pos].DeliveryEndDate.Date)
                    tourWaiting += (mInput.DayEndTime() - mAssignments[pos].DeliveryArrivalDate.TimeOfDay).TotalSeconds;

                if (pos != 0)
                    tourWaiting += (mAssignments[pos].DeliveryStartDate - mAssignments[pos - 1].DeliveryEndDate).TotalSeconds;
            }

            return tourWaiting;
        }

        /// <summary>
        /// Computes the driving time change when inserting the given shipment at the given position. Should be a bit faster
        /// than computing the complete driving time for the tour with the new shipment.
        /// </summary>
        public int GetDrivingTimeDifference(int pos, Shipment s)
        {
            // An empty tour becomes a single out-and-back trip, so the difference is that
            // shipment's whole round trip.
            if (mAssignments.Count == 0)
                return s.SingleTourDuration(mInput, Transporter);
            else if (pos == mAssignments.Count)
                return Transporter.GetDuration(mAssignments[pos - 1].Shipment.Location, s.Location) +
                       Transporter.GetDuration(s.Location, mInput.Depot) -
                       Transporter.GetDuration(mAssignments.Last().Shipment.Location, mInput.Depot);
            else
            {
                AssignedShipment o = mAssignments[pos];
                if (pos == 0)
                    return Transporter.GetDuration(mInput.Depot, s.Location) +
                           Transporter.GetDuration(s.Location, o.Shipment.Location) - o.DrivingTime;
                else
                    return Transporter.GetDuration(mAssignments[pos - 1].Shipment.Location, s.Location) +
                           Transporter.GetDuration(s.Location, o.Shipment.Location) - o.DrivingTime;
            }
        }

        /// <summary>
        /// Returns the driving time change when removing the shipment at the given position from the tour
        /// </summary>
        public int GetDrivingTimeDifference(int pos)
        {
            if (mAssignments.Count == 0)
                return 0;

            // pos == mAssignments.Count will never happen because remove shouldn't work for such pos
            AssignedShipment o = mAssignments[pos];
            if (mAssignments.Count == 1)
            {
                // we can ignore the other shipments here, because the driving time for it will not change anyway
                // we only add the depot returning driving time
                return o.DrivingTime + LastDrivingTime;
            }
            else if (pos == mAssignments.Count - 1)
            {
                // last position. other shipments can be ignored here (see above)
                // we add the current last driving time and substract the one to the new last (which is at pos-1)
                return o.DrivingTime + LastDrivingTime - Transporter.GetDuration(mAssignments[pos - 1].Shipment.Location, mInput.Depot);
            }
            else
            {
                // position insde the tour
                AssignedShipment next = mAssignments[pos + 1];
                if (pos == 0)
                    return o.DrivingTime + next.DrivingTime - Transporter.GetDuration(mInput.Depot, next.Shipment.Location);
                else
                    return o.DrivingTime + next.DrivingTime - Transporter.GetDuration(mAssignments[pos - 1].Shipment.Location, next.Shipment.Location);
            }
        }

        /// <summary>
        /// Computes the driving time change when removing the shipment at the given position from the tour. Here, we don't have
        /// effects from dpeot driving time, because it is equal zero at exchange/inter-ReadOnlyTour move.
        /// </summary>
        public int GetDrivingTimeDifferenceWithoutDepot(int pos)
        {
            // This variant treats the tour as a cycle without the depot: the last stop links back
            // to the first. Tours with 0 or 1 stops give 0.
            if (mAssignments.Count <= 1)
                return 0;

            AssignedShipment o = mAssignments[pos];
            if (pos == mAssignments.Count - 1)
            {
                // last position. other shipments can be ignored here (see onvar)
                // we add the current last driving time and substract the one to the new last (which is at pos-1)
                return Transporter.GetDuration(mAssignments[pos - 1].Shipment.Location, o.Shipment.Location) +
                       Transporter.GetDuration(o.Shipment.Location, mAssignments[0].Shipment.Location) -
                       Transporter.GetDuration(mAssignments[pos - 1].Shipment.Location, mAssignments[0].Shipment.Location);
            }
            else
            {
                // position insde the tour
                AssignedShipment next = mAssignments[pos + 1];
                if (pos == 0)
                    return Transporter.GetDuration(mAssignments[mAssignments.Count - 1].Shipment.Location, o.Shipment.Location) +
                           Transporter.GetDuration(o.Shipment.Location, next.Shipment.Location) -
                           Transporter.GetDuration(mAssignments[mAssignments.Count - 1].Shipment.Location, next.Shipment.Location);
                else
                    return o.DrivingTime + next.DrivingTime - Transporter.GetDuration(mAssignments[pos - 1].Shipment.Location, next.Shipment.Location);
            }
        }

        // good enough in most cases, but fails when a shipment is too large for work-day but minor to max -> you can load it in the evening and 
        // drive 4 hours (3,5 hours max) in oder to deliver a 30min shipment next morning...
        public bool FitsInSingleDay()
        {
            // The tour fits in one day if its driving with pauses fits within the working day and
            // LatestFrom is not on a later date than EarliestTo.
            bool fitsInSingleDay = LastDrivingTimeWithPauses <= mInput.DateTimeWorker.DaySpanSeconds();
            bool earliestToAfterFrom = LatestFrom.Date > EarliestTo.Date;
            return fitsInSingleDay && !earliestToAfterFrom;
        }

        public bool HasDeliveries()
        {
            // Deliveries and pickups are inferred from load. A tour whose deliveries sum to 0
            // counts as having none.
            return InitialLoad != 0;
        }

        public bool HasPickups()
        {
            return EndLoad != 0;
        }

        /// <summary>
        /// Checks if the tour itself is fine. Doesn't concern other things like visits.
        /// </summary>
        public bool DrivingTimeCheck()
        {
            return TotalDrivingTime <= mInput.MaxTourDuration;
        }

        /// <summary>
        /// Returns true if capacity is not exceeded. (capacity after collecting stuff should still be <= 0)
        /// </summary>
        public bool LoadCheck()
        {
            // Position −1 covers the load when leaving the depot, before the first stop.
            for (int a = -1; a < mAssignments.Count; a++)
             {
                if (GetLoadAt(a) > Transporter.Capacity)
                    return false;
            }
            return true;
        }

        public bool LoadCheckFlipped(int flipPos1, int flipPos2)
        {
            if (InitialLoad > Transporter.Capacity ||
                EndLoad > Transporter.Capacity)
                return false;
            int l = InitialLoad;
            // Only Count − 1 stops are summed. The load after the last stop is covered by the
            // EndLoad check above instead.
            for (int a = 0; a < mAssignments.Count - 1; a++)
            {
                var cur = GetAssignment(a, flipPos1, flipPos2, false, true, false);
                l += cur.GetLoadDelta();
                if (l > Transporter.Capacity)
                    return false;
            }
            return true;
        }

        public bool LoadCheckSwapped(int swapPos1, int swapPos2)
        {
            if (InitialLoad > Transporter.Capacity ||
                EndLoad > Transporter.Capacity)
                return false;
            int l = InitialLoad;
            for (int a = 0; a < mAssignments.Count - 1; a++)
            {
                var cur = GetAssignment(a, swapPos1, swapPos2, true);
                l += cur.GetLoadDelta();
                if (l > Transporter.Capacity)
                    return false;
            }
            return true;
        }

        public bool LoadCheckMoved(int movePos1, int movePos2)
        {
            if (InitialLoad > Transporter.Capacity ||
                EndLoad > Transporter.Capacity)
                return false;
            int l = InitialLoad;

            for (int a = 0; a < mAssignments.Count - 1; a++)
            {
                var cur = GetAssignment(a, movePos1, movePos2, false, false, true);
                l += cur.GetLoadDelta();
                if (l > Transporter.Capacity)
                    return false;
            }
            return true;
        }

        internal bool LoadCheckInsert(int pos, ReadOnlyAssignedShipment insert)
        {
            int l = InitialLoad;

            // Delivered goods are on board from the start, so a delivery raises the initial load
            // before the stops are walked.
            if (insert.Shipment.Type == ShipmentType.Delivery)
                l += insert.Amount;

            if (l > Transporter.Capacity)
                return false;

            for (int i = 0; i < mAssignments.Count; i++)
            {
                // The inserted stop is applied before the stop currently at pos. An insert at pos
                // == Count comes after the walk, as the last stop.
                if (i == pos)
                {
                    l += insert.GetLoadDelta();
                    if (l > Transporter.Capacity)
                        return false;
                }

                l += mAssignments[i].GetLoadDelta();
                if (l > Transporter.Capacity)
                    return false;
            }
            return pos < mAssignments.Count || l + insert.GetLoadDelta() <= Transporter.Capacity;
        }

        internal bool LoadCheckRemoved(int pos)
        {
            int l = InitialLoad;

            // Removing a delivery lowers the initial load by its amount before the stops are
            // walked.
            if (mAssignments[pos].Shipment.Type == ShipmentType.Delivery)
                l -= mAssignments[pos].Amount;

            if (l > Transporter.Capacity)
                return false;

            for (int i = 0; i < mAssignments.Count; i++)
            {
                if (i != pos)
                {
                    l += mAssignments[i].GetLoadDelta();
                    if (l > Transporter.Capacity)
                        return false;
                }
            }
            return true;
        }

        internal bool LoadCheckReplacement(int pos, ReadOnlyAssignedShipment replacement)
        {
            int l = InitialLoad;

            if (mAssignments[pos].Shipment.Type == ShipmentType.Delivery)
                l -= mAssignments[pos].Amount;

            if (replacement.Shipment.Type == ShipmentType.Delivery)
                l += replacement.Amount;

            if (l > Transporter.Capacity)
                return false;

            for (int i = 0; i < mAssignments.Count; i++)
            {
                ReadOnlyAssignedShipment a = i == pos ? replacement : mAssignments[i];
                l += a.GetLoadDelta();
                if (l > Transporter.Capacity)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Used by driving time constraint as the time per shipment until next shipment. Is used for radiation limit as well.
        /// </summary>
        protected bool GetNextEndDate(ref DateTime curDate, ReadOnlyAssignedShipment curAssignment, int drivingTime, ref int drivingTimeAfterPause)
        {
            DateTime oldDate = curDate;
            // Arrives after driving, waits for the window to open if early, then checks for pauses
            // and the deadline, and finally adds handling time.
            curDate = mInput.DateTimeWorker.GetNewDateWithOvernight(curDate, drivingTime, mInput.DrawOvernights);

            // wenn zu früh -> Pause
            if (curDate < curAssignment.Shipment.From)
            {
                curDate = curAssignment.Shipment.GetFrom(mInput, true);
            }
            // Waiting of at least MinPauseDuration, including waiting for a window, counts as a
            // pause and resets the counter.
            if ((curDate - oldDate).TotalSeconds >= mInput.MinPauseDuration)
            {
                drivingTimeAfterPause = 0;
            }

            var maxNonStopDrivingTimeAbove = mInput.MaxNonStopDrivingTime;
            
            if (mInput.NightIsPause)
            {
                int lastDrivingTimeModuloFromDayEndtime = (int)(mInput.DayEndTime() - curDate.AddSeconds(-curAssignment.DrivingTimeWithPauses).TimeOfDay).TotalSeconds;
                if (lastDrivingTimeModuloFromDayEndtime <= curAssignment.DrivingTimeModulo)
                {
                    drivingTimeAfterPause += lastDrivingTimeModuloFromDayEndtime;
                    maxNonStopDrivingTimeAbove += lastDrivingTimeModuloFromDayEndtime;
                }
                else
                {
                    drivingTimeAfterPause += curAssignment.DrivingTimeModulo;
                    maxNonStopDrivingTimeAbove = curAssignment.DrivingTimeModulo;
                }
            }
            else
            {
                drivingTimeAfterPause += curAssignment.DrivingTimeModulo;
            }

            if (drivingTimeAfterPause > mInput.MaxNonStopDrivingTime)
            {
                // MaxValue is kept as is, because adding the pause to it would throw.
                curDate = oldDate == DateTime.MaxValue ? oldDate : oldDate.AddSeconds(mInput.MinPauseDuration);
                curDate = mInput.DateTimeWorker.GetNewDateWithOvernight(curDate, drivingTime, mInput.DrawOvernights);
                if (mInput.NightIsPause)
                {
                    drivingTimeAfterPause = Math.Min((int)(curDate.TimeOfDay - mInput.DayStartTime()).TotalSeconds, curAssignment.DrivingTimeModulo + mInput.MaxNonStopDrivingTime - maxNonStopDrivingTimeAbove);
                }
                else
                {
                    drivingTimeAfterPause = curAssignment.DrivingTimeModulo;
                }
            }

            // wenn zu spät -> tripPossible = false
            if (curDate > curAssignment.Shipment.GetTo(mInput, true))
            {
                curDate = DateTime.MaxValue;
                return false;
            }

            oldDate = curDate;
            curDate = mInput.DateTimeWorker.GetNewHandlingEndDate(curDate, mInput.DrawOvernights);

            if (drivingTimeAfterPause != 0 && curDate != DateTime.MinValue)
            {
                if ((curDate.AddSeconds(-mInput.HandlingTime) - oldDate).TotalSeconds >= mInput.MinPauseDuration)
                {
                    drivingTimeAfterPause = 0;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns List of DrivingTimes per calendar day
        /// </summary>
        public int[] GetDrivingTimeList()
        {
            if (!this.TimeValidity)
                return null;

            // Assumes a time-valid tour with at least one assignment; index 0 throws on an empty
            // tour.
            DateTime earlistTime = Assignments[0].DeliveryStartDate;
            DateTime latestTime = Assignments[Assignments.Count - 1].DeliveryArrivalDate;

            // One slot per calendar day from the first departure to the last arrival. For example,
            // the 3rd to the 5th gives 3 slots.
            int[] result = new int[(int)(latestTime.Date - earlistTime.Date).TotalDays + 1]; //reservation of days

            int counter = 0;
            for (int i = 0; i < Assignments.Count; i++)
            {
                DateTime deliveryStart = Assignments[i].DeliveryStartDate;
                // Jumps the day counter forward by the number of calendar days between the
                // previous arrival and this departure.
                int railCounter = (int)(deliveryStart.Date - earlistTime.Date).TotalDays;
                counter += railCounter;
                earlistTime = deliveryStart;
                DateTime deliveryArrival = Assignments[i].DeliveryArrivalDate;

                // Driving that crosses a night is split: time up to day end is booked on the
                // current day, and driving continues from day start on the next day.
                while (earlistTime.Date < deliveryArrival.Date)
                {
                    result[counter] += (int)(mInput.DayEnd.TimeOfDay - earlistTime.TimeOfDay).TotalSeconds;
                    earlistTime = earlistTime.Date.AddDays(1) + mInput.DayStart.TimeOfDay;
                    counter++;
                }
                result[counter] += (int)(deliveryArrival - earlistTime).TotalSeconds;
                earlistTime = deliveryArrival;
            }
            return result;
        }
    }
}
