/*
 * Serves as the abstract base for a solving unit whose native SolvingUnitWrapper is created lazily
 * by the first getSolvingUnit call and then cached in mSolvingUnit. Subclasses supply the work
 * step, the determinism flag, copying, change handling and a fallback name. The name and
 * parallelization type are passed to the wrapper when it is built. Every statistics getter reads
 * through Record, which calls getSolvingUnit, so reading any statistic also creates the wrapper if
 * it is missing. Stop and IgnoreExceptions only store flags here.
 */
namespace Synoro.Core.Internal
{
    using System;
    using System.Runtime.InteropServices;

    public abstract class ManagedSolvingUnit
    {
        /// <summary>
        /// May be null. Name and getSolvingUnit then fill it from CreateName, so CreateName runs
        /// again on each access while it keeps returning null.
        /// </summary>
        string mName;
        ParallelizationType mParType;

        unsafe SolvingUnitWrapper* mSolvingUnit = null;

        /// <summary>
        /// Set by Stop and never cleared in this class, so a stopped unit stays stopped.
        /// </summary>
        bool mStopped;
        bool mIgnoreExceptions = false;

        protected ManagedSolvingUnit(string name, ParallelizationType parType)
        {
            mName = name;
            mParType = parType;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool WorkInternal(ManagedSolution s);

        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool IsDeterministic();

        public abstract ManagedSolvingUnit CopyInternal();

        public abstract void HandleChangeInternal(ManagedChangeObject co);

        public abstract String CreateName();

        public String Name
        {
            get
            {
                if (mName == null)
                {
                    mName = CreateName();
                }
                return mName;
            }
        }

        public void Stop()
        {
            mStopped = true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean IsStopped()
        {
            return mStopped;
        }

        public unsafe void Inactivate()
        {
            // The wrapper is created if it does not exist yet, so a unit inactivated before the
            // engine wrapped it stays inactive.
            SolvingUnitWrapper* savedPtr = getSolvingUnit();
            // Only a non-null wrapper is passed to Module1.bis. When allocation returned null, the
            // call is skipped.
            if (savedPtr != null)
            {
                Module1.bis((SolvingUnit*)savedPtr);
            }
        }

        /// <summary>
        /// Gets the native wrapper instance associated with this managed object instance.
        /// Instantiates a new wrapper instance the first time this method is called.
        /// </summary>
        /// <returns>
        /// A native pointer to a persistent instance of the underlying SolvingUnitWrapper class.
        /// </returns>
        public unsafe SolvingUnitWrapper* getSolvingUnit()
        {
            // The 160-byte block from Module1.@new goes to Module1.bag together with the name,
            // this object and the parallelization type cast to the native enum. The pointer bag
            // returns is what gets cached.
            if (mSolvingUnit == null)
            {
                SolvingUnitWrapper* savedPtr = (SolvingUnitWrapper*)Module1.@new(160UL);
                // v marks that construction finished. If bag throws, v stays false, the finally
                // block deletes the raw block so it is not leaked, the exception propagates, and
                // mSolvingUnit stays null.
                Boolean v = false;
                SolvingUnitWrapper* result;
                try
                {
                    if (savedPtr != null)
                    {
                        if (mName == null)
                        {
                            mName = CreateName();
                        }
                        string t = mName;
                        result = Module1.bag(savedPtr, t, this, (ISolvingUnit.ParallelizationType)mParType);
                        v = true;
                    }
                    else
                    {
                        // A null allocation leaves mSolvingUnit null, so the next call tries to
                        // allocate again.
                        result = null;
                        v = true;
                    }
                }
                finally
                {
                    if (v == false)
                    {
                        Module1.delete(savedPtr);
                    }
                }
                this.mSolvingUnit = result;
            }
            return mSolvingUnit;
        }

        /// <summary>
        /// The engine's statistics record of this unit, shared with its per-worker copies.
        /// </summary>
        unsafe IOptimizerCore2.SolvingUnit Record
        {
            get { return getSolvingUnit()->Record; }
        }

        public void incNrExceptions()
        {
            // Interlocked makes the increment atomic, so counts from several threads updating the
            // shared record are not lost.
            System.Threading.Interlocked.Increment(ref Record.NrExceptions);
        }

        /// <summary>
        /// Each getter reads the current engine value through Record; nothing is cached on the
        /// managed side.
        /// </summary>
        public double getAvgRuntime() { return Record.AvgRuntime; }
        public double getRuntimePercentage() { return Record.RuntimePercentage; }
        public double getScore() { return Record.Score; }
        public long getNrCallsTotal() { return Record.NrCalls; }
        public long getNrImprovements() { return Record.NrImprovements; }
        public long getNrDeteriorations() { return Record.NrDeteriorations; }
        public long getNrEquality() { return Record.NrEquality; }
        public long getNrValidToInvalid() { return Record.NrValidToInvalid; }
        public long getNrInvalidToValid() { return Record.NrInvalidToValid; }
        public double getSumImprovement() { return Record.SumImprovement; }
        public double getSumDeterioration() { return Record.SumDeterioration; }
        public long getNrBestFound() { return Record.NrBestFound; }
        public long getNrWorstFound() { return Record.NrWorstFound; }
        public long getNrRejections() { return Record.NrRejections; }
        public long getNrExisting() { return Record.NrExisting; }
        public long getNrTooBad() { return Record.NrTooBad; }
        public long getNrIllegal() { return Record.NrIllegal; }
        public long getNrExceptions() { return Record.NrExceptions; }

        public Boolean IgnoreExceptions
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return mIgnoreExceptions;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                mIgnoreExceptions = value;
            }
        }
    }
}
