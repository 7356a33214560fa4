namespace Synoro.Core
{
    /// <summary>
    /// Why the last run stopped. None while no run has ended.
    /// </summary>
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
