/*
 * Builds starting solutions by clearing the solution and calling CreateWideSolution with a
 * shipment order that changes from call to call. The call counter mCount is static, so it is
 * shared by every instance of the unit. The first call passes no order. The second passes
 * shipments sorted by time-window width, and later calls pass shuffled ones. After ten calls the
 * unit inactivates itself.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using System.Linq;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    class WideStarterUnit : SolvingUnit<Solution, InputData>
    {
        static private int mCount = 0;
        private Randomizer random = new Randomizer();

        public WideStarterUnit() : base(ParallelizationType.Normal)
        {
        }

        public override bool Work(Solution s)
        {
            // The solution is cleared first, so any earlier content is discarded.
            s.Clear();
            Shipment[] shipments = null;
            if (mCount > 1)
            {
                shipments = s.Input.Shipments.ToArray();
                random.RandomShuffle(shipments);
            }
            else if (mCount == 1)
                shipments = s.Input.Shipments.OrderBy(x => (x.To - x.From).TotalSeconds).ToArray();

            // For the very first call shipments is still null.
            s.CreateWideSolution(false, shipments);
            s.Update();
            mCount++;
            // mCount counts up from 0, so the tenth call inactivates the unit.
            if (mCount >= 10)
                Inactivate();
            // Every call reports a change, since the solution is always rebuilt.
            return true;
        }
    }
}
