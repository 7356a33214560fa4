/*
 * Selects, for the inherited tour-distribution logic, the next tour whose TimeValidity is false.
 * It scans used transporter assignments in a random order fixed on the first call. Position state
 * is passed by ref between calls, so each call resumes just after the tour it last returned and
 * resets to -1 once none remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    public class DistributeMaxDrivingTimeToursUnit : DistributeToursUnit
    {
        private Synoro.Util.Randomizer random = new Synoro.Util.Randomizer();
        public DistributeMaxDrivingTimeToursUnit(int maxChanges, int maxTries) : base(maxChanges, maxTries, true) 
        { 
        }

        /// <summary>
        /// Example: after returning transporter 2, tour 3, the next call starts at transporter 2,
        /// tour 4; with posTa -1 the scan starts at transporter 0, tour 0.
        /// </summary>
        protected override bool GetTour(Solution s, ref int posTour, ref int posTa, ref List<ReadOnlyTransporterAssignment> transporters)
        {
            // first invocation 
            if (transporters == null)
            {
                transporters = s.GetUsedTransporterAssignments();
                random.RandomShuffle(transporters);
            }

            for (int taIdx = Math.Max(posTa,0); taIdx < transporters.Count; ++taIdx)
            {
                var ta = transporters[taIdx];

                for (int tourIdx = (taIdx == posTa)?posTour+1:0; tourIdx < ta.Tours.Count; ++tourIdx)
                {
                    if (!ta.Tours[tourIdx].TimeValidity)
                    {
                        posTour = tourIdx;
                        posTa = taIdx;
                        return true;
                    }
                }
            }
            posTour = -1;
            posTa = -1;
            return false;
        }

        /// <summary>
        /// A single instance with maxChanges 1 and maxTries 10; input is not used.
        /// </summary>
        public static List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
        {
            return new List<SolvingUnit<Solution, InputData>>
            {
                new DistributeMaxDrivingTimeToursUnit(1, 10)
            };
        }
    }
}
