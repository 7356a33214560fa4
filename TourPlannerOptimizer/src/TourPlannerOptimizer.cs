using System;
using Synoro.Core;
using Synoro.Util;
using Synoro.Products.TourPlanner.Model.Output;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer
{
    /// <summary>
    /// The tour-planning optimizer. Its solving units are the non-abstract units of this assembly.
    /// </summary>
    public class TourPlannerOptimizer : Optimizer<Solution, InputData>
    {
        /// <summary>
        /// Set by --observePauses; applied to the input when it is read.
        /// </summary>
        public bool ObservePauses { get; set; }

        /// <summary>
        /// Reads the JSON input named by -i. Null when it cannot be read; the reason is written to
        /// the console.
        /// </summary>
        protected override InputData CreateInputData()
        {
            InputData input = InputData.Deserialize(InputSource);
            if (input == null)
            {
                return null;
            }
            // The pause limits enter the duration matrices, so those are computed again.
            input.DoObservePauses(ObservePauses);
            InputData.Initialize(input);
            return input;
        }

        protected override Solution CreateInitialSolution()
        {
            return new Solution(Input);
        }

        /// <summary>
        /// Invalid plans stay in the pool; several units only work on them.
        /// </summary>
        public override bool HasInvalidSolutions()
        {
            return true;
        }
    }

    /// <summary>
    /// Command line of the optimizer: the engine's options plus --output and --observePauses.
    /// </summary>
    public class TourPlannerCommandLineOptimizer : CommandLineOptimizer<Solution, InputData>
    {
        private string mOutputFile;

        public TourPlannerCommandLineOptimizer(TourPlannerOptimizer opt) : base(opt)
        {
            AddStringParameter("Tour Planner", "output", "File the planned tours are written to (JSON)", value => mOutputFile = value);
            AddBoolParameter("Tour Planner", "observePauses", "Observe the driving time limits and pauses", value => opt.ObservePauses = value);
        }

        /// <summary>
        /// After the engine's summary: the best plan, valid or not, goes to the --output file, and
        /// the lines the add-in reads ("Optimization finished" with the plan, whose text holds
        /// "Invalidity" when it is invalid, or "No Solution available") are printed.
        /// </summary>
        public override void PrintResult()
        {
            base.PrintResult();
            Solution best = Optimizer.GetBestValidOrInvalidSolution();
            if (best == null)
            {
                Console.WriteLine("No Solution available");
                return;
            }
            if (!string.IsNullOrEmpty(mOutputFile))
            {
                best.GetOutput().SerializeData(mOutputFile);
            }
            Console.WriteLine("Optimization finished");
            Console.WriteLine(best);
        }

        public static int Main(string[] args)
        {
            TourPlannerCommandLineOptimizer clo = new TourPlannerCommandLineOptimizer(new TourPlannerOptimizer());
            return clo.Run(args) ? 0 : 1;
        }
    }
}
