namespace Synoro.Core
{
    /// <summary>
    /// How solutions received from connected optimizers enter the pool. OnlyLocalDB disables the
    /// exchange; AddToPool inserts them like any other result; ReplaceWorst puts them in place of
    /// the worst pool solution.
    /// </summary>
    public enum SolutionExchangeMode
    {
        OnlyLocalDB = 0,
        AddToPool = 1,
        ReplaceWorst = 2,
    }
}
