/*
 * Builds a new start solution with the wide construction. The shipment order it passes depends on
 * a call counter shared by all instances: the first call passes no order (null), the second sorts
 * by time window length, and later calls shuffle randomly. After ten calls the unit deactivates
 * itself.
 */
using System.Linq;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
	/// <summary>
	///		Generiert eine neue Lösung auf die breite Art.
	/// </summary>
	class BestWideStarterUnit : SolvingUnit<Solution, InputData>
	{
		/// <summary>
		/// Static, so every instance of this unit shares one count and the limit of ten applies to
		/// all of them together.
		/// </summary>
		private static int mCount = 0;

		private Randomizer random = new Randomizer();


		public BestWideStarterUnit()
			: base(ParallelizationType.Intra)
		{
		}

		public override bool Work(Solution s)
		{
			s.Clear();

			Shipment[] reservations = null;

			if (mCount > 1)
			{
				reservations = s.Input.Shipments.ToArray();
				random.RandomShuffle(reservations);
			}
			else if (mCount == 1)
			{
                // Sorts ascending by window length in seconds, so a shipment with a one-hour
                // window comes before one with a four-hour window.
                reservations = s.Input.Shipments.OrderBy(x => (x.To - x.From).TotalSeconds).ToArray();
			}



            s.CreateWideSolution(true, reservations);
			s.Update();
			mCount++;

			// The counter is compared after the increment, so the tenth call still builds its
			// solution before the unit deactivates.
			if (mCount == 10)
			{
				Inactivate();
			}

			return true;
		}
	}
}
