/*
 * Names developer features with fixed integer values two to four; no member is zero, the enum's
 * default value.
 */
namespace Synoro.Core
{
    public enum DeveloperFeature
    {
        MultiUserDeveloperFeature = 4,
        JavaDeveloperFeature = 3,
        NetDeveloperFeature = 2,
    }
}
