/*
 * Tries one tour reordering per call. The used transporter assignments are shuffled, and for each
 * that has tours, OptimizeTourWithoutTimeCheck runs on one randomly chosen tour. The first success
 * stops the scan, updates the solution and returns true. If none reports success, Update is
 * skipped and false is returned.
 */
using System;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using static Synoro.Core.ParallelizationType;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    public class OptimizeToursWithoutTimeCheckUnit : SolvingUnit<Solution, InputData>
    {
        private Randomizer random = new Randomizer();

        public OptimizeToursWithoutTimeCheckUnit() : base(Sequential) { }

        public override bool Work(Solution s)
        {
            bool optimized = false;
            var tas = s.GetUsedTransporterAssignments();
            random.RandomShuffle(tas);
            for (int i = 0; i < tas.Count; i++)
            {
                var ta = tas[i];
                if (ta.Tours.Count > 0)
                {
                    // Each transporter assignment gets only one random tour per call.
                    if (s.GetMutableTransporterAssignment(ta).OptimizeTourWithoutTimeCheck(random.Next(0, ta.Tours.Count)))
                    {
                        optimized = true;
                        break;
                    }
                }
            }
            if (optimized)
            {
                s.Update();
                return true;
            }
            return false;
        }
    }
}
