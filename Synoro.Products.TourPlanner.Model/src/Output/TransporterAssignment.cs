using System.Collections.Generic;
using Synoro.Products.TourPlanner.Model.Input;
using System;

namespace Synoro.Products.TourPlanner.Model.Output {
  /// <summary>
  /// Contains the tours of a given transporter
  /// </summary>
  public class TransporterAssignment : ReadOnlyTransporterAssignment {
    /// <summary>
    /// All driving time related pauses during this tour (as suggestion)
    /// </summary>
    new public List<DateTime[]> Pauses {
      get {
        return base.Pauses;
      }
      set {
        base.Pauses = value;
      }
    }

    /// <summary>
    /// Transporter object of the given assignment
    /// </summary>
    new public Transporter Transporter {
      get {
        return base.Transporter;
      }
      set {
        base.Transporter = value;
      }
    }

    /// <summary>
    /// Tours object of the given assignment which are changeable once they are a part of this transporter assignment
    /// </summary>
    new public List<Tour> MutableTours {
      get {
        return mTours;
      }
      set {
        mTours = value;
      }
    }

    /// <summary>
    /// Creates a TransporterAssignment from an existing solution at the given index or just an empty transporter assignment if no solution is given.
    /// </summary>
    /// <param name="s">Solution</param>
    /// <param name="index">Index of tour assignment</param>
    public TransporterAssignment(Solution s, int index = -1) : base(s, index) {
    }

    /// <summary>
    /// A null solution gives an empty assignment.
    /// </summary>
    public TransporterAssignment() : this(null) {
    }

    /// <summary>
    /// Creates an assignment for the given transporter. It contains none regarding tours.
    /// </summary>
    /// <param name="t"></param>
    public TransporterAssignment(Transporter t, InputData input, Solution s = null, int index = -1) : base(t, input, s, index) {
    }

    public TransporterAssignment(ReadOnlyTransporterAssignment ta, Solution s) : base(ta, s) {
    }

    /// <summary>
    /// Inserts the given tour at the given position and calls update.
    /// </summary>
    /// <returns>Success</returns>
    public bool InsertTour(Tour t, int insertPos) {
      // -1 appends at the end.
      int i = (insertPos == -1) ? mTours.Count : insertPos; 
      t.NewTransporter(this.Transporter);
      this.mTours.Insert(i, t);
      return UpdateTours(i);
    }

    /// <summary>
    /// Removes the tour at the given position and calls update.
    /// </summary>
    /// <returns>Success</returns>
    public bool RemoveTour(int pos) {
      this.mTours.RemoveAt(pos);
      // An emptied list needs no update and counts as success.
      return (mTours.Count == 0 || UpdateTours(pos));
    }

    /// <summary>
    /// Removes the given tour and calls update.
    /// </summary>
    /// <returns>Success</returns>
    public bool RemoveTour(Tour t) {
      int pos = mTours.IndexOf(t);
      if (pos < 0) return false;
      return RemoveTour(pos);
    }

    /// <summary>
    /// Inserts the given shipment with their amount at the given position and calls update.
    /// </summary>
    /// <param name="s">Shipment of Transporter</param>
    /// <param name="amount">Amount of the shipment</param>
    /// <param name="posTour">Position of the targeted Tour</param>
    /// <param name="pos">Position of the targeted AssignedShipment</param>
    /// <returns>Success</returns>
    public bool InsertAssignment(Shipment s, int amount, int posTour, int pos) {
      // -1 addresses the last tour.
      if (posTour == -1) posTour = MutableTours.Count - 1;
      return MutableTours[posTour].AddAssignment(s, amount, pos) && UpdateTours(posTour);
    }

    /// <summary>
    /// Removes the targeted assignment and calls update.
    /// </summary>
    /// <param name="posTour">Position of the targeted Tour</param>
    /// <param name="pos">Position of the targeted AssignedShipment</param>
    /// <returns>Success</returns>
    public bool RemoveAssignment(int posTour, int pos) {
      if (posTour == -1) posTour = MutableTours.Count - 1;
      return MutableTours[posTour].RemoveAssignment(pos) && UpdateTours(posTour);
    }

