/*
 * Gives a feature's license state; unknown is minus one, so it is distinct from the zero default,
 * unlicensed.
 */
namespace Synoro.Core
{
    public enum FeatureStatus
    {
        LicensedFeature = 1,
        UnlicensedFeature = 0,
        UnknownFeature = -1,
    }
}
