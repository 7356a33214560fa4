/*
 * For each transporter assignment, this picks at most one tour, and a shipment index in it, where
 * a tour whose driving time exceeds the input's maximum tour duration is to be split.
 * SelectLocation writes these choices into the parallel lists posTA, posTour and posSplit, one
 * entry per selected assignment.
 */
using Synoro.Core;
using Synoro.Util;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;


namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    /// <summary>
    ///   This SolvingUnit splits tours that exceed the maximum driving time into two tours.
    /// </summary>
    internal class  SplitLongToursUnit : SplitToursUnit
    {
        override public SolvingUnit<Solution, InputData> Copy()
        {
            return new SplitLongToursUnit();
        }

        protected override void SelectLocation(Solution s)
        {
            // The lists are reused between calls and must stay the same length, so all three are
            // cleared together.
            posTA.Clear();
            posTour.Clear();
            posSplit.Clear();
            for (int i = 0, n = s.TransporterAssignments.Count; i < n; i++)
            {
                ReadOnlyTransporterAssignment ta = s.TransporterAssignments[i];
                if (ta.Tours.Count > 0)
                {
                    int candidateTour = -1;
                    int candidateSplit = -1;
                    // Later tours overwrite earlier candidates, so the last qualifying tour of an
                    // assignment is the one kept.
                    for (int t = 0, m = ta.Tours.Count; t < m; t++)
                    {
                        if (ta.Tours[t].Assignments.Count > 1)
                        {

                            // Consider the tours without starting and end points
                            double d = 0.0;
                            bool change = false;
                            for (int j = 0, k = ta.Tours[t].Assignments.Count; j < k; j++)
                            {

                                d += ta.Tours[t].GetDrivingTime(j);
                                // j > 0 keeps the split from falling before the first shipment,
                                // and the sum restarts after each split. With a limit of 10 and
                                // times 4, 5, 3, the sums are 4, 9, 12, so the split is at 2.
                                if ((j > 0) && (d > s.Input.MaxTourDuration))
                                {
                                    candidateTour = t;
                                    candidateSplit = j;
                                    d = 0.0;
                                    change = true;
                                }
                            }

                            // Consider the last tour until the driver comes back home
                            d += ta.Tours[t].GetDrivingTime(ta.Tours[t].Assignments.Count);
                            // The return leg only counts when no earlier split was found, and then
                            // d holds the whole tour's time. With times 4, 3 and a return of 5,
                            // the total 12 exceeds 10, so the split is at index 1.
                            if ((!change) && (d > s.Input.MaxTourDuration))
                            {
                                candidateTour = t;
                                candidateSplit = ta.Tours[t].Assignments.Count - 1;
                            }
                        }
                    }

                    if (candidateTour > -1)
                    {
                        posTA.Add(i);
                        posTour.Add(candidateTour);
                        posSplit.Add(candidateSplit);
                    }
                }
            }
        }
    }
}
