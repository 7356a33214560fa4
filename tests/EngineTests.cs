/*
 * Exercises the optimisation engine end to end through a one-number model whose best solution is X
 * equal to the input's Target. TestOptimizer builds the input and a start solution at X = 0, hands
 * the engine the StepUnit instances it was given, and appends every reported best value to Bests.
 * Each test sets limits, runs, then checks the termination reason, the unit counters and the final
 * pool. Flags on StepUnit switch it between accepting, rejecting, throwing and self-inactivating,
 * so one unit class drives most cases. The command-line tests redirect Console.Out and restore it
 * in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Synoro.Core;
using Synoro.Util;
using Xunit;

namespace Synoro.Tests
{
    /// <summary>
    /// The engine (Synoro and OptimizationCore.Interop) through a small test model: a solution is a number X, its value
    /// -|Target - X| (the engine keeps higher values first).
    /// </summary>
    [Collection("Engine")]
    public class EngineTests
    {
        [Serializable]
        public class TestInput : InputData
        {
            /// <summary>
            /// Starting target: with the start solution at X = 0 the first value is -|100 - 0| =
            /// -100, which the runtime test expects to stay best when every move is rejected.
            /// </summary>
            public int Target = 100;

            /// <summary>
            /// Adds the change's Delta, so Target 100 with Delta 1000 becomes 1100, as the
            /// HandleChange test checks; a change of another type fails the cast with
            /// InvalidCastException.
            /// </summary>
            public override void HandleChange(ChangeObject co) { Target += ((TargetChange)co).Delta; }
        }

        public class TargetChange : ChangeObject
        {
            public int Delta;

            /// <summary>
            /// Sums deltas so that merged changes of +5 and -2 act as a single change of +3.
            /// </summary>
            public override void Merge(ChangeObject co) { Delta += ((TargetChange)co).Delta; }
        }

        [Serializable]
        public class TestSolution : Solution<TestInput>
        {
            public int X;

            public TestSolution(TestInput input, int x) : base(input) { X = x; }

            /// <summary>
            /// Peaks at 0 when X equals Target; X = 97 with Target 100 gives -3, and so does X =
            /// 103.
            /// </summary>
            public override double Value { get { return -Math.Abs(Input.Target - X); } }
            public override double Invalidity { get { return 0; } }
            /// <summary>
            /// The hash is X cast to uint, so a negative X wraps, e.g. -1 becomes uint.MaxValue.
            /// </summary>
            public override uint ComputeHashValue() { return (uint)X; }
            /// <summary>
            /// The copy shares the same Input object and copies only X.
            /// </summary>
            public override Solution<TestInput> Copy() { return new TestSolution(Input, X); }
            /// <summary>
            /// Equality looks at X alone; the cast throws if s is another solution type.
            /// </summary>
            public override bool Equals(Solution<TestInput> s) { return ((TestSolution)s).X == X; }
        }

        /// <summary>
        /// Moves X by a random step (from a fixed seed, so only the engine's choices can make two
        /// runs differ); Rejecting makes it give up every time; Throwing makes it throw.
        /// </summary>
        public class StepUnit : SolvingUnit<TestSolution, TestInput>
        {
            /// <summary>
            /// Each unit instance gets its own generator with the same seed, so two fresh units
            /// draw the same sequence of steps.
            /// </summary>
            readonly Randomizer mRandom = new Randomizer(7);
            public bool Rejecting, Throwing, InactivateAtOnce;
            public int NrChanges;

            public StepUnit() : base(ParallelizationType.Normal) { }

            protected StepUnit(ParallelizationType type) : base(type) { }

            /// <summary>
            /// Inactivate comes before the throw check and the step, so an InactivateAtOnce unit
            /// still moves X and returns once; the Inactivate test expects exactly one call.
            /// Returning false reports the move as rejected, and the runtime test expects
            /// NrRejections to equal NrCallsTotal when Rejecting is set.
            /// </summary>
            public override bool Work(TestSolution s)
            {
                if (InactivateAtOnce)
                    Inactivate();
                // The throw comes before X changes, so a throwing unit never alters the solution.
                if (Throwing)
                    throw new InvalidOperationException("unit failed");
                s.X += mRandom.Next(-3, 4);
                return !Rejecting;
            }

            public override void HandleChange(ChangeObject co) { NrChanges++; }
        }

        public class TestOptimizer : Optimizer<TestSolution, TestInput>
        {
            /// <summary>
            /// Returned as-is by CreateSolvingUnits, so tests can keep references to the units and
            /// read their counters after the run.
            /// </summary>
            public List<StepUnit> Units = new List<StepUnit>();
            public List<double> Bests = new List<double>();
            /// <summary>
            /// Copied into the input only when the engine calls CreateInputData.
            /// </summary>
            public int Target = 100;

            public TestOptimizer(params StepUnit[] units)
            {
                Units.AddRange(units);
                // A five-second default limit; tests override it with NrMaxIterations or a shorter
                // Runtime.
                Runtime = 5;
                // Records the value of each new best, so the last entry should equal
                // GetBestSolution().Value after a run.
                BestSolutionFound += (opt, time, s, su) => Bests.Add(s.Value);
            }

            protected override TestInput CreateInputData() { return new TestInput { Target = Target }; }
            protected override TestSolution CreateInitialSolution() { return new TestSolution(Input, 0); }
            public override IEnumerable CreateSolvingUnits() { return Units; }
            public override bool HasInvalidSolutions() { return true; }
        }

        /// <summary>
        /// Keeps its working state in a field, as the optimiser's InParallel units do: two workers
        /// in one instance at once make it throw.
        /// </summary>
        public class StatefulUnit : StepUnit
        {
            /// <summary>
            /// Zero while idle, one while a Work call is inside.
            /// </summary>
            int mBusy;

            public StatefulUnit() : base(ParallelizationType.InParallel) { }

            public override bool Work(TestSolution s)
            {
                // Exchange sets the flag and returns its old value; an old value of 1 means
                // another thread is already inside this instance. The sleep widens that window so
                // overlapping calls are caught.
                if (System.Threading.Interlocked.Exchange(ref mBusy, 1) == 1)
                    throw new InvalidOperationException("called by two workers at once");
                System.Threading.Thread.Sleep(1);
                s.X++;
                mBusy = 0;
                return true;
            }

            /// <summary>
            /// Each copy has its own mBusy, so separate copies never trip each other's check.
            /// </summary>
            public override SolvingUnit<TestSolution, TestInput> Copy() { return new StatefulUnit(); }
        }

        [Fact]
        public void Run_ImprovesTheSolutionAndStopsOnNrMaxIterations()
        {
            TestOptimizer opt = new TestOptimizer(new StepUnit());
            opt.NrMaxIterations = 300;
            Assert.True(opt.Run());
            Assert.Equal(TerminationReason.MaxIterations, opt.TerminationReason);
            Assert.Equal(300, opt.NrIterations);
            // Better than the start value of -100 means at least one move improved X.
            Assert.True(opt.GetBestSolution().Value > -100);
            Assert.Equal(opt.GetBestSolution().Value, opt.Bests[opt.Bests.Count - 1]);
            Assert.True(opt.GetAllFinalSolutions().Count <= opt.PoolSize);
        }

        [Fact]
        public void ParallelWorkers_EachCallAnInParallelUnitOfTheirOwn()
        {
            // Four optimisers and four solving units all start from one StatefulUnit; an overlap
            // would throw, and a unit exception ends the run with SolvingUnitException, so
            // reaching MaxIterations shows no instance was shared between workers.
            TestOptimizer opt = new TestOptimizer(new StatefulUnit());
            opt.NrParallelOptimizers = 4;
            opt.NrParallelSolvingUnits = 4;
            opt.NrMaxIterations = 400;
            opt.Run();
            Assert.Equal(TerminationReason.MaxIterations, opt.TerminationReason);
        }

        [Fact]
        public void Run_StopsOnItsRuntime()
        {
            // With every move rejected the best stays at the start value, and only the runtime can
            // end the run.
            StepUnit unit = new StepUnit { Rejecting = true };
            TestOptimizer opt = new TestOptimizer(unit);
            opt.Runtime = 1;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Assert.True(opt.Run());
            Assert.Equal(TerminationReason.Runtime, opt.TerminationReason);
            // Duration must lie between the one-second limit and the wall time measured around
            // Run.
            Assert.InRange(opt.Duration, 1, clock.Elapsed.TotalSeconds);
            Assert.Equal(unit.NrCallsTotal, unit.NrRejections);
            Assert.Equal(-100, opt.GetBestSolution().Value);
        }

        [Fact]
        public void TailingOff_StopsNotBeforeMinNrIterations()
        {
            // The value never improves, so tailing off after 5 iterations would stop the run
            // early; the test expects it held back until MinNrIterations, ending on exactly 20.
            TestOptimizer opt = new TestOptimizer(new StepUnit { Rejecting = true });
            opt.ValueTailingOffTermination = true;
            opt.ValueTailingOffTerminationReference = TailingOffTerminationReference.Iterations;
            opt.ValueTailingOffTerminationSteps = 5;
            opt.MinNrIterations = 20;
            Assert.True(opt.Run());
            Assert.Equal(TerminationReason.ValueTailingOff, opt.TerminationReason);
            Assert.Equal(20, opt.NrIterations);
        }

        /// <summary>
        /// Polls the condition until it holds, for at most 30 seconds.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > 30)
                    return false;
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        [Fact]
        public void PauseResumeAndStop_FromAnotherThread()
        {
            TestOptimizer opt = new TestOptimizer(new StepUnit { Rejecting = true });
            // A long runtime keeps the run from ending by itself, and running it on another thread
            // leaves this thread free to pause, resume and stop it.
            opt.Runtime = 600;
            System.Threading.Thread run = new System.Threading.Thread(() => opt.Run());
            run.Start();
            Assert.True(WaitFor(() => opt.NrIterations > 0), "the run did not start");
            opt.Pause();
            // Iterations under way when Pause came end; then the count stands still.
            long paused = -1;
            var still = System.Diagnostics.Stopwatch.StartNew();
            // Each time the count changes, record it and restart the stopwatch; the condition
            // holds once the count has stayed the same for 200 ms. Starting paused at -1 makes the
            // first poll always record.
            Assert.True(WaitFor(() =>
            {
                if (opt.NrIterations != paused)
                {
                    paused = opt.NrIterations;
                    still.Restart();
                }
                return still.ElapsedMilliseconds >= 200;
            }), "the paused run went on");
            opt.Resume();
            Assert.True(WaitFor(() => opt.NrIterations > paused), "the resumed run did not go on");
            opt.Stop();
            // The timeout makes a hanging run fail the test instead of blocking it.
            Assert.True(run.Join(30000));
            Assert.Equal(TerminationReason.Stopped, opt.TerminationReason);
            Assert.True(opt.IsFinished);
        }

        [Fact]
        public void UnitException_StopsTheRunOrIsCountedWhenIgnored()
        {
            // Without IgnoreSolvingUnitExceptions a throwing unit makes Run return false.
            TestOptimizer opt = new TestOptimizer(new StepUnit { Throwing = true });
            Assert.False(opt.Run());
            Assert.Equal(TerminationReason.SolvingUnitException, opt.TerminationReason);

            StepUnit thrower = new StepUnit { Throwing = true };
            opt = new TestOptimizer(thrower, new StepUnit());
            // With the flag set, the healthy second unit carries the run to 100 iterations while
            // the thrower's failures are only counted.
            opt.IgnoreSolvingUnitExceptions = true;
            opt.NrMaxIterations = 100;
            Assert.True(opt.Run());
            Assert.Equal(TerminationReason.MaxIterations, opt.TerminationReason);
            Assert.True(thrower.NrExceptions > 0);
        }

        [Fact]
        public void Inactivate_TakesTheUnitOut()
        {
            // The unit inactivates itself in its first call; the second unit carries the remaining
            // iterations, and a call count of 1 shows the first is never called again.
            StepUnit once = new StepUnit { InactivateAtOnce = true };
            TestOptimizer opt = new TestOptimizer(once, new StepUnit());
            opt.NrMaxIterations = 100;
            Assert.True(opt.Run());
            Assert.Equal(1, once.NrCallsTotal);
            Assert.False(once.Active);
        }

        [Fact]
        public void DeterministicRun_WithOneSeedRepeatsItself()
        {
            List<double>[] runs = new List<double>[2];
            for (int i = 0; i < 2; i++)
            {
                // The seed is reset before each run so both start alike. The compared list is the
                // sequence of best values plus the first unit's call count, so different choices
                // between the two units would show up as a difference.
                TestOptimizer.SetInitialSeed(42);
                TestOptimizer opt = new TestOptimizer(new StepUnit(), new StepUnit());
                opt.SetDeterministicMode();
                opt.NrParallelOptimizers = 2;
                opt.NrMaxIterations = 200;
                Assert.True(opt.Run());
                runs[i] = opt.Bests;
                runs[i].Add(opt.GetSolvingUnits()[0].NrCallsTotal);
            }
            Assert.Equal(runs[0], runs[1]);
        }

        [Fact]
        public void HandleChangeAndInject_ReachInputPoolAndUnits()
        {
            StepUnit unit = new StepUnit();
            TestOptimizer opt = new TestOptimizer(unit);
            opt.NrMaxIterations = 50;
            Assert.True(opt.Run());
            // The change reaches the input (100 + 1000 = 1100) and reaches the unit once; the pool
            // stays sorted by descending value afterwards.
            opt.HandleChange(new TargetChange { Delta = 1000 });
            Assert.Equal(1100, opt.Input.Target);
            Assert.Equal(1, unit.NrChanges);
            List<TestSolution> pool = opt.GetAllFinalSolutions();
            for (int i = 1; i < pool.Count; i++)
                Assert.True(pool[i - 1].Value >= pool[i].Value);

            // X = 1100 against Target 1100 gives the top value 0, so the injected solution becomes
            // best and fires BestSolutionFound, appending 0 to Bests.
            opt.Inject(new TestSolution(opt.Input, 1100), "test");
            Assert.Equal(1100, opt.GetBestSolution().X);
            Assert.Equal(0, opt.Bests[opt.Bests.Count - 1]);
        }

        class TestCommandLine : CommandLineOptimizer<TestSolution, TestInput>
        {
            public string Output;

            public TestCommandLine(TestOptimizer opt) : base(opt)
            {
                // Registers an --output option whose value the callback stores in Output, as the
                // command-line test checks.
                AddStringParameter("files", "output", "the output file", v => Output = v);
            }
        }

        [Fact]
        public void CommandLine_RunsWithTheAddInsArguments()
        {
            // The temp file takes the unit statistics and the redirected console captures verbose
            // output; the finally block restores the console and deletes the file even when an
            // assert fails.
            string stats = Path.GetTempFileName();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                TestOptimizer opt = new TestOptimizer(new StepUnit());
                TestCommandLine cl = new TestCommandLine(opt);
                // -i sets InputSource, -t 1 gives a one-second run that ends on Runtime, and
                // --poolSize 5 yields five final solutions.
                Assert.True(cl.Run(new[] { "-i", "in.json", "--output", "out.json", "-t", "1", "--poolSize", "5", "--maxPoolSize", "10",
                    "--parallelOptimizers", "1", "--parallelSolvingUnits", "1", "--verbose", "--useUserLocale", "--logSolvingUnitStatistics", stats }));
                Assert.Equal("in.json", opt.InputSource);
                Assert.Equal("out.json", cl.Output);
                Assert.Equal(TerminationReason.Runtime, opt.TerminationReason);
                Assert.Equal(5, opt.GetAllFinalSolutions().Count);
                // The second line of the statistics file is expected to begin with the unit's type
                // name and a semicolon.
                Assert.StartsWith("StepUnit;", File.ReadAllLines(stats)[1]);
                Assert.Contains("New best solution found by StepUnit", output.ToString());
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(stats);
            }
        }

        [Fact]
        public void CommandLine_RejectsUnknownOptionsAndMissingValues()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                CommandLineOptimizer<TestSolution, TestInput> cl = new CommandLineOptimizer<TestSolution, TestInput>(new TestOptimizer(new StepUnit()));
                // An unknown option makes Run return false and prints its name with the message.
                Assert.False(cl.Run(new[] { "-i", "in.json", "--bogus" }));
                Assert.Contains("--bogus: unknown option", output.ToString());
                // An option given last with no value fails the same way, reporting the integer it
                // expects.
                Assert.False(cl.Run(new[] { "-i", "in.json", "--poolSize" }));
                Assert.Contains("--poolSize: an integer is expected", output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
