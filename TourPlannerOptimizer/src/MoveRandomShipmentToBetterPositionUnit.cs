/*
 * Picks a uniformly random assignment from a random tour of a random used transporter assignment
 * as the shipment to move, without scoring it. Its detour goes to the shared move logic as
 * maxDurationDiff.
 */
using System;
using System.Collections.Generic;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    class MoveRandomShipmentToBetterPositionUnit : MoveShipmentToBetterPositionUnit
    {
        protected MoveRandomShipmentToBetterPositionUnit(bool selectBestPosition, bool drivingTime, bool ignoreDepot = false) : base(selectBestPosition, drivingTime, ignoreDepot) { }

        /// <summary>
        /// Always returns true, so each of the base Work's five tries goes straight to the insert
        /// search. The tour is read through the mutable view of oldTa, by the same tour index, for
        /// its assignment count and detour.
        /// </summary>
        protected override bool SelectPosition(Solution s, out ReadOnlyTransporterAssignment oldTa, out int oldTour, out int shipmentPos, out int maxDurationDiff, List<ReadOnlyTransporterAssignment> tas)
        {
            oldTa = tas[random.Next(0, tas.Count)];
            oldTour = random.Next(0, oldTa.Tours.Count);
            // ReSharper disable once PossibleNullReferenceException
            var mTour = s.GetMutableTransporterAssignment(oldTa).MutableTours[oldTour];
            shipmentPos = random.Next(0, mTour.Assignments.Count);
            maxDurationDiff = mTour.GetDrivingTimeDifference(shipmentPos);
            return true;
        }

        /// <summary>
        /// Six variants of position choice and time measure, as in the other selection units.
        /// </summary>
        public new static List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
        {
            return new List<SolvingUnit<Solution, InputData>>
            {
                new MoveRandomShipmentToBetterPositionUnit(true, true, false),
                new MoveRandomShipmentToBetterPositionUnit(false, true, false),
                new MoveRandomShipmentToBetterPositionUnit(true, true, true),
                new MoveRandomShipmentToBetterPositionUnit(false, true, true),
                new MoveRandomShipmentToBetterPositionUnit(true, false, false),
                new MoveRandomShipmentToBetterPositionUnit(false, false, false)
            };
        }
    }
}
