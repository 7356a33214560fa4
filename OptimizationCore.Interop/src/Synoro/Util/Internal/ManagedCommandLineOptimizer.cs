/*
 * Connects a managed command-line optimizer to a native wrapper object held in native-heap memory.
 * The constructor allocates the wrapper, passes it this instance, the optimizer and the two flags,
 * and keeps the pointer that Create returns. The protected Default methods forward calls through
 * that pointer, so they assume construction succeeded. Subclasses implement seeding, input
 * selection, parameter setting and printing through the abstract members. Dispose(true) runs
 * CppDeleteHook and then suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using Synoro.Core;
using Synoro.Core.Internal;

namespace Synoro.Util.Internal
{
    unsafe public abstract partial class ManagedCommandLineOptimizer : IDisposable
    {
         public ManagedCommandLineOptimizer(ManagedOptimizer opt, [MarshalAs(UnmanagedType.U1)] bool requireInput,
            [MarshalAs(UnmanagedType.U1)] bool allowCancel) 
         {

            // This raw block stays owned by the constructor until Create returns a non-null
            // pointer.
            CommandLineOptimizerWrapper* wrapper = (CommandLineOptimizerWrapper*)NativeHeap.Allocate(264);
            try
            {
                mOptimizer = wrapper != null ?  wrapper->Create(this, opt, requireInput, allowCancel) : null;
            }
            finally
            {
                // If Create returns null or throws, mOptimizer stays null, so the block is freed
                // here rather than leaked.
                if (mOptimizer == null)
                    NativeHeap.Free(wrapper);
            } 
        }
        protected void DefaultPrintBestSolution(double time, ManagedSolution solution, ManagedSolvingUnit su)
        {
            // A null solving unit reaches native code as a null pointer rather than being
            // dereferenced.
            mOptimizer->DefaultPrintBestSolution(time, solution.getSolution(), su != null ? su.getSolvingUnit() : null);
        }
        protected void DefaultPrintResult()
        {
            mOptimizer->DefaultPrintResult();
        }

        protected void DefaultPrintSolvingUnitStatistics()
        {
            mOptimizer->DefaultPrintSolvingUnitStatistics();
        }

        /// <summary>
        /// Holds the pointer returned by Create, or null if the wrapper could not be created.
        /// </summary>
        unsafe private CommandLineOptimizerWrapper* mOptimizer;
        public abstract void SetGlobalInitialSeed(int value);
        public abstract void PrintBestSolutionInternal(double time, ManagedSolution solution, ManagedSolvingUnit su);
        public abstract void PrintSolvingUnitStatistics();
        public abstract void PrintResult();
        public abstract void SetInputSource(string source);
        public abstract void SetIntParameter(string name, int value);
        public abstract void SetInt64Parameter(string name, Int64 value);
        public abstract void SetStringParameter(string name, string value);
        public abstract void SetDoubleParameter(string name, double value);
        public abstract void SetBoolParameter(string name, [MarshalAs(UnmanagedType.U1)] bool value);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool CheckParameters();

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.CppDeleteHook();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
