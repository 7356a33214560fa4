/*
 * Connects two optimizers over a loopback TCP socket: one listens on a port from FreePort through
 * SetOptimizerConnectionPort, and the other connects to it with ConnectToOptimizer. The receiving
 * or consuming side gets a StepUnit with Rejecting set. The checks compare its result with values
 * only the other side produced, such as an entry of the sender's Bests or the provider's Target
 * and X. Each test that opens a port disposes both optimizers in finally, so the port is released
 * even when an assertion fails.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using static Synoro.Tests.EngineTests;

namespace Synoro.Tests
{
    /// <summary>
    /// Optimizers connected over TCP on 127.0.0.1, on ports the tests pick.
    /// </summary>
    [Collection("Engine")]
    public class NetworkTests
    {
        static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port; stopping the listener at once
            // frees that port for the test to listen on or, in the last test, to find nobody
            // listening.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void Receiver_GetsTheSendersBetterSolution()
        {
            TestOptimizer receiver = new TestOptimizer(new StepUnit { Rejecting = true });
            receiver.Runtime = 2;
            TestOptimizer sender = new TestOptimizer(new StepUnit());
            sender.Runtime = 1;
            sender.SolutionDistributionInterval = 1;
            sender.FirstSolutionDistributionInterval = 1;
            int port = FreePort();
            try
            {
                Assert.True(receiver.SetOptimizerConnectionPort(port));
                Assert.True(sender.ConnectToOptimizer("127.0.0.1", port));
                // Run blocks, so the receiver runs on its own thread while the sender runs here;
                // Join waits for the receiver, whose runtime is twice the sender's, before its
                // best is read.
                Thread t = new Thread(() => receiver.Run());
                t.Start();
                sender.Run();
                t.Join();
                Assert.True(receiver.GetBestSolution().Value > -100);
                Assert.Contains(receiver.GetBestSolution().Value, sender.Bests);
            }
            finally
            {
                receiver.Dispose();
                sender.Dispose();
            }
        }

        [Fact]
        public void Receiver_TakesSolutionsThatArriveBeforeItsRun()
        {
            TestOptimizer receiver = new TestOptimizer(new StepUnit { Rejecting = true });
            receiver.Runtime = 1;
            TestOptimizer sender = new TestOptimizer(new StepUnit());
            sender.Runtime = 1;
            int port = FreePort();
            try
            {
                Assert.True(receiver.SetOptimizerConnectionPort(port));
                Assert.True(sender.ConnectToOptimizer("127.0.0.1", port));
                sender.Run();
                // The sender's run has ended by now; the pause gives its solutions time to cross
                // the socket, so they are already waiting when the receiver's own run starts.
                Thread.Sleep(500);
                Assert.True(receiver.Run());
                Assert.True(receiver.GetBestSolution().Value > -100);
                Assert.Contains(receiver.GetBestSolution().Value, sender.Bests);
            }
            finally
            {
                receiver.Dispose();
                sender.Dispose();
            }
        }

        [Fact]
        public void Consumer_StartsFromTheOthersInputAndSolution()
        {
            TestOptimizer provider = new TestOptimizer(new StepUnit()) { Target = 42 };
            provider.NrMaxIterations = 20;
            TestOptimizer consumer = new TestOptimizer(new StepUnit { Rejecting = true });
            consumer.NrMaxIterations = 5;
            consumer.EnableInputDataFetching();
            consumer.EnableInitialSolutionFetching();
            int port = FreePort();
            try
            {
                // The provider finishes its run before it starts listening, so the consumer can
                // fetch both the input with Target 42 and a best solution when it runs.
                Assert.True(provider.Run());
                Assert.True(provider.SetOptimizerConnectionPort(port));
                Assert.True(consumer.ConnectToOptimizer("127.0.0.1", port));
                Assert.True(consumer.Run());
                Assert.Equal(42, consumer.Input.Target);
                Assert.Equal(provider.GetBestSolution().X, consumer.GetBestSolution().X);
            }
            finally
            {
                provider.Dispose();
                consumer.Dispose();
            }
        }

        [Fact]
        public void Connect_ToAPortWhereNothingListens_ReturnsFalse()
        {
            TestOptimizer opt = new TestOptimizer(new StepUnit());
            Assert.False(opt.ConnectToOptimizer("127.0.0.1", FreePort()));
            opt.Dispose();
        }
    }
}
