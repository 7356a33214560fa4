/*
 * Swaps the assignment before edge1 with the assignment at edge2, if CanSwapAssignments allows it.
 * For example, with edge1 3 and edge2 7, positions 2 and 7 are exchanged.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Output;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
	internal class RemoveLongEdgesStartEndUnit : RemoveLongEdgesUnit
	{
		protected override bool RemoveLongEdges(Solution s, ReadOnlyTransporterAssignment ta, int posTour, int edge1, int edge2)
		{
			// Edge 0 starts at the depot, so there is no assignment before it. Edge Count ends at
			// the depot, so there is no assignment at that index; both cases are refused.
			if (edge1 == 0 || edge2 == ta.Tours[posTour].Assignments.Count)
			{
				return false;
			}

			if (ta.CanSwapAssignments(posTour, edge1 - 1, posTour, edge2))
			{
				s.GetMutableTransporterAssignment(ta).SwapAssignmentsInTour(posTour, edge1 - 1, edge2);
				return true;
			}

			return false;
		}
	}
}
