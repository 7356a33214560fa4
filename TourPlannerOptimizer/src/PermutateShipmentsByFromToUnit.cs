/*
 * Orders a tour's assignments into the inherited mPermutation list by insertion sort on the
 * shipment's From value, with the To value breaking ties. Both values are read through GetFrom and
 * GetTo with the solution's input and true. Copy returns a fresh instance, and mPermutation is
 * cleared at the start of each call.
 */
namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    using Synoro.Core;
    using Synoro.Products.TourPlanner.Model.Input;
    using Synoro.Products.TourPlanner.Model.Output;
    using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

    /// <summary>
    /// Permutates shipments of all tours of a solution by ascending <see cref="Shipment.From"/> and <see cref="Shipment.To"/> attribute.
    /// </summary>
    internal class PermutateShipmentsByFromToUnit : PermutateShipmentsUnit
    {
        /// <summary>
        /// Clones the <see cref="PermutateShipmentsByFromToUnit"/>.
        /// </summary>
        /// <returns>Clone of the destinactive.</returns>
        public override SolvingUnit<Solution, InputData> Copy()
        {
            return new PermutateShipmentsByFromToUnit();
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

                // Each assignment goes before the first entry with a larger From, or an equal From
                // and larger To. Example: (From,To) a(5,2), b(3,9), c(5,1) gives [b], then [b,a],
                // then [b,c,a].
                for (int j = 0; j < mPermutation.Count; j++)
                {
                    if (oAss.Shipment.GetFrom(s.Input, true) < mPermutation[j].Shipment.GetFrom(s.Input, true))
                    {
                        mPermutation.Insert(j, oAss);

                        found = true;
                        break;
                    }
                    else if (oAss.Shipment.GetFrom(s.Input, true) == mPermutation[j].Shipment.GetFrom(s.Input, true))
                    {
                        if (t.Assignments[i].Shipment.GetTo(s.Input, true) < mPermutation[j].Shipment.GetTo(s.Input, true))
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
