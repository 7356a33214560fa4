/*
 * Holds the optimizer run settings shared by planner products and leaves the optimizer executable,
 * product-specific defaults and program GUID to derived classes. The parameterless constructor
 * makes sure a temp folder named by GetProgramGUID exists and then applies the defaults, base
 * values first and derived SetDefaults last. The copy constructor takes seven property values from
 * another instance, or applies the defaults when it gets null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

// Global Reminder:   When adding settings that do not belong to any sheet, make sure that you always update:
//                      - All Constructors of the Derived Class

namespace Synoro.Products.Common
{
    public abstract class AbstractPlannerSettings
    {
        public const string ProtectionPassword = "PROTECTION_PASSWORD_PLACEHOLDER";

        public abstract string GetOptimizerExe();

        protected abstract void SetDefaults();

        protected abstract string GetProgramGUID();

        public bool KeepTempFiles { get; set; }

        public bool ShowOptimizerRun { get; set; }

        public int Runtime { get; set; }

        public int PoolSize { get; set; }

        public int MaxPoolSize { get; set; }

        public int ParallelOptimizers { get; set; }

        public int ParallelSolvingUnits { get; set; }

        public bool Verbose = true;
        public bool SolvingUnitStatistics = true;
        public static bool DebugUI = false;

        /// <summary>
        /// GetOrCreateTempDir calls the abstract GetProgramGUID from this base constructor, before
        /// any derived constructor body runs, so that override must not depend on state the derived
        /// constructor sets. The returned path is discarded.
        /// </summary>
        public AbstractPlannerSettings()
        {
            GetOrCreateTempDir();
            _SetDefaults();
        }

        /// <summary>
        /// Verbose and SolvingUnitStatistics are not copied and keep their initial true; no temp
        /// folder is created on this path.
        /// </summary>
        public AbstractPlannerSettings(AbstractPlannerSettings other)
        {
            if (other != null)
            {
                KeepTempFiles = other.KeepTempFiles;
                ShowOptimizerRun = other.ShowOptimizerRun;
                Runtime = other.Runtime;
                PoolSize = other.PoolSize;
                MaxPoolSize = other.MaxPoolSize;
                ParallelSolvingUnits = other.ParallelSolvingUnits;
                ParallelOptimizers = other.ParallelOptimizers;
            }
            else
                _SetDefaults();
        }

        /// <summary>
        /// Derived SetDefaults runs after the base values, so it can override any of them.
        /// </summary>
        private void _SetDefaults()
        {
            KeepTempFiles = false;
            ShowOptimizerRun = true;
            Runtime = 10;
            PoolSize = 100;
            MaxPoolSize = 2000;
            ParallelOptimizers = 1;
            ParallelSolvingUnits = 0;
            SetDefaults();
        }

        public static string GetAssemblyDirectory()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            // CodeBase is a URI, so the path is unescaped (for example %20 back to a space) before
            // the file name is stripped.
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            return path;
        }

        private string GetOrCreateTempDir()
        {
            string tempDir = Path.Combine(Path.GetTempPath(), GetProgramGUID());
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            return tempDir;
        }
    }
}
