/*
 * Same selection as the max-detour unit, except that each assignment's detour is measured with
 * GetDrivingTimeDifferenceWithoutDepot. That figure becomes maxDurationDiff, so in the
 * driving-time variants positions scored by GetDrivingTimeDifference must come in below a
 * without-depot bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    class MoveMaxDetourWithoutDepotShipmentToBetterPositionUnit : MoveShipmentToBetterPositionUnit
    {
        protected MoveMaxDetourWithoutDepotShipmentToBetterPositionUnit(bool selectBestPosition, bool drivingTime, bool ignoreDepot = false) : base(selectBestPosition, drivingTime, ignoreDepot) { }

        /// <summary>
        /// At most ten random tour draws; within a drawn tour the largest positive without-depot
        /// detour wins, with the first index kept on ties. Returns true on the first tour that has
        /// one. Otherwise it returns false with shipmentPos -1, while oldTa and oldTour keep the
        /// last draw. Example: detours 0, 4, 4, 2 pick position 1 with maxDurationDiff 4.
        /// </summary>
        protected override bool SelectPosition(Solution s, out ReadOnlyTransporterAssignment oldTa, out int oldTour, out int shipmentPos, out int maxDurationDiff, List<ReadOnlyTransporterAssignment> tas)
        {       
            oldTour = -1;
            oldTa = null;
            shipmentPos = -1;
            maxDurationDiff = 0;
            for (int i = 0; i < 10; ++i)
            {
                oldTa = tas[random.Next(0, tas.Count)];
                // ReSharper disable once PossibleNullReferenceException
                oldTour = random.Next(0, oldTa.Tours.Count);
                var tour = oldTa.Tours[oldTour];
                if (tour.Assignments.Count > 0)
                {
                    int newShipmentPos = -1;
                    int j = 0;
                    while (j < tour.Assignments.Count)
                    {
                        int newDiff = tour.GetDrivingTimeDifferenceWithoutDepot(j);
                        if (newDiff > maxDurationDiff)
                        {
                            maxDurationDiff = newDiff;
                            newShipmentPos = j;
                            newShipmentPos = j;
                        }
                        ++j;
                    }
                    if (newShipmentPos != -1)
                    {
                        shipmentPos = newShipmentPos;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same six flag combinations as the other selection units. The standing-time variants
        /// start their own bar at zero and do not read the detour returned here.
        /// </summary>
        public new static List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
        {
            return new List<SolvingUnit<Solution, InputData>>
            {
                new MoveMaxDetourWithoutDepotShipmentToBetterPositionUnit(true, true, false),
                new MoveMaxDetourWithoutDepotShipmentToBetterPositionUnit(false, true, false),
                new MoveMaxDetourWithoutDepotShipmentToBetterPositionUnit(true, true, true),
                new MoveMaxDetourWithoutDepotShipmentToBetterPositionUnit(false, true, true),
                new MoveMaxDetourWithoutDepotShipmentToBetterPositionUnit(true, false, false),
                new MoveMaxDetourWithoutDepotShipmentToBetterPositionUnit(false, false, false)
            };
        }
    }
}
