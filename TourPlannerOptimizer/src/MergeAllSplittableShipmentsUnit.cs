/*
 * Folds every splittable shipment that shows up more than once in the solution back into a single
 * assignment. The list of shipment IDs already seen is shared by all transporter assignments and
 * tours, so the first occurrence in scan order keeps the shipment and every later one is dropped.
 * Removals are collected while scanning and applied afterwards, so the loop indices stay valid.
 * Tours left empty are then deleted from their transporter assignment, and the solution is
 * updated.
 */
namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using System.Collections.Generic;
    using Synoro.Core;
    using Synoro.Products.TourPlanner.Model.Input;
    using Synoro.Products.TourPlanner.Model.Output;
    using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

    /// <summary>
    /// Merges same splittable shipments within a transporter assignment.
    /// </summary>
    internal class MergeAllSplittableShipmentsUnit : SolvingUnit<Solution, InputData>
    {
        public MergeAllSplittableShipmentsUnit() :
            base(ParallelizationType.RequiresParallelizationInThreads)
        {
        }

        /// <summary>
        /// Hides the base static with `new`. The unit counts as relevant only when the input
        /// reports splittable shipments.
        /// </summary>
        public new static bool IsRelevant(InputData input)
        {
            return input.ExistSplittable;
        }

        /// <summary>
        /// Works on a solution.
        /// </summary>
        /// <param name="solution">Solution to modify.</param>
        /// <returns>True is the operation suceeded.</returns>
        public override bool Work(Solution solution)
        {
            bool rep = false;
            var val = solution.Value;

            // IDs of splittable shipments seen so far, shared by all transporter assignments and
            // tours, so duplicates across tours are found.
            List<string> splittables = new List<string>();

            List<TransporterAssignment> all = solution.MutableTransporterAssignments;
            for (int posTa = 0; posTa < all.Count; posTa++)
            {
                var currentTa = all[posTa];
                // Tours of this transporter assignment that became empty. They are removed only
                // after the tour loop so posTour keeps pointing at the right tour.
                List<Tour> deleteTours = new List<Tour>();

                for (int posTour = 0; posTour < currentTa.Tours.Count; posTour++)
                {
                    Tour currentTour = currentTa.MutableTours[posTour];
                    // Later occurrences found in this tour, removed after the scan so posShipment
                    // isn't shifted mid-loop.
                    List<AssignedShipment> hitList = new List<AssignedShipment>();

                    for (int posShipment = 0; posShipment < currentTour.Assignments.Count; posShipment++)
                    {
                        AssignedShipment current = currentTour.MutableAssignments[posShipment];
                        if (current.Shipment.IsSplittable)
                        {
                            current = currentTour.MutableAssignments[posShipment];

                            bool duplicate = false;
                            for (int i = 0; i < splittables.Count; i++)
                            {
                                if (splittables[i] == current.Shipment.ID)
                                {
                                    duplicate = true;
                                    break;
                                }
                            }

                            if (duplicate)
                            {
                                hitList.Add(current);
                                // Only a removed duplicate makes Work return true. Raising a first
                                // occurrence to its full amount alone does not.
                                rep = true;
                            }
                            else
                            {
                                splittables.Add(current.Shipment.ID);
                                // Raises the first occurrence to the shipment's full amount.
                                // Example: a shipment of 10 split 4 and 6 gets 10 - 4 = 6 added
                                // here, giving 10, and the 6-part is removed when it is reached
                                // later.
                                currentTour.AddAmountToSplittableShipment(posShipment, current.Shipment.Amount - current.Amount);
                            }
                        }
                    }

                    for (int i = 0; i < hitList.Count; i++)
                    {
                        currentTa.RemoveAssignment(posTour, hitList[i]);
                    }

                    if (currentTour.Assignments.Count == 0)
                    {
                        deleteTours.Add(currentTour);
                    }
                }

                for (int i = 0; i < deleteTours.Count; i++)
                {
                    Tour empty = deleteTours[i];
                    // Checked again so a tour is removed only if it is still empty when deletion
                    // runs.
                    if (empty.Assignments.Count == 0)
                    {
                        currentTa.RemoveTour(empty);
                    }
                }
            }

            // Runs even when nothing was merged, since first occurrences may still have had their
            // amounts raised.
            solution.Update();
            return rep;
        }
    }
}
