/*
 * Answers feasibility questions for one transporter's ordered list of tours: whether a tour can be
 * inserted, or a shipment inserted, moved, flipped, swapped or replaced, without breaking time
 * windows, maximum tour duration, load limits or non-stop driving rules. Each check takes the end
 * date and rest driving time of the nearest time-valid tour before the change. It lets the
 * affected Tour objects compute the new earliest end and carries that date through any tours in
 * between. It then compares the result with the last possible start of the next time-valid tour.
 * The neighbour lookups skip tours without TimeValidity. Shipment insertion also simulates the
 * tour stop by stop through the input's date helper, which adds overnights and handling times.
 */
using Synoro.Products.TourPlanner.Model.Helpers;
using Synoro.Products.TourPlanner.Model.Input;
using System;
using System.Collections.Generic;

namespace Synoro.Products.TourPlanner.Model.Output
{
    /// <summary>
    /// Denotes a transporter and all tours assigned to this transporter in
    /// a specific optimizer solution
    /// </summary>
    public class ReadOnlyTransporterAssignment
    {
        /// <summary>
        /// Position of this assignment in the solution's assignment list; the copy constructor
        /// keeps it.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Owning solution; the copy constructor replaces it with the solution the copy belongs to.
        /// </summary>
        internal Solution Solution { get; }

        /// <summary>
        /// Transporter
        /// </summary>
        public Transporter Transporter { get; protected set; }
        /// <summary>
        /// Pauses
        /// </summary>
        public List<DateTime[]> Pauses { get; protected set; }

        /// <summary>
        /// List of tours
        /// </summary>
        public ReadOnlyList<Tour, ReadOnlyTour> Tours
        {
            // Creates a new read-only wrapper over mTours on each access.
            get { return new ReadOnlyList<Tour, ReadOnlyTour>(mTours); }
        }
        /// <summary>
        /// Tours in driving order; the checks below treat a tour at position i as following every
        /// tour at a lower position.
        /// </summary>
        protected List<Tour> mTours;

        protected int mNrDrivingTimeViolations;
        /// <summary>
        /// Planning parameters such as limits, day times, depot and the date helper, read by every
        /// feasibility check; only the constructor taking a transporter and the copy constructor
        /// set it.
        /// </summary>
        protected InputData mInput;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="s">solution</param>
        /// <param name="index">Index in assignment list in solution</param>
        protected ReadOnlyTransporterAssignment(Solution s, int index)
        {
            Solution = s;
            Index = index;
            // Starts without tours; this constructor alone leaves Transporter and mInput unset.
            mTours = new List<Tour>();
        }

