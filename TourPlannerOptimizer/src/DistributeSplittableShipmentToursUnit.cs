/*
 * Moves shipments out of one tour chosen by the subclass into other tours, splitting splittable
 * shipments when a target lacks room for the whole amount. Work walks the source tour's
 * assignments and, for each, every other tour of every transporter assignment. A whole-amount fit
 * moves that assignment and ends the search, while a split moves part of the amount and keeps
 * scanning with the rest. Mutable copies replace read-only ones as changes are made, and the
 * solution is updated once if anything changed.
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

    public abstract class DistributeSplittableShipmentToursUnit : SolvingUnit<Solution, InputData>
    {

        /// <summary>
        /// Sets posTa and posTour to the source tour within transporters; false means there is no
        /// tour to work on.
        /// </summary>
        protected abstract bool GetTour(Solution s, ref int posTour, ref int posTa, ref List<ReadOnlyTransporterAssignment> transporters);
        private bool mTryInvalidSolutions;

        protected DistributeSplittableShipmentToursUnit(bool tryInvalidSolutions = false) : base(ParallelizationType.NotParallel) { mTryInvalidSolutions = tryInvalidSolutions; }

        public override bool Work(Solution s)
        {
            // The flag selects exactly one kind: with false only solutions whose Invalidity is 0
            // are worked on, with true only invalid ones.
            if (s.Invalidity == 0 == mTryInvalidSolutions) { return false; }

            double initValue = s.Value;

            int posTour1 = -1;
            int posTa1 = -1;

            List<ReadOnlyTransporterAssignment> transporters = null;

            // done records any change, including partial splits; moved records a whole assignment
            // moving, which alone stops the loops.
            bool done = false;
            bool moved = false;
            if (GetTour(s, ref posTour1, ref posTa1, ref transporters))
            {
                ReadOnlyTransporterAssignment t = transporters[posTa1];
                ReadOnlyTour tour = t.Tours[posTour1];

                Tour tourMut = null;

                for (int ai1 = 0; ai1 < tour.Assignments.Count; ai1++)
                {
                    var asg = tour.Assignments[ai1];

                    //Find alternative space for the assignments 
                    for (int pai1 = 0; pai1 < transporters.Count; pai1++)
                    {
                        ReadOnlyTransporterAssignment pai = transporters[pai1];
                        for (int pti1 = 0; pti1 < pai.Tours.Count; pti1++)
                        {
                            ReadOnlyTour ptour = pai.Tours[pti1];
                            // The source is excluded by its index pair, so other tours of the same
                            // transporter assignment are candidates.
                            if (pai1 != posTa1 || posTour1 != pti1)
                            {
                                int nPos = pai.FirstAssignmentInsertPosition(pti1, asg.Shipment, asg.Amount);

                                if (nPos != -1)
                                {
                                    // The whole assignment is removed by index from a mutable
                                    // copy; when the target belongs to the same transporter
                                    // assignment, pai is redirected to that copy so both changes
                                    // land on it.
                                    TransporterAssignment nta = s.GetMutableTransporterAssignment(t);
                                    nta.RemoveAssignment(posTour1, ai1);
                                    tourMut = nta.MutableTours[posTour1];

                                    if (pai1 == posTa1) pai = nta;
                                    s.GetMutableTransporterAssignment(pai).InsertAssignment(asg.Shipment, asg.Amount, pti1, nPos);
                                    done = true;
                                    moved = true;
                                    break;
                                }

                                //Does not find position with all the amount of the shipment
                                else if ((ptour.Transporter.Capacity - ptour.InitialLoad - ptour.EndLoad) < asg.Amount && asg.Shipment.IsSplittable)
                                {
                                    //Find position with 1 of the shipment
                                    nPos = pai.FirstAssignmentInsertPosition(pti1, asg.Shipment, 1);
                                    // Reached only when the whole amount has no position, the
                                    // target's free room (Capacity minus InitialLoad minus
                                    // EndLoad) is below the amount and the shipment is splittable;
                                    // a position for a single unit is enough to try a partial
                                    // move.
                                    if (nPos != -1)
                                    {
                                        TransporterAssignment nta = s.GetMutableTransporterAssignment(t);
                                        // inAmount is how much more load the target can carry at
                                        // nPos; e.g. a source amount of 5 and an inAmount of 3
                                        // leave 2 in the source and insert 3 into the target.
                                        int inAmount = ptour.GetMaxAddLoadAt(nPos, asg.Shipment.Type == ShipmentType.Delivery);
                                        
                                        nta.MutableTours[posTour1].AddAmountToSplittableShipment(ai1, -inAmount);
                                        
                                        if (pai1 == posTa1) pai = nta;
                                        TransporterAssignment npta = s.GetMutableTransporterAssignment(pai);
                                        npta.InsertAssignment(asg.Shipment, inAmount, pti1, nPos);
                                        transporters[pai1] = npta;

                                        // Rebinding t, tour, asg, pai and ptour to the mutable
                                        // objects lets the scan go on over the remaining tours
                                        // with the reduced amount.
                                        t = nta;
                                        tour = t.Tours[posTour1];
                                        asg = tour.Assignments[ai1]; //Update The assignment to avoid out of bounds exception
                                        done = true;

                                        pai = transporters[pai1];
                                        ptour = pai.Tours[pti1];
                                    }
                                }

                            }
                        }
                        // Only a whole move stops the search; after a split, later tours and later
                        // assignments of the source are still tried.
                        if (moved) break;
                    }
                    if (moved) break;
                }

                // tourMut is set only by a whole move, so only that path can leave the source tour
                // empty and removed.
                if (tourMut != null)
                {
                    if (tourMut.Assignments.Count == 0)
                    {
                        s.GetMutableTransporterAssignment(t).RemoveTour(posTour1);
                        posTour1--;
                    }
                }
            }

            if (done)
            {
                // Update runs once for all changes made in this call.
                s.Update();
                return true;
            }
            return false;
        }
    }
}
