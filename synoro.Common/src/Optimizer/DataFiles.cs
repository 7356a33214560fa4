/*
 * Sets up a working folder holding the optimizer's input, output, statistics and log file paths,
 * and deletes them on disposal. Each constructor fixes TempDir, creates the folder if absent, then
 * calls the overridable Initialize, which builds every path from TempDir. Dispose removes the
 * folder only once it is empty.
 */
using System;
using System.IO;

namespace Synoro.Products.Common.Optimizer
{
    public class DataFiles : IDisposable
    {
        public DataFiles()
        {
            TempDir = Path.GetTempPath();
            // GetRandomFileName gives each parameterless instance its own fresh folder under the
            // system temp path.
            TempDir = Path.Combine(TempDir,Path.GetRandomFileName());

            if (!Directory.Exists(TempDir))
                Directory.CreateDirectory(TempDir);

            Initialize();            
        }

        /// <summary>
        /// If Dispose was never called, the finalizer still deletes the files and the folder.
        /// </summary>
        ~DataFiles()
        {
            if (!isDisposed)
                Dispose();
        }

        public DataFiles(string path)
        {
            TempDir = path;

            // Make sure temporary folder will be available
            if (!Directory.Exists(TempDir))
                Directory.CreateDirectory(TempDir);

            Initialize();
        }
        protected virtual void Initialize()
        {
            InputFileName = TempDir + "\\input.json";
            OutputFileName = TempDir + "\\output.json";
            SolvingUnitStatisticsCsvFileName = TempDir + "\\stats.csv";
            LogFileName = TempDir + "\\log.txt";
        }


        public string TempDir { get; protected set; }
        public string InputFileName { get; protected set; }
        public string OutputFileName { get; protected set; }
        public string LogFileName { get; protected set; }
        public string SolvingUnitStatisticsCsvFileName { get; protected set; }

        private bool isDisposed;

        private FileStream CreateFileStream(ref FileStream fs, string fileName)
        {
            if (fs == null)
                fs = File.Open(fileName, FileMode.OpenOrCreate);
            return fs;
        }     

        #region IDisposable Members

        public virtual void Dispose()
        {
            if (File.Exists(InputFileName))
                File.Delete(InputFileName);

            if (File.Exists(OutputFileName))
                File.Delete(OutputFileName);

            if (File.Exists(SolvingUnitStatisticsCsvFileName))
                File.Delete(SolvingUnitStatisticsCsvFileName);

            if (File.Exists(LogFileName))
                File.Delete(LogFileName);

            string tempFile = TempDir + "\\output.json-input.json";

            if (File.Exists(tempFile))
                File.Delete(tempFile);

            // Any file the code does not know about keeps the folder alive, because
            // Directory.Delete is only reached when it is empty.
            if (TempDir != null && Directory.Exists(TempDir) && Directory.GetFileSystemEntries(TempDir).Length == 0)
                Directory.Delete(TempDir);

            isDisposed = true;
        }

        #endregion
    }
}
