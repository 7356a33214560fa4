/*
 * Carries out a single shipment move for the selection subclasses. A subclass names the assignment
 * to move and a bar value, and this class searches every other tour of the used transporter
 * assignments for an insert position that beats it, by driving-time detour or by standing time. A
 * found move removes the assignment, inserts it at the new position, drops the old tour if it
 * became empty and updates the solution. The constructor flags fix best versus first improvement,
 * the measure, and the narrower driving-time search range.
 */
using System.Collections.Generic;
using Synoro.Core;
using Synoro.Core.Internal;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    abstract class MoveShipmentToBetterPositionUnit : SolvingUnit<Solution, InputData>
    {
        /// <summary>
        /// True keeps scanning for the lowest detour or highest standing time; false takes the
        /// first candidate that beats the bar.
        /// </summary>
        private bool mSelectBestPosition;
        private bool mDrivingTime;
        /// <summary>
        /// Read only by the driving-time search.
        /// </summary>
        private bool mIgnoreDepot;
        protected Randomizer random = new Randomizer();

        protected MoveShipmentToBetterPositionUnit(bool selectBestPosition, bool drivingTime, bool ignoreDepot = false) : base(ParallelizationType.Sequential)
        {
            mSelectBestPosition = selectBestPosition;
            mDrivingTime = drivingTime;
            mIgnoreDepot = ignoreDepot;
        }

        /// <summary>
        /// The shuffle happens once per call, so both the subclass's draws and the order in which
        /// candidates are met vary. There are up to five select-and-search rounds; if none finds a
        /// position, the solution is left unchanged and false is returned.
        /// </summary>
        public override bool Work(Solution s)
        {
            var managedSolution = (ManagedSolution) s;
            var v = managedSolution.Value;
            ReadOnlyTransporterAssignment oldTa, newTa;
            int oldTour, oldShipment, newTour, newShipment, maxDurationDiff;
            var tas = s.GetUsedTransporterAssignments();
            random.RandomShuffle(tas);
            for (int i = 0; i < 5; ++i)
            {
                if (SelectPosition(s, out oldTa, out oldTour, out oldShipment, out maxDurationDiff, tas))
                {
                    if (SelectInsertPosition(s, oldTa, oldTour, oldShipment, out newTa, out newTour, out newShipment, maxDurationDiff, tas, mSelectBestPosition))
                    {
                        var oldTaMutable = s.GetMutableTransporterAssignment(oldTa);
                        var newTaMutable = s.GetMutableTransporterAssignment(newTa);
                        // Read before RemoveAssignment, after which the index no longer names it.
                        // The search never targets the source tour, so the removal cannot shift
                        // newShipment. Inserting before RemoveTour keeps newTour valid when both
                        // tours share a transporter.
                        var assignment = oldTaMutable.Tours[oldTour].Assignments[oldShipment];
                        oldTaMutable.RemoveAssignment(oldTour, oldShipment);
                        newTaMutable.InsertAssignment(assignment.Shipment, assignment.Amount, newTour, newShipment);
                        if (oldTaMutable.Tours[oldTour].Assignments.Count == 0)
                        {
                            oldTaMutable.RemoveTour(oldTour);
                        }
                        s.Update();
                        return true;
                    }
                }
            }
            return false;
        }

        protected abstract bool SelectPosition(Solution s, out ReadOnlyTransporterAssignment oldTa, out int oldTour, out int shipmentPos, out int maxDurationDiff, List<ReadOnlyTransporterAssignment> tas);

        protected virtual bool SelectInsertPosition(Solution s, ReadOnlyTransporterAssignment oldTa, int oldTour, int shipmentPos, out ReadOnlyTransporterAssignment newTa, out int newTour, out int newShipment, int maxDurationDiff, List<ReadOnlyTransporterAssignment> tas, bool selectBestPosition)
        {
            if (mDrivingTime)
            {
                return SelectDrivingTimeInsertPosition(s, oldTa, oldTour, shipmentPos, out newTa, out newTour, out newShipment, maxDurationDiff, tas, selectBestPosition);
            }
            return SelectStandingTimeInsertPosition(s, oldTa, oldTour, shipmentPos, out newTa, out newTour, out newShipment, maxDurationDiff, tas, selectBestPosition);
        }

        /// <summary>
        /// maxDurationDiff is the bar. For each tour other than the source,
        /// FirstAssignmentInsertPosition is asked repeatedly for the next feasible position after
        /// k. Each position is scored by GetDrivingTimeDifference(k, shipment), and a strictly
        /// lower score becomes both bar and result. Example: bar 12 and candidates 15, 9, 7: best
        /// mode ends on the 7 position, first mode returns the 9 position. Returns true only if
        /// some position beat the bar.
        /// </summary>
        protected bool SelectDrivingTimeInsertPosition(Solution s, ReadOnlyTransporterAssignment oldTa, int oldTour, int shipmentPos, out ReadOnlyTransporterAssignment newTa, out int newTour, out int newShipment, int maxDurationDiff, List<ReadOnlyTransporterAssignment> tas, bool selectBestPosition)
        {
            newTour = newShipment = -1;
            newTa = null;
            int newMaxDurationDiff = maxDurationDiff;
            var assignment = oldTa.Tours[oldTour].Assignments[shipmentPos];

            foreach (var ta in tas)
            {
                for (int j = 0; j < ta.Tours.Count; ++j)
                {
                    if (ta != oldTa || j != oldTour)
                    {
                        var tour = ta.Tours[j];
                        // int.MinValue marks a search not yet started: it passes the loop test and
                        // becomes -1, so the first search starts at 0. With mIgnoreDepot the
                        // search starts at 1 instead, and tours with fewer than two assignments
                        // are skipped because 0 is not below max.
                        int k = int.MinValue;
                        int max = tour.Assignments.Count;
                        if (mIgnoreDepot)
                        {
                            --max;
                            k = 0;
                        }
                        while (k != -1 && k < max)
                        {
                            if (k == int.MinValue) k = -1;
                            k = ta.FirstAssignmentInsertPosition(j, assignment.Shipment, assignment.Amount, k + 1, max);
                            if (k != -1)
                            {
                                int newDiff = tour.GetDrivingTimeDifference(k, assignment.Shipment);
                                if (newDiff < newMaxDurationDiff)
                                {
                                    newMaxDurationDiff = newDiff;
                                    newShipment = k;
                                    newTour = j;
                                    newTa = ta;
                                    if (!selectBestPosition) return true;
                                }
                            }
                        }
                    }
                }
            }
            if (newShipment != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches each tour but the source from 0 up to its assignment count minus one,
        /// preferring the feasible position whose current ComputeStandingTime is largest. The bar
        /// starts at 0.0, not at maxDurationDiff. A candidate whose DeliveryStartDate is not after
        /// the shipment's from-time stays eligible only if that from-time, moved back by the travel
        /// from the previous stop, lands before it.
        /// </summary>
        protected bool SelectStandingTimeInsertPosition(Solution s, ReadOnlyTransporterAssignment oldTa, int oldTour, int shipmentPos, out ReadOnlyTransporterAssignment newTa, out int newTour, out int newShipment, int maxDurationDiff, List<ReadOnlyTransporterAssignment> tas, bool selectBestPosition)
        {
            newTour = newShipment = -1;
            newTa = null;
            var newMaxStandingDuration = 0.0;
            var assignment = oldTa.Tours[oldTour].Assignments[shipmentPos];
            var tourStartTime = assignment.Shipment.GetFrom(s.Input, true);

            foreach (var ta in tas)
            {
                for (int j = 0; j < ta.Tours.Count; ++j)
                {
                    if (ta != oldTa || j != oldTour)
                    {
                        var tour = ta.Tours[j];
                        int k = int.MinValue; 
                        while (k != -1 && k < tour.Assignments.Count - 1)
                        {
                            if (k == int.MinValue) k = -1;
                            k = ta.FirstAssignmentInsertPosition(j, assignment.Shipment, assignment.Amount, k + 1, tour.Assignments.Count - 1);
                            if (k != -1)
                            {
                                double newDiff = tour.ComputeStandingTime(k);
                                if (newDiff != 0.0 && newDiff > newMaxStandingDuration)
                                {
                                    var startTime = tourStartTime;
                                    if (startTime >= tour.Assignments[k].DeliveryStartDate)
                                    {
                                        //Look for overnights
                                        if (k == 0)
                                        {
                                            // At position 0 the previous stop is the depot.
                                            // GetNewDateWithOvernight gets the negated travel
                                            // duration and the DrawOvernights setting.
                                            startTime = s.Input.DateTimeWorker.GetNewDateWithOvernight(
                                                startTime, -ta.Transporter.GetDuration(s.Input.Depot, assignment.Shipment.Location), s.Input.DrawOvernights);
                                        }
                                        else
                                        {
                                            startTime = s.Input.DateTimeWorker.GetNewDateWithOvernight(
                                                startTime, -ta.Transporter.GetDuration(tour.Assignments[k - 1].Shipment.Location, assignment.Shipment.Location), s.Input.DrawOvernights);
                                        }
                                        if (startTime >= tour.Assignments[k].DeliveryStartDate)
                                        {
                                            // Rejects this candidate; the loop resumes searching
                                            // after k.
                                            continue;
                                        }
                                    }
                                    newMaxStandingDuration = newDiff;
                                    newShipment = k;
                                    newTour = j;
                                    newTa = ta;
                                    if (!selectBestPosition) return true;
                                }
                            }
                        }
                    }
                }
            }
            if (newShipment != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends the flags, giving for example (best drivingTime, ignore Depot) or (first
        /// standingTime). The depot flag appears only for driving time.
        /// </summary>
        public override string CreateName()
        {
            string s = base.CreateName();
            if (mSelectBestPosition)
            {
                s += "(best ";
            }
            else
            {
                s += "(first ";
            }
            if (mDrivingTime)
            {
                s += "drivingTime" + (mIgnoreDepot ? ", ignore Depot)" : ")");
            }
            else
            {
                s += "standingTime)";
            }
            return s;
        }
    }
}
