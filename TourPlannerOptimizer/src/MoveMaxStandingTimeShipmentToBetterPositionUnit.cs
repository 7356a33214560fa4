/*
 * Chooses the shipment to move as the assignment with the longest standing time, by
 * ComputeStandingTime, in a randomly drawn tour, and hands it to the shared move logic. The value
 * returned as maxDurationDiff is still that assignment's driving-time detour, so the driving-time
 * variants must beat its detour, not its standing time.
 */
using System;
using System.Collections.Generic;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    class MoveMaxStandingTimeShipmentToBetterPositionUnit : MoveShipmentToBetterPositionUnit
    {
        protected MoveMaxStandingTimeShipmentToBetterPositionUnit(bool selectBestPosition, bool drivingTime, bool ignoreDepot = false) : base(selectBestPosition, drivingTime, ignoreDepot) { }

        /// <summary>
        /// Up to 10 random draws of transporter assignment and tour. The first tour with a positive
        /// standing time returns true with the position of its longest one, with ties keeping the
        /// earlier index. newMax is declared outside the loop but only grows on a draw that then
        /// returns, so every draw compares against 0.0.
        /// </summary>
        protected override bool SelectPosition(Solution s, out ReadOnlyTransporterAssignment oldTa, out int oldTour, out int shipmentPos, out int maxDurationDiff, List<ReadOnlyTransporterAssignment> tas)
        {
            oldTour = -1;
            oldTa = null;
            shipmentPos = -1;
            maxDurationDiff = 0;
            double newMax = 0.0;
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
                        var newMaxStandingTime = tour.ComputeStandingTime(j);
                        if (newMaxStandingTime > newMax)
                        {
                            newMax = newMaxStandingTime;
                            newShipmentPos = j;
                            newShipmentPos = j;
                        }
                        ++j;
                    }
                    if (newShipmentPos != -1)
                    {
                        shipmentPos = newShipmentPos;
                        maxDurationDiff = tour.GetDrivingTimeDifference(newShipmentPos);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Six variants crossing first or best position with driving time, driving time without
        /// depot, and standing time.
        /// </summary>
        public new static List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
        {
            return new List<SolvingUnit<Solution, InputData>>
            {
                new MoveMaxStandingTimeShipmentToBetterPositionUnit(true, true, false),
                new MoveMaxStandingTimeShipmentToBetterPositionUnit(false, true, false),
                new MoveMaxStandingTimeShipmentToBetterPositionUnit(true, true, true),
                new MoveMaxStandingTimeShipmentToBetterPositionUnit(false, true, true),
                new MoveMaxStandingTimeShipmentToBetterPositionUnit(true, false, false),
                new MoveMaxStandingTimeShipmentToBetterPositionUnit(false, false, false)
            };
        }
    }
}
