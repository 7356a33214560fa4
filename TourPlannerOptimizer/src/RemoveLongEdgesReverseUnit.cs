/*
 * Applies the 2-opt move to the pair of edges chosen by the base class. It reverses the
 * assignments from edge1 through edge2 - 1. The two old edges are then replaced by the two
 * connections whose combined duration the base class found shorter.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    /// <summary>
    /// Kehrt den Abschnitt zwischen zwei Kanten um (2-Opt).
    /// </summary>
    	public class RemoveLongEdgesReverseUnit : RemoveLongEdgesUnit
	{
		protected override bool RemoveLongEdges(Solution s, ReadOnlyTransporterAssignment ta, int posTour, int edge1, int edge2)
		{
			// For example, with edge1 3 and edge2 7, the run at positions 3 to 6 is reversed, but
			// only if CanFlipAssignments allows it.
			if (ta.CanFlipAssignments(posTour, edge1, edge2 - 1))
			{
				s.GetMutableTransporterAssignment(ta).FlipAssignments(posTour, edge1, edge2 - 1);
				return true;
			}

			return false;
		}
	}
}
