/*
 * Runs a parallel improvement search over a pool of solutions kept sorted best first, with one or
 * more worker threads while Run's own thread waits for them. Run prepares the input and units
 * once, starts the workers, and on its own thread calls Tick about once a second until all workers
 * end. Each worker loops: it waits at the pause gate, applies any pending change, and under mLock
 * checks the stop criteria, picks a unit and copies a random parent. It then runs the unit outside
 * mLock, and Account scores the result and may Insert it into the pool. Concurrency rests on three
 * things: mLock guards the pool and counters, mAlone separates units that must run alone from all
 * others, and mParallelUnits caps how many units run at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using IOptimizer2;
using Synoro.Core.Internal;

namespace IOptimizerCore2
{
    /// <summary>
    /// The optimisation core under ManagedOptimizer, written in C# in place of the native core that
    /// is not in the repo. Run keeps a pool of solutions ordered by (Invalidity, higher Value
    /// first): each worker copies a random pool solution, hands it to a solving unit picked by
    /// roulette on the units' scores and puts the result back when it is new and good enough, until
    /// a stop criterion holds. OptimizerWrapper holds it through a GCHandle.
    /// </summary>
    public unsafe partial class Optimizer
    {
        /// <summary>
        /// Pool slot. Hash, Invalidity and Value are cached from the solution so that duplicate
        /// checks and sorting do not query it again; ApplyChange refreshes them after the solution
        /// changes.
        /// </summary>
        class Entry
        {
            public ManagedSolution S;
            public uint Hash;
            public double Invalidity, Value;
            /// <summary>
            /// Number of times this entry was drawn as a parent; WriteLogs reports it per rank.
            /// </summary>
            public int Age;
        }

        /// <summary>
        /// Shared by all optimizers in the process; when unset, each Run seeds from
        /// Environment.TickCount, so runs differ.
        /// </summary>
        static int? sInitialSeed;
        static readonly HashSet<Optimizer> sActive = new HashSet<Optimizer>();
        /// <summary>
        /// Set by each worker thread to its optimizer, so Pause can tell whether it is being called
        /// from inside one of this optimizer's own workers.
        /// </summary>
        [ThreadStatic] static Optimizer tWorkerOf;

        readonly ManagedOptimizer mOwner;

        // settings
        public int mRuntime = 10, mPoolSize = 10, mMaxPoolSize = 100, mNrParallelOptimizers = 1, mNrParallelSolvingUnits = 1,
            mNrMaxIterations, mPoolGrowingRate, mMinRuntime, mMinNrIterations, mTerminationMinNrBestSolutions = 1,
            mValueTailingOffTerminationSteps = 10, mValueTrendTailingOffTerminationNrDerivations = 3;
        /// <summary>
        /// mTerminationValue and mMaxScore default to double.MaxValue, so their criteria only fire
        /// when they are set lower.
        /// </summary>
        public double mTerminationValue = double.MaxValue, mPoolGrowingFactor = 1, mMaxScore = double.MaxValue,
            mRelativeTimeTerminationFactor = 2, mRelativeTimeToLastTerminationFactor = 2, mRelativeTimeToLastTerminationInterval = 1,
            mValueTailingOffTerminationFactor = 0.001, mValueTrendTailingOffTerminationFactor = 0.001;
        public bool mUseUserLocale, mRelativeTimeTermination, mRelativeTimeToLastTermination, mValueTailingOffTermination,
            mValueTrendTailingOffTermination, mUseRuntimeForScores, mDeterministic, mSingleThreadedDeterminism;
        public TailingDivisionType mDivisionType;
        public TailingOffTerminationReference mReference;
        public string mInputSource, mLogScoreEvolution, mLogSolutionEvolution, mLogSolutionAges, mLogSolvingUnitStatistics, mLogCleaningInfo;

        // state
        public volatile bool mRunning, mFinished;
        volatile bool mStopRequested;
        public TerminationReason mTerminationReason;
        public List<SolvingUnit> mUnits;
        public long mNrIterations, mNrCalls;
        public double mAverageChainLength, mSolutionCollisionFactor, mUnitRuntime;
        /// <summary>
        /// Runs only while Insert works, so it measures the total time spent on duplicate checks,
        /// placing and trimming.
        /// </summary>
        public readonly Stopwatch mCleaningTime = new Stopwatch();
        /// <summary>
        /// Never reset, so Elapsed keeps growing across runs; run-relative times subtract
        /// mRunStart.
        /// </summary>
        readonly Stopwatch mClock = new Stopwatch();
        readonly object mLock = new object();
        readonly List<Entry> mPool = new List<Entry>();
        /// <summary>
        /// Open means workers may start an iteration. Pause resets it, and Stop and Resume set it.
        /// </summary>
        readonly ManualResetEvent mGate = new ManualResetEvent(true);
        /// <summary>
        /// Units that run alone take the write lock and all others take a read lock. Recursion is
        /// allowed because a worker may re-enter the lock.
        /// </summary>
        readonly ReaderWriterLockSlim mAlone = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Limits how many units, other than those that run alone, work at the same time; it is
        /// created anew by each Run.
        /// </summary>
        SemaphoreSlim mParallelUnits;
        ManagedInputData mInput;
        ManagedChangeObject mPendingChange;
        /// <summary>
        /// Current pool cap. Run sets it to 0, Insert raises it to at least min(PoolSize,
        /// MaxPoolSize), and NewBest can grow it further.
        /// </summary>
        int mCapacity;
        double mRunStart, mNextSecond, mLastBestTime, mCpuTime;
        /// <summary>
        /// mRunIterations holds mNrIterations at the start of the run, so iteration limits count
        /// only this run; the mSec counters are reset by each Tick.
        /// </summary>
        long mRunIterations, mSecIterations, mSecCalls, mSecDeleted;
        int mNrBest;
        TimeSpan mCpuStart;
        /// <summary>
        /// Sliding window of best valid values for the tailing-off criteria, filled by Sample.
        /// </summary>
        readonly List<double> mSamples = new List<double>();
        readonly StringBuilder mScoreLog = new StringBuilder(), mSolutionLog = new StringBuilder(), mCleaningLog = new StringBuilder();

        /// <summary>
        /// Raised with each new best solution (the command-line optimizer prints through it).
        /// </summary>
        internal event Action<double, ManagedSolution, ManagedSolvingUnit> BestFound;

        public Optimizer(ManagedOptimizer owner)
        {
            mOwner = owner;
        }

        public static void SetInitialSeed(int seed)
        {
            sInitialSeed = seed;
        }

        /// <summary>
        /// Stops every running or connected optimizer and closes its connections (the core is
        /// unloaded).
        /// </summary>
        public static void ReleaseAll()
        {
            // The set is copied under its lock and released before Release runs, because Release
            // takes the same lock to remove the entry and that would break the enumeration.
            Optimizer[] all;
            lock (sActive)
                all = new List<Optimizer>(sActive).ToArray();
            foreach (Optimizer o in all)
                o.Release();
        }

        public void Release()
        {
            Stop(TerminationReason.Stopped);
            CloseConnections();
            lock (sActive)
                sActive.Remove(this);
        }

        CultureInfo Culture
        {
            // Controls how numbers are formatted in the logs, for example whether 1.5 or 1,5 is
            // written.
            get { return mUseUserLocale ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture; }
        }

        double Elapsed
        {
            get { return mClock.Elapsed.TotalSeconds; }
        }

        public double Duration
        {
            get { return Elapsed; }
        }

        public double CPUTime
        {
            // Adds the CPU time of the whole process since Run started to the total saved from
            // earlier runs.
            get { return mCpuTime + (mRunning ? (Process.GetCurrentProcess().TotalProcessorTime - mCpuStart).TotalSeconds : 0); }
        }

        /// <summary>
        /// Better first: lower invalidity, then higher value.
        /// </summary>
        static int Compare(double inv1, double val1, double inv2, double val2)
        {
            // Example: (0, 5) against (0, 3) has equal invalidity, so the result is 3.CompareTo(5)
            // = -1, meaning the higher value ranks first. Any lower invalidity wins whatever the
            // values are.
            int c = inv1.CompareTo(inv2);
            return c != 0 ? c : val2.CompareTo(val1);
        }

        public bool Run()
        {
            lock (mLock)
            {
                // A second Run call while one is in progress returns false at once, without
                // touching the state of the current run.
                if (mRunning)
                    return false;
                mRunning = true;
                mFinished = false;
                mStopRequested = false;
                mTerminationReason = TerminationReason.None;
            }
            lock (sActive)
                sActive.Add(this);
            try
            {
                // Prepare runs only on the first Run; later runs keep the units and the pool from
                // earlier ones.
                if (mUnits == null && !Prepare())
                    return false;
                // Deterministic modes force a single worker, so a fixed seed gives a reproducible
                // sequence of picks.
                int workers = mDeterministic || mSingleThreadedDeterminism ? 1 : Math.Max(1, mNrParallelOptimizers);
                // Called on every Run because the worker count can differ from that of the
                // previous run.
                foreach (SolvingUnit su in mUnits)
                    SetInstances(su, workers);
                mParallelUnits = new SemaphoreSlim(Math.Max(1, mNrParallelSolvingUnits));
                int seed = sInitialSeed ?? Environment.TickCount;
                mRunStart = Elapsed;
                mNextSecond = mRunStart + 1;
                // Limits in CheckStop are measured from these baselines, so a second Run gets its
                // full runtime and iteration budget.
                mRunIterations = mNrIterations;
                mCapacity = 0;
                mCpuStart = Process.GetCurrentProcess().TotalProcessorTime;
                // Reopens the gate in case an earlier Pause or Stop left it in either state.
                mGate.Set();
                mClock.Start();
                StartConnections();
                Thread[] threads = new Thread[workers];
                for (int w = 0; w < workers; w++)
                {
                    int worker = w;
                    // Each worker gets its own Random seeded seed + w, because Random is not
                    // thread-safe and distinct seeds make the workers' streams differ.
                    Random random = new Random(seed + w);
                    threads[w] = new Thread(() => Work(worker, random));
                    threads[w].IsBackground = true;
                    threads[w].Start();
                }
                foreach (Thread t in threads)
                {
                    // Run's thread does not block on Join for long: it wakes every 50 ms to drive
                    // Tick, which reports a second at most once per second.
                    while (!t.Join(50))
                        Tick();
                }
                Tick();
                // One last Tick and a final Distribute, flagged as the end of the run, make sure
                // the last partial second is reported.
                Distribute(Elapsed - mRunStart, true);
                mCpuTime = CPUTime;
                mClock.Stop();
                WriteLogs();
                // The run counts as successful unless a unit threw, and only if the pool holds at
                // least one solution.
                return mTerminationReason != TerminationReason.SolvingUnitException && mPool.Count > 0;
            }
            finally
            {
                mClock.Stop();
                mFinished = true;
                mRunning = false;
                lock (sActive)
                {
                    // Only when no connection remains is the optimizer dropped from sActive;
                    // otherwise it stays so that ReleaseAll can still close its connections.
                    if (mListener == null && mConnections.Count == 0)
                        sActive.Remove(this);
                }
            }
        }

        /// <summary>
        /// The first run creates the input, the solving units and the initial solution.
        /// </summary>
        bool Prepare()
        {
            // Data from FetchInputData is used first, and the owner only builds the input when
            // that returns null.
            mInput = FetchInputData() ?? mOwner.internalCreateInputData();
            if (mInput == null)
                return false;
            List<SolvingUnit> units = new List<SolvingUnit>();
            foreach (ManagedSolvingUnit u in mOwner.CreateSolvingUnits())
            {
                // Reaches the managed record behind the unit's unmanaged struct through a pointer;
                // this is why the class is unsafe.
                SolvingUnit su = u.getSolvingUnit()->Record;
                su.Core = this;
                units.Add(su);
            }
            mUnits = units;
            ManagedSolution initial = FetchInitialSolution() ?? mOwner.internalCreateInitialSolution();
            if (initial != null)
            {
                lock (mLock)
                    Insert(initial, null, null);
            }
            return true;
        }

        /// <summary>
        /// Gives each worker its instance of the unit: its own copy for Multiple and InParallel units,
        /// else the unit itself. Optimizer.IgnoreSolvingUnitExceptions reaches every instance here.
        /// </summary>
        void SetInstances(SolvingUnit su, int workers)
        {
            ManagedSolvingUnit[] instances = new ManagedSolvingUnit[workers];
            for (int w = 0; w < workers; w++)
            {
                // Instances kept from an earlier run are reused per index, so only workers beyond
                // the previous count get new ones.
                if (su.Instances != null && w < su.Instances.Length)
                    instances[w] = su.Instances[w];
                else if (w > 0 && (su.ParType == Synoro.Core.ParallelizationType.Multiple || su.ParType == Synoro.Core.ParallelizationType.InParallel))
                {
                    instances[w] = su.Unit.CopyInternal();
                    // The copy is linked to the original's unmanaged unit through Share.
                    instances[w].getSolvingUnit()->Share(su.Unit.getSolvingUnit());
                }
                else
                    instances[w] = su.Unit;
                instances[w].IgnoreExceptions = mOwner.IgnoreSolvingUnitExceptions;
            }
            su.Instances = instances;
        }

        void Work(int worker, Random random)
        {
            tWorkerOf = this;
            try
            {
                while (true)
                {
                    // The worker parks here while paused; Stop sets the gate, so a parked worker
                    // wakes and leaves through CheckStop.
                    mGate.WaitOne();
                    if (mPendingChange != null)
                        ApplyChange();
                    SolvingUnit su;
                    Entry parent;
                    ManagedSolution s;
                    lock (mLock)
                    {
                        if (CheckStop())
                            return;
                        if (mPool.Count == 0)
                        {
                            Stop(TerminationReason.NoSolution);
                            return;
                        }
                        su = PickUnit(random);
                        if (su == null)
                        {
                            Stop(TerminationReason.NoActiveSolvingUnits);
                            return;
                        }
                        // The parent is drawn uniformly from the pool, not by rank.
                        parent = mPool[random.Next(mPool.Count)];
                        parent.Age++;
                        // The unit works on a copy so that the pool entry and its cached hash and
                        // scores stay unchanged while mLock is not held.
                        s = parent.S.internalCopy();
                    }
                    ManagedSolvingUnit unit = su.Instances[worker];
                    Stopwatch watch = Stopwatch.StartNew();
                    bool ok;
                    // The unit runs outside mLock so that other workers can pick and account in
                    // the meantime; Exit in finally releases the locks even if the unit throws.
                    Enter(su);
                    try
                    {
                        ok = unit.WorkInternal(s);
                    }
                    finally
                    {
                        Exit(su);
                    }
                    lock (mLock)
                        Account(su, unit, parent, s, ok, watch.Elapsed.TotalSeconds);
                }
            }
            catch (Exception e)
            {
                // Any exception that escapes, including one from a unit, ends the whole run with
                // SolvingUnitException; the other workers see the stop at their next CheckStop.
                Console.Error.WriteLine(e);
                Stop(TerminationReason.SolvingUnitException);
            }
        }

        void Enter(SolvingUnit su)
        {
            // The write lock waits until every unit holding a read lock has left, and it keeps new
            // ones out, so this unit runs with no other unit working.
            if (su.RunsAlone)
            {
                mAlone.EnterWriteLock();
                return;
            }
            mAlone.EnterReadLock();
            if (su.OneAtATime)
                Monitor.Enter(su);
            // The semaphore is taken last, after the per-unit monitor, so a worker waiting on a
            // OneAtATime unit does not hold a parallel slot. Exit releases the three in reverse
            // order.
            mParallelUnits.Wait();
        }

        void Exit(SolvingUnit su)
        {
            if (su.RunsAlone)
            {
                mAlone.ExitWriteLock();
                return;
            }
            mParallelUnits.Release();
            if (su.OneAtATime)
                Monitor.Exit(su);
            mAlone.ExitReadLock();
        }

        /// <summary>
        /// Roulette over the active units on their weights (with UseRuntimeForScores, except in
        /// deterministic mode, scaled by the average runtime of all calls over the unit's own).
        /// </summary>
        SolvingUnit PickUnit(Random random)
        {
            double sum = 0;
            foreach (SolvingUnit su in mUnits)
                sum += Weight(su);
            if (sum <= 0)
                return null;
            // Example: weights 1, 3, 0 and 2 give a sum of 6. For r = 4.5, the first unit leaves
            // 3.5 and the second leaves 0.5; the third is skipped, and the fourth makes it -1.5,
            // so the fourth is picked.
            double r = random.NextDouble() * sum;
            SolvingUnit last = null;
            foreach (SolvingUnit su in mUnits)
            {
                double w = Weight(su);
                if (w <= 0)
                    continue;
                // Keeps the last unit with a positive weight, so that if rounding leaves r just
                // above zero the loop still returns a unit.
                last = su;
                if ((r -= w) < 0)
                    break;
            }
            // Returns null only when the total weight is zero or below; Work then stops with
            // NoActiveSolvingUnits.
            return last;
        }

        double Weight(SolvingUnit su)
        {
            if (!su.Active)
                return 0;
            // mUnitRuntime / mNrCalls is the mean runtime of all calls. A unit twice as slow as
            // that mean has its weight halved, and one twice as fast has it doubled.
            if (mUseRuntimeForScores && !mDeterministic && su.AvgRuntime > 0)
                return su.Weight * mUnitRuntime / mNrCalls / su.AvgRuntime;
            return su.Weight;
        }

        internal double ScoreOf(SolvingUnit unit)
        {
            lock (mLock)
            {
                double sum = 0;
                foreach (SolvingUnit su in mUnits)
                    sum += Weight(su);
                // Normalised share of the total weight, so the shares of all active units add up
                // to 1, and an inactive unit scores 0.
                return sum <= 0 ? 0 : Weight(unit) / sum;
            }
        }

        /// <summary>
        /// Classifies a unit's result, counts it and puts it into the pool when it is new and good
        /// enough.
        /// </summary>
        void Account(SolvingUnit su, ManagedSolvingUnit unit, Entry parent, ManagedSolution s, bool ok, double time)
        {
            mNrIterations++;
            mNrCalls++;
            mSecCalls++;
            su.NrCalls++;
            su.Runtime += time;
            mUnitRuntime += time;
            double reward = 0;
            // A result falls into one of three cases: the unit refused it, it is illegal or
            // invalid where the owner allows no invalid solutions, or it is compared with its
            // parent and offered to the pool.
            if (!ok)
                su.NrRejections++;
            else if (s.IsIllegal() || (s.Invalidity > 0 && !mOwner.HasInvalidSolutions()))
                su.NrIllegal++;
            else
            {
                double inv = s.Invalidity, val = s.Value;
                int c = Compare(inv, val, parent.Invalidity, parent.Value);
                // The size of a change is measured in invalidity when the invalidity changed, else
                // in value. For example, going from (2, 10) to (1, 4) counts as 1.
                double change = inv != parent.Invalidity ? Math.Abs(inv - parent.Invalidity) : Math.Abs(val - parent.Value);
                if (c < 0)
                {
                    su.NrImprovements++;
                    su.SumImprovement += change;
                }
                else if (c > 0)
                {
                    su.NrDeteriorations++;
                    su.SumDeterioration += change;
                }
                else
                    su.NrEquality++;
                if (parent.Invalidity == 0 && inv > 0)
                    su.NrValidToInvalid++;
                else if (parent.Invalidity > 0 && inv == 0)
                    su.NrInvalidToValid++;
                int pos = Insert(s, su, unit);
                // Reward is 1 for a new best, 0.5 for an improvement that entered the pool, 0.2
                // for any other entry into the pool, and 0 when the result was rejected, a
                // duplicate or too bad.
                reward = pos == 0 ? 1 : pos > 0 ? (c < 0 ? 0.5 : 0.2) : 0;
            }
            // Exponential average of the rewards; for example, a weight of 1 with reward 0 becomes
            // 0.95. The 0.01 floor keeps every active unit able to be picked.
            su.Weight = Math.Max(0.01, 0.95 * su.Weight + 0.05 * reward);
            if (mReference == TailingOffTerminationReference.Iterations)
                Sample();
        }

        /// <summary>
        /// Puts s into the pool at its place. Returns the place, or -1 when an equal solution is
        /// already there or s is too bad for the pool. Called under mLock.
        /// </summary>
        int Insert(ManagedSolution s, SolvingUnit su, ManagedSolvingUnit unit)
        {
            mCleaningTime.Start();
            try
            {
                Entry e = new Entry { S = s, Hash = s.ComputeHashValue(), Invalidity = s.Invalidity, Value = s.Value };
                // Linear scan over the pool; the cached hash skips the full equality test for most
                // entries.
                foreach (Entry p in mPool)
                {
                    if (p.Hash == e.Hash && p.S.internalEquals(s))
                    {
                        if (su != null)
                            su.NrExisting++;
                        return -1;
                    }
                }
                // The cap never drops during a run, so growth given by NewBest is kept.
                int cap = Math.Max(mCapacity, Math.Min(mPoolSize, mMaxPoolSize));
                mCapacity = cap;
                int pos = 0;
                // Using <= places a new solution after entries that rank equal to it, so older
                // equal solutions keep their places.
                while (pos < mPool.Count && Compare(mPool[pos].Invalidity, mPool[pos].Value, e.Invalidity, e.Value) <= 0)
                    pos++;
                // Example: with cap 10 and a full pool worse than nothing, pos = 10, and the
                // solution is refused without entering the pool.
                if (pos >= cap)
                {
                    if (su != null)
                        su.NrTooBad++;
                    return -1;
                }
                mPool.Insert(pos, e);
                SolutionWrapper.New(s);
                mSecIterations++;
                if (su != null && pos == mPool.Count - 1 && pos > 0)
                    su.NrWorstFound++;
                // The worst entries are trimmed until the pool fits the cap, and each removed
                // solution is handed to SolutionWrapper.Delete to match the New call made on
                // insertion.
                while (mPool.Count > cap)
                {
                    SolutionWrapper.Delete(mPool[mPool.Count - 1].S);
                    mPool.RemoveAt(mPool.Count - 1);
                    mSecDeleted++;
                }
                if (pos == 0)
                    NewBest(s, su, unit);
                return pos;
            }
            finally
            {
                mCleaningTime.Stop();
            }
        }

        void NewBest(ManagedSolution s, SolvingUnit su, ManagedSolvingUnit unit)
        {
            double t = Elapsed - mRunStart;
            mNrBest++;
            mLastBestTime = t;
            if (su != null)
                su.NrBestFound++;
            // Example: PoolSize 10, factor 2, MaxPoolSize 100 and GrowingRate 3 give a limit of
            // 20, so the capacity goes 10, 13, 16, 19, 20. With the default factor of 1 the limit
            // is 10 and the pool does not grow.
            int limit = Math.Min(mMaxPoolSize, (int)(mPoolSize * mPoolGrowingFactor));
            mCapacity = Math.Max(mCapacity, Math.Min(limit, mCapacity + mPoolGrowingRate));
            string name = su != null ? su.Name : "";
            mScoreLog.AppendLine(string.Join(";", t.ToString(Culture), mNrIterations.ToString(Culture), mNrCalls.ToString(Culture),
                s.Invalidity.ToString(Culture), s.Value.ToString(Culture), name));
            if (!string.IsNullOrEmpty(mLogSolutionEvolution))
                mSolutionLog.AppendLine(t.ToString(Culture) + ";" + name).AppendLine(s.ToString()).AppendLine();
            // Runs under mLock and on the worker thread that found the solution, so handlers
            // should return quickly.
            mOwner.OnBestSolutionFound(t, s, unit);
            if (BestFound != null)
                BestFound(t, s, unit);
        }

        /// <summary>
        /// Records the best value for the tailing-off criteria (valid solutions only).
        /// </summary>
        void Sample()
        {
            // Invalid best solutions are not sampled, so the tailing-off criteria only compare
            // valid values.
            if (mPool.Count == 0 || mPool[0].Invalidity > 0)
                return;
            mSamples.Add(mPool[0].Value);
            // Keeps just enough history for both criteria; for example, 10 steps and 3 derivations
            // keep 11 samples.
            int keep = Math.Max(mValueTailingOffTerminationSteps, mValueTrendTailingOffTerminationNrDerivations) + 1;
            if (mSamples.Count > keep)
                mSamples.RemoveAt(0);
        }

        double Improvement(double before, double after)
        {
            double d = after - before;
            // Example: 200 to 201 gives 1 in absolute mode and 0.005 in relative mode. A before
            // value of 0 falls back to the absolute difference to avoid dividing by zero.
            return mDivisionType == TailingDivisionType.Relative && before != 0 ? d / Math.Abs(before) : d;
        }

        /// <summary>
        /// Tests the stop criteria; TerminationValue holds before MinRuntime and MinNrIterations,
        /// the others only after them. Called under mLock.
        /// </summary>
        bool CheckStop()
        {
            if (mStopRequested)
                return true;
            double t = Elapsed - mRunStart;
            long iterations = mNrIterations - mRunIterations;
            // Hard limits come first and apply even before MinRuntime and MinNrIterations are
            // reached; a value of 0 turns them off.
            if (mRuntime > 0 && t >= mRuntime)
                return Stop(TerminationReason.Runtime);
            if (mNrMaxIterations > 0 && iterations >= mNrMaxIterations)
                return Stop(TerminationReason.MaxIterations);
            bool valid = mPool.Count > 0 && mPool[0].Invalidity == 0;
            if (valid && mPool[0].Value >= mTerminationValue)
                return Stop(TerminationReason.TerminationValue);
            if (t < mMinRuntime || iterations < mMinNrIterations)
                return false;
            if (valid && mPool[0].Value >= mMaxScore)
                return Stop(TerminationReason.MaxScore);
            // The time-based criteria wait until at least TerminationMinNrBestSolutions new bests
            // have been seen, so the first best cannot end the run too soon.
            if (mNrBest > 0 && mNrBest >= mTerminationMinNrBestSolutions)
            {
                if (mRelativeTimeTermination && t >= mRelativeTimeTerminationFactor * mLastBestTime)
                    return Stop(TerminationReason.RelativeTime);
                // Example: with the last best at 30 s, factor 2 and interval 1, the run stops once
                // 60 s pass with no new best; the interval sets a minimum wait for early bests.
                if (mRelativeTimeToLastTermination
                    && t - mLastBestTime >= Math.Max(mRelativeTimeToLastTerminationInterval, mRelativeTimeToLastTerminationFactor * mLastBestTime))
                    return Stop(TerminationReason.RelativeTimeToLast);
            }
            int n = mSamples.Count;
            // Example: with 10 steps, the newest sample is compared with the one 10 samples older,
            // and the run stops if the gain is below the factor.
            if (mValueTailingOffTermination && n > mValueTailingOffTerminationSteps
                && Improvement(mSamples[n - 1 - mValueTailingOffTerminationSteps], mSamples[n - 1]) < mValueTailingOffTerminationFactor)
                return Stop(TerminationReason.ValueTailingOff);
            int k = mValueTrendTailingOffTerminationNrDerivations;
            if (mValueTrendTailingOffTermination && n > k)
            {
                double trend = 0;
                // Mean of the last k step-to-step gains; with k = 3 and 4 samples these are s1-s0,
                // s2-s1 and s3-s2, each divided by 3.
                for (int i = n - k; i < n; i++)
                    trend += Improvement(mSamples[i - 1], mSamples[i]) / k;
                if (trend < mValueTrendTailingOffTerminationFactor)
                    return Stop(TerminationReason.ValueTrendTailingOff);
            }
            return false;
        }

        public bool Stop(TerminationReason reason)
        {
            // Only the first reason is kept, so a later stop, for example Release after a runtime
            // stop, does not overwrite it.
            if (mTerminationReason == TerminationReason.None)
                mTerminationReason = reason;
            mStopRequested = true;
            mGate.Set();
            // Always returns true, so CheckStop can return the Stop call directly.
            return true;
        }

        /// <summary>
        /// Stops the workers before their next iteration and the clock. Called by a worker (from a
        /// solving unit), it blocks until Resume.
        /// </summary>
        public void Pause()
        {
            // The gate is closed before the clock stops, so no worker starts another iteration
            // while the time is frozen.
            mGate.Reset();
            mClock.Stop();
            // A worker that pauses itself waits here for Resume or Stop; other callers return at
            // once.
            if (tWorkerOf == this)
                mGate.WaitOne();
        }

        public void Resume()
        {
            // The clock restarts only during a run, so Resume does not advance Elapsed while idle.
            if (mRunning)
                mClock.Start();
            mGate.Set();
        }

        /// <summary>
        /// Once a second (from Run's thread): SecondPassed, the per-second figures, the cleaning
        /// log, the time samples of the tailing-off criteria and the solution distribution.
        /// </summary>
        void Tick()
        {
            double t = Elapsed;
            if (t < mNextSecond)
                return;
            mNextSecond = t + 1;
            lock (mLock)
            {
                // Example: in one second with 50 insertions, 10 deletions and 200 calls, the chain
                // length is 5 and the collision factor is 4. A zero denominator falls back to the
                // numerator.
                mAverageChainLength = mSecDeleted == 0 ? mSecIterations : (double)mSecIterations / mSecDeleted;
                mSolutionCollisionFactor = mSecIterations == 0 ? mSecCalls : (double)mSecCalls / mSecIterations;
                mSecIterations = mSecCalls = mSecDeleted = 0;
                mCleaningLog.AppendLine(string.Join(";", (t - mRunStart).ToString(Culture), mPool.Count.ToString(Culture), mCapacity.ToString(Culture),
                    mCleaningTime.Elapsed.TotalSeconds.ToString(Culture), mAverageChainLength.ToString(Culture), mSolutionCollisionFactor.ToString(Culture)));
                if (mReference == TailingOffTerminationReference.Time)
                    Sample();
            }
            // Called outside mLock, so the owner's handler does not hold up workers that need the
            // pool.
            mOwner.OnSecondPassed(t - mRunStart);
            Distribute(t - mRunStart);
        }

        /// <summary>
        /// Hands a change to the input, the pool and the units: at once when no run is going on,
        /// else from the next worker while no unit works. Changes that meet are merged.
        /// </summary>
        public void HandleChange(ManagedChangeObject co)
        {
            lock (mLock)
            {
                // A change that arrives before the previous one is applied is merged into it, so
                // both are applied in a single pass.
                if (mPendingChange == null)
                    mPendingChange = co;
                else
                    mPendingChange.MergeInternal(co);
            }
            // While a run is in progress, the change waits for the next worker to reach the top of
            // its loop.
            if (!mRunning)
                ApplyChange();
        }

        void ApplyChange()
        {
            // The write lock waits until no unit is working, so no unit sees the input or its
            // instances change in the middle of a call.
            mAlone.EnterWriteLock();
            try
            {
                lock (mLock)
                {
                    ManagedChangeObject co = mPendingChange;
                    mPendingChange = null;
                    // Returns when another caller has already applied the change.
                    if (co == null)
                        return;
                    if (mInput != null)
                        mInput.HandleChangeInternal(co);
                    foreach (Entry e in mPool)
                    {
                        e.S.HandleChangeInternal(co);
                        // The change can alter a solution's content and scores, so the cached
                        // fields are refreshed and the pool is sorted again before anyone reads
                        // it.
                        e.Hash = e.S.ComputeHashValue();
                        e.Invalidity = e.S.Invalidity;
                        e.Value = e.S.Value;
                    }
                    mPool.Sort((a, b) => Compare(a.Invalidity, a.Value, b.Invalidity, b.Value));
                    if (mUnits != null)
                    {
                        foreach (SolvingUnit su in mUnits)
                        {
                            // Units that have no worker instances yet get the change on their
                            // original object.
                            foreach (ManagedSolvingUnit u in su.Instances ?? new[] { su.Unit })
                                u.HandleChangeInternal(co);
                        }
                    }
                }
            }
            finally
            {
                mAlone.ExitWriteLock();
            }
        }

        /// <summary>
        /// Adds a solution to the pool. With a source given, only a valid solution is taken.
        /// </summary>
        public bool Inject(ManagedSolution s, string source)
        {
            // Without a source, invalid solutions are accepted as well.
            if (s == null || (!string.IsNullOrEmpty(source) && s.Invalidity > 0))
                return false;
            lock (mLock)
                return Insert(s, null, null) >= 0;
        }

        public ManagedSolution GetFirst(bool invalid)
        {
            lock (mLock)
            {
                foreach (Entry e in mPool)
                {
                    // Because the pool is sorted, invalid = false returns the overall best and
                    // invalid = true returns the best invalid entry; null is returned when none
                    // matches.
                    if (!invalid || e.Invalidity > 0)
                        return e.S;
                }
                return null;
            }
        }

        public List<T> GetPool<T>(bool validOnly) where T : ManagedSolution
        {
            List<T> list = new List<T>();
            lock (mLock)
            {
                foreach (Entry e in mPool)
                {
                    if (!validOnly || e.Invalidity == 0)
                        list.Add((T)e.S);
                }
            }
            return list;
        }

        /// <summary>
        /// Writes the log files that are set; ';' separates the columns.
        /// </summary>
        void WriteLogs()
        {
            CultureInfo c = Culture;
            Write(mLogScoreEvolution, "time;iterations;calls;invalidity;value;solvingUnit", mScoreLog.ToString());
            Write(mLogSolutionEvolution, null, mSolutionLog.ToString());
            Write(mLogCleaningInfo, "time;poolSize;capacity;cleaningTime;averageChainLength;solutionCollisionFactor", mCleaningLog.ToString());
            StringBuilder ages = new StringBuilder();
            lock (mLock)
            {
                for (int i = 0; i < mPool.Count; i++)
                    ages.AppendLine(string.Join(";", i.ToString(c), mPool[i].Invalidity.ToString(c), mPool[i].Value.ToString(c), mPool[i].Age.ToString(c)));
            }
            Write(mLogSolutionAges, "rank;invalidity;value;age", ages.ToString());
            StringBuilder stats = new StringBuilder();
            // Read without mLock, so these figures are taken after the workers have ended.
            foreach (SolvingUnit su in mUnits)
            {
                stats.AppendLine(string.Join(";", su.Name, su.NrCalls.ToString(c), su.NrImprovements.ToString(c), su.NrDeteriorations.ToString(c),
                    su.NrEquality.ToString(c), su.NrValidToInvalid.ToString(c), su.NrInvalidToValid.ToString(c), su.SumImprovement.ToString(c),
                    su.SumDeterioration.ToString(c), su.NrBestFound.ToString(c), su.NrWorstFound.ToString(c), su.NrRejections.ToString(c),
                    su.NrExisting.ToString(c), su.NrTooBad.ToString(c), su.NrIllegal.ToString(c), su.NrExceptions.ToString(c),
                    su.AvgRuntime.ToString(c), su.RuntimePercentage.ToString(c), su.Score.ToString(c)));
            }
            Write(mLogSolvingUnitStatistics, "name;calls;improvements;deteriorations;equality;validToInvalid;invalidToValid;sumImprovement;"
                + "sumDeterioration;bestFound;worstFound;rejections;existing;tooBad;illegal;exceptions;avgRuntime;runtimePercentage;score", stats.ToString());
        }

        static void Write(string fileName, string header, string text)
        {
            if (string.IsNullOrEmpty(fileName))
                return;
            // A null header writes the text as it is; this is used for the solution log, whose
            // entries are blocks rather than columns.
            File.WriteAllText(fileName, header == null ? text : header + Environment.NewLine + text);
        }
    }
}
