using System;
using Synoro.Core.Internal;

namespace Synoro.Util.Internal
{
    /// <summary>
    /// The members of ManagedCommandLineOptimizer that forward to the engine's command-line parser
    /// (Synoro.Util.CommandLineOptimizerWrapper). A short name of 0 means none.
    /// </summary>
    unsafe public abstract partial class ManagedCommandLineOptimizer
    {
        /// <summary>
        /// Parses args, applies them, runs the optimizer and prints the result. Returns false when
        /// the arguments are rejected or the run fails.
        /// </summary>
        public virtual bool Run(string[] args)
        {
            // mOptimizer is null once CppDeleteHook has run, so no member here may be called after
            // it.
            return mOptimizer->Run(args);
        }

        public virtual void CancelOptimization()
        {
            mOptimizer->CancelOptimization();
        }

        public void AddIntParameter(string group, string name, sbyte shortName, string description, int minValue, int maxValue)
        {
            // Without isMandatory the default is null, so nothing is applied when the option is
            // absent.
            mOptimizer->AddParameter(typeof(int), group, name, shortName, description, false, null, minValue, maxValue);
        }

        public void AddIntParameter(string group, string name, sbyte shortName, string description, bool isMandatory, int defaultValue, int minValue, int maxValue)
        {
            mOptimizer->AddParameter(typeof(int), group, name, shortName, description, isMandatory, defaultValue, minValue, maxValue);
        }

        public void AddInt64Parameter(string group, string name, sbyte shortName, string description, long minValue, long maxValue)
        {
            // The bounds widen to double: long.MaxValue becomes 9223372036854775808.
            mOptimizer->AddParameter(typeof(long), group, name, shortName, description, false, null, minValue, maxValue);
        }

        public void AddInt64Parameter(string group, string name, sbyte shortName, string description, bool isMandatory, long defaultValue, long minValue, long maxValue)
        {
            mOptimizer->AddParameter(typeof(long), group, name, shortName, description, isMandatory, defaultValue, minValue, maxValue);
        }

        public void AddDoubleParameter(string group, string name, sbyte shortName, string description, double minValue, double maxValue)
        {
            mOptimizer->AddParameter(typeof(double), group, name, shortName, description, false, null, minValue, maxValue);
        }

        public void AddDoubleParameter(string group, string name, sbyte shortName, string description, bool isMandatory, double defaultValue, double minValue, double maxValue)
        {
            mOptimizer->AddParameter(typeof(double), group, name, shortName, description, isMandatory, defaultValue, minValue, maxValue);
        }

        public void AddStringParameter(string group, string name, sbyte shortName, string description)
        {
            // Strings are not range-checked, so the 0 bounds are unused.
            mOptimizer->AddParameter(typeof(string), group, name, shortName, description, false, null, 0, 0);
        }

        public void AddStringParameter(string group, string name, sbyte shortName, string description, bool isMandatory, string defaultValue)
        {
            mOptimizer->AddParameter(typeof(string), group, name, shortName, description, isMandatory, defaultValue, 0, 0);
        }

        /// <summary>
        /// Without a default, the setter is called only when the flag is given.
        /// </summary>
        public void AddBoolParameter(string group, string name, sbyte shortName, string description)
        {
            mOptimizer->AddParameter(typeof(bool), group, name, shortName, description, false, null, 0, 0);
        }

        public void AddBoolParameter(string group, string name, sbyte shortName, string description, bool isMandatory, bool defaultValue)
        {
            // The default is boxed and never null, so the setter receives it, even false, when the
            // flag is absent.
            mOptimizer->AddParameter(typeof(bool), group, name, shortName, description, isMandatory, defaultValue, 0, 0);
        }

        /// <summary>
        /// Delete releases the State before the struct's memory is freed. Setting the pointer to
        /// null afterwards makes a second call return early.
        /// </summary>
        void CppDeleteHook()
        {
            if (mOptimizer == null)
                return;
            mOptimizer->Delete();
            NativeHeap.Free(mOptimizer);
            mOptimizer = null;
        }
    }
}
