/*
 * Moves a randomly chosen tour to a random position in a randomly chosen transporter assignment.
 * It passes isChecked and tryInvalidSolutions as false to MoveTourToNewTransporterUnit, so it only
 * runs on valid solutions. Each move is tested with CanInsertTour in Work before it is applied.
 * SelectPositions fills the base's three lists with exactly one entry, or returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using Core;
    using Model.Output;
    using Optimizer;
    using Model.Input;
    using Util;
    using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;
    using System.Collections.Generic;
    using System.Linq;

    class MoveRandomTourToRandomLocationUnit : MoveTourToNewTransporterUnit
    {
        /// <summary>
        /// The constructor is protected, so CreateParameterized is how an instance is made.
        /// </summary>
        protected MoveRandomTourToRandomLocationUnit(int maxChanges) : base(maxChanges, false, false)
        {
        }

        public override SolvingUnit<Solution, InputData> Copy()
        {
            return new MoveRandomTourToRandomLocationUnit(mMaxChanges);
        }

        protected override bool SelectPositions(Solution solution, ReadOnlyTransporterAssignment ta, List<ReadOnlyTransporterAssignment> transporterAssignments)
        {
            mTourPositions.Clear();
            mNewTA.Clear();
            mNewTour.Clear();

            // The tour to move is any index in 0..Count-1 of the source assignment. Work only
            // calls this when that count is above zero.
            mTourPositions.Add(mRandom.NextUnsynchronized(0, ta.Tours.Count));
            // The target index points into the shuffled list of used assignments that Work passes
            // in. It may equal the source, and Work then skips the move.
            mNewTA.Add(mRandom.NextUnsynchronized(0, transporterAssignments.Count));

            // wenn der Transporter noch nicht verwendet worden ist
            if (transporterAssignments[mNewTA.Last()].Tours.Count == 0)
                return false;

            // "Tours.Count + 1" erlaubt es, am Ende einzufügen
            mNewTour.Add(mRandom.NextUnsynchronized(0, transporterAssignments[mNewTA[0]].Tours.Count + 1));

            // The chosen position is not checked here. Work rejects it when CanInsertTour fails.
            return true;
        }

        public static new List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
        {
            return new List<SolvingUnit<Solution, InputData>>()
                {
                    (SolvingUnit<Solution, InputData>)new MoveRandomTourToRandomLocationUnit(1),
                };
        }
    }
}
