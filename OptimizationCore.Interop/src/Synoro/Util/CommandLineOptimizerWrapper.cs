/*
 * Parses command-line arguments against the built-in options and the subclass parameters
 * registered with AddParameter, applies each value, then fills in defaults and checks mandatory
 * parameters and input before running the optimizer. The working data lives in a managed State
 * object behind a strong GCHandle slot, so the struct itself holds no references; Create must come
 * before any other call, and Delete releases the slot. The first bad argument stops parsing,
 * prints the error and usage, and makes Run return false. During a run, Ctrl+C and best-solution
 * printing are hooked in when enabled and always unhooked afterward; the Default* printers read
 * the engine's counters through the optimizer's wrapper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Synoro.Core.Internal;
using Synoro.Util.Internal;

namespace Synoro.Util
{
    /// <summary>
    /// Native side of ManagedCommandLineOptimizer: the command-line parser of the engine. It knows
    /// the built-in options and those a subclass adds with Add*Parameter, applies them, runs the
    /// optimizer and prints through the managed Print* overrides. Errors in the arguments are
    /// printed, not thrown.
    /// </summary>
    internal unsafe struct CommandLineOptimizerWrapper
    {
        /// <summary>
        /// One registered option. Given is set by Apply and cleared at the start of each Run; Min
        /// and Max matter only for numeric kinds.
        /// </summary>
        class Parameter
        {
            public Type Kind;
            public string Group, Name, Description;
            public char ShortName;
            public bool Mandatory, Given;
            public object Default;
            public double Min, Max;
        }

        class State
        {
            public ManagedCommandLineOptimizer Owner;
            public ManagedOptimizer Optimizer;
            public bool RequireInput, AllowCancel;
            public List<Parameter> Parameters = new List<Parameter>();
        }

        /// <summary>
        /// Strong handle to the State; it keeps the owner and optimizer reachable until Delete.
        /// </summary>
        IntPtr mState;

        State S
        {
            get { return NativeHeap.Target<State>(mState); }
        }

        public CommandLineOptimizerWrapper* Create(ManagedCommandLineOptimizer owner, ManagedOptimizer opt, bool requireInput, bool allowCancel)
        {
            mState = NativeHeap.Root(new State { Owner = owner, Optimizer = opt, RequireInput = requireInput, AllowCancel = allowCancel });
            fixed (CommandLineOptimizerWrapper* self = &this)
                return self;
        }

        public void Delete()
        {
            NativeHeap.Unroot(ref mState);
        }

        public void AddParameter(Type kind, string group, string name, sbyte shortName, string description, bool isMandatory,
            object defaultValue, double minValue, double maxValue)
        {
            // Registering a name again replaces the earlier entry, and the new entry moves to the
            // end of the usage list. A shortName of 0 becomes '\0', which Find and PrintUsage
            // treat as having no short form.
            S.Parameters.RemoveAll(p => p.Name == name);
            S.Parameters.Add(new Parameter { Kind = kind, Group = group, Name = name, ShortName = (char)(byte)shortName,
                Description = description, Mandatory = isMandatory, Default = defaultValue, Min = minValue, Max = maxValue });
        }

        public void CancelOptimization()
        {
            S.Optimizer.Stop();
        }

        /// <summary>
        /// Parses and applies args, runs the optimizer and prints the result; false when the
        /// arguments are rejected, only the licence status was asked for, or the run fails.
        /// </summary>
        public bool Run(string[] args)
        {
            State s = S;
            ManagedOptimizer opt = s.Optimizer;
            bool verbose = false, input = false;
            // Clearing Given first lets a second Run start fresh, without flags left over from the
            // previous call.
            foreach (Parameter p in s.Parameters)
                p.Given = false;
            // Numbers are read with the invariant culture until --useUserLocale appears, so the
            // switch affects only arguments after it. With a German locale, "--useUserLocale --x
            // 1,5" parses 1.5, while "--x 1,5" before the switch fails with "a number is
            // expected".
            CultureInfo culture = CultureInfo.InvariantCulture;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                // Reading a value consumes the next argument by advancing i, so "-t 60" leaves i
                // on "60" and the loop continues after it; at the end of args it returns null
                // without advancing.
                Func<string> value = () => i + 1 < args.Length ? args[++i] : null;
                // Subclass parameters are matched before any built-in option, so a parameter named
                // like a built-in one takes its place.
                Parameter p = Find(s, arg);
                string error = null;
                if (p != null)
                    error = Apply(s, p, p.Kind == typeof(bool) ? null : value(), culture);
                else if (arg == "--licStatus")
                {
                    // The licence and hardware queries only print, and return false without
                    // running.
                    Console.WriteLine("License status: " + ManagedOptimizer.GetLicenseStatus() + " (no valid license)");
                    return false;
                }
                else if (arg == "--hwId")
                {
                    Console.WriteLine("Hardware ID: " + GlobalFunctions.GetHardwareId());
                    return false;
                }
                else if (arg == "-h" || arg == "--help")
                {
                    PrintUsage(s);
                    return false;
                }
                else if (arg == "--verbose")
                    verbose = true;
                else if (arg == "--useUserLocale")
                {
                    opt.SetUseUserLocale(true);
                    culture = CultureInfo.CurrentCulture;
                }
                else if (arg == "-i" || arg == "--input")
                {
                    string v = value();
                    error = v == null ? "missing value" : null;
                    if (v != null)
                    {
                        s.Owner.SetInputSource(v);
                        input = true;
                    }
                }
                else if (arg == "--output" || arg == "--logSolvingUnitStatistics")
                {
                    string v = value();
                    error = v == null ? "missing value" : null;
                    if (v != null && arg == "--output")
                        s.Owner.SetStringParameter("output", v);
                    else if (v != null)
                        opt.SetLogSolvingUnitStatistics(v);
                }
                else if (arg == "-t" || arg == "--runtime" || arg == "--poolSize" || arg == "--maxPoolSize" || arg == "--parallelOptimizers"
                    || arg == "--parallelSolvingUnits" || arg == "--seed")
                {
                    int n;
                    string v = value();
                    if (v == null || !int.TryParse(v, NumberStyles.Integer, culture, out n))
                        error = "an integer is expected";
                    else if (!SetBuiltIn(s, arg, n))
                        error = "value out of range";
                }
                else
                    error = "unknown option";
                // The first error ends parsing; arguments after it are not examined.
                if (error != null)
                {
                    Console.WriteLine("Error in argument " + arg + ": " + error);
                    PrintUsage(s);
                    return false;
                }
            }
            // Mandatory and default handling run only after every argument is parsed. A default is
            // formatted and parsed with the invariant culture, so 0.5 round-trips as "0.5" and
            // true as "True"; errors from Apply are ignored for defaults.
            foreach (Parameter p in s.Parameters)
            {
                if (!p.Given && p.Mandatory)
                {
                    Console.WriteLine("Error: missing argument --" + p.Name);
                    return false;
                }
                if (!p.Given && p.Default != null)
                    Apply(s, p, Convert.ToString(p.Default, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            if (s.RequireInput && !input)
            {
                Console.WriteLine("Error: no input given (-i file)");
                return false;
            }
            // The subclass may veto the run after all values are applied.
            if (!s.Owner.CheckParameters())
                return false;
            // Setting e.Cancel keeps Ctrl+C from ending the process; the run is asked to stop
            // instead.
            ConsoleCancelEventHandler cancel = (o, e) => { e.Cancel = true; s.Owner.CancelOptimization(); };
            Action<double, ManagedSolution, ManagedSolvingUnit> print = (t, sol, su) => s.Owner.PrintBestSolutionInternal(t, sol, su);
            IOptimizerCore2.Optimizer core = opt.GetOptimizerWrapper()->Core;
            if (s.AllowCancel)
                Console.CancelKeyPress += cancel;
            if (verbose)
                core.BestFound += print;
            // The finally block unhooks both handlers even if Run throws, so repeated calls do not
            // pile up printers or cancel handlers.
            try
            {
                // The result is printed whether or not Run succeeded.
                bool ok = opt.Run();
                s.Owner.PrintResult();
                if (verbose)
                    s.Owner.PrintSolvingUnitStatistics();
                return ok;
            }
            finally
            {
                core.BestFound -= print;
                if (s.AllowCancel)
                    Console.CancelKeyPress -= cancel;
            }
        }

        /// <summary>
        /// Matches "--name" or "-c"; the first parameter in list order wins.
        /// </summary>
        static Parameter Find(State s, string arg)
        {
            foreach (Parameter p in s.Parameters)
            {
                if (arg == "--" + p.Name || (p.ShortName != 0 && arg == "-" + p.ShortName))
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Checks a value against the parameter's kind and range and hands it to the subclass.
        /// Returns the error, or null.
        /// </summary>
        static string Apply(State s, Parameter p, string v, CultureInfo culture)
        {
            // Given is set before validation, so a rejected value still marks the parameter as
            // given.
            p.Given = true;
            ManagedCommandLineOptimizer o = s.Owner;
            if (p.Kind == typeof(bool))
            {
                // A bool parameter from the command line comes with v null and means true; only
                // defaults arrive as text for bool.Parse.
                o.SetBoolParameter(p.Name, v == null || bool.Parse(v));
                return null;
            }
            if (v == null)
                return "missing value";
            if (p.Kind == typeof(string))
            {
                o.SetStringParameter(p.Name, v);
                return null;
            }
            double d;
            if (!double.TryParse(v, NumberStyles.Float, culture, out d))
                return "a number is expected";
            // Min and Max are inclusive, and non-double kinds need a whole number: for an int with
            // range 1 to 10, "3.0" gives 3, while "3.5" and "0" are rejected.
            if (d < p.Min || d > p.Max || (p.Kind != typeof(double) && d != Math.Floor(d)))
                return "value out of range";
            // Any kind other than int and long is treated as double.
            if (p.Kind == typeof(int))
                o.SetIntParameter(p.Name, (int)d);
            else if (p.Kind == typeof(long))
                o.SetInt64Parameter(p.Name, (long)d);
            else
                o.SetDoubleParameter(p.Name, d);
            return null;
        }

        /// <summary>
        /// Run calls this only for the listed built-in options, so the default branch handles
        /// --seed and accepts any integer.
        /// </summary>
        static bool SetBuiltIn(State s, string arg, int n)
        {
            ManagedOptimizer opt = s.Optimizer;
            switch (arg)
            {
                case "-t":
                case "--runtime":
                    // SetRuntime reports nothing, so the range test n >= 0 is made here, after the
                    // value is stored.
                    opt.SetRuntime(n);
                    return n >= 0;
                case "--poolSize":
                    // These return whatever the optimizer's setter reports, so "value out of
                    // range" follows that setter's own test.
                    return opt.SetPoolSize(n);
                case "--maxPoolSize":
                    return opt.SetMaxPoolSize(n);
                case "--parallelOptimizers":
                    return opt.SetNrParallelOptimizers(n);
                case "--parallelSolvingUnits":
                    return opt.SetNrParallelSolvingUnits(n);
                default:
                    s.Owner.SetGlobalInitialSeed(n);
                    return true;
            }
        }

        /// <summary>
        /// Prints the built-in options first, then each subclass parameter with its group, short
        /// form if any, and a mandatory marker.
        /// </summary>
        static void PrintUsage(State s)
        {
            Console.WriteLine("Options: -i/--input file, --output file, -t/--runtime seconds, --poolSize n, --maxPoolSize n,");
            Console.WriteLine("  --parallelOptimizers n, --parallelSolvingUnits n, --seed n, --verbose,");
            Console.WriteLine("  --useUserLocale, --logSolvingUnitStatistics file, --licStatus, --hwId, -h/--help");
            foreach (Parameter p in s.Parameters)
                Console.WriteLine("  [" + p.Group + "] --" + p.Name + (p.ShortName != 0 ? ", -" + p.ShortName : "") + ": " + p.Description
                    + (p.Mandatory ? " (mandatory)" : ""));
        }

        /// <summary>
        /// Either pointer may be null: a missing unit drops the " by" part, and a missing solution
        /// prints an empty line.
        /// </summary>
        public void DefaultPrintBestSolution(double time, SolutionWrapper* solution, SolvingUnitWrapper* su)
        {
            ManagedSolution s = solution != null ? solution->Solution : null;
            Console.WriteLine("New best solution found" + (su != null ? " by " + su->Record.Name : "")
                + " (time: " + time.ToString(CultureInfo.InvariantCulture) + ")");
            Console.WriteLine(s);
            Console.WriteLine();
        }

        public void DefaultPrintResult()
        {
            IOptimizerCore2.Optimizer core = S.Optimizer.GetOptimizerWrapper()->Core;
            // Duration is shown with up to three decimals, so 12.3456 prints as 12.346.
            Console.WriteLine("Terminated: " + core.mTerminationReason + " after " + core.Duration.ToString("0.###", CultureInfo.InvariantCulture)
                + " s, " + core.mNrIterations + " iterations, " + core.mNrCalls + " solving unit calls");
            // Whatever GetFirst(false) returns is printed as the best; null means the pool has no
            // solution.
            ManagedSolution best = core.GetFirst(false);
            Console.WriteLine(best == null ? "No solution found" : "Best solution: " + best);
        }

        /// <summary>
        /// Prints a semicolon-separated header and then one row per unit, with the score rounded to
        /// four decimals; nothing is printed when the engine has no unit list.
        /// </summary>
        public void DefaultPrintSolvingUnitStatistics()
        {
            IOptimizerCore2.Optimizer core = S.Optimizer.GetOptimizerWrapper()->Core;
            if (core.mUnits == null)
                return;
            Console.WriteLine("Solving unit;calls;improvements;best found;rejections;exceptions;avg runtime;score");
            foreach (IOptimizerCore2.SolvingUnit su in core.mUnits)
                Console.WriteLine(string.Join(";", su.Name, su.NrCalls, su.NrImprovements, su.NrBestFound, su.NrRejections, su.NrExceptions,
                    su.AvgRuntime.ToString(CultureInfo.InvariantCulture), su.Score.ToString("0.####", CultureInfo.InvariantCulture)));
        }
    }
}
