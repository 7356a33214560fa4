/*
 * Moves a shipment that arrives outside its delivery time window into a tour of another
 * transporter assignment that can take it. SelectPositions overrides the MoveShipmentsUnit step
 * that picks a target for shipment s in tour t. It reports the target through three out indexes,
 * or returns false when no tour fits. Transporter assignments are visited in the order held in
 * posTA, and each assignment's tours in a fresh random order.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using System.Collections.Generic;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    class MoveInvalidShipmentToValidPositionUnit : MoveShipmentsUnit
    {
        /// <summary>
        /// Reused on every call to hold the tour indexes of the current transporter assignment in
        /// shuffled order.
        /// </summary>
        private List<int> posTour = new List<int>();

        public MoveInvalidShipmentToValidPositionUnit() : base(isChecked: true, tryInvalidSolutions: true)
        {
        }

        public override SolvingUnit<Solution, InputData> Copy()
        {
            return new MoveInvalidShipmentToValidPositionUnit();
        }

        protected override bool SelectPositions(Solution solution, ReadOnlyAssignedShipment s, ReadOnlyTour t, out int newTA, out int newTour, out int newShipment)
        {
            newTA = newTour = newShipment = -1;
            // Both bounds are inclusive, so a shipment arriving exactly at From or To counts as on
            // time and is left in place.
            if (s.DeliveryArrivalDate >= s.Shipment.From && s.DeliveryArrivalDate <= s.Shipment.To)
                return false;

            for (int tAIndex = 0; tAIndex < solution.TransporterAssignments.Count; tAIndex++)
            {
                // posTA maps the loop position to an index into solution.TransporterAssignments,
                // and that mapped index is what is reported in newTA.
                var tA = solution.TransporterAssignments[posTA[tAIndex]];
                posTour.Clear();
                for (int tourIndex = 0; tourIndex < tA.Tours.Count; tourIndex++)
                    posTour.Add(tourIndex);
                random.RandomShuffleUnsynchronized(posTour);
                for (int tourIndex = 0; tourIndex < posTour.Count; tourIndex++)
                {
                    // Only the shipment's own tour is excluded; empty tours are still tried.
                    if (tA.Tours[posTour[tourIndex]] != t)
                    {
                        // A result of -1 means the shipment with its full amount cannot be placed
                        // in that tour. The first non-negative position ends the search.
                        int insertPos = tA.FirstAssignmentInsertPosition(posTour[tourIndex], s.Shipment, s.Amount, 0, -1);
                        if (insertPos != -1)
                        {
                            newTA = posTA[tAIndex];
                            newTour = posTour[tourIndex];
                            newShipment = insertPos;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
