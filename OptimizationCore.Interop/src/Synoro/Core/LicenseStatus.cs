namespace Synoro.Core
{
    /// <summary>
    /// Licence states. No licence format is known here, so the engine never reports Valid.
    /// </summary>
    public enum LicenseStatus
    {
        Valid = 0,
        NoLicense = 1,
        InvalidLicense = 2,
        Expired = 3,
    }
}
