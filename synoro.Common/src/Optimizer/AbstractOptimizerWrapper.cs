using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Synoro.Products.Common.Properties;

namespace Synoro.Products.Common.Optimizer
{
    /// <summary>
    /// Runs the optimizer program that the settings name, with the command line a product
    /// composes, and reads its output line by line on a background thread. OnOutputAvailable and
    /// OnFinished are raised on that thread, so a caller waiting on its own thread is not blocked
    /// by them; UI handlers marshal to their dispatcher themselves.
    /// </summary>
    public abstract class AbstractOptimizerWrapper
    {
        protected bool mCheckLicenseOnly;
        protected AbstractPlannerSettings mPlannerSettings;

        private Process mProcess;
        private readonly StringBuilder mOutput = new StringBuilder();
        private string mLastLine = "";
        private bool mFinished;
        private bool mKilled;

        public event OptimizerFinished OnFinished;
        public event OptimizerOutputAvailable OnOutputAvailable;

        protected AbstractOptimizerWrapper(DataFiles dataFiles, AbstractPlannerSettings settings)
        {
            DataFiles = dataFiles;
            mPlannerSettings = settings;
        }

        public DataFiles DataFiles { get; private set; }

        /// <summary>
        /// Caller's object handed back through the events' sender.
        /// </summary>
        public object UserState { get; set; }

        /// <summary>
        /// The run time the optimizer is given, from the settings.
        /// </summary>
        public int Timeout
        {
            get { return mPlannerSettings.Runtime; }
        }

        public bool OptimizationSuccess { get; private set; }

        public bool LicenseError { get; private set; }

        public bool IsOptimizerRunning
        {
            get { return mProcess != null && !mFinished; }
        }

        /// <summary>
        /// While the optimizer runs, the line it printed last; once it has finished, its whole
        /// output.
        /// </summary>
        public string ProcessOutput
        {
            get
            {
                lock (mOutput)
                {
                    return mFinished ? mOutput.ToString() : mLastLine;
                }
            }
        }

        protected abstract string ComposeCommandLine();

        /// <summary>
        /// Starts the optimizer and returns at once. With checkLicenseOnly, only the licence
        /// status is asked for.
        /// </summary>
        public void StartOptimizer(bool checkLicenseOnly = false)
        {
            mCheckLicenseOnly = checkLicenseOnly;
            mFinished = false;
            mKilled = false;
            OptimizationSuccess = false;
            LicenseError = false;
            mOutput.Clear();
            mLastLine = "";

            mProcess = new Process
            {
                StartInfo =
                {
                    // The settings and data files build paths with backslashes; where the separator
                    // is another one (Mono on Linux), program and file paths are given in its form.
                    FileName = mPlannerSettings.GetOptimizerExe().Replace('\\', Path.DirectorySeparatorChar),
                    Arguments = ComposeCommandLine().Replace('\\', Path.DirectorySeparatorChar),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                }
            };
            Trace.WriteLine(string.Format(CommonResources.AbstractOptimizerWrapper_OptimizerLocation, mProcess.StartInfo.FileName));
            Trace.WriteLine(string.Format(CommonResources.AbstractOptimizerWrapper_OptimizerArguments, mProcess.StartInfo.Arguments));

            Thread thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Kills a running optimizer; with wait, returns only once it has exited.
        /// </summary>
        public void StopOptimizer(bool wait)
        {
            if (!IsOptimizerRunning)
            {
                return;
            }
            mKilled = true;
            try
            {
                mProcess.Kill();
                if (wait)
                {
                    mProcess.WaitForExit();
                }
            }
            catch (InvalidOperationException)
            {
                // The process had already exited or not yet started.
            }
        }

        private void Run()
        {
            Exception error = null;
            bool licenseLine = false;
            try
            {
                mProcess.Start();
                string line;
                while ((line = mProcess.StandardOutput.ReadLine()) != null)
                {
                    lock (mOutput)
                    {
                        mOutput.AppendLine(line);
                        mLastLine = line;
                    }
                    Trace.WriteLine(string.Format(CommonResources.AbstractOptimizerWrapper_OptimizerOutput, line));
                    if (line.StartsWith("LIC"))
                    {
                        licenseLine = true;
                    }
                    if (OnOutputAvailable != null)
                    {
                        OnOutputAvailable(this, EventArgs.Empty);
                    }
                }
                mProcess.WaitForExit();
            }
            catch (Exception e)
            {
                error = e;
            }

            lock (mOutput)
            {
                if (mKilled)
                {
                    mOutput.AppendLine(CommonResources.AbstractOptimizerWrapper_ErrorOptimizerProcessKilled);
                }
                string output = mOutput.ToString();
                // The licence status run reports a valid licence in so many words; anything else
                // counts as a licence error.
                LicenseError = mCheckLicenseOnly ? !output.Contains("License is valid") : licenseLine;
                OptimizationSuccess = error == null && !mKilled && !LicenseError && mProcess.ExitCode == 0;
                mFinished = true;
            }

            if (OnFinished != null)
            {
                OnFinished(this, new RunWorkerCompletedEventArgs(null, error, mKilled));
            }
        }
    }
}
