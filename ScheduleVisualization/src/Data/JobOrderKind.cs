/*
 * Enumerates four ways a job's start or finish can be ordered.
 */
namespace Synoro.OptimizationSuite.Visualization.Data
{
	public enum JobOrderKind
	{
		StartToStart,
		StartToFinish,
		FinishToStart,
		FinishToFinish,
	}
}
