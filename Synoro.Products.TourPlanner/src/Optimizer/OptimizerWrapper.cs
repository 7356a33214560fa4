/*
 * Builds the argument string for the external optimizer from the data file names and planner
 * settings. When the license-only flag is set, it returns just the license status switch instead.
 */
using System.Windows.Forms;
using Synoro.Products.Common.Optimizer;
using Synoro.Products.Common.UI;
using Synoro.Products.TourPlanner.Model;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.UI;

namespace Synoro.Products.TourPlanner.Optimizer
{
	public class OptimizerWrapper : AbstractOptimizerWrapper
	{
		public InputData Input
		{
			get;
			set;
		}

		/// <summary>
		/// Each fragment carries its own surrounding spaces, so plain concatenation separates the
		/// tokens. Entry 9 holds two switches and is followed directly by the statistics CSV path.
		/// </summary>
		private static string[] optimizerArguments = new string[] { "-i ", " --output ", " --observePauses", " -t ", " --poolSize ",
			" --maxPoolSize ", " --parallelOptimizers ", " --parallelSolvingUnits ", " --verbose ",
			" --useUserLocale --logSolvingUnitStatistics ", " --licStatus" };
		
		public OptimizerWrapper(DataFiles dataFiles, PlannerSettings settings):
			base(dataFiles, settings)
		{ }

		protected override string ComposeCommandLine()
		{
			// For example, input a.xml, output b.xml, pauses off and Runtime 60 give "-i a.xml
			// --output b.xml -t 60 --poolSize ...". Disabled optional switches become empty
			// strings.
			if (!mCheckLicenseOnly)
			{
				return optimizerArguments[0] + DataFiles.InputFileName + optimizerArguments[1] +
					DataFiles.OutputFileName +
					(((PlannerSettings)mPlannerSettings).ObservePauses ? optimizerArguments[2] : "") +
					optimizerArguments[3] + mPlannerSettings.Runtime +
					optimizerArguments[4] + mPlannerSettings.PoolSize +
					optimizerArguments[5] + mPlannerSettings.MaxPoolSize +
					optimizerArguments[6] + mPlannerSettings.ParallelOptimizers +
					optimizerArguments[7] + mPlannerSettings.ParallelSolvingUnits +
					(mPlannerSettings.Verbose ? optimizerArguments[8] : "") +
					(mPlannerSettings.SolvingUnitStatistics ?
							optimizerArguments[9] + DataFiles.SolvingUnitStatisticsCsvFileName : "");
			}
			return "--licStatus";
		}

	}
}