    /// <summary>
    /// Removes the given assignment and calls update.
    /// </summary>
    public bool RemoveAssignment(int posTour, AssignedShipment s) {
      if (posTour == -1) posTour = MutableTours.Count - 1;
      return MutableTours[posTour].RemoveAssignment(s) && UpdateTours(posTour);
    }

    /// <summary>
    /// Removes the assignment with the given position and inserts the given assignment and calls update.
    /// </summary>
    /// <param name="posTour">Position of the targeted Tour</param>
    /// <param name="pos">Position of the targeted AssignedShipment</param>
    /// <param name="newS">Assigned shipment to replace the targeted one</param>
    /// <returns>Success</returns>
    public bool ReplaceAssignment(int posTour, int pos, ReadOnlyAssignedShipment newS) {
      if (posTour == -1) posTour = (mTours.Count) - 1;
      var tour = MutableTours[posTour];
      tour.RemoveAssignment(pos);
      tour.AddAssignment(newS.Shipment, newS.Amount, pos);
      // Limits are checked on the changed tour before the update. The result is true only if both
      // pass.
      bool check = tour.DrivingTimeCheck() && tour.LoadCheck();
      return UpdateTours(posTour) && check;
    }

    public bool SwapAssignments(int posTour1, int pos1, int posTour2, int pos2) {
      if (posTour1 == -1) posTour1 = MutableTours.Count - 1;
      if (posTour2 == -1) posTour2 = MutableTours.Count - 1;
      if (posTour1 == posTour2) {
        return SwapAssignmentsInTour(posTour1, pos1, pos2);
      }
      Tour t1 = MutableTours[posTour1], t2 = MutableTours[posTour2];
      // Both shipments are read before any removal so neither is lost.
      ReadOnlyAssignedShipment sped1 = t1.Assignments[pos1], sped2 = t2.Assignments[pos2];
      t1.RemoveAssignment(pos1);

      t1.AddAssignment(sped2.Shipment, sped2.Amount, pos1);
      t2.RemoveAssignment(pos2);
      t2.AddAssignment(sped1.Shipment, sped1.Amount, pos2);
      bool check =  t1.DrivingTimeCheck() && t1.LoadCheck() && t2.DrivingTimeCheck() && t2.LoadCheck();
      // Two tours changed, so all tours are recomputed.
      return UpdateTours() && check;
    }

    public bool SwapAssignmentsInTour(int posTour, int pos1, int pos2) {
      // Equal positions return false and change nothing.
      if (pos1 == pos2) return false;
      if (posTour == -1) posTour = MutableTours.Count - 1;
      var tour = MutableTours[posTour];
      int p2 = Math.Max(pos1, pos2);
      int p1 = Math.Min(pos1, pos2);
      ReadOnlyAssignedShipment sped2 = tour.Assignments[p2], sped1 = tour.Assignments[p1];
      // The higher index is removed first so the lower index still points at its shipment.
      // Inserting at p1 first then restores p2's slot. Swapping positions 1 and 3 of [A,B,C,D]
      // goes [A,B,C], [A,C], [A,D,C], [A,D,C,B].
      tour.RemoveAssignment(p2);
      tour.RemoveAssignment(p1);
      tour.AddAssignment(sped2.Shipment, sped2.Amount, p1);
      tour.AddAssignment(sped1.Shipment, sped1.Amount, p2);
      bool check = tour.DrivingTimeCheck() && tour.LoadCheck() && tour.DrivingTimeCheck() && tour.LoadCheck();
      return UpdateTours(posTour) && check;
    }

