/*
 * Picks one tour from each of two different used transporters, puts the shipments of both tours in
 * one pool, and has the solution split the pool into two lists. Each shipment that the split puts
 * in a list but that is not yet in that list's tour is moved there from the other tour and
 * appended at the end. When the result is true, both tours are then passed to OptimizeTour and the
 * solution is updated.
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
    class RedistributeRandomToursUnit : SolvingUnit<Solution, InputData>
    {
        protected Randomizer random = new Randomizer();

        public RedistributeRandomToursUnit()
            : base(ParallelizationType.Intra)
        {
        }

        public override bool Work(Solution s)
        {
            var solverSolution = ((ManagedSolution)s).Value;

            List<ReadOnlyTransporterAssignment> usedTas = s.GetUsedTransporterAssignments();
            // Two distinct transporters are needed; with fewer, the solution is left unchanged.
            if (usedTas.Count < 2)
            {
                return false;
            }

            random.RandomShuffle(usedTas);

            int posTour1, posTour2;
            TransporterAssignment ta1, ta2;
            if (!GetPositions(s, out ta1, out ta2, out posTour1, out posTour2, usedTas))
            {
                return false;
            }

            List<AssignedShipment> shipments = new List<AssignedShipment>();
            Tour tour1 = ta1.MutableTours[posTour1];
            Tour tour2 = ta2.MutableTours[posTour2];
            shipments.AddRange(tour1.MutableAssignments);
            shipments.AddRange(tour2.MutableAssignments);

            List<ReadOnlyAssignedShipment> shipments1, shipments2;
            // How the pooled shipments are split is decided by DistributeShipments; the first list
            // belongs to tour1 and the second to tour2.
            s.DistributeShipments(shipments, out shipments1, out shipments2);

            bool changed = CheckShipmentList(ta1, posTour1, ta2, posTour2, tour1, shipments1);
            // &= runs the second check even when the first returned false. The result is true only
            // when both checks moved at least one shipment.
            changed &= CheckShipmentList(ta2, posTour2, ta1, posTour1, tour2, shipments2);

            if (changed)
            {
                ta1.OptimizeTour(posTour1);
                ta2.OptimizeTour(posTour2);

                s.Update();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The first shuffled transporter is always ta1. The loop looks for a partner and stops at
        /// the first pair in which one of the two chosen tours has a shipment count other than one.
        /// It fails only when both tours end up with exactly one shipment. Virtual, so subclasses
        /// can choose the pair differently.
        /// </summary>
        protected virtual bool GetPositions(Solution s, out TransporterAssignment ta1, out TransporterAssignment ta2, out int posTour1, out int posTour2, List<ReadOnlyTransporterAssignment> usedTas)
        {
            var ta1tmp = usedTas[0];
            posTour1 = random.Next(0, ta1tmp.Tours.Count);
            ReadOnlyTransporterAssignment ta2tmp = null;
            posTour2 = -1;

            for (int i = 1; i < usedTas.Count; i++)
            {
                ta2tmp = usedTas[i];

                posTour2 = random.Next(0, ta2tmp.Tours.Count);

                // If the tour from ta1 has a count other than one, the loop stops at the first
                // partner; otherwise it draws a new tour from each following transporter.
                if (ta1tmp.Tours[posTour1].Assignments.Count != 1)
                {
                    break;
                }

                if (ta2tmp.Tours[posTour2].Assignments.Count != 1)
                {
                    break;
                }
            }

            // Two single-shipment tours give nothing to redistribute; ta2tmp is not null here
            // because Work has already made sure there are at least two used transporters.
            if (ta1tmp.Tours[posTour1].Assignments.Count == 1)
            {
                if (ta2tmp.Tours[posTour2].Assignments.Count == 1)
                {
                    ta1 = null;
                    ta2 = null;
                    return false;
                }
            }

            ta1 = s.GetMutableTransporterAssignment(ta1tmp);
            ta2 = s.GetMutableTransporterAssignment(ta2tmp);
            return true;
        }

        /// <summary>
        /// Makes tour1 hold the shipments its list asks for: each shipment not already found in
        /// tour1 (compared with ==) is removed from the other tour and appended at the end of
        /// tour1. Returns whether any shipment moved.
        /// </summary>
        private static bool CheckShipmentList(TransporterAssignment ta1, int posTour1, TransporterAssignment ta2, int posTour2, Tour tour1, List<ReadOnlyAssignedShipment> shipments1)
        {
            bool changed = false;
            for (int i = 0; i < shipments1.Count; i++)
            {
                AssignedShipment shipment = (AssignedShipment)shipments1[i];
                bool found = false;
                for (int j = 0; j < tour1.Assignments.Count; j++)
                {
                    if (shipment == tour1.MutableAssignments[j])
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    ta2.RemoveAssignment(posTour2, shipment);
                    // Appending at Assignments.Count puts the shipment last; Work then calls
                    // OptimizeTour on both tours when the result is true.
                    ta1.InsertAssignment(shipment.Shipment, shipment.Amount, posTour1, tour1.Assignments.Count);
                    changed = true;
                }
            }

            return changed;
        }
    }
}
