using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
	/// <summary>
	///		Vertauscht zwei Sendungen einer Tour, um lange Kanten aus der Tour zu entfernen.
	/// </summary>
	class RemoveLongEdgesEndStartUnit : RemoveLongEdgesUnit
	{
		protected override bool RemoveLongEdges(Solution s, ReadOnlyTransporterAssignment ta, int posTour, int edge1, int edge2)
		{
			// The shipment at edge1 and the one before edge2 are the inner ends of the two long
			// edges; swapping them reconnects both edges.
			if (ta.CanSwapAssignments(posTour, edge1, posTour, edge2 - 1))
			{
				s.GetMutableTransporterAssignment(ta).SwapAssignmentsInTour(posTour, edge1, edge2 - 1);
				return true;
			}

			return false;
		}
	}
}