    /// <summary>
    /// Calculates the driving time of the tours, all driving time related paults and the rest driving time of all tours.
    /// </summary>
    /// <param name="pos">From this position the values of the tours will be updated</param>
    /// <returns></returns>
    public bool UpdateTours(int pos) {
      bool changeOk = true;
      int currentRestDrivingTime = GetPreviousRestDrivingTime(pos);
      for (int i = pos; i < mTours.Count; i++) {
        var tour = mTours[i];
        tour.UpdateIsDirty();
        // The tour at pos always counts as changed. Only later tours record their old end and rest
        // time, for the early stop below.
        DateTime endDate = i > pos && tour.TimeValidity ? tour.TourEndDate : DateTime.MinValue;
        int restDriving = endDate == DateTime.MinValue ? 0 : tour.RestDrivingTime;
        if (tour.Update(GetPreviousStop(i), currentRestDrivingTime)) {
          // With the same end date and rest driving time, the tours after this one are left as
          // computed before.
          if (endDate != DateTime.MinValue && tour.TourEndDate == endDate && tour.RestDrivingTime == restDriving) {
            // If the change did not have any impact on the result
            // we don't need to continue.
            break;
          }
          currentRestDrivingTime = tour.RestDrivingTime;
        } else {
          changeOk = false;
        }
      }
      // We need to re-check the last possible starts of all preceding tours.
      if (mTours.Count > 0) SetLastPossibleTourStarts(Math.Min(pos, mTours.Count - 1));
      return changeOk;
    }

    /// <summary>
    /// Calculates the driving time of the tours, all driving time related paults and the rest driving time of all tours.
    /// </summary>
    /// <returns></returns>
    public bool UpdateTours() {
      bool changeOk = true;
      // A full update starts the first tour with zero rest driving time.
      int currentRestDrivingTime = 0;
      for (int i = 0; i < mTours.Count; i++) {
        var tour = mTours[i];
        tour.UpdateIsDirty();
        if (tour.Update(GetPreviousStop(i), currentRestDrivingTime)) {
          currentRestDrivingTime = tour.RestDrivingTime;
        } else {
          // The loop keeps going after a failed tour, and the rest time from the last successful
          // tour is carried forward.
          changeOk = false;
        }
      }
      if (mTours.Count > 0) SetLastPossibleTourStarts();
      return changeOk;
    }

    /// <summary>
    /// Gets the driving time violations for the given transporter
    /// </summary>
    /// <returns>
    ///    The number of driving time violations
    /// </returns>
    public int GetNrDrivingTimeViolations(Solution s) {
      // If values changed -> update Pauses and violations
      if (s != this.Solution) return mNrDrivingTimeViolations; // Cloned! Use old results...
      // Rebuilds Pauses before counting, because the gaps between pauses are what gets measured.
      UpdatePauses();
      mNrDrivingTimeViolations = 0;
      // These indexes persist across iterations so each call resumes scanning where the previous
      // stretch ended. This relies on the stretches being visited in time order.
      int idTour = 0, idShip = 0;
      // Pauses are chronological [start, stop] pairs, so each gap between one pause's stop and the
      // next pause's start is a stretch of driving. The last pause ends at DateTime.MaxValue, so
      // it never opens a stretch.
      for (int i = 0; i < Pauses.Count - 1; i++) {
        DateTime start = Pauses[i][1], end = Pauses[i + 1][0], nextStart = Pauses[i + 1][1];
        if ((end - start).TotalSeconds > mInput.MaxNonStopDrivingTime) {
          int drivingTime = GetDrivingTimeBetween(ref idTour, ref idShip, start, end, nextStart);
          // Each full limit exceeded counts once, and the minus one keeps an exact multiple from
          // counting an extra time. With a limit of 100 s, 100 s gives 0, 101 s gives 1 and 201 s
          // gives 2.
          mNrDrivingTimeViolations += (int)Math.Floor((drivingTime - 1) / (double)mInput.MaxNonStopDrivingTime);
        }
      }
      return mNrDrivingTimeViolations;
    }

