using Synoro.Core;
using Synoro.Core.Internal;

namespace IOptimizerCore2
{
    /// <summary>
    /// The engine's record of a solving unit: its parallelization type, whether it is still picked,
    /// its per-worker instances and the statistics that ManagedSolvingUnit reads. SolvingUnitWrapper
    /// holds it; the copies of a Multiple unit share the record of the original.
    /// </summary>
    public class SolvingUnit
    {
        public readonly string Name;
        public readonly ManagedSolvingUnit Unit;
        public readonly ParallelizationType ParType;
        public volatile bool Active = true;
        internal Optimizer Core;
        internal ManagedSolvingUnit[] Instances;

        public long NrCalls, NrImprovements, NrDeteriorations, NrEquality, NrValidToInvalid, NrInvalidToValid,
            NrBestFound, NrWorstFound, NrRejections, NrExisting, NrTooBad, NrIllegal, NrExceptions;
        public double SumImprovement, SumDeterioration, Runtime;

        /// <summary>
        /// The unit's success, smoothed over its calls; the roulette picks by it.
        /// </summary>
        internal double Weight = 1;

        public SolvingUnit(string name, ManagedSolvingUnit unit, ParallelizationType parType)
        {
            Name = name;
            Unit = unit;
            ParType = parType;
        }

        public double AvgRuntime
        {
            get { return NrCalls == 0 ? 0 : Runtime / NrCalls; }
        }

        public double RuntimePercentage
        {
            get { return Core == null || Core.mUnitRuntime == 0 ? 0 : 100 * Runtime / Core.mUnitRuntime; }
        }

        /// <summary>
        /// This unit's share of the roulette; the scores of all units add up to 1.
        /// </summary>
        public double Score
        {
            get { return Core == null ? 0 : Core.ScoreOf(this); }
        }

        /// <summary>
        /// Units that run alone: every other worker waits while they work.
        /// </summary>
        internal bool RunsAlone
        {
            get
            {
                return ParType == ParallelizationType.Sequential || ParType == ParallelizationType.Intra
                    || ParType == ParallelizationType.RequiresParallelizationInThreads
                    || ParType == ParallelizationType.UseManyThreadsWithSyncOutput;
            }
        }

        internal bool OneAtATime
        {
            get { return ParType == ParallelizationType.Exclusive || ParType == ParallelizationType.NotParallel; }
        }
    }
}
