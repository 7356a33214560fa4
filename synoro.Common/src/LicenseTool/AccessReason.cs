namespace Synoro.Products.Common.LicenseTool
{
	/// <summary>
	/// The licence screens stored as the registry licence state (see LicenseChecker.GetRegistryLicenseState).
	/// </summary>
	public static class AccessReason
	{
		public const int ACQUIRE_LICENSE = 0;
		public const int IMPORT_LICENSE = 1;
		public const int LICENSE_STATUS = 2;
	}
}
