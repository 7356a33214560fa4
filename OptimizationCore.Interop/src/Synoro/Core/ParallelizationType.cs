namespace Synoro.Core
{
    /// <summary>
    /// How the engine's workers may call a solving unit. Normal units are called by any number of
    /// workers at once; Exclusive and NotParallel by one worker at a time; Multiple and InParallel
    /// units are copied once per worker; Sequential, Intra, RequiresParallelizationInThreads and
    /// UseManyThreadsWithSyncOutput units run alone while every other worker waits (they may use
    /// threads of their own).
    /// </summary>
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
