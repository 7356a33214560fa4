/*
 * Chooses two tours for the inherited redistribution step by sampling one random shipment from
 * every tour of the given transporter assignments and picking the pair of tours whose samples lie
 * closest together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{

    using Solution = Model.Output.Solution;

    internal class RedistributeNearToursUnit : RedistributeRandomToursUnit
    {

        protected override bool GetPositions(Solution s, out TransporterAssignment ta1, out TransporterAssignment ta2, out int posTour1, out int posTour2, List<ReadOnlyTransporterAssignment> usedTas)
        {
            ta1 = null; ta2 = null;
            posTour1 = -1; posTour2 = -1;

            // The three lists run in parallel with one entry per tour: its transporter assignment,
            // its tour index and its sampled shipment.
            List<ReadOnlyTransporterAssignment> notUsedTas = new List<ReadOnlyTransporterAssignment>();
            List<int> usedTourIndices = new List<int>();
            List<ReadOnlyAssignedShipment> notUsedShipment = new List<ReadOnlyAssignedShipment>();

            for (int ai = 0; ai < usedTas.Count; ai++)
            {
                ReadOnlyTransporterAssignment ta = usedTas[ai];
                for (int ti = 0; ti < ta.Tours.Count; ti++)
                {
                    var t = ta.Tours[ti];
                    notUsedTas.Add(ta);
                    usedTourIndices.Add(ti);
                    notUsedShipment.Add(t.Assignments[random.Next(0, t.Assignments.Count)]);
                }
            }

            //Find the nearest pair of sampled shipments
            int minDist = int.MaxValue;
            int minDistPos1 = -1;
            int minDistPos2 = -1;

            // All pairs are compared and strict less-than keeps the first closest pair; e.g.
            // samples A, B, C with distances AB 7, AC 3 and BC 5 select A and C.
            for (int si1 = 0; si1 < notUsedShipment.Count - 1; si1++)
            {
                for (int si2 = si1 + 1; si2 < notUsedShipment.Count; si2++)
                {
                    int d = s.Input.GetDistance(notUsedShipment[si1].Shipment.Location, notUsedShipment[si2].Shipment.Location);
                    if (d < minDist)
                    {
                        minDist = d;
                        minDistPos1 = si1;
                        minDistPos2 = si2;
                    }
                }
            }

            // With fewer than two tours no pair is compared and false is returned; two tours of
            // one transporter assignment can be chosen, in which case ta1 and ta2 come from the
            // same read-only assignment.
            if (minDistPos1 != -1 && minDistPos2 != -1)
            {
                ta1 = s.GetMutableTransporterAssignment(notUsedTas[minDistPos1]);
                ta2 = s.GetMutableTransporterAssignment(notUsedTas[minDistPos2]);

                posTour1 = usedTourIndices[minDistPos1];
                posTour2 = usedTourIndices[minDistPos2];
                return true;
            }

            return false;
        }
    }
}
