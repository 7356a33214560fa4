/*
 * Starts the tour optimiser through OptimizerWrapper on a one-shipment input, written to a fresh
 * temporary DataFiles folder, and cancels the run as soon as it first reports output. A
 * ManualResetEventSlim set by OnFinished lets the test thread wait at most 30 seconds for the stop
 * to take effect. The success and running flags and the captured process output are checked
 * afterwards.
 */
using System;
using System.IO;
using System.Threading;
using Synoro.Products.Common.Optimizer;
using Synoro.Products.TourPlanner;
using Synoro.Products.TourPlanner.Optimizer;
using Xunit;

namespace Synoro.Tests
{
    /// <summary>
    /// The optimiser run of Run, behind the licence check, past what AddInTests covers.
    /// </summary>
    public class RunTests
    {
        /// <summary>
        /// Cancel in the run window stops the optimiser: a run given a minute ends at once, not as
        /// a success, and the wrapper no longer counts it as running.
        /// </summary>
        [Fact]
        public void Run_CancelStopsTheOptimiserWithoutSuccess()
        {
            using (var files = new DataFiles(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())))
            {
                // Tomorrow's date, so the shipment's 08:00 to 12:00 window lies in the future
                // whenever the test runs.
                string day = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                File.WriteAllText(files.InputFileName, "{ \"depotName\": \"Depot\", \"dayStart\": \"1899-12-30T07:00:00\", \"dayEnd\": \"1899-12-30T18:00:00\","
                    + " \"maxTourDuration\": 36000, \"handlingTime\": 600, \"depotTime\": 900,"
                    + " \"transporters\": [ { \"name\": \"Van 1\", \"capacity\": 10, \"speed\": 60.0 } ],"
                    + " \"locations\": [ { \"name\": \"Depot\", \"searchstring\": \"Depot\", \"index\": 0 }, { \"name\": \"Baker\", \"searchstring\": \"Baker\", \"index\": 1 } ],"
                    + " \"distanceMatrix\": [ [0, 12000], [12000, 0] ],"
                    + " \"shipments\": [ { \"id\": \"S1\", \"locationName\": \"Baker\", \"amount\": 4, \"type\": \"Delivery\", \"from\": \"" + day + "T08:00:00\", \"to\": \"" + day + "T12:00:00\" } ] }");
                var optimizer = new OptimizerWrapper(files, new PlannerSettings { Runtime = 60 });
                // The first output triggers the stop that stands for Cancel in the run window;
                // with a 60 second runtime, the run would otherwise keep going.
                optimizer.OnOutputAvailable += (s, e) => optimizer.StopOptimizer(false);
                using (var finished = new ManualResetEventSlim())
                {
                    optimizer.OnFinished += (s, e) => finished.Set();
                    optimizer.StartOptimizer(false);
                    bool done = finished.Wait(TimeSpan.FromSeconds(30));
                    // Stops again in any case, so a run that ignored the first stop is not left
                    // running after the wait times out.
                    optimizer.StopOptimizer(true);
                    Assert.True(done, "the optimiser was not stopped");
                }
                Assert.False(optimizer.OptimizationSuccess);
                Assert.False(optimizer.IsOptimizerRunning);
                Assert.Contains("New best solution", optimizer.ProcessOutput);
                Assert.DoesNotContain("Optimization finished", optimizer.ProcessOutput);
            }
        }
    }
}