        protected ReadOnlyTransporterAssignment(Transporter t, InputData input, Solution s, int index)
            : this(s, index)
        {
            Transporter = t;
            mInput = input;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        protected ReadOnlyTransporterAssignment(ReadOnlyTransporterAssignment ta, Solution s)
        {
            Index = ta.Index;
            Solution = s;
            this.mInput = ta.mInput;
            this.Transporter = ta.Transporter;

            // Each tour is copied with Tour.Copy instead of being shared, while Transporter and
            // mInput are shared with the source.
            mTours = new List<Tour>(ta.mTours.Count);

            for (int i = 0; i < ta.mTours.Count; ++i)
            {
                mTours.Add(ta.mTours[i].Copy());
            }
        }

        public TransporterAssignment Copy(Solution s)
        {
            // Builds a TransporterAssignment through its copy constructor, bound to the given
            // solution.
            return new TransporterAssignment(this, s);
        }

        /// <summary>
        /// Get the first position where adding a tour with the current date/time is still consistent/not for free
        /// </summary>
        public int FirstTourInsertPosition(ReadOnlyTour t)
        {
            // The bound is inclusive, so the slot after the last tour is tried too; the first slot
            // that passes is returned, otherwise -1.
            for (int i = 0; i <= mTours.Count; ++i)
            {
                int currentRestDrivingTime = GetPreviousRestDrivingTime(i);
                // The candidate tour starts from the end date and rest driving time of the nearest
                // time-valid tour before slot i; GetFirstPossibleStop returns its earliest end and
                // updates the rest driving time, or DateTime.MaxValue when the tour cannot run.
                DateTime curDate = t.GetFirstPossibleStop(GetPreviousStop(i), ref currentRestDrivingTime, out int duration, Transporter);

                if (curDate != DateTime.MaxValue && curDate <= GetLastPossibleTourStart(i))
                {
                    // The following tour stays reachable if the accumulated non-stop driving time
                    // fits the limit, or if a minimum pause still fits before its last possible
                    // start. Example: rest 200 plus 150 against a limit of 300 fails, but an end
                    // at 08:00 with a 2700-second pause and a last start of 09:00 passes.
                    if (currentRestDrivingTime + GetRestDrivingTimeLPS(i) <= mInput.MaxNonStopDrivingTime
                        || curDate.AddSeconds(mInput.MinPauseDuration) <= GetLastPossibleTourStart(i))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        public bool Equals(ReadOnlyTransporterAssignment ta)
        {
            // Tours are compared in order with Tour.Equals; Index and Solution play no part.
            if (Transporter != ta.Transporter || mTours.Count != ta.mTours.Count)
                return false;

            for (int i = 0; i < mTours.Count; ++i)
            {
                if (!mTours[i].Equals(ta.mTours[i]))
                    return false;
            }

            return true;
        }

        public bool CanMoveAssignment(int removePosTour, int removePos, int insertPosTour, int insertPos)
        {
            if (removePosTour == insertPosTour)
            {
                // A move within one tour changes only that tour, so its recalculated end is
                // checked directly against the next time-valid tour.
                Tour tour = mTours[removePosTour];
                int restDrivingTime = GetPreviousRestDrivingTime(removePosTour);
                DateTime startDate = tour.GetFirstPossibleMoveStop(GetPreviousStop(removePosTour), ref restDrivingTime, out int dur, removePos, insertPos);
                return startDate != DateTime.MaxValue && dur <= mInput.MaxTourDuration && tour.LoadCheckMoved(removePos, insertPos)
                       && startDate <= GetLastPossibleTourStart(removePosTour + 1)
                       && (restDrivingTime + GetRestDrivingTimeLPS(removePosTour + 1) <= mInput.MaxNonStopDrivingTime
                           || startDate.AddSeconds(mInput.MinPauseDuration) <= GetLastPossibleTourStart(removePosTour + 1));
            }

            #region REMOVE/INSERT
            // For two different tours, the earlier tour is changed first: removal when the
            // shipment moves forward in the list, insertion when it moves backward.
            Tour oldTour = mTours[removePosTour];
            Tour newTour = mTours[insertPosTour];

            // The shipment taken from the old tour is the one inserted into the new tour.
            ReadOnlyAssignedShipment assignment = oldTour.Assignments[removePos];
            DateTime curDate;
            int oldRestDrivingTime = 0;
            if (removePosTour < insertPosTour)
            {
                oldRestDrivingTime = GetPreviousRestDrivingTime(removePosTour);
                curDate = oldTour.GetFirstPossibleRemoveStop(GetPreviousStop(removePosTour), ref oldRestDrivingTime, out int dur, removePos);

                if (curDate == DateTime.MaxValue || dur > mInput.MaxTourDuration || !oldTour.LoadCheckRemoved(removePos))
                    return false;
            }
            else
            {
                // Here the insertion tour comes first, so the chain starts from the stop before
                // insertPosTour.
                oldRestDrivingTime = GetPreviousRestDrivingTime(insertPosTour);
                curDate = newTour.GetFirstPossibleInsertStop(GetPreviousStop(insertPosTour), ref oldRestDrivingTime, out int dur, insertPos, assignment);

                if (curDate == DateTime.MaxValue || dur > mInput.MaxTourDuration || !newTour.LoadCheckInsert(insertPos, assignment))
                    return false;
            }
            #endregion

            // Carries end date and rest driving time through the unchanged tours strictly between
            // the two. Example: removing from tour 1 and inserting into tour 4 passes the date
            // through tours 2 and 3.
            for (int i = Math.Min(removePosTour, insertPosTour) + 1; i < Math.Max(removePosTour, insertPosTour); ++i)
            {
                curDate = mTours[i].GetFirstPossibleStop(curDate, ref oldRestDrivingTime, out int tempDuration);
            }

            if (removePosTour > insertPosTour)
            {
                // The later tour receives its change last, starting from the propagated date.
                curDate = oldTour.GetFirstPossibleRemoveStop(curDate, ref oldRestDrivingTime, out int dur, removePos);

                if (curDate == DateTime.MaxValue || dur > mInput.MaxTourDuration || !oldTour.LoadCheckRemoved(removePos))
                    return false;
            }
            else
            {
                curDate = newTour.GetFirstPossibleInsertStop(curDate, ref oldRestDrivingTime, out int dur, insertPos, assignment);

                if (curDate == DateTime.MaxValue || dur > mInput.MaxTourDuration || !newTour.LoadCheckInsert(insertPos, assignment))
                    return false;
            }

            // The check applies to the first valid tour after both changes.
            int laterPosTour = Math.Max(insertPosTour, removePosTour);
            // If no time-valid tour follows, GetLastPossibleTourStart returns DateTime.MaxValue
            // and GetRestDrivingTimeLPS returns 0, so the date comparison cannot fail.
            return curDate <= GetLastPossibleTourStart(laterPosTour + 1)
                   && (oldRestDrivingTime + GetRestDrivingTimeLPS(laterPosTour + 1) <= mInput.MaxNonStopDrivingTime
                       || curDate.AddSeconds(mInput.MinPauseDuration) <= GetLastPossibleTourStart(laterPosTour + 1));
        }

        public bool CanFlipAssignments(int posTour, int pos1, int pos2)
        {
            Tour tour = mTours[posTour];
            int oldRestDrivingTime = GetPreviousRestDrivingTime(posTour);
            // Swapping the order of two positions in one tour is checked the same way as an
            // in-tour move.
            DateTime startDate = tour.GetFirstPossibleFlipStop(GetPreviousStop(posTour), ref oldRestDrivingTime, out int dur, pos1, pos2);

            return startDate != DateTime.MaxValue && dur <= mInput.MaxTourDuration && tour.LoadCheckFlipped(pos1, pos2)
                   && startDate <= GetLastPossibleTourStart(posTour + 1)
                   && (oldRestDrivingTime + GetRestDrivingTimeLPS(posTour + 1) <= mInput.MaxNonStopDrivingTime
                       || startDate.AddSeconds(mInput.MinPauseDuration) <= GetLastPossibleTourStart(posTour + 1));
        }


        /// <summary>
        /// Searches backward from pos - 1 and returns the end date of the first time-valid tour, or
        /// DateTime.MinValue when there is none, so a first tour is not limited from before.
        /// </summary>
        public DateTime GetPreviousStop(int pos)
        {
            while (pos > 0)
            {
                Tour t = mTours[--pos];
                if (t.TimeValidity)
                    return t.TourEndDate;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Same backward search as GetPreviousStop, returning that tour's rest driving time, or 0
        /// when no time-valid tour precedes pos.
        /// </summary>
        public int GetPreviousRestDrivingTime(int pos)
        {
            while (pos > 0)
            {
                Tour t = mTours[--pos];
                if (t.TimeValidity)
                    return t.RestDrivingTime;
            }
            return 0;
        }

        /// <summary>
        /// Tries tours in list order and returns the first with a valid position. The search stops
        /// early at a tour without a position whose end date already lies after shipment.To, so
        /// later tours are not tried. Both out values are -1 on failure.
        /// </summary>
        public bool FirstAssignmentInsertPosition(Shipment shipment, int amount, out int posTour, out int posShipment)
        {
            posShipment = -1;
            posTour = -1;

            for (int i = 0; i < mTours.Count; ++i)
            {
                posShipment = FirstAssignmentInsertPosition(i, shipment, amount);
                if (posShipment != -1)
                {
                    posTour = i;
                    return true;
                }
                else if (mTours[i].TourEndDate > shipment.To)
                {
                    return false;
                }
            }

            return false;
        }

        public bool CanInsertAssignment(int posTour, int pos, Shipment shipment, int amount)
        {
            // Limiting the range to pos..pos makes the search succeed only at exactly pos.
            return FirstAssignmentInsertPosition(posTour, shipment, amount, pos, pos) == pos;
        }


        /// <summary>
        /// Returns a shipment index inside tour posTour where the shipment fits, or -1; fromPos and
        /// toPos bound the candidate indices, and -1 for either means the end of the tour.
        /// </summary>
        public int FirstAssignmentInsertPosition(int posTour, Shipment shipment, int amount, int fromPos = 0, int toPos = -1)
        {
            #region initialization
            bool isDelivery = shipment.Type == ShipmentType.Delivery;
            // The changed tour must end before the last possible start of the next time-valid
            // tour, so a shipment that can only start after that is rejected at once.
            DateTime lastPossibleTourStart = GetLastPossibleTourStart(posTour + 1);
            if (lastPossibleTourStart < shipment.From)
                return -1;

            int posShipment = -1;
            Tour tour = mTours[posTour];
            if (fromPos == -1)
                fromPos = tour.NrAssignments;

            if (toPos == -1)
                toPos = tour.NrAssignments;

            if (fromPos > toPos)
                return -1;

            // calcFromDate keeps the tour within one working day. It is set when overnights are
            // configured at all, the shipment alone fits the transporter's single-day duration,
            // and this tour is not marked as overnight-allowed.
            bool calcFromDate = mInput.IsOvernightAllowed != OvernightConfiguration.NotAllowed 
                && shipment.SingleTourDuration(mInput, Transporter) <= Transporter.MaxSingleDayDuration
                && !tour.IsOvernightAllowed;
            #endregion
            if (calcFromDate)
            {
                // In single-day mode the calendar dates of the tour's LatestFrom and EarliestTo
                // must overlap the dates of the shipment's window, otherwise no common day exists.
                if (tour.LatestFrom.Date > shipment.To.Date || tour.EarliestTo.Date < shipment.From.Date)
                {
                    return -1;
                }
            }

            #region StartDate
            // Earliest time the tour's first stop can begin, counted from the previous tour's end.
            DateTime nextAssignmentStart = GetPossibleAssignmentStart(GetPreviousStop(posTour), shipment, isDelivery, tour, calcFromDate);

            if (nextAssignmentStart > tour.EarliestTo || nextAssignmentStart > shipment.To
                || nextAssignmentStart > lastPossibleTourStart)
            {
                return -1;
            }
            #endregion

            #region Weight
            // Load limits narrow the range: a pickup can only go at or after the index from
            // CantAddPickupAmountBefore, and a delivery only up to the index from
            // CantAddDeliveryAmountAfter, with -1 meaning no index.
            int firstPosIntern = isDelivery ? 0 : tour.CantAddPickupAmountBefore(amount);
            if (firstPosIntern == -1)
                return -1;

            // The load range is intersected with the requested fromPos..toPos range.
            firstPosIntern = Math.Max(firstPosIntern, fromPos);

            int lastPosIntern = Math.Min(isDelivery ? tour.CantAddDeliveryAmountAfter(amount) : tour.Assignments.Count, toPos);

            if (lastPosIntern == -1 || firstPosIntern > lastPosIntern)
                return -1;
            #endregion

            posShipment = GetInsertPosition(shipment, lastPossibleTourStart, tour, nextAssignmentStart, firstPosIntern, lastPosIntern, calcFromDate);

            // -2 means the current day blocks every position but a start on a later day might
            // work.
            if (posShipment == -2)
            {
                // Retries once from the next day's start time; Math.Max turns a second -2 into -1.
                DateTime newNextAssStart = nextAssignmentStart.Date.AddDays(1) + mInput.DayStartTime();
                if (newNextAssStart > tour.EarliestTo || newNextAssStart > shipment.To || newNextAssStart > lastPossibleTourStart)
                {
                    return -1;
                }

                if (isDelivery || tour.HasDeliveries())
                {
                    newNextAssStart = mInput.DateTimeWorker.GetNewHandlingEndDate(newNextAssStart, mInput.DrawOvernights, true);
                }

                posShipment = Math.Max(-1, GetInsertPosition(shipment, lastPossibleTourStart, tour, newNextAssStart, firstPosIntern, lastPosIntern, calcFromDate));
            }

            return posShipment;
        }

        /// <summary>
        /// In single-day mode, raises curDate to the day start on the later of the tour's
        /// LatestFrom date and the shipment's from date. It then adds handling time when deliveries
        /// are involved. Example: previous stop Mon 06:00, LatestFrom Tue 10:00 and day start 07:00
        /// give Tue 07:00 before handling.
        /// </summary>
        DateTime GetPossibleAssignmentStart(DateTime curDate, Shipment shipment, bool delivery, Tour tour, bool checkOvernights)
        {
            if (checkOvernights)
            {
                var curStart = (tour.LatestFrom > shipment.From ? tour.LatestFrom.Date : shipment.GetFrom(mInput).Date) + mInput.DayStartTime();
                curDate = curStart > curDate ? curStart : curDate;
            }
            if (delivery || tour.HasDeliveries())
            {
                curDate = mInput.DateTimeWorker.GetNewHandlingEndDate(curDate, mInput.DrawOvernights, true);
            }

            return curDate;
        }

        /// <summary>
        /// Simulates departure times from startDate and returns the first index in
        /// firstPos..lastPos whose insertion ends the tour before nextDayStart. It returns -2 when
        /// a retry on the following day may help, or -1 otherwise; nextStart is the last possible
        /// start of the following tour.
        /// </summary>
        int GetInsertPosition(Shipment shipment, DateTime nextStart, Tour tour, DateTime startDate, int firstPos, int lastPos, bool checkOvernights)
        {
            DateTime dtNextA = startDate;
            DateTime dtNextAStart = startDate.Date;
            DateTime dtL1 = dtNextAStart + mInput.DayStartTime();
            DateTime dtL2 = dtNextAStart + mInput.DayEndTime();

            int curRet = -1;

            // In single-day mode with the next tour on a later date, the tour must end by midnight
            // after startDate; otherwise the bound is nextStart itself. Example: startDate Mon
            // 08:00 and nextStart Wed 09:00 give Tue 00:00.
            DateTime nextDayStart = checkOvernights && startDate < nextStart.Date ? startDate.Date.AddDays(1) : nextStart;

            #region WorkTimeConstraints
            DateTimeHelper dth = mInput.DateTimeWorker;
            ReadOnlyList<AssignedShipment, ReadOnlyAssignedShipment> ass = tour.Assignments;

            // Departure times are computed from index 0, even below firstPos, because each depends
            // on all earlier stops.
            for (int i = 0; i <= lastPos; ++i) // 1 more: at the end
            {
                if (i != 0)
                {
                    var prevAss = ass[i - 1];

                    // dtNextA becomes the departure after serving assignment i - 1: its stored
                    // driving time is added, the time waits for its window to open, and handling
                    // is added. Once that stop starts after the new shipment's To, later positions
                    // start no earlier, so the loop ends.
                    dtNextA = dth.GetNewDateWithOvernight(dtNextA, prevAss.DrivingTimeWithPauses, mInput.DrawOvernights);
                    dtNextA = dtNextA > prevAss.Shipment.From ? dtNextA : prevAss.Shipment.GetFrom(mInput, true);
                    if (dtNextA > shipment.To)
                    {
                        break;
                    }
                    dtNextA = dth.GetNewHandlingEndDate(dtNextA, mInput.DrawOvernights);
                }

                // In single-day mode every departure must lie within the day's start and end time;
                // otherwise -2 asks for a retry on the next day.
                if (checkOvernights && (dtNextA < dtL1 || dtNextA > dtL2))
                {
                    return -2;
                }

                if (i >= firstPos)
                {
                    var tourEndAfter = GetTourEndAfterAssignmentInsert(shipment, tour, i, dtNextA, nextDayStart);
                    // An end after nextDayStart but by nextStart only records -2 while later
                    // positions are still tried, and an end before nextDayStart returns i. When
                    // nextDayStart equals nextStart the first case cannot occur, and an end
                    // exactly at the bound is rejected.
                    if (tourEndAfter > nextDayStart && tourEndAfter <= nextStart)
                        curRet = -2;
                    else if (tourEndAfter < nextDayStart)
                        return i;
                }

            }
            #endregion

            return curRet;
        }

        /// <summary>
        /// Returns the tour's end date with shipment inserted at pos after departing at curDate, or
        /// DateTime.MaxValue when total driving time or a time window fails. Once the running date
        /// passes bound, it returns that date without simulating the remaining stops.
        /// </summary>
        DateTime GetTourEndAfterAssignmentInsert(Shipment shipment, Tour tour, int pos, DateTime curDate, DateTime bound)
        {
            // check if the maximum tour duration would be exceeded
            if (tour.TotalDrivingTime + tour.GetDrivingTimeDifference(pos, shipment) > mInput.MaxTourDuration)
            {
                return DateTime.MaxValue;
            }

            int duration;
            if (pos == 0)
            {
                // The leg to the new stop starts at the depot for position 0, otherwise at the
                // shipment before it.
                duration = Transporter.GetDurationWithPauses(mInput.Depot, shipment.Location);
            }
            else
            {
                duration = Transporter.GetDurationWithPauses(tour.Assignments[pos - 1].Shipment.Location, shipment.Location);
            }

            CheckAssignmentDates(shipment, tour, ref curDate, duration);

            if (curDate == DateTime.MaxValue || curDate > bound)
            {
                return curDate;
            }

            for (int j = pos; j < tour.NrAssignments; ++j)
            {
                ReadOnlyAssignedShipment afScen = tour.Assignments[j];

                if (j == pos)
                {
                    // Only the stop right after the insertion needs a fresh leg from the new
                    // location; later stops keep their stored driving times.
                    duration = Transporter.GetDurationWithPauses(shipment.Location, afScen.Shipment.Location);
                }
                else
                {
                    duration = afScen.DrivingTimeWithPauses;
                }

                CheckAssignmentDates(afScen.Shipment, tour, ref curDate, duration);

                if (curDate == DateTime.MaxValue || curDate > bound)
                {
                    return curDate;
                }
            }

            // Return leg to the depot: computed anew when the shipment is appended, otherwise the
            // tour's stored last leg.
            if (pos == tour.NrAssignments)
            {
                duration = Transporter.GetDurationWithPauses(shipment.Location, mInput.Depot);
            }
            else
            {
                duration = tour.LastDrivingTimeWithPauses;
            }

            curDate = mInput.DateTimeWorker.GetNewDateWithOvernight(curDate, duration, mInput.DrawOvernights);

            // compute the handling time
            if (shipment.Type == ShipmentType.Pickup || tour.HasPickups())
            {
                // Handling at the tour end is added when the shipment is a pickup or the tour
                // already has pickups.
                curDate = mInput.DateTimeWorker.GetNewHandlingEndDate(curDate, mInput.DrawOvernights, true);
            }

            return curDate;
        }

        /// <summary>
        /// Advances curDate over one leg and one stop: it drives with overnights and waits until
        /// the shipment's window opens. Past the window's To it fails with DateTime.MaxValue,
        /// otherwise it adds handling time.
        /// </summary>
        void CheckAssignmentDates(Shipment shipment, Tour tour, ref DateTime curDate, int drivingTime)
        {
            curDate = mInput.DateTimeWorker.GetNewDateWithOvernight(curDate, drivingTime, mInput.DrawOvernights);
            curDate = curDate > shipment.From ? curDate : shipment.GetFrom(mInput, true);

            if (curDate > shipment.To)
            {
                curDate = DateTime.MaxValue; // fail
                return;
            }

            // compute the handling time
            curDate = mInput.DateTimeWorker.GetNewHandlingEndDate(curDate, mInput.DrawOvernights);
        }

        protected DateTime GetLastPossibleTourStart(int pos)
        {
            // Out-of-range positions give DateTime.MinValue, which fails the callers' curDate
            // comparison; with no time-valid tour from pos on, the result is DateTime.MaxValue, so
            // nothing later constrains.
            if (pos > mTours.Count || pos < -1) return DateTime.MinValue;

            for (int i = pos; i < mTours.Count; ++i)
            {
                Tour t = mTours[i];
                if (t.TimeValidity)
                    return t.LastPossibleStart;
            }

            return DateTime.MaxValue;
        }

        protected int GetRestDrivingTimeLPS(int pos)
        {
            // Returns RestDrivingTimeLPS of the first time-valid tour at or after pos, or 0 when
            // there is none or pos is out of range.
            if (pos > mTours.Count || pos < -1) return 0;

            for (int i = pos; i < mTours.Count; ++i)
            {
                Tour t = mTours[i];
                if (t.TimeValidity)
                    return t.RestDrivingTimeLPS;
            }
            return 0;
        }

        public bool CanInsertTour(int pos, ReadOnlyTour tour)
        {
            int curRestDriving = GetPreviousRestDrivingTime(pos);
            DateTime curDate = tour.GetFirstPossibleStop(GetPreviousStop(pos), ref curRestDriving, out int duration, Transporter);

            // The new tour goes before the tour now at pos, so that tour, not the one at pos + 1,
            // must not be delayed.
            return curDate != DateTime.MaxValue && curDate <= GetLastPossibleTourStart(pos) &&
                ((curRestDriving + GetRestDrivingTimeLPS(pos)) <= mInput.MaxNonStopDrivingTime ||
                curDate.AddSeconds(mInput.MinPauseDuration) <= GetLastPossibleTourStart(pos));
        }

        public bool CanReplaceAssignment(int posTour, int pos, ReadOnlyAssignedShipment replacement)
        {
            int oldRestDrivingTime;
            Tour tour = mTours[posTour];

            oldRestDrivingTime = GetPreviousRestDrivingTime(posTour);
            // Puts replacement at pos inside one tour and checks the tour and its successor like
            // the other single-tour changes.
            DateTime curDate = tour.GetFirstPossibleReplacementStop(GetPreviousStop(posTour), ref oldRestDrivingTime, out int dur, pos, replacement);
            return curDate != DateTime.MaxValue && dur <= mInput.MaxTourDuration && tour.LoadCheckReplacement(pos, replacement) &&
                    curDate <= GetLastPossibleTourStart(posTour + 1) &&
                    (oldRestDrivingTime + GetRestDrivingTimeLPS(posTour + 1) <= mInput.MaxNonStopDrivingTime ||
                        curDate.AddSeconds(mInput.MinPauseDuration) <= GetLastPossibleTourStart(posTour + 1));
        }

        public bool CanSwapAssignments(int posTour1, int pos1, int posTour2, int pos2)
        {
            int oldRestDrivingTime;
            // Read for the original posTour1, then read again after reordering, since the chain
            // must start before the earlier tour.
            oldRestDrivingTime = GetPreviousRestDrivingTime(posTour1);

            if (posTour1 == posTour2)
            {
                Tour tour = mTours[posTour1];
                DateTime curDate = tour.GetFirstPossibleSwapStop(GetPreviousStop(posTour1), ref oldRestDrivingTime, out int dur, pos1, pos2);
                return curDate != DateTime.MaxValue && dur <= mInput.MaxTourDuration && tour.LoadCheckSwapped(pos1, pos2) &&
                        curDate <= GetLastPossibleTourStart(posTour1 + 1) &&
                        (oldRestDrivingTime + GetRestDrivingTimeLPS(posTour1 + 1) <= mInput.MaxNonStopDrivingTime ||
                            curDate.AddSeconds(mInput.MinPauseDuration) <= GetLastPossibleTourStart(posTour1 + 1));
            }
            #region SWAP
            else
            {
                // We don't have to recalc time from the swapped tours, because nothing after that can change anyway

                if (posTour1 > posTour2)
                {
                    // Orders the pair so that posTour1 is the earlier tour.
                    var tmp = posTour1; posTour1 = posTour2; posTour2 = tmp;
                    var tmp2 = pos1; pos1 = pos2; pos2 = tmp2;
                    oldRestDrivingTime = GetPreviousRestDrivingTime(posTour1);
                }
                Tour tour1 = mTours[posTour1];
                Tour tour2 = mTours[posTour2];

                ReadOnlyAssignedShipment as1 = tour1.Assignments[pos1], as2 = tour2.Assignments[pos2];

                // Each tour receives the other's shipment as a replacement: as2 goes into tour1
                // and as1 into tour2, with the tours between them propagated.
                DateTime startDate = tour1.GetFirstPossibleReplacementStop(GetPreviousStop(posTour1), ref oldRestDrivingTime, out int dur, pos1, as2);
                if (startDate == DateTime.MaxValue || dur > mInput.MaxTourDuration || !tour1.LoadCheckReplacement(pos1, as2))
                    return false;

                for (int i = posTour1 + 1; i < posTour2; ++i)
                {
                    Tour middleTour = mTours[i];
                    startDate = middleTour.GetFirstPossibleStop(startDate, ref oldRestDrivingTime, out int tempDuration);
                }

                startDate = tour2.GetFirstPossibleReplacementStop(startDate, ref oldRestDrivingTime, out dur, pos2, as1);
                if (startDate == DateTime.MaxValue || dur > mInput.MaxTourDuration || !tour2.LoadCheckReplacement(pos2, as1))
                    return false;

                // The final date is checked against the tour after tour2, as in the other
                // cross-tour checks.
                return startDate <= GetLastPossibleTourStart(posTour2 + 1) &&
                        (oldRestDrivingTime + GetRestDrivingTimeLPS(posTour2 + 1) <= mInput.MaxNonStopDrivingTime ||
                            startDate.AddSeconds(mInput.MinPauseDuration) <= GetLastPossibleTourStart(posTour2 + 1));
            }
            #endregion
        }

        /// <summary>
        /// Builds driving time per calendar day across all time-valid tours. Index 0 is the first
        /// tour's start day and gap days get 0. A tour's first entry is added to the last day in
        /// the list. Example: tour A starts Mon with [100, 50] and arrives Tue, tour B starts Thu
        /// with [80]; the result is [100, 50, 0, 80].
        /// </summary>
        public List<int> GetDrivingTimeList()
        {
            DateTime date = DateTime.MinValue;
            List<int> l = new List<int>();

            l.Add(0);
            for (int i = 0; i < mTours.Count; ++i)
            {
                Tour t = mTours[i];

                if (t.TimeValidity)
                {
                    DateTime start = t.TourStartDate;
                    if (date == DateTime.MinValue)
                    {
                        date = start.Date;
                    }

                    int days = (int)((start.Date - date).TotalDays);

                    for (int j = 0; j < days; ++j)
                        l.Add(0);

                    int[] a = t.GetDrivingTimeList();
                    for (int j = 0; j < a.Length; ++j)
                    {
                        if (j == 0)
                            l[l.Count - 1] += a[j];
                        else
                            l.Add(a[j]);
                    }

                    // The next gap is measured from the arrival date, so a tour starting on the
                    // day its predecessor arrived adds to that day.
                    date = t.TourArrivalDate.Date;
                }
            }

            return l;
        }
    }
}