    /// <summary>
    /// Sums driving seconds inside [start, end]. A tour lying fully inside counts its whole
    /// TotalDrivingTime. Otherwise each assignment leg is clipped to the window and capped at its
    /// DrivingTimeModulo. tourIdx and assIdx are left where scanning stopped so the next call can
    /// continue from there.
    /// </summary>
    private int GetDrivingTimeBetween(ref int tourIdx, ref int assIdx, DateTime start, DateTime end, DateTime nextStart) {
      int drivingTime = 0;
      for (; tourIdx < Tours.Count; tourIdx++, assIdx = 0) {
        var tour = Tours[tourIdx];
        if (!tour.TimeValidity) continue;
        if (tour.TourStartDate >= end) break;
        if (tour.TourEndDate <= start) continue;
        // A tour whose arrival equals the start of the next driving stretch counts in full even if
        // it arrives after end.
        if (tour.TourStartDate >= start && (tour.TourArrivalDate <= end || tour.TourArrivalDate == nextStart)) {
          drivingTime += tour.TotalDrivingTime;
          continue;
        }
        // A lot of assignments is not an exact driving time, but if these cases will probably not occur too often that it is important,
        // because the algorithm will not put that many loads together,
        // if there are much more than the maximum driving time in between.
        for (ReadOnlyAssignedShipment ass = null; assIdx <= tour.Assignments.Count; assIdx++) {
          // The step with assIdx equal to Count handles the return leg, from the last delivery end
          // to the tour arrival.
          if (assIdx != 0 && assIdx == tour.Assignments.Count) {
            var eventualStart = start > ass.DeliveryEndDate ? start : ass.DeliveryEndDate;
            var eventualEnd = end > tour.TourArrivalDate ? tour.TourArrivalDate : end;
            if (eventualStart < eventualEnd)
              drivingTime += (int)(eventualEnd - eventualStart).TotalSeconds - (int)((eventualEnd.Date - eventualStart.Date).TotalDays * mInput.DateTimeWorker.NightSpanSeconds());
            break;
          }
          ass = tour.Assignments[assIdx];
          // Returns without advancing, so the next window starts again at this assignment.
          if (ass.DeliveryStartDate >= end) return drivingTime;
          if (ass.DeliveryArrivalDate <= start) continue;
          var eventualStart2 = start > ass.DeliveryStartDate ? start : ass.DeliveryStartDate;
          var eventualEnd2 = end > ass.DeliveryArrivalDate ? ass.DeliveryArrivalDate : end;
          if (eventualStart2 < eventualEnd2) drivingTime += Math.Min((int)(eventualEnd2 - eventualStart2).TotalSeconds, ass.DrivingTimeModulo);
          if (eventualEnd2 == end) break;
        }
      }
      return drivingTime;
    }

    /// <summary>
    /// Collects suggested rests in time order. Gaps shorter than MinPauseDuration are dropped by
    /// SetPause.
    /// </summary>
    private void UpdatePauses() {
      // all stops
      Pauses = new List<DateTime[]>();

      DateTime pauseStart = DateTime.MinValue, pauseStop = DateTime.MinValue;

      int idTour = 0, idShip = 0;
      for (int i = 0; i < this.Tours.Count; i++) {
        ReadOnlyTour tour = this.Tours[i];
        if (!tour.TimeValidity) continue;
        pauseStop = tour.TourStartDate;
        SetPause(pauseStart, pauseStop);
        pauseStart = pauseStop;
        // The handling time after a start with deliveries becomes part of the pause before the
        // first delivery.
        if (tour.HasDeliveries()) pauseStart = mInput.DateTimeWorker.GetNewHandlingEndDate(pauseStart, mInput.DrawOvernights, true);
        for (int j = 0; j < tour.Assignments.Count; j++) {
          var r = tour.Assignments[j];

          pauseStop = r.DeliveryStartDate;
          SetPause(pauseStart, pauseStop);
          // A modulo that differs from the full driving time marks a leg long enough to need extra
          // driving-time rests.
          if (r.DrivingTimeModulo != r.DrivingTime) {
            SetLongDrivingTimePauses(ref pauseStart, ref pauseStop, ref idTour, ref idShip, tour.IsOvernightAllowed, r.DrivingTimeModulo, r.DeliveryArrivalDate);
          }
          // Adds one overnight pause per date change until the delivery ends. The loop advances
          // through pauseStop.
          for (DateTime d = pauseStop.Date; d < r.DeliveryEndDate.Date; d = pauseStop.Date) {
            pauseStart = d.Add(mInput.DayEndTime());
            // The night pause starts at arrival when arrival comes before day end.
            if (r.DeliveryArrivalDate < pauseStart) pauseStart = r.DeliveryArrivalDate;
            pauseStop = pauseStart.Date.AddDays(1).Add(mInput.DayStartTime());
            SetPause(pauseStart, pauseStop);
          }
          pauseStart = r.DeliveryEndDate;
        }
        pauseStop = tour.RetourStart;
        SetPause(pauseStart, pauseStop);


        if (tour.LastDrivingTimeModulo != tour.LastDrivingTime) {
          SetLongDrivingTimePauses(ref pauseStart, ref pauseStop, ref idTour, ref idShip, tour.IsOvernightAllowed, tour.LastDrivingTimeModulo, tour.TourArrivalDate);
        }
        for (DateTime d = pauseStop.Date; d < tour.TourArrivalDate.Date; d = pauseStop.Date) {
          pauseStart = d.Add(mInput.DayEndTime());
          pauseStop = pauseStart.Date.AddDays(1).Add(mInput.DayStartTime());
          SetPause(pauseStart, pauseStop);
        }
        if (tour.HasPickups()) {
          pauseStart = tour.TourArrivalDate;
          // With pickups, the wait from arrival until DepotTime before tour end counts as a pause.
          pauseStop = tour.TourEndDate.AddSeconds(-mInput.DepotTime);
          SetPause(pauseStart, pauseStop);
        }

        pauseStart = tour.TourEndDate;
      }
      // Closing pause to MaxValue so the driving after the last tour is also measured.
      Pauses.Add(new DateTime[] { pauseStart, DateTime.MaxValue });
    }

