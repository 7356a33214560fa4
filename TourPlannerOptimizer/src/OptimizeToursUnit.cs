/*
 * Improves a solution by optimizing a single tour. Used transporter assignments are visited in
 * random order, and in each one a single random tour is handed to OptimizeTour on the mutable
 * assignment. The first tour that reports a change ends the search. The solution is then updated
 * and true is returned; if no tour improves, the solution is left untouched and false is returned.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    public class OptimizeToursUnit : SolvingUnit<Solution, InputData>
    {
        private Randomizer random = new Randomizer();

        public OptimizeToursUnit() : base(ParallelizationType.Normal)
        {
        }

        public override bool Work(Solution s)
        {
            bool foundAny = false;

            // zufällig die Transporter-Assignments durchgehen, die optimiert werden sollen
            var tAs = s.GetUsedTransporterAssignments();
            random.RandomShuffle(tAs);

            for (int tAindex = 0; tAindex < tAs.Count; tAindex++)
            {
                var ta = tAs[tAindex];
                // Assignments without tours are skipped, since there is no tour index to draw.
                if (ta.Tours.Count > 0)
                {
                    // Only one random tour per assignment is tried. A failed attempt moves on to
                    // the next assignment instead of trying other tours of the same one.
                    int tourIndex = random.Next(0, ta.Tours.Count);
                    if (s.GetMutableTransporterAssignment(ta).OptimizeTour(tourIndex))
                    {
                        foundAny = true;
                        break;
                    }
                }
            }

            if (foundAny)
            {
                s.Update();
                return true;
            }
            return false;
        }
    }
}
