/*
 * Defines the abstract solution that subclasses implement: objective value, invalidity, hashing,
 * equality, copying, change handling and stream serialization. It also holds a native
 * SolutionWrapper pointer that is set through setSolution and read through getSolution.
 */
namespace Synoro.Core.Internal
{
    using System;
    using System.Runtime.InteropServices;

    using IO = System.IO;

    [Serializable]
    public abstract class ManagedSolution
    {
        /// <summary>
        /// The pointer is excluded from serialization, so a deserialized instance holds null until
        /// setSolution runs again.
        /// </summary>
        [NonSerialized]
        unsafe SolutionWrapper* mSolution;

        public abstract double Value { get; }

        public abstract double Invalidity { get; }

        public abstract uint ComputeHashValue();
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool IsIllegal();

        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool internalEquals(ManagedSolution s);
        public abstract ManagedSolution internalCopy();

        public abstract void HandleChangeInternal(ManagedChangeObject co);

        // I/O
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract Boolean Serialize(IO::Stream stream);

        public unsafe void setSolution(SolutionWrapper* s)
        {
            this.mSolution = s;
        }
        public unsafe SolutionWrapper* getSolution()
        {
            return mSolution;
        }
    }
}
