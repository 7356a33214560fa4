/*
 * Exposes licence queries and native-library setup as static entry points that forward directly to
 * GlobalFunctions. Licensing holds no state, and each of its methods returns whatever
 * GlobalFunctions reports. OptimizationCore sets the native library path and unloads the library.
 * It also hooks assembly resolution so that a request for the interop assembly is answered with
 * the 32- or 64-bit build found beside the executing assembly.
 */
using System;
using Synoro.Core.Internal;

namespace Synoro.Core
{
    public static class Licensing
    {
        public static LicenseStatus GetLicenseStatus()
        {
            return GlobalFunctions.GetLicenseStatus();
        }

        public static FeatureStatus GetDeveloperFeatureStatus(DeveloperFeature feature)
        {
            return GlobalFunctions.GetDeveloperFeatureStatus(feature);
        }

        public static FeatureStatus GetProductionFeatureStatus(ProductionFeature feature)
        {
            return GlobalFunctions.GetProductionFeatureStatus(feature);
        }
        
        public static bool GetCustomLicenseFlag(int flag)
        {
            return GlobalFunctions.GetCustomLicenseFlag(flag); 
        }

        public static int GetMaxNrLicensedThreads()
        {
            return GlobalFunctions.GetMaxNrLicensedThreads();
        }

        public static LicenseStatus LoadProductionLicense(string productId, string fileName, string moduleName, bool forceProductionLicense)
        {
            return GlobalFunctions.LoadProductionLicense(productId, fileName, moduleName, forceProductionLicense);
        }

        public static string GetHardwareId()
        {
            return GlobalFunctions.GetHardwareId();
        }

        public static bool GetExpirationDate(out int year, out int month, out int day)
        {
            return GlobalFunctions.GetExpirationDate(out year, out month, out day); 
        }
    }

    /// <summary>
    /// Static library for OptimizationCore features
    /// </summary>
    public static class OptimizationCore
    {
        /// <summary>
        /// Sets the location for the optimizationcore.dll.
        /// Must be called before making any other calls to optimizationcore.
        /// </summary>
        public static void SetLibPath(string path)
        {
            GlobalFunctions.SetOptimizationCorePath(path);
        }

        /// <summary>
        /// Unloads the optimizationcore dll. Should only be called when completely done using the dll
        /// </summary>
        public static void Unload()
        {
            GlobalFunctions.UnloadOptimizationCore();
        }

        /// <summary>
        /// Selects the correct platform to use
        /// </summary>
        static public void SelectPlatform()
        {
            // The lambda is appended to the current AppDomain's AssemblyResolve event, so it runs
            // only when normal probing fails. Each call adds one more handler, and it has to be
            // registered before the interop assembly is first needed.
            AppDomain.CurrentDomain.AssemblyResolve += (object sender, ResolveEventArgs args) =>
            {
                // The match is a case-insensitive substring test on the full requested name, so
                // any assembly name containing this text is redirected here.
                if (args.Name.ToLowerInvariant().Contains("optimizationcore.interop"))
                {
                    String installFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    // IntPtr.Size is 8 in a 64-bit process, giving OptimizationCore.Interop64.dll,
                    // and 4 in a 32-bit process, giving OptimizationCore.Interop32.dll.
                    String dllName = String.Format("OptimizationCore.Interop{0}.dll", System.IntPtr.Size == 8 ? "64" : "32");
                    String assemblyPath = System.IO.Path.Combine(installFolder, dllName);
                    if (System.IO.File.Exists(assemblyPath))
                    {
                        return System.Reflection.Assembly.LoadFile(assemblyPath);
                    }
                }
                // Returning null tells the runtime that this handler could not resolve the name,
                // which also covers the case where the matching platform file is absent.
                return null;
            };
        }
    }
}
