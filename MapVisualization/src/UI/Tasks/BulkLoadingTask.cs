/*
 * Polls the parent control about once a minute from a loop meant for a background thread. Each
 * round it asks the parent, through its dispatcher, whether a new load is needed and, if so,
 * starts a reload there. RequestStop sets a flag the loop checks each round. IsRunning reports the
 * loop state, and both flags are reset when the loop ends or throws.
 */
using System;

using Synoro.Products.TourPlanner.MapVisualization.Data;
using Synoro.Products.TourPlanner.MapVisualization.GIS;
using Synoro.Products.TourPlanner.MapVisualization.UI;

namespace Synoro.Products.TourPlanner.MapVisualization.UI.Tasks
{
    class BulkLoadingTask
    {
        DistanceMatrixCtrl mParent;
        bool mStopRequested;
        bool mIsRunning;

        public BulkLoadingTask(DistanceMatrixCtrl parent)
        {
            mParent = parent;
        }

        internal void RequestStop()
        {
            mStopRequested = true;
        }

        internal bool IsRunning()
        {
            return mIsRunning;
        }

        internal void Run()
        {
            try
            {
                mIsRunning = true;
                while (!mStopRequested)
                {
                    var bStartLoading = mParent.Dispatcher.Invoke(() => { return mParent.RequiresNewLoadStart(); });
                    if (bStartLoading)
                    {
                        mParent.Dispatcher.Invoke(() => { mParent.StartReload(true); });
                    }

                    // A stop request is only seen after this sleep ends, so stopping can take up
                    // to 60 seconds.
                    System.Threading.Thread.Sleep(60000);
                }

                mIsRunning = false;
                mStopRequested = false;
            }
            catch (System.Exception)
            {
                mIsRunning = false;
                mStopRequested = false;
            }
        }
    }
}
