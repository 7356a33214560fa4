/*
 * Hands the base distribution step every tour of one transporter, in order. The transporter is the
 * first one with tours in a shuffled copy of all transporter assignments, so it differs between
 * runs. The base class decrements posTour after removing an emptied tour, which keeps this index
 * walk in step.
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
    /// Wählt den ersten Transporter mit Touren und gibt nacheinander alle seine Touren zum Verteilen zurück.
    /// </summary>
    public class DistributeSameTransporterToursUnit : DistributeToursUnit
	{
		private Randomizer random = new Randomizer();


		public DistributeSameTransporterToursUnit(int maxChanges, int maxTries)
			: base(maxChanges, maxTries, false)
		{
		}

		protected override bool GetTour(Solution s, ref int posTour, ref int posTa, ref List<ReadOnlyTransporterAssignment> transporters)
		{
			if (transporters == null)
			{
				// Copies all assignments, not only the used ones, so transporters without tours
				// are in the list and are skipped below.
				transporters = new List<ReadOnlyTransporterAssignment>(s.TransporterAssignments);
				random.RandomShuffle(transporters);
			}

			// The transporter is picked only once per run; after that, posTa stays fixed until its
			// tours run out.
			if (posTa == -1)
			{
				for (int i = 0; i < transporters.Count; i++)
				{
					if (transporters[i].Tours.Count != 0)
					{
						posTa = i;
						break;
					}
				}
			}

			if (posTa != -1)
			{
				// Example: with tours 0, 1 and 2, the calls return 0, 1 and 2. If tour 1 is
				// emptied and removed, the base class sets posTour back to 0, so the next call
				// returns the tour that moved into slot 1.
				posTour++;

				if (posTour < transporters[posTa].Tours.Count)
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
				new DistributeSameTransporterToursUnit(100, 100)
			};
		}
	}
}
