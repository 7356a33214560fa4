/*
 * Orders a tour's assignments into the inherited mPermutation list by insertion sort on the
 * shipment's To value, with the From value breaking ties. This is the same scheme as the From/To
 * variant with the keys swapped. Copy returns a fresh instance, and mPermutation is cleared at the
 * start of each call.
 */
namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using Synoro.Core;
    using Synoro.Products.TourPlanner.Model.Input;
    using Synoro.Products.TourPlanner.Model.Output;
    using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

    /// <summary>
    /// Permutates shipments of all tours of a solution by ascending <see cref="Shipment.To"/> and <see cref="Shipment.From"/> attribute.
    /// </summary>
    internal class PermutateShipmentsByToFromUnit : PermutateShipmentsUnit
    {
        /// <summary>
        /// Clones the <see cref="PermutateShipmentsByToFromUnit"/>.
        /// </summary>
        /// <returns>Clone of the destinactive.</returns>
        public override SolvingUnit<Solution, InputData> Copy()
        {
            return new PermutateShipmentsByToFromUnit();
        }

        protected override void Permutate(Solution s, ReadOnlyTour t)
        {
            // Cleared because the list is reused across tours; without this, earlier results would
            // mix in.
            mPermutation.Clear();

            for (int i = 0; i < t.Assignments.Count; i++)
            {
                bool found = false;
                ReadOnlyAssignedShipment oAss = t.Assignments[i];

                // Each assignment goes before the first entry with a larger To, or an equal To and
                // larger From. Example: (To,From) a(5,2), b(3,9), c(5,1) gives [b], then [b,a],
                // then [b,c,a].
                for (int j = 0; j < mPermutation.Count; j++)
                {
                    if (oAss.Shipment.GetTo(s.Input, true) < mPermutation[j].Shipment.GetTo(s.Input, true))
                    {
                        mPermutation.Insert(j, oAss);

                        found = true;
                        break;
                    }
                    else if (oAss.Shipment.GetTo(s.Input, true) == mPermutation[j].Shipment.GetTo(s.Input, true))
                    {
                        if (t.Assignments[i].Shipment.GetFrom(s.Input, true) < mPermutation[j].Shipment.GetFrom(s.Input, true))
                        {
                            mPermutation.Insert(j, oAss);

                            found = true;
                            break;
                        }
                    }
                }

                // No larger key was found, so it is appended. Equal keys therefore keep their
                // original order.
                if (!found)
                {
                    mPermutation.Add(oAss);
                }
            }
        }
    }
}
