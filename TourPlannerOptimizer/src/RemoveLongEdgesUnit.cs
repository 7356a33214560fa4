/*
 * Picks a random tour with at least ten assignments and searches it for the first pair of edges
 * where a reconnection would lower the combined travel duration. It hands that pair to the
 * subclass's RemoveLongEdges, and updates the solution only if the subclass changes the tour. Edge
 * k runs from assignment k - 1 to assignment k, with the depot standing in at both ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
	public abstract class RemoveLongEdgesUnit : SolvingUnit<Solution, InputData>
	{
		protected abstract bool RemoveLongEdges(Solution s, ReadOnlyTransporterAssignment ta, int posTour, int edge1, int edge2);


		private Randomizer random = new Randomizer();


		public RemoveLongEdgesUnit()
			: base(ParallelizationType.Intra)
		{
		}

		public override bool Work(Solution s)
		{
			ReadOnlyTransporterAssignment ta = null;
			int posTour; 
			if (!SelectTour(s, out ta, out posTour))
			{
				return false;
			}

			ReadOnlyTour tour = ta.Tours[posTour];

			int edge1, edge2;
			if (FindLongEdges(s, tour, out edge1, out edge2))
			{
				if (RemoveLongEdges(s, ta, posTour, edge1, edge2))
				{
					s.Update();
					return true;
				}

				return false;
			}

			return false;
		}

		private bool SelectTour(Solution s, out ReadOnlyTransporterAssignment ta, out int posTour)
		{
			List<ReadOnlyTransporterAssignment> transporters = s.GetUsedTransporterAssignments();
			random.RandomShuffle(transporters);

			// At most 100 transporters are tried, each with one random tour; if none of those
			// tours is large enough, the unit does nothing.
			for (int i = 0; i < System.Math.Min(transporters.Count, 100); i++)
			{
				ta = transporters[i];
				posTour = random.Next(0, ta.Tours.Count);

				// More than nine means ten or more assignments, which leaves room for the index
				// offsets used by the subclasses.
				if (ta.Tours[posTour].Assignments.Count > 9)
				{
					return true;
				}
			}

			ta = null;
			posTour = -1;
			return false;
		}

		/// <summary>
		/// Stops at the first improving pair, not the best one. edge1 = i is the edge into
		/// assignment i (from the depot when i is 0). edge2 = j is the edge from assignment j - 1
		/// into assignment j (into the depot when j is Count). The rule j ≥ i + 2 keeps the two
		/// edges apart.
		/// </summary>
		private bool FindLongEdges(Solution s, ReadOnlyTour tour, out int edge1, out int edge2)
		{
			Location depot = s.Input.Depot;
			Location edge1Start = depot;

			for (int i = 0; i < tour.Assignments.Count - 1; i++)
			{
				Location edge1End = tour.Assignments[i].Shipment.Location;
				Location edge2Start = tour.Assignments[i + 1].Shipment.Location;

				for (int j = i + 2; j <= tour.Assignments.Count; j++)
				{
					// j equal to Count marks the final edge back to the depot.
					Location edge2End = j != tour.Assignments.Count ? tour.Assignments[j].Shipment.Location : depot;

					if (FindLongEdges(tour, edge1Start, edge1End, edge2Start, edge2End))
					{
						edge1 = i;
						edge2 = j;
						return true;
					}

					// The end of this edge is the start of the next edge2, so each edge is built
					// from neighbouring locations.
					edge2Start = edge2End;
				}

				edge1Start = edge1End;
			}

			edge1 = -1;
			edge2 = -1;
			return false;
		}

		private bool FindLongEdges(ReadOnlyTour tour, Location edge1Start, Location edge1End, Location edge2Start, Location edge2End)
		{
			// Uses the tour's transporter durations. Example: old edges 10 + 12 = 22 and new
			// connections 8 + 9 = 17, so 17 < 22 and the pair is reported.
			int edgeLength = tour.Transporter.GetDuration(edge1Start, edge1End) + tour.Transporter.GetDuration(edge2Start, edge2End);
			int newEdgeLength = tour.Transporter.GetDuration(edge1Start, edge2Start) + tour.Transporter.GetDuration(edge1End, edge2End);

			return newEdgeLength < edgeLength;
		}
	}
}
