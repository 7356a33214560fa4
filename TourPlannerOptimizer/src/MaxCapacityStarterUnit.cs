/*
 * Builds a fresh starting solution. After clearing it, the transporter assignments are visited in
 * a shuffled cycle. Each visit opens a new tour and fills it up to the transporter's capacity with
 * randomly picked shipments, turning to the largest shipment that still fits once the tour exists.
 * Placed shipments leave a working list sorted by descending amount, and the cycle ends after a
 * full round of visits places nothing. Leftovers are forced into one-shipment tours before Update
 * runs, and a static counter shared by all instances inactivates the unit on its tenth Work call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synoro.Core;
using Synoro.Core.Internal;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using static Synoro.Core.ParallelizationType;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    public class MaxCapacityStarterUnit : SolvingUnit<Solution, InputData>
    {
        private static int mCount;

        private Randomizer random = new Randomizer();

        public MaxCapacityStarterUnit() : base(Sequential) { }

        public override bool Work(Solution s)
        {
            s.Clear();
            var transporterAssignments = s.MutableTransporterAssignments.ToArray();
            random.RandomShuffle(transporterAssignments);
            var shipments = new List<Shipment>(ShipmentsOrderedByAmount(s));
            int unableCounter = 0;
            // i wraps to 0 below, so the array is cycled. unableCounter is reset on every
            // placement, so the loop stops after Length visits in a row that place nothing.
            for (int i = 0; i <= transporterAssignments.Length && unableCounter++ < transporterAssignments.Length; ++i)
            {
                if (i == transporterAssignments.Length)
                {
                    i = 0;
                }
                var ta = transporterAssignments[i];
                // Free space and tour index start fresh on each visit, so every productive visit
                // creates another tour on this transporter.
                int freeSpace = ta.Transporter.Capacity;
                int insertTourPos = -1;
                int unableShipmentsCounter = 0; //Counter for selected shipments which are unable to insert in this ta

                // A placement resets the pick counter, so 10 picks in a row without one end the
                // visit.
                while (shipments.Count > 0 && freeSpace > 0 && unableShipmentsCounter++ < 10)
                {
                    //Select random shipemnt
                    var shipment = shipments[random.Next(0, shipments.Count)];

                    //If shipment amount is smaller than free space insert shipment
                    if (shipment.Amount <= freeSpace)
                    {
                        if (!InsertShipment(s, ta, ref insertTourPos, shipment))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        //If first tour of this transporter already created insert maximum shipment which isn't larger than free space
                        if (insertTourPos != -1)
                        {
                            // Relies on the descending sort: the first shipment in the list that
                            // fits and can be inserted is the largest such one. It is already in
                            // the tour when returned.
                            shipment = InsertMaxAmountShipment(s, ta, insertTourPos, freeSpace, shipments);
                            //No shipment was insertable to this ta (break this transporter)
                            if (shipment == null) break;
                        }
                    }
                    // Only a successful insertion gets here with a tour index set; an oversized
                    // pick before any tour exists just counts as a failed pick. Example: capacity
                    // 10 and placed amounts 6 then 3 leave freeSpace 1.
                    if (insertTourPos != -1)
                    {
                        freeSpace -= shipment.Amount;
                        shipments.Remove(shipment);
                        unableShipmentsCounter = 0;
                        unableCounter = 0;
                    }
                }
            }
            if (++mCount == 10)
            {
                Inactivate();
            }
            ForceRemainingShipments(s, shipments);
            s.Update();
            return true;
        }

        /// <summary>
        /// Insertion sort by descending amount: each shipment goes before the first listed one with
        /// an equal or smaller amount, or else at the end. Example: amounts 3, 5, 4 give [3], then
        /// [5, 3], then [5, 4, 3].
        /// </summary>
        private static List<Shipment> ShipmentsOrderedByAmount(Solution s)
        {
            var shipments = new List<Shipment>();
            for (int i = 0; i < s.Input.Shipments.Count; ++i)
            {
                var shipment = s.Input.Shipments[i];
                for (int j = 0; j < i; ++j)
                {
                    if (shipment.Amount >= shipments[j].Amount)
                    {
                        shipments.Insert(j, shipment);
                        break;
                    }
                }
                if (shipments.Count == i)
                {
                    shipments.Add(shipment);
                }
            }
            return shipments;
        }

        /// <summary>
        /// Each leftover gets its own tour on the first transporter assignment, in the solution's
        /// order rather than the shuffled copy's, whose capacity holds its amount. If none does, a
        /// random one takes it, and no FirstTourInsertPosition check is made.
        /// </summary>
        private void ForceRemainingShipments(Solution s, List<Shipment> shipments)
        {
            var transporterAssignments = s.MutableTransporterAssignments;
            for (int i = 0; i < shipments.Count; ++i)
            {
                var shipment = shipments[i];
                bool inserted = false;
                foreach (var ta in transporterAssignments)
                {
                    if (shipment.Amount <= ta.Transporter.Capacity)
                    {
                        var tour = new Tour(s.Input, ta.Transporter, shipment, shipment.Amount);
                        ta.InsertTour(tour, -1);
                        inserted = true;
                        break;
                    }
                }
                if (!inserted)
                {
                    var ta = transporterAssignments[random.Next(0, transporterAssignments.Count)];
                    var tour = new Tour(s.Input, ta.Transporter, shipment, shipment.Amount);
                    ta.InsertTour(tour, -1);
                }

            }
        }

        /// <summary>
        /// posTour -1 means the visit has no tour yet: a one-shipment tour is created and its index
        /// is returned through posTour so later picks join it. Otherwise the shipment goes into
        /// that tour. Returns false when no position is reported.
        /// </summary>
        private bool InsertShipment(Solution s, TransporterAssignment ta, ref int posTour, Shipment shipment)
        {
            if (posTour != -1)
            {
                int posAssignment = ta.FirstAssignmentInsertPosition(posTour, shipment, shipment.Amount);
                if (posAssignment == -1)
                {
                    return false;
                }
                ta.InsertAssignment(shipment, shipment.Amount, posTour, posAssignment);
            }
            else
            {
                var tour = new Tour(s.Input, ta.Transporter, shipment, shipment.Amount);
                posTour = ta.FirstTourInsertPosition(tour);
                if (posTour == -1)
                {
                    return false;
                }
                ta.InsertTour(tour, posTour);
            }
            return true;
        }

        private Shipment InsertMaxAmountShipment(Solution s, TransporterAssignment ta, int posTour, int freeSpace, List<Shipment> shipments)
        {
            for (int i = 0; i < shipments.Count; ++i)
            {
                var shipment = shipments[i];
                if (shipment.Amount <= freeSpace)
                {
                    int posAssignment = ta.FirstAssignmentInsertPosition(posTour, shipment, shipment.Amount);
                    if (posAssignment != -1)
                    {
                        ta.InsertAssignment(shipment, shipment.Amount, posTour, posAssignment);
                        return shipment;
                    }
                }
            }
            return null;
        }
    }
}
