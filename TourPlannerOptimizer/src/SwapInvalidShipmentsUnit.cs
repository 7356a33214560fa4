/*
 * Chooses the pairs of shipments that SwapShipmentsUnit exchanges, starting from a shipment that
 * arrives outside its delivery time window. SelectLocations fills the base's six parallel lists
 * with one pair, or leaves them empty when no late or early shipment exists. The first shipment is
 * searched through used transporter assignments and their tours in random order, and shipments
 * within a tour in stored order. The partner is drawn at random from all transporter assignments
 * of the solution, redrawing until it is a different shipment. The valid flag is handed to the
 * base unchanged, and CreateParameterized offers one unit for each value.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using System.Collections.Generic;
using System.Linq;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    class SwapInvalidShipmentsUnit : SwapShipmentsUnit
    {
        private Randomizer random = new Randomizer();

        public override SolvingUnit<Solution, InputData> Copy()
        {
            return new SwapInvalidShipmentsUnit(mValid);
        }

        public SwapInvalidShipmentsUnit(bool valid) : base(valid)
        {
        }

        protected override void SelectLocations(Solution s)
        {
            // All six lists are cleared first, so an empty result means no pair was found.
            posTA1.Clear();
            posTour1.Clear();
            posShipment1.Clear();
            posTA2.Clear();
            posTour2.Clear();
            posShipment2.Clear();

            var tAs = s.GetUsedTransporterAssignments();

            random.RandomShuffleUnsynchronized(tAs);

            for (int tAIndex = 0; tAIndex < tAs.Count; tAIndex++)
            {
                var tA = tAs[tAIndex];

                // Touren in zufälliger Reihenfolge durchgehen
                int[] tourIndexes = new int[tA.Tours.Count];
                for (int tourIndex = 0; tourIndex < tourIndexes.Length; tourIndex++)
                    tourIndexes[tourIndex] = tourIndex;
                random.RandomShuffleUnsynchronized(tourIndexes);
                for (int tourPos = 0; tourPos < tourIndexes.Length; tourPos++)
                {
                    var t = tA.Tours[tourIndexes[tourPos]];
                    for (int shipmentIndex = 0; shipmentIndex < t.Assignments.Count; shipmentIndex++)
                    {
                        var ass = t.Assignments[shipmentIndex];
                        // A shipment counts as off-window only when its arrival lies strictly
                        // before From or strictly after To.
                        if (ass.DeliveryArrivalDate < ass.Shipment.From || ass.DeliveryArrivalDate > ass.Shipment.To)
                        {
                            // tA.Index is used rather than tAIndex, so the first position is
                            // recorded in the same index space as the partner, which is drawn from
                            // s.TransporterAssignments.
                            posTA1.Add(tA.Index);
                            posTour1.Add(tourIndexes[tourPos]);
                            posShipment1.Add(shipmentIndex);
                            posTA2.Add(-1);
                            posTour2.Add(-1);
                            // Each side of the pair is an entry at the same list position, so all
                            // six lists always grow together.
                            posShipment2.Add(-1);

                            // zufälligen Zielplatz ermitteln
                            while (true)
                            {
                                // neuen TransporterAssignment ermitteln
                                do
                                {
                                    // The partner's transporter assignment is drawn from every
                                    // assignment in the solution, not just the used ones. Only
                                    // assignments with tours are kept.
                                    posTA2[posTA2.Count - 1] = random.NextUnsynchronized(0, s.TransporterAssignments.Count);
                                }
                                while (posTA2.Last() == -1 || s.TransporterAssignments[posTA2.Last()].Tours.Count == 0);
                                // neue Tour ermitteln
                                do
                                {
                                    // The tour draw repeats until the tour has at least one
                                    // assignment.
                                    posTour2[posTour2.Count - 1] = random.NextUnsynchronized(0, s.TransporterAssignments[posTA2.Last()].Tours.Count);
                                }
                                while (posTour2.Last() == -1 || s.TransporterAssignments[posTA2.Last()].Tours[posTour2.Last()].Assignments.Count == 0);
                                // neues Shipment ermitteln
                                posShipment2[posShipment2.Count - 1] = random.NextUnsynchronized(0, s.TransporterAssignments[posTA2.Last()].Tours[posTour2.Last()].Assignments.Count);

                                // The partner must be another shipment than the first one.
                                if (posTA2.Last() != -1 && (posTA1.Last() != posTA2.Last() || posTour1.Last() != posTour2.Last() || posShipment1.Last() != posShipment2.Last()))
                                    break;
                            }
                            // Only one pair is selected per call, built from the first off-window
                            // shipment found.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offers one unit with the valid flag set and one without it.
        /// </summary>
        public static new List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
        {
            return new List<SolvingUnit<Solution, InputData>>()
                {
                    (SolvingUnit<Solution, InputData>)new SwapInvalidShipmentsUnit(true),
                    (SolvingUnit<Solution, InputData>)new SwapInvalidShipmentsUnit(false),
                };
        }
    }
}
