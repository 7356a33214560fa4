/*
 * Blocks on a shared ManualResetEventSlim, failing loudly if nothing signals it within a time
 * limit.
 */
using System.Threading;

namespace Synoro.Products.TourPlanner.Model.Helpers
{
    public class Worker
    {
        ManualResetEventSlim mWatchDog;
        string mSuName;
        int mTime;
        public Worker(ManualResetEventSlim watchDog, string suName, int t)
        {
            this.mWatchDog = watchDog;
            this.mSuName = suName;
            this.mTime = t;
        }

        /// <summary>
        /// mTime is in milliseconds; if the event is not set in time, this throws an exception
        /// naming mSuName.
        /// </summary>
        public void DoWork()
        {
            if (!this.mWatchDog.Wait(this.mTime))
            {
                throw new System.Exception("Schleife in " + this.mSuName);
            }
        }
    }
}
