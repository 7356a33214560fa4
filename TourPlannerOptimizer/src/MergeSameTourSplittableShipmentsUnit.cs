/*
 * Finds, within each tour, pairs of assignments that refer to the same shipment whether or not
 * they are adjacent, and reports them through six parallel lists. Entry k of each list together
 * describes one pair in a single tour. Each assignment is paired only with the next later
 * assignment of the same shipment, so occurrences at 0, 2 and 4 yield (0,2) and (2,4) rather than
 * every combination.
 */
namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using System.Collections.Generic;
    using Synoro.Core;
    using Synoro.Products.TourPlanner.Model.Input;
    using Synoro.Products.TourPlanner.Model.Output;
    using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

    /// <summary>
    /// Merges not maximal same splittable shipments within a tour (can also be not neighbouring).
    /// </summary>
    internal class MergeSameTourSplittableShipmentsUnit : MergeSplittableShipmentsUnit
    {
        /// <summary>
        /// Hides the base static with `new`. The unit counts as relevant only when the input
        /// reports splittable shipments.
        /// </summary>
        public new static bool IsRelevant(InputData input)
        {
            return input.ExistSplittable;
        }

        protected override void SelectLocations(
            Solution s,
            out List<int> posTA1,
            out List<int> posTour1,
            out List<int> posShipment1,
            out List<int> posTA2,
            out List<int> posTour2,
            out List<int> posShipment2)
        {
            // All six lists are created fresh, so a solution without repeated shipments returns
            // six empty lists of equal length.
            posTA1 = new List<int>();
            posTour1 = new List<int>();
            posShipment1 = new List<int>();

            posTA2 = new List<int>();
            posTour2 = new List<int>();
            posShipment2 = new List<int>();

            for (int posTransporterAssignment = 0; posTransporterAssignment < s.TransporterAssignments.Count; posTransporterAssignment++)
            {
                var currentTA = s.TransporterAssignments[posTransporterAssignment];

                for (int posTour = 0; posTour < currentTA.Tours.Count; posTour++)
                {
                    ReadOnlyTour currentTour = currentTA.Tours[posTour];

                    for (int cur1 = 0; cur1 < currentTour.Assignments.Count; cur1++)
                    {
                        // Only later positions are scanned, so each pair is reported with the
                        // smaller index first and never twice in reverse.
                        for (int cur2 = cur1 + 1; cur2 < currentTour.Assignments.Count; cur2++)
                        {
                            if (currentTour.Assignments[cur1].Shipment == currentTour.Assignments[cur2].Shipment)
                            {
                                posTA1.Add(posTransporterAssignment);
                                posTour1.Add(posTour);
                                posTA2.Add(posTransporterAssignment);
                                posTour2.Add(posTour);

                                posShipment1.Add(cur1);
                                posShipment2.Add(cur2);
                                // Stops at the first later match so cur1 contributes at most one
                                // pair, keeping the list length linear in the number of
                                // occurrences.
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
