namespace Synoro.Core.Internal
{
    using System;
    using System.Runtime.InteropServices;
    using Synoro.Core;

    public static class GlobalFunctions
    {
        public static void UnloadOptimizationCore()
        {
            // These two native calls run in this fixed order when the core is unloaded.
            Module1.axl();
            Module1.bep();
        }

        public static Synoro.Core.LicenseStatus GetLicenseStatus()
        {
            return (Synoro.Core.LicenseStatus)Module1.bei();
        }

        public static Synoro.Core.FeatureStatus GetDeveloperFeatureStatus(Synoro.Core.DeveloperFeature feature)
        {
            // The public enum is cast straight to the internal one, so both must keep matching
            // numeric values.
            return (Synoro.Core.FeatureStatus)Module1.beh((Synoro.Core.Internal.DeveloperFeature)feature);
        }

        public static Synoro.Core.FeatureStatus GetProductionFeatureStatus(Synoro.Core.ProductionFeature feature)
        {
            return (Synoro.Core.FeatureStatus)Module1.bem((Synoro.Core.Internal.ProductionFeature)feature);
        }

        public static int GetMaxNrLicensedThreads()
        {
            // The native result is narrowed to int.
            return (int)Module1.bej();
        }

        public static unsafe String GetHardwareId()
        {
            // Copies the native character buffer into a new managed string.
            return new String(Module1.beo());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool GetCustomLicenseFlag(int flag)
        {
            return Module1.bel(flag);
        }

        /// <summary>
        /// No licence format is known: nothing is read and no licence is ever loaded.
        /// </summary>
        public static Synoro.Core.LicenseStatus LoadProductionLicense(string productId, string fileName, string moduleName, bool forceProductionLicense)
        {
            return (Synoro.Core.LicenseStatus)Module1.bei();
        }

        /// <summary>
        /// Without a licence there is no expiration date.
        /// </summary>
        public static bool GetExpirationDate(out int year, out int month, out int day)
        {
            year = month = day = 0;
            return false;
        }

        /// <summary>
        /// The core is compiled into this assembly, so there is no library to locate.
        /// </summary>
        public static void SetOptimizationCorePath(string path)
        {
        }
    }
}
