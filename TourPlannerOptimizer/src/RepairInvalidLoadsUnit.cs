namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using System.Collections.Generic;

    using Synoro.Core;
    using Synoro.Products.TourPlanner.Model.Input;
    using Synoro.Products.TourPlanner.Model.Output;
    using Synoro.Util;
    using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

    /// <summary>
    /// Tries to repair load violations by moving or replacing shipments in transporter assignments which have available capacity.
    /// </summary>
    internal abstract class RepairInvalidLoadsUnit : SolvingUnit<Solution, InputData>
    {
        public RepairInvalidLoadsUnit() :
            base(ParallelizationType.RequiresParallelizationInThreads)
        { }

        private Randomizer random = new Randomizer();

        /// <summary>
        /// Repair an initial overload.
        /// </summary>
        /// <param name="s">The associated solution.</param>
        /// <param name="ta">The transporter assignment the tour belongs to.</param>
        /// <param name="posTour">Position of the tour within the transporter assignment.</param>
        /// <returns>Returns true if the repair work has succeeded.</returns>
        protected abstract bool repairInitialLoad(Solution s, ReadOnlyTransporterAssignment ta, int posTour);

        /// <summary>
        /// Repair an end overload.
        /// </summary>
        /// <param name="s">The associated solution.</param>
        /// <param name="ta">The transporter assignment the tour belongs to.</param>
        /// <param name="posTour">Position of the tour within the transporter assignment.</param>
        /// <returns>Returns true if the repair work has succeeded.</returns>
        protected abstract bool repairEndLoad(Solution s, ReadOnlyTransporterAssignment ta, int posTour);

        /// <summary>
        /// Works on a solution randomly repairing a load violation.
        /// </summary>
        /// <param name="s">Solution to modify.</param>
        /// <returns>Returns true is the operation suceeded.</returns>
        public override bool Work(Solution s)
        {
            // At most one tour is repaired per call, for one randomly chosen assignment.
            bool repaired = false;

            // Keep solvable solutions as they are
            if (0 == s.Invalidity)
            {
                return false;
            }

            var a = s.MutableTransporterAssignments;

            List<ReadOnlyTransporterAssignment> invalidUsed = s.GetUsedTransporterAssignments();

            // Shuffling spreads repairs across assignments over repeated calls.
            random.RandomShuffle(invalidUsed);

            var v = s.Value;

            foreach (ReadOnlyTransporterAssignment ta in invalidUsed)
            {
                List<Tour> emptyTours = new List<Tour>();

                for (int i = 0; i < ta.Tours.Count; i++)
                {
                    var tour = s.GetMutableTransporterAssignment(ta).MutableTours[i];

                    // The end load is only tried when the initial-load repair did not run or
                    // failed.
                    if (tour.InitialLoad > tour.Transporter.Capacity && repairInitialLoad(s, ta, i))
                    {
                        repaired = true;
                    }
                    else if (tour.EndLoad > tour.Transporter.Capacity && repairEndLoad(s, ta, i))
                    {
                        repaired = true;
                    }

                    // A repair can empty a tour. Such tours are collected and removed after the
                    // loop, so the tour indices i stay stable.
                    if (tour.Assignments.Count == 0)
                    {
                        emptyTours.Add(tour);
                    }

                    if (repaired)
                    {
                        break;
                    }
                }

                if (emptyTours.Count > 0)
                {
                    var mutable = s.GetMutableTransporterAssignment(ta);
                    foreach (Tour empty in emptyTours)
                    {
                        mutable.RemoveTour(empty);
                    }
                }

                if (repaired)
                {
                    break;
                }
            }

            // Update is called only after a change, to refresh derived values.
            if (repaired)
            {
                s.Update();
                return true;
            }

            return false;
        }
    }
}
