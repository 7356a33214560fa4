/*
 * Hands the base distribution step, one at a time, the only tour of each used transporter that has
 * exactly one tour. The transporters are visited in shuffled order, and each is visited at most
 * once per Work run.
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
    /// Wählt nacheinander die Touren der Transporter, die genau eine Tour haben, zum Verteilen.
    /// </summary>
    public class DistributeSingleToursUnit : DistributeToursUnit
	{
		private Randomizer random = new Randomizer();


		public DistributeSingleToursUnit(int maxChanges, int maxTries)
			: base(maxChanges, maxTries, false)
		{
		}

		protected override bool GetTour(Solution s, ref int posTour, ref int posTa, ref List<ReadOnlyTransporterAssignment> transporters)
		{
			if (transporters == null)
			{
				transporters = s.GetUsedTransporterAssignments();
				random.RandomShuffle(transporters);
			}

			// Starts after the transporter returned last time, so repeated calls move forward
			// through the shuffled list. On the first call posTa is -1 and the scan starts at
			// index 0.
			for (int i = posTa + 1; i < transporters.Count; i++)
			{
				if (transporters[i].Tours.Count == 1)
				{
					// Only transporters with exactly one tour qualify, so that tour is always at
					// index 0.
					posTour = 0;
					posTa = i;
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
				new DistributeSingleToursUnit(1, 10)
			};
		}
	}
}
