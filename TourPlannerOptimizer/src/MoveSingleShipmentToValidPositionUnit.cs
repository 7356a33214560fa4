/*
 * Moves a shipment that is alone in its tour into another non-empty tour where it fits. The unit
 * is an override of the MoveShipmentsUnit target selection and passes isChecked as true and
 * tryInvalidSolutions as false to its base. Transporter assignments are visited in posTA order,
 * and tours within each in a fresh random order. The first tour with a valid insert position found
 * by FirstAssignmentInsertPosition wins.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using System.Collections.Generic;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    class MoveSingleShipmentToValidPositionUnit : MoveShipmentsUnit
    {
        /// <summary>
        /// Reused on every call for the shuffled tour indexes of the current transporter
        /// assignment.
        /// </summary>
        private List<int> posTour = new List<int>();

        public MoveSingleShipmentToValidPositionUnit() : base(isChecked: true, tryInvalidSolutions: false)
        {
        }

        public override SolvingUnit<Solution, InputData> Copy()
        {
            return new MoveSingleShipmentToValidPositionUnit();
        }

        protected override bool SelectPositions(Solution solution, ReadOnlyAssignedShipment s, ReadOnlyTour t, out int newTA, out int newTour, out int newShipment)
        {
            newTA = newTour = newShipment = -1;
            // Only a shipment that forms its tour on its own is considered. Any other count
            // returns false with all outputs at -1.
            if (t.Assignments.Count != 1)
                return false;

            for (int tAIndex = 0; tAIndex < solution.TransporterAssignments.Count; tAIndex++)
            {
                // posTA gives the index into solution.TransporterAssignments, and that index, not
                // the loop counter, is reported in newTA.
                var tA = solution.TransporterAssignments[posTA[tAIndex]];
                posTour.Clear();
                for (int tourIndex = 0; tourIndex < tA.Tours.Count; tourIndex++)
                    posTour.Add(tourIndex);
                random.RandomShuffleUnsynchronized(posTour);
                for (int tourIndex = 0; tourIndex < posTour.Count; tourIndex++)
                {
                    var newT = tA.Tours[posTour[tourIndex]];
                    // Empty tours are excluded here, unlike in
                    // MoveInvalidShipmentToValidPositionUnit. The target must already hold
                    // shipments.
                    if (newT != t && newT.Assignments.Count != 0)
                    {
                        // -1 means the shipment with its full amount cannot be placed in this
                        // tour.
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
