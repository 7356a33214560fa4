/*
 * Moves one shipment out of a tour chosen by the subclass into the first other tour that accepts
 * it, retrying up to a fixed count. A derived class implements GetTour to name the source
 * transporter assignment, the tour within it and the assignment positions to try. Work then scans
 * every other tour in order and takes the first position FirstAssignmentInsertPosition returns.
 * Read-only objects are swapped for mutable copies only once a move is found, and a source tour
 * left empty is removed before the solution is updated.
 */
using System.Collections.Generic;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using Solution = Model.Output.Solution;

    public abstract class DistributePartOfTourUnit : SolvingUnit<Solution, InputData>
    {

        /// <summary>
        /// Fills posTa (index into transporters), posTour (tour within that assignment) and
        /// distPositions (assignment indices in that tour); returning false ends the tries.
        /// </summary>
        protected abstract bool GetTour(Solution s, ref int posTour, ref int posTa, ref List<ReadOnlyTransporterAssignment> transporters, ref int[] distPositions);
        private int mMaxTries;
        private bool mTryInvalidSolutions;

        protected DistributePartOfTourUnit(int maxTries, bool tryInvalidSolutions = false) : base(ParallelizationType.NotParallel) { mMaxTries = maxTries; mTryInvalidSolutions = tryInvalidSolutions; }

        public override bool Work(Solution s)
        {
            // The flag selects exactly one kind of solution: with false only solutions whose
            // Invalidity is 0 are worked on, with true only invalid ones.
            if (s.Invalidity == 0 == mTryInvalidSolutions) { return false; }

            double initValue = s.Value;

            bool done = false;

            // Each try asks GetTour anew; the loop ends at the first try that moves a shipment.
            for (int i = 0; i < mMaxTries; i++)
            {
                int posTour = -1;
                int posTa = -1;
                List<ReadOnlyTransporterAssignment> transporters = null;
                int[] distPos = null;

                if (!GetTour(s, ref posTour, ref posTa, ref transporters, ref distPos)) break;

                ReadOnlyTransporterAssignment tta = transporters[posTa];
                ReadOnlyTour tour = tta.Tours[posTour];

                // Snapshot of the candidate shipments, e.g. distPositions {2, 5} takes the tour's
                // assignments 2 and 5, tried in that order.
                ReadOnlyAssignedShipment[] shipp = new ReadOnlyAssignedShipment[distPos.Length];
                for (int pos = 0; pos < distPos.Length; pos++)
                {
                    shipp[pos] = tour.Assignments[distPos[pos]];
                }

                Tour mutableTour = null;
                int toBeDeterminedIndex = tour.Assignments.Count;

                TransporterAssignment mutta = null;

                for (int a = 0; a < shipp.Length; a++)
                {
                    ReadOnlyAssignedShipment ra = shipp[a];

                    for (int pai = 0; pai < transporters.Count; pai++)
                    {
                        ReadOnlyTransporterAssignment pa = transporters[pai];

                        for (int pti = 0; pti < pa.Tours.Count; pti++)
                        {
                            ReadOnlyTour pt = pa.Tours[pti];
                            // Reference comparison skips only the source tour itself, so other
                            // tours of the same transporter assignment stay candidates.
                            if (pt != tour)
                            {
                                int nPos = pa.FirstAssignmentInsertPosition(pti, ra.Shipment, ra.Amount);
                                if (nPos != -1)
                                {
                                    // The mutable copy is made lazily, on the first accepted
                                    // position, so a try that finds nothing leaves the solution
                                    // untouched; the list entry and the tour are rebound to it.
                                    if (mutta == null)
                                    {
                                        mutta = s.GetMutableTransporterAssignment(tta);
                                        transporters[posTa] = mutta;

                                        mutableTour = mutta.MutableTours[posTour];
                                        tour = mutableTour;

                                        List<AssignedShipment> mutableAssignments = mutableTour.MutableAssignments;
                                        // The held assignments are re-read from the mutable tour
                                        // so that RemoveAssignment below receives objects
                                        // belonging to it, which the cast to AssignedShipment
                                        // relies on.
                                        for (int sl = a; sl < shipp.Length; sl++)
                                        {
                                            shipp[sl] = mutableAssignments[distPos[sl]];
                                        }

                                        ra = shipp[a];
                                    }

                                    mutta.RemoveAssignment(posTour, (AssignedShipment) ra);

                                    TransporterAssignment uta = s.GetMutableTransporterAssignment(pa);
                                    transporters[pai] = uta;
                                    uta.InsertAssignment(ra.Shipment, ra.Amount, pti, nPos);
                                    done = true;
                                    // Only one shipment moves per call; the done checks below
                                    // unwind the nested loops.
                                    break;
                                }
                            }


                            if (done) break;
                        }
                        if (done) break;
                    }
                    if (done) break;
                }

                if (mutableTour != null)
                {
                    // An emptied source tour is dropped from its transporter assignment.
                    if (mutableTour.Assignments.Count == 0)
                    {
                        s.GetMutableTransporterAssignment(tta).RemoveTour(posTour);
                        posTour--;
                    }
                }

                if (done)
                {
                    // Update runs once after the change, before reporting success.
                    s.Update();
                    return true;
                }
            }

            return false;
        }

        public override string CreateName()
        {
            // The name carries the try count, e.g. a base name X with 10 tries gives X(10).
            return base.CreateName() + "(" + mMaxTries + ")";
        }
    }
}
