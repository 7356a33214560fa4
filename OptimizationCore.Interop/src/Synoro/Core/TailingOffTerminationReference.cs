namespace Synoro.Core
{
    /// <summary>
    /// What a tailing-off step is: one second of runtime or one iteration.
    /// </summary>
    public enum TailingOffTerminationReference
    {
        Time = 0,
        Iterations = 1,
    }
}
