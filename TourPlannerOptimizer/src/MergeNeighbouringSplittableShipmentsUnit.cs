/*
 * Finds pairs of adjacent assignments in a tour that refer to the same shipment and reports them
 * through six parallel lists. Entry k of each list together describes one pair: both sides always
 * have the same transporter-assignment and tour index, and the shipment positions are consecutive.
 * A run of three equal neighbours at 0, 1, 2 yields the overlapping pairs (0,1) and (1,2).
 */
namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using System.Collections.Generic;
    using Synoro.Core;
    using Synoro.Products.TourPlanner.Model.Input;
    using Synoro.Products.TourPlanner.Model.Output;
    using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

    /// <summary>
    /// Merges not maximal same splittable shipments within a solution (one following the other in a tour).
    /// </summary>
    internal class MergeNeighbouringSplittableShipmentsUnit : MergeSplittableShipmentsUnit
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
            // All six lists are created fresh, so a solution with no matching neighbours returns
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

                    // Starts at 1 so each assignment is compared with its predecessor. Tours with
                    // fewer than two assignments add nothing.
                    for (int cur = 1; cur < currentTour.Assignments.Count; cur++)
                    {
                        // Shipments are compared with ==, not by ID.
                        if (currentTour.Assignments[cur].Shipment == currentTour.Assignments[cur - 1].Shipment)
                        {
                            posTA1.Add(posTransporterAssignment);
                            posTour1.Add(posTour);
                            posTA2.Add(posTransporterAssignment);
                            posTour2.Add(posTour);

                            posShipment1.Add(cur - 1);
                            posShipment2.Add(cur);
                        }
                    }
                }
            }
        }
    }
}
