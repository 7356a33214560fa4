/*
 * NativeHeap lets engine-side structs hold managed objects as GCHandle slots (IntPtr values)
 * instead of references, and it hands out zeroed unmanaged blocks for structs that must not move.
 * OptimizerWrapper holds a strong handle to the engine and reads or writes the engine's fields
 * directly; checked setters go through Set, which stores a value only when it passes the range
 * test and reports whether it did. The engine is reachable only between Create and Delete: before
 * and after, Core is null and any forwarding call throws NullReferenceException. Input and
 * solution wrappers hold weak handles, so they never keep their managed object alive, while
 * solving-unit wrappers hold strong handles to a statistics record that per-worker copies can
 * share.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Synoro.Core;

namespace Synoro.Core.Internal
{
    /// <summary>
    /// The native heap of the engine: zeroed blocks from the process heap. Blocks handed out here
    /// hold no managed references, only GCHandle values.
    /// </summary>
    public static unsafe class NativeHeap
    {
        /// <summary>
        /// Marshal.AllocHGlobal does not clear memory, so the loop zeroes every byte; every IntPtr
        /// slot in a new block therefore starts as IntPtr.Zero, which Target and Unroot treat as
        /// empty.
        /// </summary>
        public static void* Allocate(int size)
        {
            byte* p = (byte*)Marshal.AllocHGlobal(size);
            for (int i = 0; i < size; i++)
                p[i] = 0;
            return p;
        }

        /// <summary>
        /// A null block is ignored, so freeing something that was never allocated is harmless.
        /// </summary>
        public static void Free(void* block)
        {
            if (block != null)
                Marshal.FreeHGlobal((IntPtr)block);
        }

        /// <summary>
        /// Stores a GCHandle to o in a slot; weak handles do not keep o alive.
        /// </summary>
        internal static IntPtr Root(object o, bool weak = false)
        {
            // Each call allocates a new handle, which the caller owns and must release with Unroot
            // exactly once; a Normal handle keeps o from being collected until then.
            return GCHandle.ToIntPtr(GCHandle.Alloc(o, weak ? GCHandleType.Weak : GCHandleType.Normal));
        }

        internal static T Target<T>(IntPtr slot) where T : class
        {
            // An empty slot gives null, and so does a weak handle whose object has already been
            // collected; the cast throws InvalidCastException if the slot holds an object of
            // another type.
            return slot == IntPtr.Zero ? null : (T)GCHandle.FromIntPtr(slot).Target;
        }

        /// <summary>
        /// Frees the handle and clears the slot, so a second Unroot on the same slot does nothing.
        /// </summary>
        internal static void Unroot(ref IntPtr slot)
        {
            if (slot != IntPtr.Zero)
                GCHandle.FromIntPtr(slot).Free();
            slot = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Native side of ManagedOptimizer: holds the engine (IOptimizerCore2.Optimizer) and forwards
    /// every call to it.
    /// </summary>
    public unsafe struct OptimizerWrapper
    {
        /// <summary>
        /// Strong handle to the engine; this wrapper owns it, and it alone keeps the engine alive.
        /// </summary>
        IntPtr mCore;
        /// <summary>
        /// Weak link to the same engine; it relies on mCore to keep the engine alive.
        /// </summary>
        internal ISolvingUnitCollection mSolvingUnits;

        /// <summary>
        /// Resolved on every access; null before Create and after Delete.
        /// </summary>
        internal IOptimizerCore2.Optimizer Core { get { return NativeHeap.Target<IOptimizerCore2.Optimizer>(mCore); } }

        /// <summary>
        /// The returned pointer is the struct's own address, so it stays valid only while the
        /// struct does not move, as when it lives in a NativeHeap block.
        /// </summary>
        public OptimizerWrapper* Create(ManagedOptimizer owner)
        {
            IOptimizerCore2.Optimizer core = new IOptimizerCore2.Optimizer(owner);
            mCore = NativeHeap.Root(core);
            fixed (OptimizerWrapper* self = &this)
            {
                // The collection is linked after the strong handle exists, so its weak handle
                // points to an engine that is kept alive.
                mSolvingUnits.Create(core);
                return self;
            }
        }

        /// <summary>
        /// Release runs first, while Core can still resolve the engine; unrooting mCore first would
        /// make Core null and the Release call would be skipped.
        /// </summary>
        public void Delete()
        {
            IOptimizerCore2.Optimizer core = Core;
            if (core != null)
                core.Release();
            mSolvingUnits.Delete();
            NativeHeap.Unroot(ref mCore);
        }

        public bool Run() { return Core.Run(); }
        public int GetRuntime() { return Core.mRuntime; }
        public void SetRuntime(int time) { Core.mRuntime = time; }
        public int GetPoolSize() { return Core.mPoolSize; }
        /// <summary>
        /// Accepted for any size above 0, but at least 2 is stored: 1 stores 2 and returns true, 5
        /// stores 5, and 0 or a negative size is rejected with the field unchanged.
        /// </summary>
        public bool SetPoolSize(int size) { return Set(ref Core.mPoolSize, Math.Max(2, size), size > 0); }
        public int GetMaxPoolSize() { return Core.mMaxPoolSize; }
        /// <summary>
        /// Unlike SetPoolSize, nothing is raised here: sizes below 2 are rejected outright.
        /// </summary>
        public bool SetMaxPoolSize(int size) { return Set(ref Core.mMaxPoolSize, size, size >= 2); }
        public int GetNrParallelOptimizers() { return Core.mNrParallelOptimizers; }
        /// <summary>
        /// Accepted from 0 up to the processor count inclusive; on 8 processors, 8 is stored and 9
        /// is rejected.
        /// </summary>
        public bool SetNrParallelOptimizers(int nr) { return Set(ref Core.mNrParallelOptimizers, nr, nr >= 0 && nr <= Environment.ProcessorCount); }
        public int GetNrParallelSolvingUnits() { return Core.mNrParallelSolvingUnits; }
        public bool SetNrParallelSolvingUnits(int nr) { return Set(ref Core.mNrParallelSolvingUnits, nr, nr >= 0); }
        public bool GetUseUserLocale() { return Core.mUseUserLocale; }
        public bool SetUseUserLocale(bool flag) { return Set(ref Core.mUseUserLocale, flag, true); }
        public int GetNrMaxIterations() { return Core.mNrMaxIterations; }
        /// <summary>
        /// No range test: any iteration count is stored.
        /// </summary>
        public void SetNrMaxIterations(int nr) { Core.mNrMaxIterations = nr; }
        public double GetTerminationValue() { return Core.mTerminationValue; }
        public void SetTerminationValue(double v) { Core.mTerminationValue = v; }
        public double GetPoolGrowingFactor() { return Core.mPoolGrowingFactor; }
        /// <summary>
        /// The growing factor must be at least 1, so 0.5 is rejected.
        /// </summary>
        public bool SetPoolGrowingFactor(double v) { return Set(ref Core.mPoolGrowingFactor, v, v >= 1); }
        public int GetPoolGrowingRate() { return Core.mPoolGrowingRate; }
        public bool SetPoolGrowingRate(int v) { return Set(ref Core.mPoolGrowingRate, v, v >= 0); }
        public double GetMaxScore() { return Core.mMaxScore; }
        /// <summary>
        /// Only NaN is rejected; negative values and infinities are stored.
        /// </summary>
        public bool SetMaxScore(double v) { return Set(ref Core.mMaxScore, v, !double.IsNaN(v)); }
        public int GetMinRuntime() { return Core.mMinRuntime; }
        public bool SetMinRuntime(int time) { return Set(ref Core.mMinRuntime, time, time >= 0); }
        public int GetMinNrIterations() { return Core.mMinNrIterations; }
        public bool SetMinNrIterations(int value) { return Set(ref Core.mMinNrIterations, value, value >= 0); }
        public bool GetRelativeTimeTermination() { return Core.mRelativeTimeTermination; }
        public bool SetRelativeTimeTermination(bool flag) { return Set(ref Core.mRelativeTimeTermination, flag, true); }
        public bool GetRelativeTimeToLastTermination() { return Core.mRelativeTimeToLastTermination; }
        public bool SetRelativeTimeToLastTermination(bool flag) { return Set(ref Core.mRelativeTimeToLastTermination, flag, true); }
        public bool GetValueTailingOffTermination() { return Core.mValueTailingOffTermination; }
        public bool SetValueTailingOffTermination(bool flag) { return Set(ref Core.mValueTailingOffTermination, flag, true); }
        public bool GetValueTrendTailingOffTermination() { return Core.mValueTrendTailingOffTermination; }
        public bool SetValueTrendTailingOffTermination(bool flag) { return Set(ref Core.mValueTrendTailingOffTermination, flag, true); }
        public double GetRelativeTimeTerminationFactor() { return Core.mRelativeTimeTerminationFactor; }
        /// <summary>
        /// Must be strictly positive, so 0 is rejected, while the interval below accepts 0.
        /// </summary>
        public bool SetRelativeTimeTerminationFactor(double value) { return Set(ref Core.mRelativeTimeTerminationFactor, value, value > 0); }
        public int GetTerminationMinNrBestSolutions() { return Core.mTerminationMinNrBestSolutions; }
        public bool SetTerminationMinNrBestSolutions(int value) { return Set(ref Core.mTerminationMinNrBestSolutions, value, value >= 0); }
        public double GetRelativeTimeToLastTerminationFactor() { return Core.mRelativeTimeToLastTerminationFactor; }
        public bool SetRelativeTimeToLastTerminationFactor(double value) { return Set(ref Core.mRelativeTimeToLastTerminationFactor, value, value > 0); }
        public double GetRelativeTimeToLastTerminationInterval() { return Core.mRelativeTimeToLastTerminationInterval; }
        public bool SetRelativeTimeToLastTerminationInterval(double value) { return Set(ref Core.mRelativeTimeToLastTerminationInterval, value, value >= 0); }
        public double GetValueTailingOffTerminationFactor() { return Core.mValueTailingOffTerminationFactor; }
        public bool SetValueTailingOffTerminationFactor(double value) { return Set(ref Core.mValueTailingOffTerminationFactor, value, value >= 0); }
        public int GetValueTailingOffTerminationSteps() { return Core.mValueTailingOffTerminationSteps; }
        /// <summary>
        /// A step count of 0 is rejected; the smallest accepted value is 1.
        /// </summary>
        public bool SetValueTailingOffTerminationSteps(int value) { return Set(ref Core.mValueTailingOffTerminationSteps, value, value > 0); }
        public double GetValueTrendTailingOffTerminationFactor() { return Core.mValueTrendTailingOffTerminationFactor; }
        public bool SetValueTrendTailingOffTerminationFactor(double value) { return Set(ref Core.mValueTrendTailingOffTerminationFactor, value, value >= 0); }
        public int GetValueTrendTailingOffTerminationNrDerivations() { return Core.mValueTrendTailingOffTerminationNrDerivations; }
        public bool SetValueTrendTailingOffTerminationNrDerivations(int value) { return Set(ref Core.mValueTrendTailingOffTerminationNrDerivations, value, value > 0); }
        public IOptimizer2.TailingDivisionType GetValueTailingOffTerminationDivisionType() { return Core.mDivisionType; }
        /// <summary>
        /// Enum.IsDefined rejects numbers outside the named members, so (TailingDivisionType)2
        /// leaves the field unchanged and returns false.
        /// </summary>
        public bool SetValueTailingOffTerminationDivisionType(IOptimizer2.TailingDivisionType value) { return Set(ref Core.mDivisionType, value, Enum.IsDefined(typeof(IOptimizer2.TailingDivisionType), value)); }
        public IOptimizer2.TailingOffTerminationReference GetValueTailingOffTerminationReference() { return Core.mReference; }
        public bool SetValueTailingOffTerminationReference(IOptimizer2.TailingOffTerminationReference value) { return Set(ref Core.mReference, value, Enum.IsDefined(typeof(IOptimizer2.TailingOffTerminationReference), value)); }
        /// <summary>
        /// Read-only here; the engine sets the reason when a run ends.
        /// </summary>
        public IOptimizer2.TerminationReason GetTerminationReason() { return Core.mTerminationReason; }
        public IOptimizer2.SolutionExchangeMode GetSolutionExchangeMode() { return Core.mExchangeMode; }
        public bool SetSolutionExchangeMode(IOptimizer2.SolutionExchangeMode em) { return Set(ref Core.mExchangeMode, em, Enum.IsDefined(typeof(IOptimizer2.SolutionExchangeMode), em)); }
        public int GetSolutionExchangeInterval() { return Core.mExchangeInterval; }
        public bool SetSolutionExchangeInterval(int interval) { return Set(ref Core.mExchangeInterval, interval, interval >= 0); }
        public bool IsRunning() { return Core.mRunning; }
        public bool IsFinished() { return Core.mFinished; }
        /// <summary>
        /// Always records Stopped as the termination reason.
        /// </summary>
        public void Stop() { Core.Stop(IOptimizer2.TerminationReason.Stopped); }
        public void Pause() { Core.Pause(); }
        public void Resume() { Core.Resume(); }
        public void SetUseRuntimeForScores(bool flag) { Core.mUseRuntimeForScores = flag; }
        public bool UsesRuntimeForScores() { return Core.mUseRuntimeForScores; }
        /// <summary>
        /// One-way switch: nothing here turns deterministic mode off again, and the two fetching
        /// switches below work the same way.
        /// </summary>
        public void SetDeterministicMode() { Core.mDeterministic = true; }
        public bool IsDeterministicMode() { return Core.mDeterministic; }
        public void SetUseSingleThreadedDeterminism(bool flag) { Core.mSingleThreadedDeterminism = flag; }
        public bool GetUseSingleThreadedDeterminism() { return Core.mSingleThreadedDeterminism; }
        /// <summary>
        /// The port is not stored here; whether it is accepted is whatever Listen reports. The
        /// secure variant differs only in the flag passed.
        /// </summary>
        public bool SetOptimizerConnectionPort(int port) { return Core.Listen(port, false); }
        public int GetOptimizerConnectionPort() { return Core.mPort; }
        public bool SetSecureOptimizerConnectionPort(int port) { return Core.Listen(port, true); }
        public int GetSecureOptimizerConnectionPort() { return Core.mSecurePort; }
        public bool ConnectToOptimizer(string host, int port, bool secure) { return Core.Connect(host, port, secure); }
        public string GetOptimizerConnectionId() { return Core.mConnectionId; }
        public void SetOptimizerConnectionId(string id) { Core.mConnectionId = id; }
        public void EnableInputDataFetching() { Core.mFetchInputData = true; }
        public bool IsInputDataFetchingEnabled() { return Core.mFetchInputData; }
        public void EnableInitialSolutionFetching() { Core.mFetchInitialSolution = true; }
        public bool IsInitialSolutionFetchingEnabled() { return Core.mFetchInitialSolution; }
        public bool SetSolutionDistributionInterval(int interval) { return Set(ref Core.mDistributionInterval, interval, interval >= 0); }
        public int GetSolutionDistributionInterval() { return Core.mDistributionInterval; }
        public bool SetFirstSolutionDistributionInterval(int interval) { return Set(ref Core.mFirstDistributionInterval, interval, interval >= 0); }
        public int GetFirstSolutionDistributionInterval() { return Core.mFirstDistributionInterval; }
        public bool SetDataCompressionThreshold(int threshold) { return Set(ref Core.mCompressionThreshold, threshold, threshold >= 0); }
        public int GetDataCompressionThreshold() { return Core.mCompressionThreshold; }

        /// <summary>
        /// Stores value when it is acceptable and tells whether it was.
        /// </summary>
        static bool Set<T>(ref T field, T value, bool acceptable)
        {
            // The caller evaluates acceptable before the call, so the field is written only when
            // the test passed. For example, SetPoolSize(0) passes false, leaves the field as it
            // was and returns false.
            if (acceptable)
                field = value;
            return acceptable;
        }
    }

    /// <summary>
    /// Native side of ManagedInputData: a weak link back to the managed input.
    /// </summary>
    internal unsafe struct InputDataWrapper
    {
        /// <summary>
        /// Weak handle, so the wrapper does not keep the input from being collected.
        /// </summary>
        IntPtr mInput;

        public InputDataWrapper* Create(ManagedInputData input)
        {
            mInput = NativeHeap.Root(input, true);
            fixed (InputDataWrapper* self = &this)
                return self;
        }

        public void Delete()
        {
            NativeHeap.Unroot(ref mInput);
        }
    }

    /// <summary>
    /// Native side of a pool solution: a weak link back to the managed solution. The engine
    /// creates it when a solution enters the pool and frees it when the solution leaves.
    /// </summary>
    public unsafe struct SolutionWrapper
    {
        /// <summary>
        /// Weak handle: the pool entry does not keep the managed solution alive, and Solution gives
        /// null once the solution has been collected.
        /// </summary>
        IntPtr mSolution;

        internal ManagedSolution Solution { get { return NativeHeap.Target<ManagedSolution>(mSolution); } }

        /// <summary>
        /// The wrapper sits in a zeroed NativeHeap block, so it never moves; the back link set
        /// through setSolution is what lets Delete find the block later.
        /// </summary>
        internal static SolutionWrapper* New(ManagedSolution s)
        {
            SolutionWrapper* w = (SolutionWrapper*)NativeHeap.Allocate(sizeof(SolutionWrapper));
            w->mSolution = NativeHeap.Root(s, true);
            s.setSolution(w);
            return w;
        }

        /// <summary>
        /// Takes the wrapper from the solution's own link, so a solution that was never wrapped, or
        /// was already deleted, returns at the null check.
        /// </summary>
        internal static void Delete(ManagedSolution s)
        {
            SolutionWrapper* w = s.getSolution();
            if (w == null)
                return;
            // The link is cleared before the block is freed, so the solution never points at freed
            // memory.
            s.setSolution(null);
            NativeHeap.Unroot(ref w->mSolution);
            NativeHeap.Free(w);
        }
    }

    /// <summary>
    /// Native side of a solving unit: its statistics record (IOptimizerCore2.SolvingUnit), shared
    /// by the copies that Multiple units get per worker.
    /// </summary>
    public unsafe struct SolvingUnitWrapper
    {
        /// <summary>
        /// Strong handle to the statistics record; after Share it points to the original's record.
        /// </summary>
        IntPtr mRecord;

        internal IOptimizerCore2.SolvingUnit Record { get { return NativeHeap.Target<IOptimizerCore2.SolvingUnit>(mRecord); } }

        internal SolvingUnitWrapper* Create(string name, ManagedSolvingUnit unit, ISolvingUnit.ParallelizationType parType)
        {
            // The public and engine ParallelizationType enums share their numbering, so the cast
            // keeps the meaning.
            mRecord = NativeHeap.Root(new IOptimizerCore2.SolvingUnit(name, unit, (ParallelizationType)parType));
            fixed (SolvingUnitWrapper* self = &this)
                return self;
        }

        /// <summary>
        /// Makes this wrapper (of a per-worker copy) count into the record of the original.
        /// </summary>
        internal void Share(SolvingUnitWrapper* original)
        {
            // Releases this wrapper's own record and takes a fresh strong handle to the
            // original's, so both wrappers count into one record. Each wrapper still owns and must
            // free its own handle.
            NativeHeap.Unroot(ref mRecord);
            mRecord = NativeHeap.Root(original->Record);
        }
    }

    /// <summary>
    /// The engine's solving units as the wrappers see them: a link to the engine's list.
    /// </summary>
    internal unsafe struct ISolvingUnitCollection
    {
        /// <summary>
        /// Weak link, so the collection never keeps the engine alive on its own; the owning
        /// OptimizerWrapper's strong handle does that until Delete.
        /// </summary>
        IntPtr mCore;

        public void Create(IOptimizerCore2.Optimizer core)
        {
            mCore = NativeHeap.Root(core, true);
        }

        public void Delete()
        {
            NativeHeap.Unroot(ref mCore);
        }

        /// <summary>
        /// Resolved again on every access, so it works only while the engine is alive.
        /// </summary>
        List<IOptimizerCore2.SolvingUnit> Units { get { return NativeHeap.Target<IOptimizerCore2.Optimizer>(mCore).mUnits; } }

        public int GetNrSolvingUnits()
        {
            // An engine without a unit list counts as having 0 units.
            return Units == null ? 0 : Units.Count;
        }

        public ManagedSolvingUnit GetSolvingUnit(int index)
        {
            // The index is not checked here; an index out of range makes the List indexer throw
            // ArgumentOutOfRangeException.
            return Units[index].Unit;
        }
    }
}

namespace Synoro.Core
{
    /// <summary>
    /// The engine's base view of a solving unit wrapper (SolvingUnitWrapper shares its layout).
    /// </summary>
    internal unsafe struct SolvingUnit
    {
        /// <summary>
        /// A single IntPtr field, like SolvingUnitWrapper, so a pointer to either struct reads the
        /// same record.
        /// </summary>
        IntPtr mRecord;

        internal IOptimizerCore2.SolvingUnit Record { get { return Internal.NativeHeap.Target<IOptimizerCore2.SolvingUnit>(mRecord); } }
    }
}
