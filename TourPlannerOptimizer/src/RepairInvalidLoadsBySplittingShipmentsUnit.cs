/*
 * Reduces a tour's initial or end overload by moving parts of its splittable shipments into any
 * tour of the solution that has spare capacity at the same point. The overloaded tour's
 * assignments are walked in order. For each Delivery (initial load) or Pickup (end load)
 * candidate, the amount to move is capped by both its own amount and the remaining overload, then
 * spread over tours with room, and the candidate's amount is lowered by each placed part.
 * Assignments brought to zero are removed only after the walk, so indices stay valid.
 */
namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using System;
    using System.Collections.Generic;
    using Synoro.Core;
    using Synoro.Core.Internal;
    using Synoro.Products.TourPlanner.Model.Input;
    using Synoro.Products.TourPlanner.Model.Output;
    using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

    /// <summary>
    /// Tries to repair load violations by moving splittable shipments in transporter assignments which have available capacity.
    /// Therefore some shipments will be fully transported by different transporters.
    /// </summary>
    internal class RepairInvalidLoadsBySplittingShipmentsUnit : RepairInvalidLoadsUnit
    {
        /// <summary>
        /// Hides the base static with `new`. The unit counts as relevant only when the input
        /// reports splittable shipments.
        /// </summary>
        public new static bool IsRelevant(InputData input)
        {
            return input.ExistSplittable;
        }

        /// <summary>
        /// Peels parts of splittable Delivery shipments off into any tour with free initial
        /// capacity, until the tour fits.
        /// </summary>
        protected override bool repairInitialLoad(Solution solution, ReadOnlyTransporterAssignment ta, int posTour)
        {
            bool repaired = false;
            TransporterAssignment mutableAssignment = solution.GetMutableTransporterAssignment(ta);
            Tour necessaryTour = mutableAssignment.MutableTours[posTour];
            // Candidates whose amount reached zero, removed after the loop so index i keeps
            // matching the tour's assignments.
            List<AssignedShipment> fullyMoved = new List<AssignedShipment>();
            List<TransporterAssignment> all = solution.MutableTransporterAssignments;
            for (int i = 0; i < necessaryTour.MutableAssignments.Count; i++)
            {
                AssignedShipment moveCandidate = necessaryTour.MutableAssignments[i];
                // Stops as soon as the tour fits its capacity, so no more shipment parts are moved
                // than needed.
                if (necessaryTour.InitialLoad <= necessaryTour.Transporter.Capacity)
                {
                    break;
                }

                if (moveCandidate.Shipment.IsSplittable && moveCandidate.Shipment.Type == ShipmentType.Delivery)
                {
                    // Amount still to move for this candidate. Example: capacity 10, initial load
                    // 14, candidate amount 6 gives min(6, 4) = 4.
                    int initialOverload = Math.Min(moveCandidate.Amount, necessaryTour.InitialLoad - necessaryTour.Transporter.Capacity);

                    for (int j = 0; j < all.Count; j++)
                    {

                        TransporterAssignment otherAssignment = all[j];
                        for (int k = 0; k < otherAssignment.Tours.Count; k++)
                        {
                            ReadOnlyTour otherTour = otherAssignment.Tours[k];
                            // Free space at the start of that tour. Tours at or above capacity
                            // give refill of zero or less and are skipped.
                            int refill = otherTour.Transporter.Capacity - otherTour.InitialLoad;
                            if (refill > 0)
                            { 
                                // Continuing the example: a tour with 3 free takes 3, leaving 1;
                                // the next tour with 5 free takes 1, reaching zero.
                                int toPlace = Math.Min(initialOverload, refill);
                                // Adds a new assignment of toPlace units of the same shipment to
                                // tour k of that transporter assignment.
                                otherAssignment.InsertAssignment(moveCandidate.Shipment, toPlace, k, 0);
                                // The negative amount lowers the candidate at position i by
                                // exactly what was placed, so the shipment's total amount is
                                // unchanged.
                                necessaryTour.AddAmountToSplittableShipment(i, -toPlace);

                                initialOverload -= toPlace;
                                // Set as soon as any part is moved, even if the overload is not
                                // fully removed.
                                repaired = true;

                                if (initialOverload == 0)
                                {
                                    break;
                                }
                            }
                        }

                        if (initialOverload == 0)
                        {
                            break;
                        }
                    }

                    // Reaches zero only when the overload was at least the candidate's amount and
                    // all of it found room.
                    if (moveCandidate.Amount == 0)
                    {
                        fullyMoved.Add(moveCandidate);
                    }
                }
            }

            foreach (AssignedShipment fullyToMove in fullyMoved)
            {
                mutableAssignment.RemoveAssignment(posTour, fullyToMove);
            }

            // True if any part was moved, whether or not the tour now fits.
            return repaired;
        }

        /// <summary>
        /// End-load counterpart of repairInitialLoad, for splittable Pickup shipments.
        /// </summary>
        protected override bool repairEndLoad(Solution solution, ReadOnlyTransporterAssignment ta, int posTour)
        {
            bool repaired = false;
            TransporterAssignment mutableAssignment = solution.GetMutableTransporterAssignment(ta);
            Tour necessaryTour = mutableAssignment.MutableTours[posTour];
            List<AssignedShipment> fullyMoved = new List<AssignedShipment>();
            List<TransporterAssignment> all = solution.MutableTransporterAssignments;
            for (int i = 0; i < necessaryTour.MutableAssignments.Count; i++)
            {
                AssignedShipment moveCandidate = necessaryTour.MutableAssignments[i];
                // Stops as soon as the end load fits capacity, so no more shipment parts are moved
                // than needed.
                if (necessaryTour.EndLoad <= necessaryTour.Transporter.Capacity)
                {
                    break;
                }

                if (moveCandidate.Shipment.IsSplittable && moveCandidate.Shipment.Type == ShipmentType.Pickup)
                {
                    // Named as in the initial-load method but holds the end overload share:
                    // min(candidate amount, end load minus capacity).
                    int initialOverload = Math.Min(moveCandidate.Amount, necessaryTour.EndLoad - necessaryTour.Transporter.Capacity);

                    for (int j = 0; j < all.Count; j++)
                    {

                        TransporterAssignment otherAssignment = all[j];
                        for (int k = 0; k < otherAssignment.Tours.Count; k++)
                        {
                            ReadOnlyTour otherTour = otherAssignment.Tours[k];
                            // Free space at the end of that tour. Tours at or above capacity are
                            // skipped.
                            int refill = otherTour.Transporter.Capacity - otherTour.EndLoad;
                            if (refill > 0)
                            {
                                int toPlace = Math.Min(initialOverload, refill);
                                // Passes -1 as the last argument, where the initial-load
                                // counterpart passes 0.
                                otherAssignment.InsertAssignment(moveCandidate.Shipment, toPlace, k, -1);
                                necessaryTour.AddAmountToSplittableShipment(i, -toPlace);

                                initialOverload -= toPlace;
                                repaired = true;

                                if (initialOverload == 0)
                                {
                                    break;
                                }
                            }
                        }

                        if (initialOverload == 0)
                        {
                            break;
                        }
                    }

                    // A Pickup candidate moved in full is collected for removal after the walk.
                    if (moveCandidate.Amount == 0)
                    {
                        fullyMoved.Add(moveCandidate);
                    }
                }
            }

            foreach (AssignedShipment fullyToMove in fullyMoved)
            {
                mutableAssignment.RemoveAssignment(posTour, fullyToMove);
            }

            // True if any part was moved, whether or not the tour now fits.
            return repaired;
        }
    }
}
