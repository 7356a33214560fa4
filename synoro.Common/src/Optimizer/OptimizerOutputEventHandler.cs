/*
 * Declares handler signatures for optimizer completion, which carries background-worker result
 * arguments, and for new output.
 */
using System;
using System.ComponentModel;


namespace Synoro.Products.Common.Optimizer
{
    public delegate void OptimizerFinished(object sender, RunWorkerCompletedEventArgs e);

    public delegate void OptimizerOutputAvailable(object sender, EventArgs e);
}
