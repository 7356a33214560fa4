/*
 * Defines abstract managed bases whose subclasses supply input data, solutions and solving units;
 * each base is tied to a native-heap wrapper that its constructor allocates and fills.
 * ManagedOptimizer passes nearly every setting, control call and query straight to its
 * OptimizerWrapper. On the way it converts enums by value between the Synoro.Core and IOptimizer2
 * types and marshals bools as single bytes. Subclasses supply the abstract creation,
 * deserialization and callback members. Dispose(true) runs CppDeleteHook, which deletes and frees
 * the wrapper; after that no forwarding member may be called, because each one dereferences
 * mOptimizer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Synoro.Core;
using IOptimizer2;
using IOptimizerCore2;

namespace Synoro.Core.Internal
{
    [Serializable]
    unsafe public abstract partial class ManagedInputData : IDisposable
    {
        /// <summary>
        /// Allocates a raw block and lets Create(this) build the wrapper for this object in it. If
        /// Allocate returns null, Create returns null, or Create throws, mInputData is still null
        /// when finally runs, so the block is released instead of leaking; on success this object
        /// owns it until CppDeleteHook frees it.
        /// </summary>
        public ManagedInputData()
        {
             InputDataWrapper* wrapper = (InputDataWrapper*)NativeHeap.Allocate(24);
             try
             {
                 mInputData = wrapper != null ?  wrapper->Create(this) : null;
             }
             finally
             {
                 if (mInputData == null)
                     NativeHeap.Free(wrapper);
             } 
        }

         /// <summary>
         /// Marked NonSerialized because a native address means nothing outside this process; an
         /// instance rebuilt by deserialization gets no constructor run, so the field stays null
         /// and CppDeleteHook returns early.
         /// </summary>
         [NonSerialized]
         private InputDataWrapper* mInputData;
        
        /// <summary>
        /// Left to the subclass; it receives the same ManagedChangeObject type that
        /// ManagedOptimizer.HandleChange hands to the engine.
        /// </summary>
        public abstract void HandleChangeInternal(ManagedChangeObject co);

        /// <summary>
        /// Only an explicit Dispose (disposing true) frees the native wrapper; an override must
        /// call this base method or the wrapper is never released.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.CppDeleteHook();
            }
        }
        /// <summary>
        /// SuppressFinalize tells the runtime that no finalization is needed once the native
        /// wrapper is gone.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// U1 makes the bool cross to native code as one byte, the same convention that every bool
        /// member here uses.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool Serialize(Stream stream);


    }
    
    unsafe public abstract partial class ManagedOptimizer : IDisposable
    {
        /// <summary>
        /// Same pattern as ManagedInputData's constructor with a larger block: a failed allocation,
        /// a null from Create or an exception leaves mOptimizer null, and the finally then returns
        /// the block.
        /// </summary>
        public ManagedOptimizer()
        {
            OptimizerWrapper* wrapper = (OptimizerWrapper*)NativeHeap.Allocate(440);
            try
            {
                mOptimizer = wrapper != null ?  wrapper->Create(this) : null;
            }
            finally
            {
                if (mOptimizer == null)
                    NativeHeap.Free(wrapper);
            } 
        }

        /// <summary>
        /// The only link to the engine; every forwarding member dereferences it, and it is null
        /// after CppDeleteHook or when construction failed.
        /// </summary>
        unsafe private OptimizerWrapper* mOptimizer;

        /// <summary>
        /// Kept in a managed field, defaulting to false. The engine hands it to every solving unit
        /// (ManagedSolvingUnit.IgnoreExceptions) when Run starts.
        /// </summary>
        public bool IgnoreSolvingUnitExceptions
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return mIgnoreSolvingUnitExceptions;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                mIgnoreSolvingUnitExceptions = value;
            }
        }
        private bool mIgnoreSolvingUnitExceptions = false;

        /// <summary>
        /// Non-generic, so the subclass's units arrive as plain objects.
        /// </summary>
        public abstract IEnumerable CreateSolvingUnits();

        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool HasInvalidSolutions();
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool Run()
        {
            return ((OptimizerWrapper*)mOptimizer)->Run();
        }
        
        unsafe public int GetRuntime()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetRuntime();
        }
        /// <summary>
        /// Setters that return bool hand back the wrapper's answer without checking the argument
        /// here, so a caller learns of a rejected value only from that bool; void setters such as
        /// this one give no such signal.
        /// </summary>
        unsafe public void SetRuntime(int time)
        {
            ((OptimizerWrapper*)mOptimizer)->SetRuntime(time);
        }
        
        /// <summary>
        /// Current and maximum pool size are separate wrapper values; nothing here checks that the
        /// size stays within the maximum or enforces an order between the two setters.
        /// </summary>
        unsafe public int GetPoolSize()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetPoolSize();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetPoolSize(int size)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetPoolSize(size);
        }
        
        unsafe public int GetMaxPoolSize()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetMaxPoolSize();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetMaxPoolSize(int size)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetMaxPoolSize(size);
        }
        
        /// <summary>
        /// Two separate parallelism counts, one for optimizers and one for solving units; each is
        /// forwarded on its own, and no relation between them is checked here.
        /// </summary>
        unsafe public int GetNrParallelOptimizers()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetNrParallelOptimizers();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetNrParallelOptimizers(int nr)
        {
            return((OptimizerWrapper*)mOptimizer)->SetNrParallelOptimizers(nr);
        }
        
        
        unsafe public int GetNrParallelSolvingUnits()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetNrParallelSolvingUnits();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetNrParallelSolvingUnits(int nr)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetNrParallelSolvingUnits(nr);
        }

        /// <summary>
        /// Forwarded as a one-byte bool both ways: the parameter carries the same U1 attribute as
        /// the result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetUseUserLocale()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetUseUserLocale();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetUseUserLocale([MarshalAs(UnmanagedType.U1)] bool flag)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetUseUserLocale(flag);
        }
        
        /// <summary>
        /// An int on this side; the value reaches the wrapper unchanged, so a zero or negative
        /// count is passed on as given.
        /// </summary>
        unsafe public int GetNrMaxIterations()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetNrMaxIterations();
        }
        unsafe public void SetNrMaxIterations(int nr)
        {
            ((OptimizerWrapper*)mOptimizer)->SetNrMaxIterations(nr);
        }
        
        /// <summary>
        /// A double forwarded as is; no NaN or range check happens here.
        /// </summary>
        unsafe public double GetTerminationValue()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetTerminationValue();
        }
        unsafe public void SetTerminationValue(double v)
        {
            ((OptimizerWrapper*)mOptimizer)->SetTerminationValue(v);
        }

        /// <summary>
        /// Growing factor and growing rate are separate settings, a double and an int, each with
        /// its own setter and bool result.
        /// </summary>
        unsafe public double GetPoolGrowingFactor()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetPoolGrowingFactor();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetPoolGrowingFactor(double v)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetPoolGrowingFactor(v);
        }

        unsafe public int GetPoolGrowingRate()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetPoolGrowingRate();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetPoolGrowingRate(int v)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetPoolGrowingRate(v);
        }
        
        unsafe public double GetMaxScore()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetMaxScore();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetMaxScore(double v)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetMaxScore(v);
        }
        
        /// <summary>
        /// Minimum runtime and minimum iteration count are forwarded independently of the runtime
        /// and iteration limits above; nothing here checks a minimum against its maximum.
        /// </summary>
        unsafe public int GetMinRuntime()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetMinRuntime();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetMinRuntime(int time)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetMinRuntime(time);
        }
        
        unsafe public int GetMinNrIterations()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetMinNrIterations();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetMinNrIterations(int value)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetMinNrIterations(value);
        }
        
        /// <summary>
        /// Each termination rule has an on/off flag here and its parameters further down; in this
        /// class, setting a factor does not switch its rule on.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetRelativeTimeTermination()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetRelativeTimeTermination();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetRelativeTimeTermination([MarshalAs(UnmanagedType.U1)] bool flag)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetRelativeTimeTermination(flag);
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetRelativeTimeToLastTermination()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetRelativeTimeToLastTermination();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetRelativeTimeToLastTermination([MarshalAs(UnmanagedType.U1)] bool flag)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetRelativeTimeToLastTermination(flag);
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetValueTailingOffTermination()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetValueTailingOffTermination();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetValueTailingOffTermination([MarshalAs(UnmanagedType.U1)] bool flag)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetValueTailingOffTermination(flag);
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetValueTrendTailingOffTermination()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetValueTrendTailingOffTermination();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetValueTrendTailingOffTermination([MarshalAs(UnmanagedType.U1)] bool flag)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetValueTrendTailingOffTermination(flag);
        }
        
        /// <summary>
        /// Parameters of the relative-time rules: a factor and a minimum count of best solutions,
        /// and for the last-termination rule a factor and an interval, all forwarded as given.
        /// </summary>
        unsafe public double GetRelativeTimeTerminationFactor()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetRelativeTimeTerminationFactor();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetRelativeTimeTerminationFactor(double value)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetRelativeTimeTerminationFactor(value);
        }
        
        unsafe public int GetTerminationMinNrBestSolutions()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetTerminationMinNrBestSolutions();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetTerminationMinNrBestSolutions(int value)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetTerminationMinNrBestSolutions(value);
        }
        
        unsafe public double GetRelativeTimeToLastTerminationFactor()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetRelativeTimeToLastTerminationFactor();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetRelativeTimeToLastTerminationFactor(double value)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetRelativeTimeToLastTerminationFactor(value);
        }
        
        unsafe public double GetRelativeTimeToLastTerminationInterval()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetRelativeTimeToLastTerminationInterval();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetRelativeTimeToLastTerminationInterval(double value)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetRelativeTimeToLastTerminationInterval(value);
        }
        
        /// <summary>
        /// Parameters of the value tailing-off rule, a factor and a step count, forwarded like the
        /// others.
        /// </summary>
        unsafe public double GetValueTailingOffTerminationFactor()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetValueTailingOffTerminationFactor();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetValueTailingOffTerminationFactor(double value)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetValueTailingOffTerminationFactor(value);
        }
        
        unsafe public int GetValueTailingOffTerminationSteps()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetValueTailingOffTerminationSteps();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetValueTailingOffTerminationSteps(int value)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetValueTailingOffTerminationSteps(value);
        }
        unsafe public double GetValueTrendTailingOffTerminationFactor()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetValueTrendTailingOffTerminationFactor();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetValueTrendTailingOffTerminationFactor(double value)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetValueTrendTailingOffTerminationFactor(value);
        }

        unsafe public int GetValueTrendTailingOffTerminationNrDerivations()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetValueTrendTailingOffTerminationNrDerivations();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetValueTrendTailingOffTerminationNrDerivations(int value)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetValueTrendTailingOffTerminationNrDerivations(value);
        }
        
        /// <summary>
        /// Converted by numeric value between IOptimizer2.TailingDivisionType and the Synoro.Core
        /// enum, so both enums must keep the same underlying values; a value with no member passes
        /// through as a bare number.
        /// </summary>
        unsafe public TailingDivisionType GetValueTailingOffTerminationDivisionType()
        {
            return (TailingDivisionType)((OptimizerWrapper*)mOptimizer)->GetValueTailingOffTerminationDivisionType();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetValueTailingOffTerminationDivisionType(TailingDivisionType value)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetValueTailingOffTerminationDivisionType((IOptimizer2.TailingDivisionType)value);
        }
        
        /// <summary>
        /// Uses the same value-preserving enum cast as the division type, in both directions.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetValueTailingOffTerminationReference(TailingOffTerminationReference value)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetValueTailingOffTerminationReference((IOptimizer2.TailingOffTerminationReference)value);
        }
        unsafe public TailingOffTerminationReference GetValueTailingOffTerminationReference()
        {
            return (TailingOffTerminationReference)((OptimizerWrapper*)mOptimizer)->GetValueTailingOffTerminationReference();
        }
        
        /// <summary>
        /// Read-only: the reason comes from the wrapper and is cast by value into the Synoro.Core
        /// enum.
        /// </summary>
        unsafe public TerminationReason GetTerminationReason()
        {
            return (TerminationReason)((OptimizerWrapper*)mOptimizer)->GetTerminationReason();
        }
        
        /// <summary>
        /// Exchange mode and interval are forwarded with the same by-value enum cast and bool
        /// result as the other setters.
        /// </summary>
        unsafe public SolutionExchangeMode GetSolutionExchangeMode()
        {
            return (SolutionExchangeMode)((OptimizerWrapper*)mOptimizer)->GetSolutionExchangeMode();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetSolutionExchangeMode(SolutionExchangeMode em)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetSolutionExchangeMode((IOptimizer2.SolutionExchangeMode)em);
        }
        
        unsafe public int GetSolutionExchangeInterval()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetSolutionExchangeInterval();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetSolutionExchangeInterval(int interval)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetSolutionExchangeInterval(interval);
        }
        
        /// <summary>
        /// These state queries are answered entirely by the wrapper; this class keeps no run state
        /// of its own.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsRunning()
        {
            return ((OptimizerWrapper*)mOptimizer)->IsRunning();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsFinished()
        {
            return ((OptimizerWrapper*)mOptimizer)->IsFinished();
        }
        
        /// <summary>
        /// Stop, Pause and Resume return nothing, so a call that has no effect gives no signal
        /// here; IsRunning and IsFinished read the state afterwards.
        /// </summary>
        unsafe public void Stop()
        {
            ((OptimizerWrapper*)mOptimizer)->Stop();
        }
        
        unsafe public void Pause()
        {
            ((OptimizerWrapper*)mOptimizer)->Pause();
        }
        
        unsafe public void Resume()
        {
            ((OptimizerWrapper*)mOptimizer)->Resume();
        }

        /// <summary>
        /// A void setter: the flag goes to the wrapper with no result, and UsesRuntimeForScores
        /// reads it back.
        /// </summary>
        unsafe public void SetUseRuntimeForScores([MarshalAs(UnmanagedType.U1)] bool flag)
        {
            ((OptimizerWrapper*)mOptimizer)->SetUseRuntimeForScores(flag);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool UsesRuntimeForScores()
        {
            return ((OptimizerWrapper*)mOptimizer)->UsesRuntimeForScores();
        }

        /// <summary>
        /// Takes no argument; IsDeterministicMode reads the state back from the wrapper.
        /// </summary>
        unsafe public void SetDeterministicMode()
        {
            ((OptimizerWrapper*)mOptimizer)->SetDeterministicMode();
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsDeterministicMode()
        {
            return ((OptimizerWrapper*)mOptimizer)->IsDeterministicMode();
        }

        /// <summary>
        /// A flag separate from SetDeterministicMode, with a void setter and its own getter.
        /// </summary>
        unsafe public void SetUseSingleThreadedDeterminism([MarshalAs(UnmanagedType.U1)] bool flag)
        {
            ((OptimizerWrapper*)mOptimizer)->SetUseSingleThreadedDeterminism(flag);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetUseSingleThreadedDeterminism()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetUseSingleThreadedDeterminism();
        }

        /// <summary>
        /// Plain and secure connection ports are separate values; ConnectToOptimizer takes its port
        /// and secure flag as arguments instead of reading these.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetOptimizerConnectionPort(int port)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetOptimizerConnectionPort(port);
        }
        unsafe public int GetOptimizerConnectionPort()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetOptimizerConnectionPort();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetSecureOptimizerConnectionPort(int port)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetSecureOptimizerConnectionPort(port);
        }
        unsafe public int GetSecureOptimizerConnectionPort()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetSecureOptimizerConnectionPort();
        }

        /// <summary>
        /// The enable calls take no argument and return nothing; the matching Is members read the
        /// state back.
        /// </summary>
        unsafe public void EnableInputDataFetching()
        {
            ((OptimizerWrapper*)mOptimizer)->EnableInputDataFetching();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsInputDataFetchingEnabled()
        {
            return ((OptimizerWrapper*)mOptimizer)->IsInputDataFetchingEnabled();
        }
        unsafe public void EnableInitialSolutionFetching()
        {
            ((OptimizerWrapper*)mOptimizer)->EnableInitialSolutionFetching();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsInitialSolutionFetchingEnabled()
        {
            return ((OptimizerWrapper*)mOptimizer)->IsInitialSolutionFetchingEnabled();
        }

        /// <summary>
        /// Distribution interval and first distribution interval are separate ints; the first is
        /// set on its own and is not derived here from the other.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetSolutionDistributionInterval(int interval)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetSolutionDistributionInterval(interval);
        }
        unsafe public int GetSolutionDistributionInterval()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetSolutionDistributionInterval();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetFirstSolutionDistributionInterval(int interval)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetFirstSolutionDistributionInterval(interval);
        }
        unsafe public int GetFirstSolutionDistributionInterval()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetFirstSolutionDistributionInterval();
        }
        /// <summary>
        /// The threshold is forwarded as an int, with no unit or range applied here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetDataCompressionThreshold(int threshold)
        {
            return ((OptimizerWrapper*)mOptimizer)->SetDataCompressionThreshold(threshold);
        }
        unsafe public int GetDataCompressionThreshold()
        {
            return ((OptimizerWrapper*)mOptimizer)->GetDataCompressionThreshold();
        }
        
        /// <summary>
        /// Deserialization is left to the subclass, which reads the stream into its own input-data
        /// and solution types.
        /// </summary>
        public abstract ManagedInputData internalDeserializeInputData(Stream stream);
        public abstract ManagedSolution internalDeserializeSolution(Stream stream);

        /// <summary>
        /// Static and routed to Optimizer itself rather than to this instance's wrapper, so it
        /// needs no instance and is not tied to one optimizer's settings.
        /// </summary>
        public static void SetInitialSeed(int seed)
        {
            Optimizer.SetInitialSeed(seed);
        }
        
        /// <summary>
        /// Creation hooks left to the subclass; none of ManagedOptimizer's forwarding members calls
        /// them.
        /// </summary>
        public abstract ManagedInputData internalCreateInputData();
        public abstract ManagedSolution internalCreateInitialSolution();

        /// <summary>
        /// Callbacks that the subclass implements; the time is a double, and the solving unit that
        /// produced the solution is passed along.
        /// </summary>
        public abstract void OnBestSolutionFound(double time, ManagedSolution solution, ManagedSolvingUnit su);
        
        public abstract void OnSecondPassed(double time);
        

        /// <summary>
        /// Static, so it needs no optimizer instance; the status comes from GlobalFunctions.
        /// </summary>
        public unsafe static Synoro.Core.LicenseStatus GetLicenseStatus()
        {
            return GlobalFunctions.GetLicenseStatus();
        }
        /// <summary>
        /// Hands out the raw pointer without transferring ownership: it becomes invalid once
        /// Dispose frees the wrapper, and it is null if construction failed.
        /// </summary>
        public unsafe OptimizerWrapper* GetOptimizerWrapper()
        {
            return mOptimizer;
        }
        /// <summary>
        /// Same disposal shape as ManagedInputData: only the disposing path releases the native
        /// wrapper.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.CppDeleteHook();
            }
        }
        /// <summary>
        /// A second call finds mOptimizer null in CppDeleteHook and does nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