    void SetLongDrivingTimePauses(
      ref DateTime pauseStart,
      ref DateTime pauseStop,
      ref int idTour,
      ref int idShip,
      bool isOvernightAllowed,
      int modulo,
      DateTime arrival) {
      DateTime lastDrivingEnd = Pauses.Count == 0 ? DateTime.MinValue : Pauses[Pauses.Count - 1][1];
      // The latest point at which a further rest is due after this leg's modulo plus one full
      // non-stop limit.
      DateTime thirdPauseStart = mInput.DateTimeWorker.GetNewDateWithOvernight(pauseStop, modulo + mInput.MaxNonStopDrivingTime, isOvernightAllowed);
      // Seconds already driven since the last recorded pause use up part of the first allowance.
      int lastDrivingTimeSeconds = lastDrivingEnd == pauseStop ? 0 : GetDrivingTimeBetween(ref idTour, ref idShip, lastDrivingEnd, pauseStop, DateTime.MinValue);
      bool fixtStart = false;
      // if there are more rests needed with x hours driving time (one or more full days and maybe a splitted one)
      while (thirdPauseStart < arrival) {
        DateTime newDrivingTimeStart = thirdPauseStart;
        // The first rest is placed once the remaining allowance is used. If that is not earlier
        // than thirdPauseStart, the loop runs again with thirdPauseStart instead.
        if (!fixtStart) {
          DateTime afterDriving = pauseStop.AddSeconds(mInput.MaxNonStopDrivingTime - lastDrivingTimeSeconds);
          // If nights count as pauses and the allowance runs past day end, driving resumes next
          // morning with a full allowance.
          if (mInput.NightIsPause && afterDriving > pauseStop.Date.Add(mInput.DayEndTime())) afterDriving = pauseStop.Date.AddDays(1).Add(mInput.DayStartTime()).AddSeconds(mInput.MaxNonStopDrivingTime);
          if (afterDriving < thirdPauseStart) {
            newDrivingTimeStart = afterDriving;
          } else {
            fixtStart = true;
            continue;
          }
        }
        while (pauseStop.Date < newDrivingTimeStart.Date) {
          pauseStart = pauseStop.Date.Add(mInput.DayEndTime());
          if (arrival < pauseStart)
            pauseStart = arrival;
          pauseStop = pauseStart.Date.AddDays(1).Add(mInput.DayStartTime());
          SetPause(pauseStart, pauseStop);
        }
        // set splitted rest (with multiple driving time of needed rests) or following to the last ending driving time
        pauseStart = newDrivingTimeStart;
        pauseStop = mInput.DateTimeWorker.GetNewDateWithOvernight(pauseStart, mInput.MinPauseDuration, isOvernightAllowed);
        SetPause(pauseStart, pauseStop);

        // set following rest of changing break
        lastDrivingTimeSeconds = 0;
        // Each further rest is due MinPauseDuration plus MaxNonStopDrivingTime later.
        thirdPauseStart = mInput.DateTimeWorker.GetNewDateWithOvernight(thirdPauseStart, mInput.MinPauseDuration + mInput.MaxNonStopDrivingTime, isOvernightAllowed);
      }
    }

