namespace Synoro.Core
{
    /// <summary>
    /// Licensed production features. None is named by the code, and every one reports
    /// UnlicensedFeature.
    /// </summary>
    public enum ProductionFeature
    {
    }
}
