/*
 * Reads results, statistics and log-file names from the engine Optimizer that the native wrapper
 * holds, and forwards connection, Inject and HandleChange calls to it. It also defines how
 * ManagedOptimizer and ManagedInputData release their native wrappers. Every member except
 * CppDeleteHook goes through mOptimizer, so each one needs the wrapper that the constructor
 * created and that CppDeleteHook has not yet freed.
 */
using System;
using System.Collections.Generic;

namespace Synoro.Core.Internal
{
    /// <summary>
    /// The members of ManagedOptimizer that forward to the engine beyond the settings in
    /// ManagedOptimizer.cs: results, log files, monitoring, Inject and HandleChange.
    /// </summary>
    unsafe public abstract partial class ManagedOptimizer
    {
        /// <summary>
        /// Dereferenced anew on every use, so each member sees the engine the wrapper points at
        /// when it is called; nothing is cached here.
        /// </summary>
        IOptimizerCore2.Optimizer Core
        {
            get { return mOptimizer->Core; }
        }

        public void internalSetInputSource(string source)
        {
            Core.mInputSource = source;
        }

        /// <summary>
        /// The best valid solution of the pool, or null if it holds none.
        /// </summary>
        public ManagedSolution internalGetBestSolution()
        {
            // Takes the same first solution as internalGetBestValidOrInvalidSolution; an
            // Invalidity of 0 marks it valid, so an invalid first solution yields null rather than
            // being returned.
            ManagedSolution s = Core.GetFirst(false);
            return s != null && s.Invalidity == 0 ? s : null;
        }

        /// <summary>
        /// The invalid solution of least invalidity, or null if the pool holds none.
        /// </summary>
        public ManagedSolution internalGetMinInvalidSolution()
        {
            return Core.GetFirst(true);
        }

        public ManagedSolution internalGetBestValidOrInvalidSolution()
        {
            return Core.GetFirst(false);
        }

        /// <summary>
        /// The pool's solutions, best first.
        /// </summary>
        public List<T> internalGetAllFinalSolutions<T>() where T : ManagedSolution
        {
            return Core.GetPool<T>(false);
        }

        public List<T> internalGetAllValidFinalSolutions<T>() where T : ManagedSolution
        {
            return Core.GetPool<T>(true);
        }

        public string GetLogScoreEvolution() { return Core.mLogScoreEvolution; }
        public void SetLogScoreEvolution(string fileName) { Core.mLogScoreEvolution = fileName; }
        public string GetLogSolutionEvolution() { return Core.mLogSolutionEvolution; }
        public void SetLogSolutionEvolution(string fileName) { Core.mLogSolutionEvolution = fileName; }
        public string GetLogSolutionAges() { return Core.mLogSolutionAges; }
        public void SetLogSolutionAges(string fileName) { Core.mLogSolutionAges = fileName; }
        public string GetLogSolvingUnitStatistics() { return Core.mLogSolvingUnitStatistics; }
        public void SetLogSolvingUnitStatistics(string fileName) { Core.mLogSolvingUnitStatistics = fileName; }
        public string GetLogCleaningInfo() { return Core.mLogCleaningInfo; }
        public void SetLogCleaningInfo(string fileName) { Core.mLogCleaningInfo = fileName; }

        public bool ConnectToOptimizer(string host, int port, bool secure)
        {
            return mOptimizer->ConnectToOptimizer(host, port, secure);
        }

        public string GetOptimizerConnectionId()
        {
            return mOptimizer->GetOptimizerConnectionId();
        }

        public void SetOptimizerConnectionId(string id)
        {
            mOptimizer->SetOptimizerConnectionId(id);
        }

        public void Inject(ManagedSolution s, string source)
        {
            Core.Inject(s, source);
        }

        public void HandleChange(ManagedChangeObject co)
        {
            Core.HandleChange(co);
        }

        /// <summary>
        /// Read straight from the engine's fields at the moment of the call; no copy is kept on
        /// this side.
        /// </summary>
        public double GetDuration() { return Core.Duration; }
        public long GetNrIterations() { return Core.mNrIterations; }
        public long GetNrSolvingUnitCalls() { return Core.mNrCalls; }
        public double GetCPUTime() { return Core.CPUTime; }
        public double GetAverageChainLength() { return Core.mAverageChainLength; }
        public double GetSolutionCollisionFactor() { return Core.mSolutionCollisionFactor; }
        /// <summary>
        /// Converts the engine's elapsed cleaning timer to seconds.
        /// </summary>
        public double GetCleaningTime() { return Core.mCleaningTime.Elapsed.TotalSeconds; }

        /// <summary>
        /// The solving units of the last run (null before Run created them).
        /// </summary>
        public IEnumerable<ManagedSolvingUnit> internalGetSolvingUnits()
        {
            // The null check reads the engine's unit list, but the returned sequence walks the
            // wrapper's mSolvingUnits.
            if (Core.mUnits == null)
                return null;
            return Enumerate(new SolvingUnitEnumerator(&mOptimizer->mSolvingUnits));
        }

        /// <summary>
        /// An iterator, so nothing is read until the caller starts enumerating; the using disposes
        /// the enumerator both when it runs out and when the caller stops early and disposes the
        /// sequence.
        /// </summary>
        static IEnumerable<ManagedSolvingUnit> Enumerate(IEnumerator<ManagedSolvingUnit> units)
        {
            using (units)
            {
                while (units.MoveNext())
                    yield return units.Current;
            }
        }

        /// <summary>
        /// Deletes the wrapper's contents before freeing its block, since Delete still works on
        /// that memory; setting the field to null makes a second call, such as a repeated Dispose,
        /// return at once.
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

    unsafe public abstract partial class ManagedInputData
    {
        /// <summary>
        /// Same release order as the optimizer's hook: Delete, then free, then null, so repeated
        /// calls do nothing.
        /// </summary>
        void CppDeleteHook()
        {
            if (mInputData == null)
                return;
            mInputData->Delete();
            NativeHeap.Free(mInputData);
            mInputData = null;
        }
    }
}
