using System.Collections.Generic;

using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Output;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;


namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    /// <summary>
    ///   Abstract class for SolvingUnits that swap two assigned shipments, in the same or in
    ///   different tours or transporter assignments.
    /// </summary>
    internal abstract class SwapShipmentsUnit : SolvingUnit<Solution, InputData>
    {
        /// <summary>
        /// With mValid, a swap is made only where the checks say that both tours stay feasible.
        /// </summary>
        protected bool mValid;

        /// <summary>
        /// Parallel lists filled by SelectLocations, one entry per pair to swap.
        /// </summary>
        protected List<int> posTA1 = new List<int>();
        protected List<int> posTour1 = new List<int>();
        protected List<int> posShipment1 = new List<int>();
        protected List<int> posTA2 = new List<int>();
        protected List<int> posTour2 = new List<int>();
        protected List<int> posShipment2 = new List<int>();

        protected SwapShipmentsUnit(bool valid) : base(ParallelizationType.UseManyThreadsWithSyncOutput)
        {
            mValid = valid;
        }

        /// <summary>
        ///   Chooses the pairs of shipments to swap.
        /// </summary>
        protected abstract void SelectLocations(Solution s);

        public override bool Work(Solution solution)
        {
            SelectLocations(solution);
            bool changed = false;
            for (int i = 0; i < posTA1.Count; i++)
            {
                ReadOnlyTransporterAssignment ta1 = solution.TransporterAssignments[posTA1[i]];
                ReadOnlyTransporterAssignment ta2 = solution.TransporterAssignments[posTA2[i]];
                ReadOnlyAssignedShipment s1 = ta1.Tours[posTour1[i]].Assignments[posShipment1[i]];
                ReadOnlyAssignedShipment s2 = ta2.Tours[posTour2[i]].Assignments[posShipment2[i]];
                if (posTA1[i] == posTA2[i])
                {
                    if (mValid && !ta1.CanSwapAssignments(posTour1[i], posShipment1[i], posTour2[i], posShipment2[i]))
                    {
                        continue;
                    }
                    solution.GetMutableTransporterAssignment(posTA1[i]).SwapAssignments(posTour1[i], posShipment1[i], posTour2[i], posShipment2[i]);
                }
                else
                {
                    if (mValid && !(ta1.CanReplaceAssignment(posTour1[i], posShipment1[i], s2) && ta2.CanReplaceAssignment(posTour2[i], posShipment2[i], s1)))
                    {
                        continue;
                    }
                    solution.GetMutableTransporterAssignment(posTA1[i]).ReplaceAssignment(posTour1[i], posShipment1[i], s2);
                    solution.GetMutableTransporterAssignment(posTA2[i]).ReplaceAssignment(posTour2[i], posShipment2[i], s1);
                }
                changed = true;
            }
            if (changed)
            {
                solution.Update();
            }
            return changed;
        }
    }
}
