/*
 * Rewires a tour for the pair of edges found by the base class by making two swaps. It swaps the
 * assignments at edge1 and edge2, then the ones right after each. For example, with edge1 2 and
 * edge2 5, positions 2↔5 and 3↔6 are swapped.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Output;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    /// <summary>
    /// Verbindet das Ende von Kante 1 mit dem Ende von Kante 2.
    /// </summary>
	public class RemoveLongEdgesEndNextUnit : RemoveLongEdgesUnit
	{
		protected override bool RemoveLongEdges(Solution s, ReadOnlyTransporterAssignment ta, int posTour, int edge1, int edge2)
		{
			// edge2 + 1 must still be an assignment index; when edge2 is the last index, or the
			// edge back to the depot, no move is made.
			if (edge2 >= ta.Tours[posTour].Assignments.Count - 1)
			{
				return false;
			}

			TransporterAssignment mutableTa = s.GetMutableTransporterAssignment(ta);
			mutableTa.SwapAssignmentsInTour(posTour, edge1, edge2);
			mutableTa.SwapAssignmentsInTour(posTour, edge1 + 1, edge2 + 1);

			return true;
		}
	}
}
