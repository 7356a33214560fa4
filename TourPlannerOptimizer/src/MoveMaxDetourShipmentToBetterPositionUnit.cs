/*
 * Picks, as the shipment to move, the assignment with the largest driving-time detour in a
 * randomly drawn tour, for the shared move logic of MoveShipmentToBetterPositionUnit. The detour
 * found is returned as maxDurationDiff, the bar the driving-time insert search must get below.
 */
using System.Collections.Generic;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    class MoveMaxDetourShipmentToBetterPositionUnit : MoveShipmentToBetterPositionUnit
    {
        protected MoveMaxDetourShipmentToBetterPositionUnit(bool selectBestPosition, bool drivingTime, bool ignoreDepot = false) : base(selectBestPosition, drivingTime, ignoreDepot) { }

        /// <summary>
        /// Up to 10 attempts each draw a random transporter assignment and tour, then scan every
        /// assignment for the largest positive GetDrivingTimeDifference, with ties keeping the
        /// earlier index. The first tour with any positive detour ends the search with true. A tour
        /// with no assignments or no positive detour uses up an attempt, and after ten such
        /// attempts the method returns false with shipmentPos -1.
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
                        int newDiff = tour.GetDrivingTimeDifference(j);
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
        /// Six variants: first or best position, each combined with driving time, driving time
        /// ignoring the depot, and standing time. ignoreDepot is set only together with driving
        /// time, the only search that reads it.
        /// </summary>
        public new static List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
        {
            return new List<SolvingUnit<Solution, InputData>>
            {
                new MoveMaxDetourShipmentToBetterPositionUnit(true, true, false),
                new MoveMaxDetourShipmentToBetterPositionUnit(false, true, false),
                new MoveMaxDetourShipmentToBetterPositionUnit(true, true, true),
                new MoveMaxDetourShipmentToBetterPositionUnit(false, true, true),
                new MoveMaxDetourShipmentToBetterPositionUnit(true, false, false),
                new MoveMaxDetourShipmentToBetterPositionUnit(false, false, false)
            };
        }
    }
}