    void SetPause(DateTime pauseStart, DateTime pauseStop) {
      // Shorter gaps are not rests and are skipped.
      if ((pauseStop - pauseStart).TotalSeconds >= mInput.MinPauseDuration)
        Pauses.Add(new DateTime[] { pauseStart, pauseStop });
    }

    /// <summary>
    /// Walks backwards, because a tour's latest start is bounded by the latest start of the tour
    /// after it. With pos set it starts there, seeded from the stored values of tour pos+1.
    /// </summary>
    void SetLastPossibleTourStarts(int pos = -1) {
      DateTime lpsOfNext = DateTime.MaxValue;
      int restLPSOfNext = 0;
      int next = pos == -1 ? mTours.Count - 1 : pos;
      DateTime lps;

      for (int i = next; i >= 0; i--) {
        if (i == pos) {
          lpsOfNext = GetLastPossibleTourStart(pos + 1);
          restLPSOfNext = GetRestDrivingTimeLPS(pos + 1);
        }
        // A tour without time validity gets MinValue and passes the next tour's values on
        // unchanged.
        lps = DateTime.MinValue;
        var t = mTours[i];
        if (t.TimeValidity) {
          int restDTLastShipment = restLPSOfNext;
          lps = t.GetLastPossibleStart(lpsOfNext, ref restDTLastShipment);
          if (lps != DateTime.MinValue) {
            lpsOfNext = lps;
            restLPSOfNext = restDTLastShipment;
            // Earlier tours stop being revisited once a preceding tour's values come out
            // unchanged.
            if (pos != -1 && i != pos && t.LastPossibleStart == lpsOfNext && t.RestDrivingTimeLPS == restLPSOfNext) {
              return;
            }
          }
        }
        t.LastPossibleStart = lps;
        t.RestDrivingTimeLPS = restLPSOfNext;
      }
    }

    public bool JoinTour(int posTour, Tour tour) {
      Tour old = MutableTours[posTour];
      bool changed = old.JoinTour(tour);
      return UpdateTours(posTour) && changed;
    }

    public bool FlipAssignments(int posTour, int p1, int p2) {
      MutableTours[posTour].FlipAssignments(p1, p2);
      return UpdateTours(posTour);
    }

    public Tour SplitTour(int posTour, int pos) {
      Tour newTour = MutableTours[posTour].SplitTour(pos);
      // The returned tour is not added to this assignment here.
      UpdateTours(posTour);
      return newTour;
    }

    public void MergeSplittedNearbyShipments() {
      foreach (Tour t in MutableTours)
        t.MergeSplittedNearbyShipments();
    }

    public bool OptimizeTour(int posTour) {
      // The previous stop and rest driving time are passed so the tour can be timed in place.
      bool success = MutableTours[posTour].OptimizeTour(GetPreviousStop(posTour), GetPreviousRestDrivingTime(posTour));
      if (success) {
        UpdateTours(posTour);
        return true;
      }
      return false;
    }

    public bool OptimizeTourWithoutTimeCheck(int posTour) {
      bool success = MutableTours[posTour].OptimizeTourWithoutTimeCheck();
      if (success) {
        UpdateTours(posTour);
        return true;
      }
      return false;
    }

    public void RemoveAllAssignments(int posTour) {
      MutableTours[posTour].RemoveAllAssignments();
      UpdateTours(posTour);
    }

    public void PermutateAssignments(int posTour, List<ReadOnlyAssignedShipment> assignments) {
      Tour t = MutableTours[posTour];
      t.RemoveAllAssignments();
      // The given order becomes the tour order, each assignment added after the previous one.
      foreach (var ass in assignments) {
        t.AddAssignment(ass.Shipment, ass.Amount);
      }
      UpdateTours(posTour);
    }
  }
}
