/*
 * Moves all or part of a splittable shipment from one tour into another tour. It picks a random
 * tour per used transporter assignment and looks for a splittable shipment in it. It then looks
 * across all used assignments for a target tour that has no shipment at the same location and that
 * offers an insert position. The amount moved is limited by the target's free load. After the
 * first change the target tour is optimized, the solution updated, and Work returns true.
 * IsRelevant limits the unit to inputs that contain splittable shipments.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using System.Linq;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    class SplitAndMoveSplittableShipmentsUnit : SolvingUnit<Solution, InputData>
    {
        private Randomizer random = new Randomizer();

        public static bool IsRelevant(InputData input)
        {
            return input.ExistSplittable;
        }

        public SplitAndMoveSplittableShipmentsUnit() : base(ParallelizationType.Normal)
        {
        }

        public override bool Work(Solution s)
        {
            double vInitial = s.Invalidity;
            double vInitialSoftResult = s.Value;

            // pro Tour zufällig ein Shipment suchen, das geteilt werden kann
            var tAs = s.GetUsedTransporterAssignments();
            random.RandomShuffle(tAs);
            for (int tA1 = 0; tA1 < tAs.Count; tA1++)
            {
                var tA = tAs[tA1];
                // Only one random tour per source assignment is examined.
                int tour1 = random.Next(0, tA.Tours.Count);
                var t = tA.Tours[tour1];

                bool found = false;
                int tries = 0;
                int shipment = -1;
                // Up to 5 random draws. A draw may repeat an index, so a tour with a splittable
                // shipment can still be passed over.
                while (!found && tries < 5)
                {
                    shipment = random.Next(0, t.Assignments.Count);
                    if (t.Assignments[shipment].Shipment.IsSplittable)
                        found = true;
                    else
                        tries++;
                }

                if (found)
                {
                    var s1 = t.Assignments[shipment];

                    // eine andere Tour wählen, in die das Shipment angehängt wird
                    for (int tA2 = 0; tA2 < tAs.Count; tA2++)
                    {
                        var tA3 = tAs[tA2];
                        found = false;
                        tries = 0;
                        int tour2 = -1;
                        ReadOnlyTour t2 = null;
                        int insertPos = -1;
                        // tries++ < 5 allows 5 attempts, numbered 0 to 4, per target assignment.
                        while (!found && tries++ < 5)
                        {
                            tour2 = random.Next(0, tA3.Tours.Count);
                            t2 = tA3.Tours[tour2];
                            found = true;

                            // Prüfen, ob die Tour bereits eine Sendung am selben Ort enthält -> dann nicht dort platzieren
                            for (int i = 0; i < t2.Assignments.Count; i++)
                            {
                                // The source tour itself holds s1 and so always fails this test; a
                                // shipment is never moved within its own tour.
                                if (t2.Assignments[i].Shipment.Location == s1.Shipment.Location)
                                {
                                    found = false;
                                    break;
                                }
                            }
                            // A location clash ends the attempts for this target assignment at
                            // once, instead of drawing another tour.
                            if (!found)
                                break;

                            // Einfügeposition finden
                            insertPos = tA3.FirstAssignmentInsertPosition(tour2, s1.Shipment, 1, 0, -1);
                            if (insertPos == -1)
                                found = false;
                        }

                        if (found)
                        {
                            // Menge disponibel
                            int intermedAmount = t2.Transporter.Capacity - t2.InitialLoad - t2.EndLoad;
                            if (intermedAmount < s1.Amount)
                                intermedAmount = t2.GetMaxAddLoadAt(insertPos, s1.Shipment.Type == ShipmentType.Pickup);

                            // Änderung durchführen
                            var newTa1 = s.GetMutableTransporterAssignment(tA);
                            var newTa2 = s.GetMutableTransporterAssignment(tA3);

                            // Example: amount 5 and free load 2. The source keeps 3 and the target
                            // gets a new assignment of 2. With free load 5 or more, the whole
                            // shipment moves.
                            if (intermedAmount < s1.Amount)
                            {
                                // die Sendung aufteilen, nur die verfügbare Menge wird verschoben
                                newTa1.MutableTours[tour1].AddAmountToSplittableShipment(shipment, -intermedAmount);
                                // The insert position stays valid, because the source tour differs
                                // from the target tour and only its amount changes.
                                newTa2.InsertAssignment(s1.Shipment, intermedAmount, tour2, insertPos);
                            }
                            else
                            {
                                newTa1.RemoveAssignment(tour1, shipment);
                                if (newTa1.Tours[tour1].Assignments.Count == 0)
                                {
                                    // A tour left empty by the move is removed from the source
                                    // assignment.
                                    newTa1.RemoveTour(tour1);
                                    if (newTa1 == newTa2)
                                    {
                                        // If source and target are the same assignment, removing
                                        // tour1 shifts later tours down by one. Example: tour1 = 1
                                        // and tour2 = 3 gives tour2 = 2.
                                        if (tour2 > tour1)
                                            tour2--;
                                    }
                                }
                                newTa2.InsertAssignment(s1.Shipment, s1.Amount, tour2, insertPos);
                            }

                            // Only the target tour is re-optimized; the source tour is not.
                            newTa2.OptimizeTour(tour2);
                            s.Update();
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
