/*
 * Base for units that empty chosen tours by moving their shipments into other tours. Work asks the
 * subclass's GetTour for the next tour again and again. GetTour keeps its own position through
 * posTour, posTa and the lazily filled transporters list, which Work holds across the calls. Each
 * shipment of the chosen tour goes to the first tour elsewhere that reports an insert position.
 * Emptied tours are removed, and the solution is updated only if at least one shipment moved.
 */
using System;
using System.Collections.Generic;
using Synoro.Core;
using Synoro.Core.Internal;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    /// <summary>
    /// Basisklasse für Units, die aus einer Lösung Touren auswählen und deren Sendungen in andere Touren verschieben.
    /// Es werden höchstens 'maxTries' Touren ausgewählt und nach 'maxChanges' geänderten Touren abgebrochen.
    /// </summary>
    public abstract class DistributeToursUnit : SolvingUnit<Solution, InputData>
	{
		/// <summary>
		///		Maximale Anzahl geänderter Touren
		/// </summary>
		private int mMaxChanges;
		/// <summary>
		/// Upper bound on GetTour calls per Work run; mMaxChanges can end the loop earlier.
		/// </summary>
		private int mMaxTries;
		/// <summary>
		/// Passed true by the subclass that targets invalid solutions; it decides which solutions
		/// Work skips.
		/// </summary>
		private bool mTryInvalidSolutions;


		protected DistributeToursUnit(int maxChanges, int maxTries, bool tryInvalidSolutions = false)
			: base(ParallelizationType.Intra)
		{
			mMaxChanges = maxChanges;
			mMaxTries = maxTries;
			mTryInvalidSolutions = tryInvalidSolutions;
		}

		protected abstract bool GetTour(Solution s, ref int posTour, ref int posTa, ref List<ReadOnlyTransporterAssignment> transporters);

		public override bool Work(Solution s)
		{
			// With the flag false, only valid solutions (invalidity zero) are processed; with the
			// flag true, only invalid ones. A mismatch returns false without touching the
			// solution.
			if ((s.Invalidity == 0d) == mTryInvalidSolutions)
			{
				return false;
			}

			var solverSolution = ((ManagedSolution)s).Value;

			bool result = false;
			List<ReadOnlyTransporterAssignment> transporters = null;

			int posTour = -1;
			int posTa = -1;
			int shipmentsChanged = 0;

			if (mMaxChanges > 1)
			{
				var mutableTransporterAssignments = s.MutableTransporterAssignments;
			}

			for (int i = 0; i < mMaxTries; i++)
			{
				if (!GetTour(s, ref posTour, ref posTa, ref transporters))
				{
					break;
				}

				ReadOnlyTransporterAssignment ta = transporters[posTa];
				ReadOnlyTour tour = ta.Tours[posTour];
				Tour tour2 = null;
				// Saved before any removal, so the count after the loop shows whether this tour
				// lost shipments.
				int tourCount = tour.Assignments.Count;
				// read-only in order to improve performance
				TransporterAssignment mutableTa = null;

				int j = 0;
				while (j < tour.Assignments.Count)
				{
					ReadOnlyAssignedShipment s2 = tour.Assignments[j];
					bool moved = false;

					for (int k = 0; k < transporters.Count && !moved; k++)
					{
						ReadOnlyTransporterAssignment ta2 = transporters[k];

						for (int l = 0; l < ta2.Tours.Count; l++)
						{
							// Compared by reference; after the first move, tour points to the
							// mutable tour, so this skips the source tour in either form.
							if (ta2.Tours[l] != tour)
							{
								// The first tour that reports a position (not -1) takes the
								// shipment; there is no ranking between candidate tours.
								int p = ta2.FirstAssignmentInsertPosition(l, s2.Shipment, s2.Amount, 0, -1);
								if (p != -1)
								{
									// The source assignment is made mutable only on its first
									// move. Its list slot and the tour reference are replaced, so
									// later lookups and reference checks see the mutable version.
									if (mutableTa == null)
									{
										mutableTa = s.GetMutableTransporterAssignment(ta);
										transporters[posTa] = mutableTa;
										tour2 = mutableTa.MutableTours[posTour];
										tour = tour2;
									}

									mutableTa.RemoveAssignment(posTour, j);
									TransporterAssignment mutableTa2 = s.GetMutableTransporterAssignment(ta2);
                                    transporters[k] = mutableTa2;
                                    // The list slot is replaced here too, so later iterations work
                                    // on the mutable target assignment.
                                    mutableTa2.InsertAssignment(s2.Shipment, s2.Amount, l, p);

									result = true;
									moved = true;
									break;
								}
							}
						}
					}

					// j only advances when nothing moved: a removal shifts the next shipment into
					// slot j, so j must stay.
					if (!moved)
					{
						j++;
					}
				}

				if (tour2 != null && tourCount > tour2.Assignments.Count)
				{
					// Despite its name, this counts tours that lost at least one shipment, not
					// single shipments; mMaxChanges bounds this count.
					shipmentsChanged++;
				}

				if (tour2 != null && tour2.Assignments.Count == 0)
				{
					s.GetMutableTransporterAssignment(ta).RemoveTour(posTour);
					// Steps back over the removed tour so that a GetTour walking tours by index,
					// such as the one that increments posTour, lands on the tour that moved into
					// this slot.
					posTour--;
				}

				if (shipmentsChanged >= mMaxChanges)
				{
					break;
				}
			}

			if (result)
			{
				s.Update();
				return true;
			}

			return false;
		}

		public override string CreateName()
		{
			// Adds both limits to the name, for example "(1,10)".
			return base.CreateName() + "(" + mMaxChanges + "," + mMaxTries + ")";
		}
	}
}
