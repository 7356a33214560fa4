/*
 * Picks the tour with the longest total driving time and gives it to the base distribution step,
 * which tries to move that tour's shipments into other tours. The base constructor is passed true,
 * so this unit only works on solutions whose invalidity is not zero.
 */
using System.Collections.Generic;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    /// <summary>
    /// Nimmt aus einer ungültigen Lösung die Tour mit der längsten Fahrzeit und verschiebt deren Sendungen in andere Touren.
    /// </summary>
    public class DistributeInvalidToursUnit : DistributeToursUnit
	{
		private Randomizer random = new Randomizer();


		public DistributeInvalidToursUnit(int maxChanges, int maxTries)
			: base(maxChanges, maxTries, true)
		{
		}

		protected override bool GetTour(Solution s, ref int posTour, ref int posTa, ref List<ReadOnlyTransporterAssignment> transporters)
		{
			if (transporters == null)
			{
				// The list is built only on the first call of a Work run, so the search below
				// happens once per run.
				transporters = s.GetUsedTransporterAssignments();
				// Shuffling first decides ties: with the strict comparison below, the first tour
				// found with the maximum driving time wins.
				random.RandomShuffle(transporters);

				int max = 0;

				for (int i = 0; i < transporters.Count; i++)
				{
					ReadOnlyTransporterAssignment ta = transporters[i];

					for (int j = 0; j < ta.Tours.Count; j++)
					{
						ReadOnlyTour tour = ta.Tours[j];

						if (tour.TotalDrivingTime > max)
						{
							max = tour.TotalDrivingTime;
							posTour = j;
							posTa = i;
						}
					}
				}

				// If every tour has zero driving time, nothing is chosen. Any later call finds the
				// list already set and also returns false, so Work handles at most one tour per
				// run.
				if (max > 0)
				{
					return true;
				}
			}

			posTour = -1;
			posTa = -1;
			return false;
		}

		public static List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
		{
			return new List<SolvingUnit<Solution, InputData>>
			{
				new DistributeInvalidToursUnit(1, 10)
			};
		}
	}
}
