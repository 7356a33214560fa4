namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using System;
    using System.Collections.Generic;
    using Synoro.Core;
    using Synoro.Products.TourPlanner.Model.Input;
    using Synoro.Products.TourPlanner.Model.Output;

    /// <summary>
    /// Tries to repair load violations by moving or replacing shipments in transporter assignments which have available capacity.
    /// Of one load violation at least the largest shipment is replaced by shipments which don't cause a load violation.
    /// If non are found the violation will stay as is.
    /// </summary>
    internal class RepairInvalidLoadsByReplacingLargestShipmentsUnit : RepairInvalidLoadsUnit
    {
        /// <summary>
        /// Moves the largest Delivery shipment out of an overloaded tour, one at a time, until the
        /// initial overload is gone. A tour with a single assignment is never emptied.
        /// </summary>
        protected override bool repairInitialLoad(Solution solution, ReadOnlyTransporterAssignment ta, int posTour)
        {
            Tour t = solution.GetMutableTransporterAssignment(ta).MutableTours[posTour];
            bool repaired = false;
            // Example: an initial load of 12 on a capacity of 10 gives an overload of 2, and the
            // loop runs while this stays positive.
            int initialOverload = t.InitialLoad - t.Transporter.Capacity;
            ReadOnlyList<TransporterAssignment, ReadOnlyTransporterAssignment> all = solution.TransporterAssignments;

            // The loop also stops once only one assignment is left, because that shipment cannot
            // leave its own tour.
            while (0 < initialOverload && 1 < t.Assignments.Count)
            {
                // Determine largest shipment
                int key = 0;
                // Only Delivery shipments count toward the initial load. If none exist, missing
                // stays null and key stays 0.
                AssignedShipment missing = null;
                for (int i = 0; i < t.Assignments.Count; i++)
                {
                    AssignedShipment toCheck = t.MutableAssignments[i];
                    if (toCheck.Shipment.Type == ShipmentType.Delivery && toCheck.Amount > key)
                    {
                        key = toCheck.Amount;
                        missing = toCheck;
                    }
                }

                bool replaced = false;
                ReadOnlyTransporterAssignment newTransporterAssignment = null;
                DateTime newTourEnd = DateTime.MaxValue;
                int bestCapacity = 0;
                for (int i = 0; i < all.Count; i++)
                {
                    ReadOnlyTransporterAssignment other = all[i];
                    for (int j = 0; j < other.Tours.Count; j++)
                    {
                        ReadOnlyTour to = other.Tours[j];

                        // If the amount can be fully transported by an approiate transporter, directly reassign and replace
                        if (to.Transporter.Capacity - to.InitialLoad >= key)
                        {
                            TransporterAssignment ta1 = solution.GetMutableTransporterAssignment(ta);
                            solution.GetMutableTransporterAssignment(other).InsertAssignment(missing.Shipment, key, j, 0);
                            // The shipment is inserted elsewhere before it is removed here, so it
                            // always stays assigned somewhere.
                            ta1.RemoveAssignment(posTour, missing);

                            initialOverload -= key;
                            repaired = true;
                            replaced = true;
                            break;
                        }
                    }

                    if (replaced)
                    {
                        break;
                    }

                    // Identify the other transporter assignment which has the best capacity or the earliest tour end.
                    System.DateTime otherTourEnd = DateTime.MinValue;
                    if (other.Tours.Count > 0)
                    {
                        otherTourEnd = other.Tours.Last().TourEndDate;
                    }

                    // Until some capacity reaches key, any assignment with at least the current
                    // best capacity becomes the candidate. After that, the earliest last-tour end
                    // among capable assignments wins.
                    if ((bestCapacity >= key && other.Transporter.Capacity >= key && otherTourEnd < newTourEnd)
                        || (bestCapacity < key && other.Transporter.Capacity >= bestCapacity))
                    {
                        newTourEnd = otherTourEnd;
                        bestCapacity = other.Transporter.Capacity;
                        newTransporterAssignment = other;
                    }
                }
                

                if (!replaced)
                {
                    // A new tour is opened even when no capacity fits, as long as the shipment is
                    // not the tour's whole load. Moving the entire load would only relocate the
                    // overload.
                    if (bestCapacity >= key || key != t.InitialLoad)
                    {
                        // Create a new Tour at a available transporter
                        Tour newTour = new Tour(solution.Input, t.Transporter);

                        TransporterAssignment ta1 = solution.GetMutableTransporterAssignment(ta);
                        TransporterAssignment ta2 = solution.GetMutableTransporterAssignment(newTransporterAssignment);

                        ta2.InsertTour(newTour, -1);
                        ta2.InsertAssignment(missing.Shipment, key, -1, 0);
                        ta1.RemoveAssignment(posTour, missing);

                        repaired = true;
                        initialOverload -= key;
                        continue;
                    }
                }

                // If the largest shipment alone makes up the initial load, moving it cannot help,
                // so the loop ends.
                if (key == t.InitialLoad)
                {
                    break;
                }
            }

            return repaired;
        }

        /// <summary>
        /// Same procedure as repairInitialLoad, but for Pickup shipments and the end load.
        /// </summary>
        protected override bool repairEndLoad(Solution solution, ReadOnlyTransporterAssignment ta, int posTour)
        {
            var t = solution.GetMutableTransporterAssignment(ta).MutableTours[posTour];
            bool repaired = false;
            int endOverload = t.EndLoad - t.Transporter.Capacity;
            List<TransporterAssignment> all = solution.MutableTransporterAssignments;

            // The loop stops at a single assignment for the same reason as with the initial load.
            while (endOverload > 0 && 1 < t.Assignments.Count)
            {
                // Determine largest shipment
                int key = 0;
                AssignedShipment missing = null;
                foreach (AssignedShipment toCheck in t.MutableAssignments)
                {
                    if (toCheck.Shipment.Type == ShipmentType.Pickup && toCheck.Amount > key)
                    {
                        key = toCheck.Amount;
                        missing = toCheck;
                    }
                }

                bool replaced = false;
                ReadOnlyTransporterAssignment newTransporterAssignment = null;
                DateTime newTourEnd = DateTime.MaxValue;
                int bestCapacity = 0;
                int j;
                for (j = 0; j < all.Count; j++)
                {
                    TransporterAssignment otherTransporterAssignment = all[j];
                    for (int l = 0; l < otherTransporterAssignment.Tours.Count; l++)
                    {
                        ReadOnlyTour to = otherTransporterAssignment.Tours[l];

                        // If the amount can be fully transported by an approiate transporter, directly reassign and replace
                        if (to.Transporter.Capacity - to.EndLoad >= key)
                        {
                            TransporterAssignment ta1 = solution.GetMutableTransporterAssignment(ta);
                            solution.GetMutableTransporterAssignment(otherTransporterAssignment).InsertAssignment(missing.Shipment, key, l, -1);
                            ta1.RemoveAssignment(posTour, missing);

                            endOverload -= key;
                            repaired = true;
                            replaced = true;
                            break;
                        }
                    }

                    if (replaced)
                    {
                        break;
                    }

                    // Identify the other transporter assignment which has the best capacity or the earliest tour end.
                    DateTime otherTourEnd = DateTime.MinValue;
                    if (otherTransporterAssignment.Tours.Count > 0)
                    {
                        otherTourEnd = otherTransporterAssignment.Tours.Last().TourEndDate;
                    }

                    if ((bestCapacity >= key && otherTransporterAssignment.Transporter.Capacity >= key && otherTourEnd < newTourEnd)
                        || (bestCapacity < key && otherTransporterAssignment.Transporter.Capacity >= bestCapacity))
                    {
                        newTourEnd = otherTourEnd;
                        bestCapacity = otherTransporterAssignment.Transporter.Capacity;
                        newTransporterAssignment = otherTransporterAssignment;
                    }
                }

                if (!replaced)
                {
                    // A new tour is opened when capacity fits, or when the shipment is not the
                    // whole end load.
                    if (bestCapacity >= key || key != t.EndLoad)
                    {
                        // Create a new Tour at a available transporter
                        Tour newTour = new Tour(solution.Input, t.Transporter);

                        TransporterAssignment ta1 = solution.GetMutableTransporterAssignment(ta);
                        TransporterAssignment ta2 = solution.GetMutableTransporterAssignment(newTransporterAssignment);
                       
                        ta2.InsertTour(newTour, -1);
                        ta2.InsertAssignment(missing.Shipment, key, -1, 0);
                        ta1.RemoveAssignment(posTour, missing);

                        repaired = true;
                        endOverload -= key;
                        continue;
                    }
                }

                // A Pickup shipment equal to the full end load cannot reduce the overload by
                // moving, so the loop ends.
                if (key == t.EndLoad)
                {
                    break;
                }
            }

            return repaired;
        }
    }
}
