using Synoro.Core.Internal;

namespace IOptimizerCore2
{
    /// <summary>
    /// The engine's connections to other optimizers: settings only so far.
    /// </summary>
    public partial class Optimizer
    {
        public int mPort, mSecurePort, mExchangeInterval = 1, mDistributionInterval = 1, mFirstDistributionInterval = 1, mCompressionThreshold = 65536;
        public bool mFetchInputData, mFetchInitialSolution;
        public string mConnectionId;
        public IOptimizer2.SolutionExchangeMode mExchangeMode = IOptimizer2.SolutionExchangeMode.AddToPool;

        public bool Listen(int port, bool secure)
        {
            if (secure)
                mSecurePort = port;
            else
                mPort = port;
            return true;
        }

        public bool Connect(string host, int port, bool secure)
        {
            return false;
        }

        void StartConnections()
        {
        }

        void CloseConnections()
        {
        }

        void Distribute(double time)
        {
        }

        ManagedInputData FetchInputData()
        {
            return null;
        }

        ManagedSolution FetchInitialSolution()
        {
            return null;
        }
    }
}
