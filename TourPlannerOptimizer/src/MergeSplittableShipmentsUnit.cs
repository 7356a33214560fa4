namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using System.Collections.Generic;
    using Synoro.Core;
    using Synoro.Util;
    using Synoro.Products.TourPlanner.Model.Output;
    using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

    /// <summary>
    /// Abstract class for SolvingUnits that merge two parts of the same splittable shipment:
    /// the second part's amount is added to the first part, and the second part is removed.
    /// </summary>
    internal abstract class MergeSplittableShipmentsUnit : SolvingUnit<Solution, InputData>
    {
        protected Randomizer random = new Randomizer();

        protected MergeSplittableShipmentsUnit() :
            base(ParallelizationType.UseManyThreadsWithSyncOutput)
        {
        }

        /// <summary>
        /// Fills six parallel lists, one entry per pair of parts of the same shipment.
        /// </summary>
        protected abstract void SelectLocations(
            Solution s,
            out List<int> posTA1,
            out List<int> posTour1,
            out List<int> posShipment1,
            out List<int> posTA2,
            out List<int> posTour2,
            out List<int> posShipment2);

        /// <summary>
        /// Merges one randomly chosen pair; false when there is none.
        /// </summary>
        public override bool Work(Solution solution)
        {
            SelectLocations(solution, out List<int> posTA1, out List<int> posTour1, out List<int> posShipment1,
                out List<int> posTA2, out List<int> posTour2, out List<int> posShipment2);
            if (posTA1.Count == 0)
            {
                return false;
            }
            int i = random.NextUnsynchronized(0, posTA1.Count);

            TransporterAssignment ta1 = solution.GetMutableTransporterAssignment(posTA1[i]);
            TransporterAssignment ta2 = solution.GetMutableTransporterAssignment(posTA2[i]);
            Tour tour2 = ta2.MutableTours[posTour2[i]];
            AssignedShipment part2 = tour2.MutableAssignments[posShipment2[i]];

            ta1.MutableTours[posTour1[i]].AddAmountToSplittableShipment(posShipment1[i], part2.Amount);
            ta1.UpdateTours(posTour1[i]);
            ta2.RemoveAssignment(posTour2[i], part2);
            if (tour2.Assignments.Count == 0)
            {
                ta2.RemoveTour(tour2);
            }

            solution.Update();
            return true;
        }
    }
}
