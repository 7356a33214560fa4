/*
 * Each call makes at most one reordering of the shipments inside a single tour, and a subclass
 * chooses the new order. Work shuffles the used transporter assignments and, within each, the
 * order of its tours. For every tour with two or more shipments it calls Permutate, which hands
 * its proposed order back through the shared mPermutation list; the first complete proposal is
 * applied and the solution is updated.
 */
using System.Collections.Generic;

using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;


namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    /// <summary>
    ///   This SolvingUnit permutates shipments of one time slot for a tour.
    /// </summary>
    internal abstract class PermutateShipmentsUnit : SolvingUnit<Solution, InputData>
    {
        protected Randomizer random = new Randomizer();

        protected PermutateShipmentsUnit() : base(ParallelizationType.UseManyThreadsWithSyncOutput)
        {
        }


        /// <summary>
        ///   Chooses the positions in the list.
        /// </summary>
        protected abstract void Permutate(Solution s, ReadOnlyTour t);

        private List<int> mPositions = new List<int>();
        /// <summary>
        /// Permutate fills this list and Work reads it right after the call, so the list is the
        /// channel between the two.
        /// </summary>
        protected List<ReadOnlyAssignedShipment> mPermutation = new List<ReadOnlyAssignedShipment>();

        public override bool Work(Solution solution)
        {
            List<ReadOnlyTransporterAssignment> ass = solution.GetUsedTransporterAssignments();
            random.RandomShuffle(ass);
            for (int i = 0; i < ass.Count; i++)
            {
                ReadOnlyTransporterAssignment ta = ass[i];
                // The index list is rebuilt for each assignment because assignments can have
                // different numbers of tours.
                mPositions.Clear();
                for (int j = 0; j < ta.Tours.Count; j++)
                {
                    mPositions.Add(j);
                }
                random.RandomShuffleUnsynchronized(mPositions);

                for (int j = 0; j < ta.Tours.Count; j++)
                {
                    int posTour = mPositions[j];
                    ReadOnlyTour t = ta.Tours[posTour];
                    // A tour with zero or one shipment has no other order, so it is skipped.
                    if (t.Assignments.Count > 1)
                    {
                        Permutate(solution, t);
                        // The permutation is applied only when it holds every shipment of the
                        // tour.
                        if (mPermutation.Count == t.Assignments.Count)
                        {
                            solution.GetMutableTransporterAssignment(ta).PermutateAssignments(posTour, mPermutation);

                            double cost = solution.Value;
                            solution.Update();
                            // Returning here limits each call to one changed tour; false means no
                            // tour got a complete permutation.
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
