/*
 * Base for units that move whole tours from one transporter assignment to another. Work checks
 * whether the solution's validity matches the unit's mode, shuffles the used transporter
 * assignments, and asks the subclass's SelectPositions for moves per assignment. SelectPositions
 * fills three parallel lists: tour index in the source, target index into the shuffled list, and
 * insert position in the target. Work then applies those moves until mMaxChanges is reached and
 * calls Update once at the end. The lists are fields shared between SelectPositions and Work, so
 * SelectPositions must clear and refill them on each call.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using System.Collections.Generic;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    abstract class MoveTourToNewTransporterUnit : SolvingUnit<Solution, InputData>
    {
        /// <summary>
        /// Upper limit on moves applied in one Work call, counted across all source assignments.
        /// </summary>
        protected int mMaxChanges;
        /// <summary>
        /// When false, Work tests each move with CanInsertTour before applying it.
        /// </summary>
        private bool mChecked;
        /// <summary>
        /// Selects the mode: true runs only on solutions with nonzero Invalidity, false only on
        /// solutions with zero Invalidity.
        /// </summary>
        private bool mTryInvalidSolutions;
        protected Randomizer mRandom = new Randomizer();

        protected MoveTourToNewTransporterUnit(int maxChanges = 1, bool isChecked = false, bool tryInvalidSolutions = false) : base(ParallelizationType.Exclusive)
        {
            mMaxChanges = maxChanges;
            mChecked = isChecked;
            mTryInvalidSolutions = tryInvalidSolutions;
        }

        // diese Positionen sind als einzelne Einträge in den Listen selektiert
        protected List<int> mNewTA = new List<int>();
        protected List<int> mNewTour = new List<int>();
        protected List<int> mTourPositions = new List<int>();

        protected abstract bool SelectPositions(Solution solution, ReadOnlyTransporterAssignment ta, List<ReadOnlyTransporterAssignment> transporterAssignments);

        public override bool Work(Solution solution)
        {
            double vInitial = solution.Value;
            // Example: with mTryInvalidSolutions false, a solution with Invalidity 0.0 gives true
            // == false, so the unit works; one with Invalidity 0.3 gives false == false and the
            // unit returns false.
            if ((solution.Invalidity == 0.0) == mTryInvalidSolutions)
                return false;

            int count = 0;

            // die verwendeten TransporterAssignments in zufälliger Reihenfolge durchgehen
            var tAs = solution.GetUsedTransporterAssignments();
            mRandom.RandomShuffleUnsynchronized(tAs);

            foreach (var tA in tAs)
            {
                // Assignments without tours are skipped before SelectPositions is called.
                if (tA.Tours.Count > 0 && SelectPositions(solution, tA, tAs))
                {
                    for (int n = 0; n < mTourPositions.Count; n++)
                    {
                        // mNewTA indexes into tAs, the shuffled list, not into
                        // solution.TransporterAssignments.
                        var targetTA = tAs[mNewTA[n]];
                        // A move whose target is the source assignment is skipped and does not
                        // count.
                        if (tA != targetTA)
                        {
                            if (!mChecked)
                            {
                                if (!targetTA.CanInsertTour(mNewTour[n], tA.Tours[mTourPositions[n]]))
                                    continue;
                            }

                            // Tour in den Ziel-Transporter verschieben
                            var ta = solution.GetMutableTransporterAssignment(tA);
                            var newTa = solution.GetMutableTransporterAssignment(targetTA);
                            // The tour is read and inserted before RemoveTour, because the removal
                            // changes the tour indexes of the source. Source and target differ
                            // here, so inserting does not shift mTourPositions[n].
                            newTa.InsertTour(ta.MutableTours[mTourPositions[n]], mNewTour[n]);
                            ta.RemoveTour(mTourPositions[n]);
                            count++;
                            // mussten wir einen Tourplatz weiter verschieben, da wir in dieselbe Zielliste einfügen, und die alte Position vor der neuen war
                            for (int m = n + 1; m < mTourPositions.Count; m++)
                            {
                                // Example: moves n and m both go to the same target with positions
                                // 2 and 4. After inserting at 2, the old slot 4 is now slot 5, so
                                // mNewTour[m] is raised to 5.
                                if (mNewTA[m] == mNewTA[n] && mNewTour[m] >= mNewTour[n])
                                    mNewTour[m]++;
                            }
                            // This stops within the current assignment; the check after the inner
                            // loop also ends the outer loop.
                            if (count >= mMaxChanges)
                                break;
                        }
                    }
                }

                if (count >= mMaxChanges)
                    break;
            }

            if (count > 0)
            {
                // Update runs once after all moves, only when at least one move was made.
                solution.Update();
                return true;
            }
            return false;
        }
    }
}
