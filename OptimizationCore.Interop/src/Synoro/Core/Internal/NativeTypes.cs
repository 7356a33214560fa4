namespace Synoro.Core.Internal
{
    /// <summary>
    /// The engine-side twins of the public licensing enums; the casts between them go by number.
    /// </summary>
    public enum DeveloperFeature
    {
        MultiUserDeveloperFeature = 4,
        JavaDeveloperFeature = 3,
        NetDeveloperFeature = 2,
    }

    public enum ProductionFeature
    {
    }

    public enum LicenseStatus
    {
        Valid = 0,
        NoLicense = 1,
        InvalidLicense = 2,
        Expired = 3,
    }
}

namespace Synoro.Core
{
    /// <summary>
    /// The engine's view of a solving unit: its parallelization type, numbered like the public one.
    /// </summary>
    internal static class ISolvingUnit
    {
        public enum ParallelizationType
        {
            Normal = 0,
            Multiple = 1,
            Exclusive = 2,
            Sequential = 3,
            InParallel = 4,
            NotParallel = 5,
            Intra = 6,
            RequiresParallelizationInThreads = 7,
            UseManyThreadsWithSyncOutput = 8,
        }
    }
}

namespace IOptimizer2
{
    /// <summary>
    /// The engine-side twins of the public optimizer enums; the casts between them go by number.
    /// </summary>
    public enum TailingDivisionType
    {
        Absolute = 0,
        Relative = 1,
    }

    public enum TailingOffTerminationReference
    {
        Time = 0,
        Iterations = 1,
    }

    public enum SolutionExchangeMode
    {
        OnlyLocalDB = 0,
        AddToPool = 1,
        ReplaceWorst = 2,
    }

    public enum TerminationReason
    {
        None = 0,
        Runtime = 1,
        MaxIterations = 2,
        TerminationValue = 3,
        MaxScore = 4,
        Stopped = 5,
        RelativeTime = 6,
        RelativeTimeToLast = 7,
        ValueTailingOff = 8,
        ValueTrendTailingOff = 9,
        NoActiveSolvingUnits = 10,
        NoSolution = 11,
        SolvingUnitException = 12,
    }
}
