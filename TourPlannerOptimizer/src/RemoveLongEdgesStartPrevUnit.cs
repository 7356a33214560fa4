/*
 * Makes two swaps, each taking the assignment two or one places before an edge. With edge1 3 and
 * edge2 7, positions 1↔5 and 2↔6 are swapped.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    /// <summary>
    /// Verbindet den Anfang von Kante 1 mit dem Ende von Kante 1.
    /// </summary>
    public class RemoveLongEdgesStartPrevUnit : RemoveLongEdgesUnit
	{
		protected override bool RemoveLongEdges(Solution s, ReadOnlyTransporterAssignment ta, int posTour, int edge1, int edge2)
		{
			// edge1 - 2 must be a valid index, so edge1 must be at least 2.
			if (edge1 < 2)
			{
				return false;
			}

			TransporterAssignment mutableTa = s.GetMutableTransporterAssignment(ta);
			mutableTa.SwapAssignmentsInTour(posTour, edge1 - 2, edge2 - 2);
			mutableTa.SwapAssignmentsInTour(posTour, edge1 - 1, edge2 - 1);

			return true;
		}
	}
}
