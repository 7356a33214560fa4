using System.Collections.Generic;

using Synoro.Core;
using Synoro.Util;
using Synoro.Products.TourPlanner.Model.Output;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;


namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    /// <summary>
    ///   Abstract class for SolvingUnits that split a tour into two tours of the same
    ///   transporter, the second one following the first.
    /// </summary>
    internal abstract class SplitToursUnit : SolvingUnit<Solution, InputData>
    {
        protected Randomizer random = new Randomizer();

        /// <summary>
        /// Parallel lists filled by SelectLocation: transporter assignment, tour and the position
        /// of the first shipment of the second tour.
        /// </summary>
        protected List<int> posTA = new List<int>();
        protected List<int> posTour = new List<int>();
        protected List<int> posSplit = new List<int>();

        protected SplitToursUnit() : base(ParallelizationType.NotParallel)
        {
        }

        /// <summary>
        ///   Chooses the tours to split and where.
        /// </summary>
        protected abstract void SelectLocation(Solution s);

        /// <summary>
        /// Splits one randomly chosen candidate; false when there is none.
        /// </summary>
        public override bool Work(Solution solution)
        {
            SelectLocation(solution);
            if (posTA.Count == 0)
            {
                return false;
            }
            int i = random.NextUnsynchronized(0, posTA.Count);
            TransporterAssignment ta = solution.GetMutableTransporterAssignment(posTA[i]);
            Tour newTour = ta.SplitTour(posTour[i], posSplit[i]);
            ta.InsertTour(newTour, posTour[i] + 1);
            solution.Update();
            return true;
        }
    }
}
