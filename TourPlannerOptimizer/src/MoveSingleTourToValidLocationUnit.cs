/*
 * Moves the only tour of a transporter assignment into another assignment that already has tours
 * and can take it. The unit is checked and valid-only in MoveTourToNewTransporterUnit terms, so it
 * runs only on solutions with zero invalidity and trusts FirstTourInsertPosition instead of
 * CanInsertTour. IsRelevant gates its use by how much the input weighs the use of transporters.
 * SelectPositions records at most one move.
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

    class MoveSingleTourToValidLocationUnit : MoveTourToNewTransporterUnit
    {
        protected MoveSingleTourToValidLocationUnit(int maxChanges) : base(maxChanges, true, false)
        {
        }

        public override SolvingUnit<Solution, InputData> Copy()
        {
            return new MoveSingleTourToValidLocationUnit(mMaxChanges);
        }

        /// <summary>
        /// 'new' hides the base member of the same name, so this version is only reached through
        /// the static type MoveSingleTourToValidLocationUnit. The threshold is strict: an
        /// ImportanceUsedTransporters of exactly 0.01 is not relevant.
        /// </summary>
        public static new bool IsRelevant(InputData input)
        {
            // einfache Transporter müssen zumindest in einem von 100 Fällen verwendet werden
            // ansonsten macht es keinen Sinn, diese mit unseren Bewegungsoperationen zu verwenden
            return input.ImportanceUsedTransporters > 0.01;
        }

        protected override bool SelectPositions(Solution solution, ReadOnlyTransporterAssignment ta, List<ReadOnlyTransporterAssignment> transporterAssignments)
        {
            mTourPositions.Clear();
            mNewTA.Clear();
            mNewTour.Clear();

            // Only assignments with exactly one tour are considered, so a successful move leaves
            // the source assignment without tours.
            if (ta.Tours.Count != 1)
                return false;
            var t = ta.Tours[0];

            for (int tAIndex = 0; tAIndex < transporterAssignments.Count; tAIndex++)
            {
                var newTa = transporterAssignments[tAIndex];
                // Targets without tours are skipped, so the tour is only merged into transporters
                // already in use.
                if (newTa.Tours.Count == 0)
                    continue;

                // The source assignment is also in the list. If it is the first fit, Work finds
                // source equal to target and makes no move.
                int foundPosition = newTa.FirstTourInsertPosition(t);
                if (foundPosition != -1)
                {
                    mNewTA.Add(tAIndex);
                    mNewTour.Add(foundPosition);
                    // The moved tour is always index 0, the only tour of the source.
                    mTourPositions.Add(0);
                    return true;
                }
            }

            return false;
        }

        public static new List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
        {
            return new List<SolvingUnit<Solution, InputData>>()
                {
                    (SolvingUnit<Solution, InputData>)new MoveSingleTourToValidLocationUnit(1),
                };
        }
    }
}
