/*
 * Builds and edits a vehicle tour: an ordered list of assigned shipments that starts and ends at
 * the input's depot, together with its driving-time totals, load totals, time-window bounds and
 * schedule dates. Insertions, removals, splits, swaps and reorderings adjust the per-leg durations
 * and TotalDrivingTime step by step through the AddDrivingTime helpers. Update walks the stops in
 * order to place each departure, arrival and handling end, inserting pauses and enforcing the
 * windows and the single-day rule. Every mutating path first calls ChangeAssignments, so a list
 * the tour does not own is copied before it is touched. Most edits only mark the tour dirty and
 * leave dates alone, so callers pass update true or call Update afterwards; the two optimizers
 * brute-force all stop orders of small tours and rebuild the tour in the best order found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synoro.Products.TourPlanner.Model.Helpers;
using Synoro.Products.TourPlanner.Model.Input;

namespace Synoro.Products.TourPlanner.Model.Output
{
	public class Tour : ReadOnlyTour
	{
		/// <summary>
		/// Each of these properties hides the ReadOnlyTour property of the same name and forwards
		/// get and set to it, which gives this subclass a public setter.
		/// </summary>
		public new string ID {
			get => base.ID;
			set => base.ID = value;
		}

		public new double Invalidity {
			get => base.Invalidity;
			set => base.Invalidity = value;
		}

		public new bool TimeValidity {
			get => base.TimeValidity;
			set => base.TimeValidity = value;
		}

		public new bool IsOvernightAllowed {
			get => base.IsOvernightAllowed;
			set => base.IsOvernightAllowed = value;
		}

		public new Transporter Transporter {
			get => base.Transporter;
			set => base.Transporter = value;
		}

		public new DateTime TourStartDate {
			get => base.TourStartDate;
			set => base.TourStartDate = value;
		}

		public new DateTime TourArrivalDate {
			get => base.TourArrivalDate;
			set => base.TourArrivalDate = value;
		}

		public new DateTime RetourStart {
			get => base.RetourStart;
			set => base.RetourStart = value;
		}

		public new DateTime TourEndDate {
			get => base.TourEndDate;
			set => base.TourEndDate = value;
		}

		public new DateTime LastPossibleStart {
			get => base.LastPossibleStart;
			set => base.LastPossibleStart = value;
		}

		public new int RestDrivingTimeLPS {
			get => base.RestDrivingTimeLPS;
			set => base.RestDrivingTimeLPS = value;
		}

		/// <summary>
		/// Reading calls ChangeAssignments first, which replaces an unowned list with element-wise
		/// copies before handing it out; the setter passes the given list to SetAssignments as is.
		/// </summary>
		public new List<AssignedShipment> MutableAssignments {
			get {
				ChangeAssignments();
				return mAssignments;
			}
			set => SetAssignments(value);
		}

		public new double StandingTime {
			get => base.StandingTime;
			set => base.StandingTime = value;
		}
		public Tour() { }

		public Tour(InputData input, Transporter t)
			: base(input, t) { }

		/// <summary>
		/// The first shipment goes through AddAssignment at position 0; on the still empty list
		/// this takes the single-item path, which sets both the depot-to-stop leg and the return
		/// leg. update is false, so no dates are computed.
		/// </summary>
		public Tour(InputData input, Transporter t, Shipment shipment, int amount)
			: base(input, t)
		{
			AddAssignment(shipment, amount, 0);
		}

		public Tour(ReadOnlyTour tour)
			: base(tour) { }

		public Tour Copy()
		{
			return new Tour(this);
		}


		/// <summary>
		/// Copy-on-write guard: while mOwnAssignments is false, each AssignedShipment is copied
		/// through Copy into a new list of the same capacity, and that list is installed with
		/// SetAssignments. When the flag is already true nothing happens, so calling this before
		/// every edit costs only the flag check.
		/// </summary>
		private void ChangeAssignments()
		{
			if (!mOwnAssignments)
			{
				int numAssignments = mAssignments.Count;
				List<AssignedShipment> assignments = new List<AssignedShipment>(numAssignments);

				for (int i = 0; i < numAssignments; i++)
				{
					assignments.Add(mAssignments[i].Copy());
				}
				SetAssignments(assignments);
			}
		}
		/// <summary>
		/// An owned list is cleared in place; an unowned one is left alone and replaced by a new
		/// empty list, so anything else holding it keeps its entries.
		/// </summary>
		private void ClearAssignments()
		{
			if (mOwnAssignments)
			{
				mAssignments.Clear();
			}
			else
			{
				SetAssignments(new List<AssignedShipment>());
			}
		}

		/// <summary>
		/// Resets every schedule date of the tour and of each assignment to DateTime.MinValue,
		/// which Update treats as unset; durations, loads and order stay. NewTransporter calls this
		/// so that times computed for the old vehicle are not kept.
		/// </summary>
		internal void ClearTimes()
		{
			TourStartDate = DateTime.MinValue;
			RetourStart = DateTime.MinValue;
			TourArrivalDate = DateTime.MinValue;
			TourEndDate = DateTime.MinValue;

			ChangeAssignments();

			for (int i = 0; i < mAssignments.Count; i++)
			{
				AssignedShipment assignment = mAssignments[i];
				assignment.DeliveryStartDate = DateTime.MinValue;
				assignment.DeliveryArrivalDate = DateTime.MinValue;
				assignment.DeliveryEndDate = DateTime.MinValue;
			}
			UpdateIsDirty();
			LastPossibleStart = DateTime.MinValue;
		}

		/// <summary>
		/// Inserts shipment with the given amount at insertPos: -1 appends, and any value from 0 to
		/// Count inserts before that index; any other value returns false without changes. The new
		/// assignment gets the leg arriving from its predecessor or the depot, and the stop it is
		/// placed before gets its incoming leg recomputed from the new stop. TotalDrivingTime and
		/// the return-leg values are adjusted by the matching helper. Dates stay at MinValue unless
		/// update is true, in which case the result of Update is returned.
		/// </summary>
		internal bool AddAssignment(Shipment shipment, int amount, int insertPos = -1, bool update = false)
		{
			int drivingTimeWithPauses = 0;
			int drivingTimeModulo = 0;
			int drivingTime = 0;
			if (insertPos < -1 || insertPos > mAssignments.Count)
			{
				return false;
			}
			ChangeAssignments();

			// An empty tour takes this branch for any valid insertPos, including 0, because there
			// are no neighbours to adjust.
			if (mAssignments.Count == 0)
			{
				drivingTime = SetDrivingTimeSingleItem(shipment, out drivingTimeWithPauses, out drivingTimeModulo);
				drivingTimeWithPauses = Transporter.GetDurationWithPauses(mInput.Depot, shipment.Location);
			}
			else if (insertPos == 0)
			{
				// Example: depot to new stop X 20, X to old first stop A 15, depot to A 30.
				// TotalDrivingTime grows by 20 + 15 - 30 = 5, and A's incoming leg becomes X to A.
				drivingTime = AddDrivingTimeFirst(shipment, 1, out drivingTimeWithPauses, out drivingTimeModulo);
				AssignedShipment firstAssignment = mAssignments[0];
				firstAssignment.DrivingTime = Transporter.GetDuration(shipment.Location, firstAssignment.Shipment.Location);
				firstAssignment.DrivingTimeWithPauses = Transporter.GetDurationWithPauses(shipment.Location, firstAssignment.Shipment.Location);
				firstAssignment.DrivingTimeModulo = Transporter.GetDurationModulo(shipment.Location, firstAssignment.Shipment.Location);
			}
			else if (insertPos == mAssignments.Count || insertPos == -1)
			{
				// insertPos equal to Count is handled like an append, so the return leg to the
				// depot is moved onto the new last stop.
				drivingTime = AddDrivingTimeLast(shipment, 1, out drivingTimeWithPauses, out drivingTimeModulo);
			}
			else
			{
				// mAssignments[insertPos] is the stop that will follow the new one after the
				// Insert below, so its incoming leg is recomputed from the new stop's location.
				drivingTime = AddDrivingTimeBetween(insertPos, shipment, 1, out drivingTimeWithPauses, out drivingTimeModulo);
				AssignedShipment lastAssignment = mAssignments[insertPos];
				lastAssignment.DrivingTime = Transporter.GetDuration(shipment.Location, lastAssignment.Shipment.Location);
				lastAssignment.DrivingTimeWithPauses = Transporter.GetDurationWithPauses(shipment.Location, lastAssignment.Shipment.Location);
				lastAssignment.DrivingTimeModulo = Transporter.GetDurationModulo(shipment.Location, lastAssignment.Shipment.Location);
			}

			// The dates start at MinValue; only Update fills them.
			AssignedShipment newAssignment = new AssignedShipment(shipment, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, amount, drivingTime, drivingTimeWithPauses, drivingTimeModulo);
			if (insertPos == -1)
			{
				mAssignments.Add(newAssignment);
			}
			else
			{
				mAssignments.Insert(insertPos, newAssignment);
			}
			// Deliveries add to InitialLoad, which the order search in CheckPartialTour uses as
			// its starting load; every other shipment type adds to EndLoad.
			if (shipment.Type == ShipmentType.Delivery)
			{
				InitialLoad += amount;
			}
			else
			{
				EndLoad += amount;
			}
			// The overnight flag and the window bounds are updated before Update can run, because
			// Update reads IsOvernightAllowed, LatestFrom and EarliestTo.
			RenewOvernight(shipment);
			UpdateIsDirty();
			RecalcFromToBounds(shipment);
			if (update)
			{
				return Update();
			}
			return true;
		}

		/// <summary>
		/// Maintains IsOvernightAllowed step by step, and only when the input's overnight setting
		/// is Limited: the flag stays on while any assigned shipment's SingleTourDuration exceeds
		/// the transporter's MaxSingleDayDuration. Adding such a shipment sets the flag. Removing
		/// one rescans the remaining assignments and clears the flag only if none of them is over
		/// the limit. With any other setting the flag is not touched here.
		/// </summary>
		private void RenewOvernight(Shipment shipment, bool add = true)
		{
			if (mInput.IsOvernightAllowed != OvernightConfiguration.Limited)
			{
				return;
			}
			if (add)
			{
				if (!IsOvernightAllowed && shipment.SingleTourDuration(mInput, Transporter) > Transporter.MaxSingleDayDuration)
				{
					IsOvernightAllowed = true;
				}
			}
			else
			{
				if (IsOvernightAllowed && shipment.SingleTourDuration(mInput, Transporter) > Transporter.MaxSingleDayDuration)
				{
					for (int i = 0; i < mAssignments.Count; i++)
					{
						if (mAssignments[i].Shipment.SingleTourDuration(mInput, Transporter) > Transporter.MaxSingleDayDuration)
						{
							return;
						}
					}
					IsOvernightAllowed = false;
				}
			}
		}
        /// <summary>
        /// Applies the same rule as above, recomputed from scratch over all assignments; SplitTour
        /// uses this form because both halves change at once.
        /// </summary>
        private void RenewOvernight()
        {
            if (mInput.IsOvernightAllowed != OvernightConfiguration.Limited)
            {
                return;
            }
            for (int i = 0; i < mAssignments.Count; i++)
            {
                if (mAssignments[i].Shipment.SingleTourDuration(mInput, Transporter) > Transporter.MaxSingleDayDuration)
                {
                    IsOvernightAllowed = true;
					return;
                }
            }
            IsOvernightAllowed = false;
        }

        /// <summary>
        /// Computes the schedule in one forward pass. The first stop's arrival is placed at the
        /// earliest feasible time within its window, each later stop departs when the previous one
        /// finishes handling, and UpdateTourArrivalAndEndDate handles the return leg.
        /// RestDrivingTime tracks the driving since the last pause, seeded from
        /// drivingTimeAfterPause, and a pause is inserted once it passes MaxNonStopDrivingTime. The
        /// result, also stored in TimeValidity, is true only if every arrival lies in its window,
        /// the tour does not start before earliestStart and, without overnight permission, the tour
        /// starts and ends on the same day.
        /// </summary>
        internal bool Update(DateTime? earliestStart = null, int drivingTimeAfterPause = 0)
		{
			// An empty tour gets all of its dates reset and is marked not time-valid.
			if (mAssignments.Count == 0)
			{
				TourStartDate = DateTime.MinValue;
				RetourStart = DateTime.MinValue;
				TourArrivalDate = DateTime.MinValue;
				TourEndDate = DateTime.MinValue;

				TimeValidity = false;
				return true;
			}
			RestDrivingTime = drivingTimeAfterPause;
			bool timeValidity = true;
			bool checkForNextDay = false;
			DateTime startDate = DateTime.MinValue;

			if (!earliestStart.HasValue)
			{
				earliestStart = DateTime.MinValue;
			}
			DateTime curDate = earliestStart.Value;

			// Without overnight permission all stops must fit into one day, so the start moves at
			// least to the day-start time on LatestFrom's day. If the last window to open begins
			// on a later day than the first window to close, no single day works; for example, a
			// window ending on the 3rd and another opening on the 4th make the tour invalid.
			if (!IsOvernightAllowed)
			{
				if (EarliestTo.Date < LatestFrom.Date)
				{
					timeValidity = false;
				}
				else
				{
					DateTime possibleAlternativeStart = LatestFrom.Date + mInput.DayStartTime();
					curDate = curDate > possibleAlternativeStart ? curDate : possibleAlternativeStart;
					// checkForNextDay allows one retry on the following day if the tour runs past
					// its start day.
					checkForNextDay = true;
				}
			}

			// With no start given, startDate stays at MinValue and is raised to the first
			// shipment's window start below. Otherwise startDate is the earliest arrival at the
			// first stop: the start plus the first leg with pauses, followed by the handling step
			// applied when the tour carries deliveries.
			if (curDate != DateTime.MinValue)
			{
				startDate = mInput.DateTimeWorker.GetNewDateWithOvernight(curDate, mAssignments[0].DrivingTimeWithPauses, mInput.DrawOvernights);
				if (HasDeliveries())
				{
					startDate = mInput.DateTimeWorker.GetNewHandlingEndDate(startDate, mInput.DrawOvernights, true);
				}
			}

			ChangeAssignments();

			AssignedShipment prev = null;

			for (int i = 0; i < mAssignments.Count; i++)
			{
				AssignedShipment cur = mAssignments[i];

				// With DrawOvernights the window comes from GetFrom and GetTo with the input;
				// otherwise the raw From and To are used.
				DateTime earliestOptimalStart = mInput.DrawOvernights ? cur.Shipment.GetFrom(mInput, true) : cur.Shipment.From;
				DateTime latestOptimalEnd = mInput.DrawOvernights ? cur.Shipment.GetTo(mInput, true) : cur.Shipment.To;

				// An arrival before the window waits for it to open. An arrival after the window
				// is pinned to the window end and marks the tour invalid, so the remaining stops
				// are still scheduled.
				if (prev == null) // Erste Sendung
				{
					DateTime tmpStartDate = startDate;
					if (tmpStartDate < earliestOptimalStart)//Too early: wait for earliest possible delivery
					{
						tmpStartDate = earliestOptimalStart;
					}
					else if (tmpStartDate > latestOptimalEnd)//Not delivered at safety time
					{
						//Try to deliver at latest possible safety time
						tmpStartDate = latestOptimalEnd;
						timeValidity = false;
					}

					//Bis der LKW los fährt
					DateTime deliveryStart = mInput.DateTimeWorker.GetNewDateWithOvernight(tmpStartDate, -cur.DrivingTimeWithPauses, mInput.DrawOvernights);
					//mitgezählt ist die Zeit zum Ausladen
					DateTime deliveryEnd = mInput.DateTimeWorker.GetNewHandlingEndDate(tmpStartDate, mInput.DrawOvernights);
					// The depot departure is derived backwards from the arrival by subtracting the
					// leg with pauses; the handling end is derived forwards from the arrival.
					cur.SetNewDates(deliveryStart, tmpStartDate, deliveryEnd);
					UpdateTourStartDate();

					// drivingTimeNonstop records how much of this leg counts toward the non-stop
					// limit, and the cross-midnight cap further down reads it.
					int drivingTimeNonstop = mInput.MaxNonStopDrivingTime;
					// Driving carried in from before this tour is dropped when the tour starts
					// more than MinPauseDuration after earliestStart, or when the time at the
					// depot beyond DepotTime exceeds MinPauseDuration; either gap counts as a
					// pause.
					if (RestDrivingTime != 0)
					{
						if ((TourStartDate - earliestStart.Value).TotalSeconds > mInput.MinPauseDuration
							|| (HasDeliveries() && (deliveryStart - TourStartDate).TotalSeconds - mInput.DepotTime > mInput.MinPauseDuration))
						{
							RestDrivingTime = 0;
						}
					}

					// With NightIsPause, a leg that reaches past DayEndTime counts only its part
					// before the end of the day. Example: departing 1800 seconds before day end on
					// a leg whose modulo is 7200 adds 1800, not 7200.
					if (mInput.NightIsPause)
					{
						int restTimeSinceDayEnd = (int)(mInput.DayEndTime() - deliveryStart.TimeOfDay).TotalSeconds;
						if (restTimeSinceDayEnd <= cur.DrivingTimeModulo)
						{
							RestDrivingTime += restTimeSinceDayEnd;
							drivingTimeNonstop += restTimeSinceDayEnd;
						}
						else
						{
							RestDrivingTime += cur.DrivingTimeModulo;
							drivingTimeNonstop = cur.DrivingTimeModulo;
						}
					}
					else
					{
						RestDrivingTime += cur.DrivingTimeModulo;
					}

					//Pause because driving time exceeds maximum
					if (RestDrivingTime > mInput.MaxNonStopDrivingTime)
					{
						RestDrivingTime = 0;
						// The whole schedule is rebuilt by a recursive call whose earliest start
						// is MinPauseDuration later and which carries no driving time; this can
						// repeat while the first leg still pushes RestDrivingTime over the limit.
						return Update(earliestStart.Value.AddSeconds(mInput.MinPauseDuration));
					}

					// When the first leg crosses midnight under NightIsPause, the counted driving
					// is capped by the seconds since DayStartTime on the arrival day and by a
					// second bound built from drivingTimeNonstop. For a leg cut at day end, that
					// second bound is the part of the leg left after the cut.
					if (mInput.NightIsPause && deliveryStart.Date != tmpStartDate.Date)
					{
						RestDrivingTime = Math.Min((int)(tmpStartDate.TimeOfDay - mInput.DayStartTime()).TotalSeconds, cur.DrivingTimeModulo + mInput.MaxNonStopDrivingTime - drivingTimeNonstop);
					}

					// The next-day retry is dropped when the day after the start is already past
					// EarliestTo, because some window would be closed by then.
					if (checkForNextDay && TourStartDate.Date.AddDays(1) > EarliestTo.Date)
					{
						checkForNextDay = false;
					}
				}
				else
				{
					// Each later stop departs when the previous stop finishes handling. An early
					// arrival delays the departure so that the truck arrives as the window opens;
					// a late arrival is not moved here and only fails the window check below.
					DateTime pickupStart = prev.DeliveryEndDate;

					DateTime pickupArrival = mInput.DateTimeWorker.GetNewDateWithOvernight(pickupStart, cur.DrivingTimeWithPauses, mInput.DrawOvernights);
					if (pickupArrival < earliestOptimalStart)
					{
						pickupArrival = earliestOptimalStart;
						pickupStart = mInput.DateTimeWorker.GetNewDateWithOvernight(pickupArrival, -cur.DrivingTimeWithPauses, mInput.DrawOvernights);
					}

					// Carried driving resets after a pause. Any one of three cases counts: a wait
					// longer than MinPauseDuration before departure, a previous arrival exactly at
					// DayStartTime under NightIsPause, or a stay at the previous stop that exceeds
					// HandlingTime by more than MinPauseDuration.
					if (RestDrivingTime != 0)
					{
						if ((pickupStart - prev.DeliveryEndDate).TotalSeconds > mInput.MinPauseDuration
							|| (mInput.NightIsPause
							&& prev.DeliveryArrivalDate.TimeOfDay == mInput.DayStartTime())
							|| ((prev.DeliveryEndDate - prev.DeliveryArrivalDate).TotalSeconds - mInput.HandlingTime > mInput.MinPauseDuration))
						{
							RestDrivingTime = 0;
						}
					}

					int drivingTimeNonstop = mInput.MaxNonStopDrivingTime;
					if (mInput.NightIsPause)
					{
						int restTimeSinceDayEnd = (int)(mInput.DayEndTime() - pickupStart.TimeOfDay).TotalSeconds;
						if (restTimeSinceDayEnd <= cur.DrivingTimeModulo)
						{
							RestDrivingTime += restTimeSinceDayEnd;
							drivingTimeNonstop += restTimeSinceDayEnd;
						}
						else
						{
							RestDrivingTime += cur.DrivingTimeModulo;
							drivingTimeNonstop = cur.DrivingTimeModulo;
						}
					}
					else
					{
						RestDrivingTime += cur.DrivingTimeModulo;
					}

					// Over the limit, the departure moves MinPauseDuration after the previous
					// handling end. It is pushed to the next morning's DayStartTime if that lands
					// after DayEndTime, or raised to DayStartTime if it lands before the day
					// starts, and from then on only this leg's driving counts. Example with a day
					// from 06:00 to 20:00 and a 45-minute pause: an end at 19:30 gives 20:15,
					// which moves to 06:00 the next day.
					if (RestDrivingTime > mInput.MaxNonStopDrivingTime)
					{
						pickupStart = prev.DeliveryEndDate.AddSeconds(mInput.MinPauseDuration);
						if (pickupStart.TimeOfDay > mInput.DayEndTime())
						{
							pickupStart = pickupStart.Date.AddDays(1).Add(mInput.DayStartTime());
						}
						else
						{
							if (pickupStart.TimeOfDay < mInput.DayStartTime())
							{
								pickupStart = pickupStart.Date.Add(mInput.DayStartTime());
							}
						}
						pickupArrival = mInput.DateTimeWorker.GetNewDateWithOvernight(pickupStart, cur.DrivingTimeWithPauses, mInput.DrawOvernights);
						RestDrivingTime = cur.DrivingTimeModulo;
						drivingTimeNonstop = mInput.MaxNonStopDrivingTime;
					}

					if (mInput.NightIsPause && pickupStart.Date != pickupArrival.Date)
					{
						RestDrivingTime = Math.Min((int)(pickupArrival.TimeOfDay - mInput.DayStartTime()).TotalSeconds, cur.DrivingTimeModulo + mInput.MaxNonStopDrivingTime - drivingTimeNonstop);
					}

					// A zero DrivingTime marks a stop at the same place as the previous one, as
					// with the parts made by SplitSplittableShipment, so no further handling time
					// is added.
					DateTime pickupEnd = cur.DrivingTime == 0 ? pickupArrival : mInput.DateTimeWorker.GetNewHandlingEndDate(pickupArrival, mInput.DrawOvernights);

					cur.SetNewDates(pickupStart, pickupArrival, pickupEnd);
				}
				// For the last stop the return leg is scheduled, and the tour end, not this stop's
				// handling end, is what must stay on the start day.
				DateTime endOfLoading = cur.DeliveryEndDate;
				if (i == mAssignments.Count - 1)
				{
					UpdateTourArrivalAndEndDate(RestDrivingTime);
					endOfLoading = TourEndDate;
				}

				// If the tour spills past its start day and a retry is allowed, the state is reset
				// and the loop restarts at the first stop, based on DayStartTime of the next day;
				// i = -1 becomes 0 after the loop increment. checkForNextDay is cleared here, so
				// this happens at most once.
				if (checkForNextDay && !mInput.DateTimeWorker.SameDay(TourStartDate, endOfLoading))
				{
					RestDrivingTime = drivingTimeAfterPause;
					startDate = mInput.DateTimeWorker.GetNewDateWithOvernight(TourStartDate.Date.AddDays(1) + mInput.DayStartTime(), mAssignments[0].DrivingTimeWithPauses, mInput.DrawOvernights);
					if (HasDeliveries())
					{
						startDate = mInput.DateTimeWorker.GetNewHandlingEndDate(startDate, mInput.DrawOvernights, true);
					}
					i = -1;
					prev = null;
					timeValidity = true;
					checkForNextDay = false;
				}
				else
				{
					prev = cur;
					// Once timeValidity is false it stays false; otherwise each stop's arrival
					// must lie within its window, with both bounds included.
					if (timeValidity)
					{
						//DeliveryArrival = Erster Versuch der Zustellung.
						timeValidity = cur.DeliveryArrivalDate >= earliestOptimalStart && cur.DeliveryArrivalDate <= latestOptimalEnd;
					}
				}
			}

			// Final checks: the tour may not start before the requested earliest start, and
			// without overnight permission it must start and end on the same day.
			if (timeValidity && TourStartDate < earliestStart.Value)
			{
				timeValidity = false;
			}

			if (timeValidity && !IsOvernightAllowed && !mInput.DateTimeWorker.SameDay(TourStartDate, TourEndDate))
			{
				timeValidity = false;
			}

			TimeValidity = timeValidity;
			if (timeValidity)
			{
				drivingTimeAfterPause = RestDrivingTime;
			}
			return timeValidity;
		}

		/// <summary>
		/// Removes the first assignment for which Equals returns true, through the index overload;
		/// returns false when nothing matches.
		/// </summary>
		internal bool RemoveAssignment(AssignedShipment s, bool update = false)
		{
			for (int i = 0; i < mAssignments.Count; i++)
			{
				if (mAssignments[i].Equals(s))
				{
					return RemoveAssignment(i, update);
				}
			}
			return false;
		}

		/// <summary>
		/// Removes the assignment at pos, with -1 meaning the last one; an out-of-range pos returns
		/// false without changes. The helpers run after the removal with add = -1, so mAssignments
		/// already holds the removed stop's former neighbours, and the insertion delta is
		/// subtracted. Example: neighbours A and B with A-X 20, X-B 25 and A-B 30 lower
		/// TotalDrivingTime by 15.
		/// </summary>
		internal bool RemoveAssignment(int pos, bool update = false)
		{
			if (pos == -1)
			{
				pos = mAssignments.Count - 1;
			}
			if (pos < 0 || pos >= mAssignments.Count)
			{
				return false;
			}
			ChangeAssignments();
			AssignedShipment assignment = mAssignments[pos];
			mAssignments.Remove(assignment);
			// With no stops left the tour drives nowhere, so every total is zeroed, including the
			// return leg.
			if (mAssignments.Count == 0)
			{
				TotalDrivingTime = LastDrivingTimeWithPauses = LastDrivingTimeModulo = LastDrivingTime = 0;

			}
			else
			{
				int drivingTimeWithPauses, drivingTimeModulo;
				if (pos == 0)
				{
					AddDrivingTimeFirst(assignment.Shipment, -1, out drivingTimeWithPauses, out drivingTimeModulo);
					// The stop that is now first used to have its incoming leg from the removed
					// stop. At the same location the removed stop's depot leg is reused; otherwise
					// the leg from the depot is recomputed.
					if (assignment.Shipment.Location == mAssignments[pos].Shipment.Location)
					{
						//Same shipment.Location as removed element --> Use same amount of DrivingTime
						mAssignments[pos].DrivingTime = assignment.DrivingTime;
						mAssignments[pos].DrivingTimeWithPauses = assignment.DrivingTimeWithPauses;
						mAssignments[pos].DrivingTimeModulo = assignment.DrivingTimeModulo;
					}
					else
					{
						AssignedShipment firstAssignment = mAssignments[0];
						firstAssignment.DrivingTime = Transporter.GetDuration(mInput.Depot, firstAssignment.Shipment.Location);
						firstAssignment.DrivingTimeWithPauses = Transporter.GetDurationWithPauses(mInput.Depot, firstAssignment.Shipment.Location);
						firstAssignment.DrivingTimeModulo = Transporter.GetDurationModulo(mInput.Depot, firstAssignment.Shipment.Location);
					}
				}
				else if (pos == mAssignments.Count || pos == -1)
				{
					// pos equal to the new Count means the last stop was removed, so the return
					// leg moves onto the new last stop.
					AddDrivingTimeLast(assignment.Shipment, -1, out drivingTimeWithPauses, out drivingTimeModulo);
				}
				else
				{
					AddDrivingTimeBetween(pos, assignment.Shipment, -1, out drivingTimeWithPauses, out drivingTimeModulo);
					if (assignment.Shipment.Location == mAssignments[pos].Shipment.Location)
					{
						//Same shipment.Location as removed element --> Use same amount of DrivingTime
						mAssignments[pos].DrivingTime = assignment.DrivingTime;
						mAssignments[pos].DrivingTimeWithPauses = assignment.DrivingTimeWithPauses;
						mAssignments[pos].DrivingTimeModulo = assignment.DrivingTimeModulo;
					}
					else
					{
						// Otherwise the incoming leg is recomputed from the new predecessor at pos
						// - 1.
						AssignedShipment lastAssignment = mAssignments[pos];
						lastAssignment.DrivingTime = Transporter.GetDuration(mAssignments[pos - 1].Shipment.Location, lastAssignment.Shipment.Location);
						lastAssignment.DrivingTimeWithPauses = Transporter.GetDurationWithPauses(mAssignments[pos - 1].Shipment.Location, lastAssignment.Shipment.Location);
						lastAssignment.DrivingTimeModulo = Transporter.GetDurationModulo(mAssignments[pos - 1].Shipment.Location, lastAssignment.Shipment.Location);
					}
				}
			}
			// This mirrors the load rule of AddAssignment with the removed amount.
			if (assignment.Shipment.Type == ShipmentType.Delivery)
			{
				InitialLoad -= assignment.Amount;
			}
			else
			{
				EndLoad -= assignment.Amount;
			}

			// The bounds and the overnight flag are rebuilt only when the removed shipment was the
			// one that set them.
			UpdateIsDirty();
			RenewOvernight(assignment.Shipment, false);
			RecalcFromToBounds(assignment.Shipment, false);
			if (update)
			{
				return Update();
			}
			return true;
		}

		/// <summary>
		/// Resets loads, totals and dates and empties the list, but keeps LatestFrom, EarliestTo
		/// and IsOvernightAllowed as they are. The optimizers re-add the same shipments right
		/// afterwards, which leaves those values matching the list again.
		/// </summary>
		internal void RemoveAllAssignments()
		{
			InitialLoad = 0;
			EndLoad = 0;

			TotalDrivingTime = LastDrivingTimeWithPauses = LastDrivingTimeModulo = LastDrivingTime = 0;

			TourStartDate = DateTime.MinValue;
			RetourStart = DateTime.MinValue;
			TourArrivalDate = DateTime.MinValue;
			TourEndDate = DateTime.MinValue;

			ClearAssignments();
			UpdateIsDirty();
		}

		/// <summary>
		/// Switching to a different transporter object clears all dates. When AvgSpeed is equal,
		/// the stored legs and totals are kept and no schedule is computed. Otherwise every leg,
		/// the return leg and TotalDrivingTime are recomputed with the new transporter, and Update
		/// runs from an unset start.
		/// </summary>
		internal void NewTransporter(Transporter t)
		{
			if (Transporter != t)
			{
				ClearTimes();
				if (Transporter.AvgSpeed == t.AvgSpeed)
				{
					Transporter = t;
					return;
				}
				Transporter = t;
				ChangeAssignments();
				for (int i = 0; i < mAssignments.Count; i++)
				{
					AssignedShipment assignment = mAssignments[i];
					if (i == 0)
					{
						assignment.DrivingTime = t.GetDuration(mInput.Depot, assignment.Shipment.Location);
						assignment.DrivingTimeModulo = t.GetDurationModulo(mInput.Depot, assignment.Shipment.Location);
						assignment.DrivingTimeWithPauses = t.GetDurationWithPauses(mInput.Depot, assignment.Shipment.Location);
						TotalDrivingTime = assignment.DrivingTime;
					}
					else
					{
						assignment.DrivingTime = t.GetDuration(mAssignments[i - 1].Shipment.Location, assignment.Shipment.Location);
						assignment.DrivingTimeModulo = t.GetDurationModulo(mAssignments[i - 1].Shipment.Location, assignment.Shipment.Location);
						assignment.DrivingTimeWithPauses = t.GetDurationWithPauses(mAssignments[i - 1].Shipment.Location, assignment.Shipment.Location);
						TotalDrivingTime += assignment.DrivingTime;
					}

					if (i == mAssignments.Count - 1)
					{
						LastDrivingTime = t.GetDuration(assignment.Shipment.Location, mInput.Depot);
						LastDrivingTimeWithPauses = t.GetDurationWithPauses(assignment.Shipment.Location, mInput.Depot);
						LastDrivingTimeModulo = t.GetDurationModulo(assignment.Shipment.Location, mInput.Depot);
						TotalDrivingTime += LastDrivingTime;
					}
				}
				Update();
			}
		}

		/// <summary>
		/// Schedules the return from the last stop to the depot with the same pause rules Update
		/// uses for stops, based on the LastDrivingTime values; drivingTimeAfterPause is the
		/// driving counted so far. TourEndDate also includes the handling at the depot when the
		/// tour has pickups.
		/// </summary>
		private void UpdateTourArrivalAndEndDate(int drivingTimeAfterPause)
		{
			AssignedShipment last = mAssignments.Last();
			RetourStart = last.DeliveryEndDate;
			TourArrivalDate = mInput.DateTimeWorker.GetNewDateWithOvernight(RetourStart, LastDrivingTimeWithPauses, mInput.DrawOvernights);
			RestDrivingTime = drivingTimeAfterPause;

			// There is no waiting before the return leg, so only an arrival at DayStartTime or a
			// long stay at the last stop counts as a pause here.
			if (RestDrivingTime != 0)
			{
				if ((mInput.NightIsPause
					&& last.DeliveryArrivalDate.TimeOfDay == mInput.DayStartTime())
					|| ((last.DeliveryEndDate - last.DeliveryArrivalDate).TotalSeconds - mInput.HandlingTime > mInput.MinPauseDuration))
				{
					RestDrivingTime = 0;
				}
			}

			int drivingTimeNonstop = mInput.MaxNonStopDrivingTime;
			if (mInput.NightIsPause)
			{
				int restTimeSinceDayEnd = (int)(mInput.DayEndTime() - last.DeliveryEndDate.TimeOfDay).TotalSeconds;
				if (restTimeSinceDayEnd <= LastDrivingTimeModulo)
				{
					RestDrivingTime += restTimeSinceDayEnd;
					drivingTimeNonstop += restTimeSinceDayEnd;
				}
				else
				{
					RestDrivingTime += LastDrivingTimeModulo;
					drivingTimeNonstop = LastDrivingTimeModulo;
				}
			}
			else
			{
				RestDrivingTime += LastDrivingTimeModulo;
			}

			//Pause because driving time exceeds maximum
			if (RestDrivingTime > mInput.MaxNonStopDrivingTime)
			{
				RetourStart = last.DeliveryEndDate.AddSeconds(mInput.MinPauseDuration);
				if (RetourStart.TimeOfDay > mInput.DayEndTime())
				{
					RetourStart = RetourStart.Date.AddDays(1).Add(mInput.DayStartTime());
				}
				else if (RetourStart.TimeOfDay < mInput.DayStartTime())
				{
					RetourStart = RetourStart.Date.Add(mInput.DayStartTime());
				}
				TourArrivalDate = mInput.DateTimeWorker.GetNewDateWithOvernight(RetourStart, LastDrivingTimeWithPauses, mInput.DrawOvernights);
				RestDrivingTime = LastDrivingTimeModulo;
				drivingTimeNonstop = mInput.MaxNonStopDrivingTime;
			}

			// Here the cap applies whenever NightIsPause is set, not only when the return crosses
			// midnight.
			if (mInput.NightIsPause)
			{
				RestDrivingTime = Math.Min((int)(TourArrivalDate.TimeOfDay - mInput.DayStartTime()).TotalSeconds, LastDrivingTimeModulo + mInput.MaxNonStopDrivingTime - drivingTimeNonstop);
			}

			TourEndDate = TourArrivalDate;
			if (HasPickups())
			{
				TourEndDate = mInput.DateTimeWorker.GetNewHandlingEndDate(TourArrivalDate, mInput.DrawOvernights, true);
			}
		}

		/// <summary>
		/// TourStartDate is the first stop's departure, adjusted through GetNewHandlingStartDate
		/// when deliveries must be loaded at the depot.
		/// </summary>
		private void UpdateTourStartDate()
		{
			TourStartDate = mAssignments.First().DeliveryStartDate;
			if (HasDeliveries())
			{
				TourStartDate = mInput.DateTimeWorker.GetNewHandlingStartDate(TourStartDate, mInput.DrawOvernights, true);
			}
		}

		/// <summary>
		/// Callers are responsible to update all assignments. Will not check any preconditions.
		/// </summary>
		/// <param name="newPos"></param>
		/// <param name="shipment"></param>
		private int AddDrivingTimeBetween(int newPos, Shipment shipment, int add, out int drivingTimeWithPauses, out int drivingTimeModulo)
		{
			// With add = 1, the leg between the neighbours at newPos - 1 and newPos is replaced by
			// two legs through the new stop; with add = -1 the same delta is taken away. The out
			// values and the return value describe the leg from the predecessor to the new stop.
			// newPos must satisfy 1 <= newPos < Count.
			TotalDrivingTime += add * (-Transporter.GetDuration(mAssignments[newPos - 1].Shipment.Location, mAssignments[newPos].Shipment.Location) + Transporter.GetDuration(mAssignments[newPos - 1].Shipment.Location, shipment.Location) + Transporter.GetDuration(shipment.Location, mAssignments[newPos].Shipment.Location));
			drivingTimeWithPauses = Transporter.GetDurationWithPauses(mAssignments[newPos - 1].Shipment.Location, shipment.Location);
			drivingTimeModulo = Transporter.GetDurationModulo(mAssignments[newPos - 1].Shipment.Location, shipment.Location);
			return Transporter.GetDuration(mAssignments[newPos - 1].Shipment.Location, shipment.Location);
		}

		/// <summary>
		/// Callers are responsible to update all assignments. Will not check any preconditions.
		/// </summary>
		/// <param name="shipment"></param>
		private int AddDrivingTimeFirst(Shipment shipment, int add, out int drivingTimeWithPauses, out int drivingTimeModulo)
		{
			// Works like AddDrivingTimeBetween with the depot as predecessor and the current first
			// stop as successor, so the list must not be empty.
			TotalDrivingTime += add * (-Transporter.GetDuration(mInput.Depot, mAssignments.First().Shipment.Location) + Transporter.GetDuration(mInput.Depot, shipment.Location) + Transporter.GetDuration(shipment.Location, mAssignments.First().Shipment.Location));
			drivingTimeWithPauses = Transporter.GetDurationWithPauses(mInput.Depot, shipment.Location);
			drivingTimeModulo = Transporter.GetDurationModulo(mInput.Depot, shipment.Location);
			return Transporter.GetDuration(mInput.Depot, shipment.Location);
		}

		/// <summary>
		/// Callers are responsible to update the shipment. Will not check any preconditions.
		/// </summary>
		/// <param name="shipment"></param>
		private int AddDrivingTimeLast(Shipment shipment, int add, out int drivingTimeWithPauses, out int drivingTimeModulo)
		{
			// Besides the total, the return-leg values move from the old last stop to the new one.
			// With add = -1 after a removal, the list's last entry is the new last stop, and the
			// removed stop's legs are subtracted.
			TotalDrivingTime += add * (-Transporter.GetDuration(mAssignments[mAssignments.Count - 1].Shipment.Location, mInput.Depot) + Transporter.GetDuration(mAssignments[mAssignments.Count - 1].Shipment.Location, shipment.Location) + Transporter.GetDuration(shipment.Location, mInput.Depot));
			LastDrivingTime += add * (-Transporter.GetDuration(mAssignments[mAssignments.Count - 1].Shipment.Location, mInput.Depot) + Transporter.GetDuration(shipment.Location, mInput.Depot));
			LastDrivingTimeWithPauses += add * (-Transporter.GetDurationWithPauses(mAssignments[mAssignments.Count - 1].Shipment.Location, mInput.Depot) + Transporter.GetDurationWithPauses(shipment.Location, mInput.Depot));
			LastDrivingTimeModulo += add * (-Transporter.GetDurationModulo(mAssignments[mAssignments.Count - 1].Shipment.Location, mInput.Depot) + Transporter.GetDurationModulo(shipment.Location, mInput.Depot));
			drivingTimeWithPauses = Transporter.GetDurationWithPauses(mAssignments[mAssignments.Count - 1].Shipment.Location, shipment.Location);
			drivingTimeModulo = Transporter.GetDurationModulo(mAssignments[mAssignments.Count - 1].Shipment.Location, shipment.Location);
			return Transporter.GetDuration(mAssignments[mAssignments.Count - 1].Shipment.Location, shipment.Location);
		}

		/// <summary>
		/// Callers are responsible to update the shipment. Will not check any preconditions.
		/// </summary>
		/// <param name="shipment"></param>
		private int SetDrivingTimeSingleItem(Shipment shipment, out int drivingTimeWithPauses, out int drivingTimeModulo)
		{
			// Sets the totals rather than adjusting them, because a single stop has only the
			// outbound leg and the return leg.
			LastDrivingTime = Transporter.GetDuration(shipment.Location, mInput.Depot);
			LastDrivingTimeWithPauses = Transporter.GetDurationWithPauses(shipment.Location, mInput.Depot);
			LastDrivingTimeModulo = Transporter.GetDurationModulo(shipment.Location, mInput.Depot);
			TotalDrivingTime = Transporter.GetDuration(mInput.Depot, shipment.Location) + LastDrivingTime;
			drivingTimeWithPauses = Transporter.GetDurationWithPauses(mInput.Depot, shipment.Location);
			drivingTimeModulo = Transporter.GetDurationModulo(mInput.Depot, shipment.Location);
			return Transporter.GetDuration(mInput.Depot, shipment.Location);
		}


		/// <summary>
		/// LatestFrom is the latest window start and EarliestTo the earliest window end over all
		/// assignments, so every window is open between them. Example: windows 08:00-12:00 and
		/// 10:00-14:00 give LatestFrom 10:00 and EarliestTo 12:00. Adding only tightens the bounds;
		/// removing rescans only when the removed shipment set one of them.
		/// </summary>
		private void RecalcFromToBounds(Shipment s, bool add = true)
		{
			DateTime from = s.From, to = s.To;

			if (add)
			{
				if (from > LatestFrom)
				{
					LatestFrom = from;
				}

				if (to < EarliestTo)
				{
					EarliestTo = to;
				}
			}
			else
			{
				if (from == LatestFrom || to == EarliestTo)
				{
					LatestFrom = DateTime.MinValue;
					EarliestTo = DateTime.MaxValue;

					for (int i = 0; i < mAssignments.Count; i++)
					{
						AssignedShipment ass = mAssignments[i];
						DateTime lf = ass.Shipment.From;
						if (lf > LatestFrom)
						{
							LatestFrom = lf;
						}

						DateTime et = ass.Shipment.To;
						if (et < EarliestTo)
						{
							EarliestTo = et;
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds both bounds starting from MinValue and MaxValue, so an empty tour keeps those
		/// extremes.
		/// </summary>
		private void RecalcFromToBounds()
		{
			LatestFrom = DateTime.MinValue;
			EarliestTo = DateTime.MaxValue;

			for (int i = 0; i < mAssignments.Count; i++)
			{
				AssignedShipment ass = mAssignments[i];
				DateTime lf = ass.Shipment.From;
				if (lf > LatestFrom)
				{
					LatestFrom = lf;
				}

				DateTime et = ass.Shipment.To;
				if (et < EarliestTo)
				{
					EarliestTo = et;
				}
			}
		}

		/// <summary>
		/// Rebuilds both loads from scratch with the same delivery rule as AddAssignment.
		/// </summary>
		private void RecalcLoads()
		{
			InitialLoad = 0;
			EndLoad = 0;

			for (int i = 0; i < mAssignments.Count; i++)
			{
				AssignedShipment cur = mAssignments[i];
				if (cur.Shipment.Type == ShipmentType.Delivery)
				{
					InitialLoad += cur.Amount;
				}
				else
				{
					EndLoad += cur.Amount;
				}
			}
		}


		/// <summary>
		/// Optimizes the route with given capacity. Timecheck will be ignored. Only tours with 2 to 9 shipments are optimized.
		/// </summary>
		/// <returns>True,	if optimization was successful;	false otherwise</returns>
		internal bool OptimizeTourWithoutTimeCheck()
		{
			// A single stop has only one order, and the search tries up to n! orders, 362880 for
			// nine stops.
			if (mAssignments.Count <= 1 || mAssignments.Count > 9)
			{
				return false;
			}
			// The current total is the bound and only strictly shorter orders are recorded, so a
			// null minList means no better order within capacity was found, and the tour is left
			// untouched.
			int minDriving = TotalDrivingTime;
			List<AssignedShipment> minList = null;
			GetAllCombinations(mAssignments, ref minDriving, ref minList);

			if (minList == null)
			{
				return false;
			}

			//Alle Aufträge entfernen und wieder in optimierter Reihenfolge hinzufügen
			RemoveAllAssignments();
			// Rebuilding by appends recomputes every leg and the totals; no Update runs, so the
			// dates stay at MinValue until the caller schedules the tour.
			foreach (AssignedShipment s in minList)
			{
				AddAssignment(s.Shipment, s.Amount, -1);
			}

			return true;
		}

		/// <summary>
		/// Optimizes the route with given capacity and driving and work time. Only tours with 2 to 9 shipments are optimized.
		/// </summary>
		/// <param name="startDate"></param>
		/// <param name="drivingTimeAfterPause"></param>
		/// <returns>True,	if optimization was successful;	false otherwise</returns>
		internal bool OptimizeTour(DateTime startDate, int drivingTimeAfterPause)
		{
			if (mAssignments.Count <= 1 || mAssignments.Count > 9)
			{
				return false;
			}

			// Without overnight permission, a tour that FitsInSingleDay rejects is not optimized.
			if (!IsOvernightAllowed && !FitsInSingleDay())
			{
				return false;
			}

			int minDriving = TotalDrivingTime;
			List<AssignedShipment> minList = null;
			// Unlike the untimed search, each order must also pass the schedule checks in
			// CheckPartialTour.
			GetAllCombinations(mAssignments, startDate, drivingTimeAfterPause, ref minDriving, ref minList);

			if (minList == null)
			{
				return false;
			}

			//Alle Aufträge entfernen und wieder in optimierter Reihenfolge hinzufügen
			RemoveAllAssignments();
			foreach (AssignedShipment s in minList)
			{
				AddAssignment(s.Shipment, s.Amount, -1);
			}

			return true;
		}

		private void GetAllCombinations(List<AssignedShipment> locationsOfTour, ref int minDrivingTime, ref List<AssignedShipment> orderedStops)
		{
			GetAllCombinationsRecursive(
				locationsOfTour,
				new bool[locationsOfTour.Count], new AssignedShipment[locationsOfTour.Count], 0, 0,
				ref minDrivingTime, ref orderedStops, InitialLoad);
		}

		/// <summary>
		/// Prepares the start for the timed search the same way Update does: without overnight
		/// permission the start moves to DayStartTime on LatestFrom's day, or the search is skipped
		/// when the windows share no day. curDate is the time after depot handling when there are
		/// deliveries; if that handling beyond DepotTime lasts at least MinPauseDuration, earlier
		/// driving no longer counts.
		/// </summary>
		private void GetAllCombinations(List<AssignedShipment> locationsOfTour, DateTime startDate, int drivingTimeAfterPause, ref int minDrivingTime, ref List<AssignedShipment> orderedStops)
		{
			bool tryNextDay = false;
			if (!IsOvernightAllowed)
			{
				if (EarliestTo.Date < LatestFrom.Date)
				{
					return;
				}

				DateTime possibleAlternativeStart = LatestFrom.Date + mInput.DayStartTime();
				startDate = startDate > possibleAlternativeStart ? startDate : possibleAlternativeStart;
				tryNextDay = true;
			}
			DateTime curDate = startDate;
			if (HasDeliveries())
			{
				curDate = mInput.DateTimeWorker.GetNewHandlingEndDate(curDate, mInput.DrawOvernights, true);
				if (startDate != DateTime.MinValue)
				{
					if ((curDate.AddSeconds(-mInput.DepotTime) - startDate).TotalSeconds >= mInput.MinPauseDuration)
					{
						drivingTimeAfterPause = 0;
					}
				}
			}

			GetAllCombinationsRecursive(
				locationsOfTour,
				new bool[locationsOfTour.Count], new AssignedShipment[locationsOfTour.Count], 0, 0,
				ref minDrivingTime, ref orderedStops,
				startDate, curDate, drivingTimeAfterPause, tryNextDay, InitialLoad);
		}

		/// <summary>
		/// Depth-first search over all orders. contains marks the stops already used, curList holds
		/// the order built at positions 0 to pos - 1, and a candidate for pos is kept only if
		/// CheckPartialTour accepts it. A complete order is stored only when strictly shorter, and
		/// curList is copied because backtracking overwrites it. minDrivingTime shrinks as better
		/// orders are found, which cuts later branches sooner.
		/// </summary>
		private void GetAllCombinationsRecursive(List<AssignedShipment> locationsOfTour, bool[] contains, AssignedShipment[] curList,
			int pos, int curDrivingTime, ref int minDrivingTime, ref List<AssignedShipment> orderedStops, int curLoad)
		{
			if (pos == locationsOfTour.Count)
			{
				if (curDrivingTime < minDrivingTime)
				{
					minDrivingTime = curDrivingTime;
					if (orderedStops == null)
					{
						orderedStops = new List<AssignedShipment>(curList);
					}
					else
					{
						orderedStops.Clear();
						orderedStops.AddRange(curList);
					}
				}
			}
			else
			{
				for (int i = 0; i < locationsOfTour.Count; i++)
				{
					if (!contains[i])
					{
						AssignedShipment cur = locationsOfTour[i];
						curList[pos] = cur;
						int nextLoad = curLoad;
						int nextDrivingTime = curDrivingTime;
						if (CheckPartialTour(pos, curList, ref nextLoad, ref nextDrivingTime, minDrivingTime))
						{
							contains[i] = true;
							GetAllCombinationsRecursive(locationsOfTour, contains, curList, pos + 1, nextDrivingTime, ref minDrivingTime, ref orderedStops, nextLoad);
							contains[i] = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the same search with the schedule state carried along. Each candidate works on its
		/// own copies of the dates, pause counter and retry flag, so sibling branches start from
		/// the parent's state.
		/// </summary>
		private void GetAllCombinationsRecursive(List<AssignedShipment> locationsOfTour, bool[] contains, AssignedShipment[] curList,
			int pos, int curDrivingTime, ref int minDrivingTime, ref List<AssignedShipment> orderedStops, DateTime startDate, DateTime curDate, int drivingTimeAfterPause, bool tryNextDay, int curLoad)
		{
			if (pos == locationsOfTour.Count)
			{
				if (curDrivingTime < minDrivingTime)
				{
					minDrivingTime = curDrivingTime;
					if (orderedStops == null)
					{
						orderedStops = new List<AssignedShipment>(curList);
					}
					else
					{
						orderedStops.Clear();
						orderedStops.AddRange(curList);
					}
				}
			}
			else
			{
				for (int i = 0; i < locationsOfTour.Count; i++)
				{
					if (!contains[i])
					{
						AssignedShipment cur = locationsOfTour[i];
						curList[pos] = cur;
						DateTime nextStartDate = startDate;
						DateTime nextCurDate = curDate;
						int nextDrivingTimeAfterPause = drivingTimeAfterPause;
						bool nextTryNextDay = tryNextDay;
						int nextLoad = curLoad;
						int nextDrivingTime = curDrivingTime;
						if (CheckPartialTour(pos, curList, ref nextStartDate, ref nextCurDate, ref nextDrivingTimeAfterPause, ref nextTryNextDay, ref nextLoad, ref nextDrivingTime, minDrivingTime))
						{
							contains[i] = true;
							GetAllCombinationsRecursive(locationsOfTour, contains, curList, pos + 1, nextDrivingTime, ref minDrivingTime, ref orderedStops, nextStartDate, nextCurDate, nextDrivingTimeAfterPause, nextTryNextDay, nextLoad);
							contains[i] = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Extends the partial order by the stop at pos. It adds the stop's load change, starting
		/// from InitialLoad, and rejects loads above Capacity. It then adds the leg from the depot
		/// or the previous stop and, at the last position, the leg home, rejecting as soon as the
		/// sum reaches the best total. A value of -1 for curLoad or curDrivingTime turns that check
		/// off.
		/// </summary>
		private bool CheckPartialTour(int pos, AssignedShipment[] assignments, ref int curLoad, ref int curDrivingTime, int minDrivingTime)
		{
			AssignedShipment cur = assignments[pos];
			if (curLoad != -1)
			{
				curLoad += cur.GetLoadDelta();
				if (curLoad > Transporter.Capacity)
				{
					return false;
				}
			}

			Location source = pos == 0 ? mInput.Depot : assignments[pos - 1].Shipment.Location;
			int drivingTime = Transporter.GetDuration(source, cur.Shipment.Location);
			if (curDrivingTime != -1)
			{
				curDrivingTime += drivingTime;
				if (curDrivingTime >= minDrivingTime)
				{
					return false;
				}
			}
			// pos is compared with the tour's own count, which equals the candidate array's length
			// because both searches permute mAssignments.
			if (pos == mAssignments.Count - 1)
			{
				drivingTime = Transporter.GetDuration(cur.Shipment.Location, mInput.Depot);
				if (curDrivingTime != -1)
				{
					curDrivingTime += drivingTime;

					if (curDrivingTime >= minDrivingTime)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Adds a time check to the rules above. GetNextEndDate advances curDate through this stop
		/// and may reject it, and the last stop adds the drive home plus the depot handling when
		/// there are pickups.
		/// </summary>
		private bool CheckPartialTour(int pos, AssignedShipment[] assignments, ref DateTime startDate, ref DateTime curDate, ref int drivingTimeAfterPause, ref bool tryNextDay, ref int curLoad, ref int curDrivingTime, int minDrivingTime)
		{
			AssignedShipment cur = assignments[pos];
			if (curLoad != -1)
			{
				curLoad += cur.GetLoadDelta();
				if (curLoad > Transporter.Capacity)
				{
					return false;
				}
			}

			Location source = pos == 0 ? mInput.Depot : assignments[pos - 1].Shipment.Location;
			int drivingTime = Transporter.GetDuration(source, cur.Shipment.Location);
			if (curDrivingTime != -1)
			{
				curDrivingTime += drivingTime;
				if (curDrivingTime >= minDrivingTime)
				{
					return false;
				}
			}

			if (!GetNextEndDate(ref curDate, cur, drivingTime, ref drivingTimeAfterPause))
			{
				return false;
			}

			if (pos == mAssignments.Count - 1)
			{
				drivingTime = Transporter.GetDuration(cur.Shipment.Location, mInput.Depot);
				if (curDrivingTime != -1)
				{
					curDrivingTime += drivingTime;

					if (curDrivingTime >= minDrivingTime)
					{
						return false;
					}
				}
				curDate = mInput.DateTimeWorker.GetNewDateWithOvernight(curDate, Transporter.GetDuration(cur.Shipment.Location, mInput.Depot), mInput.DrawOvernights);
				if (HasPickups())
				{
					curDate = mInput.DateTimeWorker.GetNewHandlingEndDate(curDate, mInput.DrawOvernights, true);
				}
			}

			// Without overnight permission, a route that leaves startDate's day gets one retry.
			// The start moves to DayStartTime of the next day, carried driving is cleared, and
			// positions 0 to pos are replayed through this method with the load and driving checks
			// turned off by -1. The replay runs with tryNextDay already false, so spilling over
			// again rejects the branch.
			if (!IsOvernightAllowed && !mInput.DateTimeWorker.SameDay(startDate, curDate))
			{
				if (tryNextDay)
				{
					tryNextDay = false;
					startDate = startDate.Date.AddDays(1) + mInput.DayStartTime();
					curDate = startDate;
					drivingTimeAfterPause = 0;
					if (HasDeliveries())
					{
						curDate = mInput.DateTimeWorker.GetNewHandlingEndDate(curDate, mInput.DrawOvernights, true);
					}
					// One variable serves as both counters; it is -1, and the guarded code never
					// changes it.
					int dummyInt = -1;
					for (int i = 0; i <= pos; i++)
					{
						if (!CheckPartialTour(i, assignments, ref startDate, ref curDate, ref drivingTimeAfterPause, ref tryNextDay, ref dummyInt, ref dummyInt, minDrivingTime))
						{
							return false;
						}
					}
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Sets IsDirty; every edit path here calls it with the default true.
		/// </summary>
		internal void UpdateIsDirty(bool changes = true)
        {
            IsDirty = changes;
        }

        /// <summary>
        /// Merges runs of consecutive assignments that hold the same Shipment object into the first
        /// assignment of each run; for example, parts of 5 and 3 become one part of 8. The list
        /// must hold at least one assignment, and no dates are recomputed.
        /// </summary>
        internal void MergeSplittedNearbyShipments()
		{
			ChangeAssignments();
			AssignedShipment last = mAssignments[0];
			List<AssignedShipment> toDelete = new List<AssignedShipment>();
			for (int i = 1; i < mAssignments.Count; i++)
			{
				AssignedShipment cur = mAssignments[i];
				if (last.Shipment == cur.Shipment)
				{
					last.Amount += cur.Amount;
					// the merged amount stays in the tour's load when the part is removed
					cur.Amount = 0;
					toDelete.Add(cur);
				}
				else
				{
					last = cur;
				}
			}
			for (int i = 0; i < toDelete.Count; i++)
			{
				RemoveAssignment(toDelete[i]);
			}
		}

		#region Split and merge tours
		/// <summary>
		/// Moves the assignments from pos to the end into a new tour with the same input and
		/// transporter and returns it. pos must satisfy 1 &lt;= pos &lt; Count, because the
		/// remaining last stop at pos - 1 takes the new return leg. The new tour inherits the old
		/// return leg, its first stop's incoming leg is recomputed from the depot, and each tour's
		/// TotalDrivingTime is adjusted leg by leg. Loads, bounds and overnight flags are rebuilt
		/// for both tours, but dates are not.
		/// </summary>
		internal Tour SplitTour(int pos)
		{
			Tour splittedPart = new Tour(mInput, Transporter);

			// When the stop at pos shares its location with the one before, it takes the arrival
			// date of the nearest earlier stop whose arrival differs from its own.
			if (pos > 0 && mAssignments[pos].Shipment.Location == mAssignments[pos - 1].Shipment.Location)
			{
				for (int i = pos - 1; i >= 0; i--)
				{
					if (mAssignments[i].DeliveryArrivalDate != mAssignments[pos].DeliveryArrivalDate)
					{
						ChangeAssignments();
						mAssignments[pos].DeliveryArrivalDate = mAssignments[i].DeliveryArrivalDate;
						break;
					}
				}
			}
			splittedPart.LastDrivingTimeWithPauses = LastDrivingTimeWithPauses;
			splittedPart.LastDrivingTimeModulo = LastDrivingTimeModulo;
			splittedPart.LastDrivingTime = LastDrivingTime;
			TotalDrivingTime -= LastDrivingTime;
			while (mAssignments.Count > pos)
			{
				ChangeAssignments();

				AssignedShipment assignment = mAssignments[pos];
				splittedPart.mAssignments.Add(assignment);
				TotalDrivingTime -= assignment.DrivingTime;

				if (splittedPart.mAssignments.Count == 1)
				{
					//No new status because changes will be applied on old tour
					assignment.DrivingTime = Transporter.GetDuration(mInput.Depot, assignment.Shipment.Location);
					assignment.DrivingTimeWithPauses = Transporter.GetDurationWithPauses(mInput.Depot, assignment.Shipment.Location);
					assignment.DrivingTimeModulo = Transporter.GetDurationModulo(mInput.Depot, assignment.Shipment.Location);
				}
				splittedPart.TotalDrivingTime += assignment.DrivingTime;

				mAssignments.RemoveAt(pos);
			}

			//Recalc loads
			splittedPart.RecalcLoads();
			InitialLoad -= splittedPart.InitialLoad;
			EndLoad -= splittedPart.EndLoad;


			LastDrivingTimeWithPauses = Transporter.GetDurationWithPauses(mAssignments[pos - 1].Shipment.Location, mInput.Depot);
			LastDrivingTimeModulo = Transporter.GetDurationModulo(mAssignments[pos - 1].Shipment.Location, mInput.Depot);
			LastDrivingTime = Transporter.GetDuration(mAssignments[pos - 1].Shipment.Location, mInput.Depot);
			TotalDrivingTime += LastDrivingTime;
			splittedPart.TotalDrivingTime += splittedPart.LastDrivingTime;
			splittedPart.RecalcFromToBounds();
			RecalcFromToBounds();
			splittedPart.RenewOvernight();
			RenewOvernight();
			UpdateIsDirty();
			splittedPart.UpdateIsDirty();
			return splittedPart;
		}

		/// <summary>
		/// Appends the other tour's stops as new assignments with the same shipment and amount, so
		/// the other tour is not changed. Both tours must be non-empty and use the same transporter
		/// object, and no schedule is computed.
		/// </summary>
		internal bool JoinTour(Tour tour)
		{
			if (Transporter != tour.Transporter || tour.mAssignments.Count == 0 || mAssignments.Count == 0)
			{
				return false;
			}
			for (int i = 0; i < tour.mAssignments.Count; i++)
			{
				AssignedShipment assignment = tour.mAssignments[i];
				AddAssignment(assignment.Shipment, assignment.Amount, -1);
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Removes the higher index first so the lower index still points at its stop, then inserts
		/// both stops back crosswise, and the stops between them keep their places. Example:
		/// [A,B,C,D] with 1 and 3 becomes [A,C], then [A,D,C], then [A,D,C,B]. The reinserted stops
		/// are new assignments with cleared dates and recomputed legs.
		/// </summary>
		internal void SwapAssignments(int pos1, int pos2)
		{
			int p1 = Math.Min(pos1, pos2);
			int p2 = Math.Max(pos1, pos2);
			ChangeAssignments();

			AssignedShipment cur1 = mAssignments[p1];
			AssignedShipment cur2 = mAssignments[p2];

			RemoveAssignment(p2);
			RemoveAssignment(p1);

			AddAssignment(cur2.Shipment, cur2.Amount, p1);
			AddAssignment(cur1.Shipment, cur1.Amount, p2);
		}

		/// <summary>
		/// Reverses the stops from p1 to p2 by swapping the two ends and stepping inward. Indices
		/// wrap modulo Count, so a p2 below p1 reverses a segment that runs across the end of the
		/// list. Example with Count 5, p1 4 and p2 1: positions 4 and 1 swap, then both indices
		/// become 0, so the loop ends and position 0 stays in the middle.
		/// </summary>
		internal void FlipAssignments(int p1, int p2)
		{
			while (p1 != p2)
			{
				SwapAssignments(p1, p2);

				p2 = (p2 + mAssignments.Count - 1) % mAssignments.Count;

				if (p1 == p2)
				{
					break;
				}
				p1 = (p1 + 1) % mAssignments.Count;
			}
		}


		/// <summary>
		///  Adds the given amount to the target shipment and updates the load.
		/// </summary>
		public void AddAmountToSplittableShipment(int pos, int amount)
		{
			// Only the amount and the matching load total change; legs, dates and window bounds
			// are left as they are.
			ChangeAssignments();
			//Add shipment amount to small shipment part
			mAssignments[pos].Amount += amount;

			if (mAssignments[pos].Shipment.Type == ShipmentType.Delivery)
			{
				InitialLoad += amount;
			}
			else
			{
				EndLoad += amount;
			}

			IsDirty = true;
		}

		/// <summary>
		/// WARNING: Items must be ordered, because shipment boundaries would change
		/// Splits target shipment into a big part and given amount.
		/// </summary>
		/// <param name="pos">Position of target shipment</param>
		/// <param name="amount">Amount of target shipment for new (small) shipment entity</param>
		public bool SplitSplittableShipment(int pos, int amount)
		{
			// Requires a splittable shipment and 0 < amount < current amount, so both parts stay
			// positive; otherwise nothing changes and false is returned. Example: 10 split by 4
			// leaves 6 at pos and inserts 4 at pos + 1.
			ChangeAssignments();

			AssignedShipment target = mAssignments[pos];
			// The new part has zero leg times, so Update adds no extra drive or handling for it,
			// and loads and TotalDrivingTime stay the same because the total amount and the route
			// are unchanged.
			if (target.Shipment.IsSplittable && amount > 0 && amount < target.Amount)
			{
				target.Amount -= amount;
				//Add small shipment to tail of the big shipment with same id
				mAssignments.Insert(pos + 1, new AssignedShipment(target.Shipment, target.DeliveryEndDate, target.DeliveryEndDate, target.DeliveryEndDate, amount, 0, 0, 0));

				IsDirty = true;
				return true;
			}
			return false;
		}

	}
}
