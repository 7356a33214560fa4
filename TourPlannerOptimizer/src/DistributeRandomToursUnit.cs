/*
 * Hands out tours to the base distribution step, one at a time from a shuffled list of used
 * transporters. Each transporter with at least one tour gives one randomly chosen tour, until the
 * list is used up.
 */
using System;
using System.Collections.Generic;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    /// <summary>
    /// Wählt aus den benutzten Transportern nacheinander jeweils eine zufällige Tour zum Verteilen.
    /// </summary>
    public class DistributeRandomToursUnit : DistributeToursUnit
	{
		private Randomizer random = new Randomizer();


		public DistributeRandomToursUnit(int maxChanges, int maxTries)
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

			// Starts after the transporter returned last time, so each transporter is visited at
			// most once per Work run. On the first call posTa is -1 and the scan starts at 0.
			for (int i = posTa + 1; i < transporters.Count; i++)
			{
				ReadOnlyTransporterAssignment ta = transporters[i];

				if (ta.Tours.Count != 0)
				{
					// A random tour index in [0, Tours.Count); the base class may have changed
					// posTour since the last call, but that value is overwritten here.
					posTour = random.Next(0, ta.Tours.Count);
					posTa = i;
					return true;
				}
			}

			// Resets both positions to -1 when no transporter with tours is left, and returns
			// false so the base loop stops.
			posTour = -1;
			posTa = -1;
			return false;
		}

		public static List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
		{
			return new List<SolvingUnit<Solution, InputData>>
			{
				new DistributeRandomToursUnit(1, 10)
			};
		}
	}
}
