namespace Synoro.Core
{
    /// <summary>
    /// How the tailing-off criteria measure an improvement: as the difference of the values or
    /// as that difference divided by the absolute older value.
    /// </summary>
    public enum TailingDivisionType
    {
        Absolute = 0,
        Relative = 1,
    }
}
