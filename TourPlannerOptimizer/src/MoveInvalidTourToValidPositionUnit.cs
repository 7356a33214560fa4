/*
 * Moves one tour out of a transporter assignment into the first other transporter assignment that
 * can take it. It only runs on solutions that have some invalidity, because it passes
 * tryInvalidSolutions as true to MoveTourToNewTransporterUnit. SelectPositions records at most one
 * move in the base's three parallel lists, and the base's Work carries that move out. Positions
 * are taken from FirstTourInsertPosition, so the unit is flagged as checked and Work skips its own
 * CanInsertTour test.
 */
using System.Collections.Generic;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using Core;
    using Model.Output;
    using Optimizer;
    using Model.Input;
    using Util;
    using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;
    using System.Collections.Generic;

    class MoveInvalidTourToValidPositionUnit : MoveTourToNewTransporterUnit
    {
        /// <summary>
        /// The two true arguments are isChecked and tryInvalidSolutions of the base constructor.
        /// </summary>
        public MoveInvalidTourToValidPositionUnit(int maxChanges) : base(maxChanges, true, true)
        {
        }

        public override SolvingUnit<Solution, InputData> Copy()
        {
            return new MoveInvalidTourToValidPositionUnit(mMaxChanges);
        }

        protected override bool SelectPositions(Solution solution, ReadOnlyTransporterAssignment ta, List<ReadOnlyTransporterAssignment> transporterAssignments)
        {
            mTourPositions.Clear();
            mNewTA.Clear();
            mNewTour.Clear();

            // tourIndexes is filled with 0..Count-1 and is not shuffled, so tours are examined in
            // their stored order.
            int[] tourIndexes = new int[ta.Tours.Count];
            for (int tourIndex = 0; tourIndex < tourIndexes.Length; tourIndex++)
                tourIndexes[tourIndex] = tourIndex;
            for (int tourPos = 0; tourPos < tourIndexes.Length; tourPos++)
            {
                var t = ta.Tours[tourIndexes[tourPos]];
                // A time-invalid tour is skipped when its TourStartDate is not earlier than the
                // value from GetPreviousStop for that tour. Time-valid tours and other invalid
                // tours go on to the search.
                if (!t.TimeValidity)
                {
                    // ist die Tour sogar am Depot spät dran?
                    if (t.TourStartDate >= ta.GetPreviousStop(tourIndexes[tourPos]))
                        continue;
                }

                for (int targetTAIndex = 0; targetTAIndex < transporterAssignments.Count; targetTAIndex++)
                {
                    var targetTA = transporterAssignments[targetTAIndex];
                    // -1 means the tour fits nowhere in targetTA. The list includes ta itself, and
                    // if ta is the first fit, Work sees source equal to target and makes no move
                    // for it.
                    int newTour = targetTA.FirstTourInsertPosition(t);
                    if (newTour != -1)
                    {
                        // The stored target index points into the transporterAssignments list
                        // passed in, which Work also uses to look up the target.
                        mNewTA.Add(targetTAIndex);
                        mNewTour.Add(newTour);
                        mTourPositions.Add(tourIndexes[tourPos]);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Offers one instance that makes at most one change per Work call.
        /// </summary>
        public static new List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
        {
            return new List<SolvingUnit<Solution, InputData>>()
                {
                    (SolvingUnit<Solution, InputData>)new MoveInvalidTourToValidPositionUnit(1),
                };
        }
    }
}
