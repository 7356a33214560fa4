/*
 * Builds a new start solution with the deep construction, passing the input shipments in a
 * shuffled order. A call counter shared by all instances chooses the starting order before the
 * shuffle and deactivates the unit after nine calls.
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
	///		Generiert eine neue Lösung auf die tiefe Art.
	/// </summary>
	class DeepStarterUnit : SolvingUnit<Solution, InputData>
	{
		/// <summary>
		/// Static, so the nine-call limit is counted across every instance of this unit, not per
		/// instance.
		/// </summary>
		private static int mCount = 0;

		private Randomizer random = new Randomizer();


		public DeepStarterUnit()
			: base(ParallelizationType.Intra)
		{
		}

		public override bool Work(Solution s)
		{
			s.Clear();

			Shipment[] reservations = null;

			if (mCount == 0)
			{
                reservations = s.Input.Shipments.OrderBy(x => (x.To - x.From).TotalSeconds).ToArray();
            }
			else
			{
				reservations = s.Input.Shipments.ToArray();
			}

			// This shuffle runs on every call, including the first one, where the list has just
			// been sorted.
			random.RandomShuffle(reservations);

            s.CreateDeepSolution(false, reservations);
			s.Update();
			mCount++;

			if (mCount == 9)
			{
				Inactivate();
			}

			return true;
		}
	}
}
