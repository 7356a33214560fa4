/*
 * Fills the distance matrix step by step and touches the parent's controls only through its
 * Dispatcher. It first reports errors already recorded for finished locations. It then geocodes
 * pending addresses one at a time, and once none are pending it dequeues route requests and
 * computes their routes. It shares the parent's Locations collection and RouteRequests queue,
 * locking each one while reading or writing. A stop request is a flag polled between steps and
 * inside the retry loops, so a lookup already in progress finishes first. When the work runs out,
 * it restores the parent's controls, and after the loop it asks the parent to start on the next
 * addresses.
 */
using GMap.NET.WindowsPresentation;
using Synoro.Products.TourPlanner.MapVisualization.GIS;
using Synoro.Products.TourPlanner.MapVisualization.UI.Data;
using Synoro.Products.TourPlanner.MapVisualization.UI.Markers;
using System;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;

namespace Synoro.Products.TourPlanner.MapVisualization.UI.Tasks
{
    class DistanceComputationTask
    {
        private DistanceMatrixCtrl mParent;
        /// <summary>
        /// Set by RequestStop and checked between steps; cleared again only when Run leaves its
        /// loop normally.
        /// </summary>
        private bool mStopRequested;
        private bool mIsRunning;
        /// <summary>
        /// Must be switched on through ActivateGISActionRequirement before Run; otherwise the loop
        /// body never runs and Run goes straight to StartWithNextAddresses.
        /// </summary>
        private bool mGISActionRequired = false;
        /// <summary>
        /// Reused for every lookup; each call to Run refreshes its configuration first.
        /// </summary>
        GISCore mCore = new GISCore("Tour Planner");
        public DistanceComputationTask(DistanceMatrixCtrl parent)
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

        internal bool RequiresFurtherGISAction()
        {
            return mGISActionRequired;
        }

        internal void ActivateGISActionRequirement()
        {
            mGISActionRequired = true;
        }

        /// <summary>
        /// nrRetriesOnError is the number of extra attempts after a failed lookup, so 0 means a
        /// single attempt.
        /// </summary>
        internal void Run(int nrRetriesOnError)
        {
            try
            {
                mIsRunning = true;
                mCore.UpdateConfig();
                // Errors from earlier passes are reported again before any new lookup starts.
                DetermineExistingErrors();
                while (mGISActionRequired)
                {
                    if (mStopRequested)
                        break;

                    // Check if there are any addresses whose positions we have to determine
                    string nextAddress = GetNextAddress();

                    // Addresses take priority: routes are only requested once no location is left
                    // undone, because a route needs both endpoints.
                    if (mStopRequested)
                        break;

                    // The same address is returned on each pass for as long as its entry is not
                    // Done.
                    if (nextAddress != null)
                    {
                        // We have to determine an address, start a request.
                        FindLocation(mCore, nextAddress, nrRetriesOnError);
                    }
                    else
                    {
                        // We have determined all the addresses' positions. Check for routes.
                        Tuple<string, string> searchStrings;
                        Tuple<GISLocation, GISLocation> thePair = GetNextRoutePair(out searchStrings);

                        if (mStopRequested)
                            break;

                        if (thePair != null)
                        {
                            // everything seems ok, send request
                            FindRoute(mCore, searchStrings, thePair, nrRetriesOnError);

                            if (mStopRequested)
                                break;
                        }
                        else
                        {
                            // No further orders, reactivate buttons
                            mGISActionRequired = false;
                            // Neither addresses nor route requests are left, so clearing the flag
                            // ends the loop once the UI has been switched to its finished state.
                            mParent.Dispatcher.Invoke(() =>
                            {
                                mParent.SPComputing.Visibility = System.Windows.Visibility.Collapsed;
                                mParent.TBComputationFinished.Visibility = System.Windows.Visibility.Visible;
                                mParent.CbErrorsOnly.IsEnabled = true;
                                mParent.BtReload.IsEnabled = true;
                            });
                        }
                    }
                }
                mStopRequested = false;
                mIsRunning = false;
                // Runs synchronously on the parent's thread after the flags are reset, so the
                // parent already sees this task as stopped.
                mParent.Dispatcher.Invoke(() => mParent.StartWithNextAddresses());
            }
            catch (TaskCanceledException t)
            {
                // On cancellation only the running flag is cleared; StartWithNextAddresses is not
                // called and mStopRequested keeps its value.
                mIsRunning = false;
                return;
            }
        }

        private void DetermineExistingErrors()
        {
            // Check if there are any errors
            lock (mParent.Locations)
            {
                foreach (var kvp in mParent.Locations)
                {
                    { // required for mStopRequested to be checked
                        if (mStopRequested)
                            return;

                        // Only finished locations with a non-empty error message are reported.
                        if (kvp.Value.Done && kvp.Value.ErrorMessage != "")
                            mParent.Dispatcher.Invoke(() => mParent.AddLocationError(kvp.Key, kvp.Value.ErrorMessage));
                    } // required for mStopRequested to be checked
                }
            }
        }

        private string GetNextAddress()
        {
            string nextAddress = null;
            lock (mParent.Locations)
            {
                foreach (var kvp in mParent.Locations)
                {
                    { // required for mStopRequested to be checked
                        if (mStopRequested)
                            break;

                        // The first location in the collection's enumeration order that is not yet
                        // done; the result is null when all are done or a stop was requested.
                        if (!kvp.Value.Done)
                        {
                            nextAddress = kvp.Key;
                            break;
                        }
                    } // required for mStopRequested to be checked
                }
            }
            return nextAddress;
        }

        private Tuple<GISLocation, GISLocation> GetNextRoutePair(out Tuple<string, string> searchStrings)
        {
            searchStrings = null;
            lock (mParent.RouteRequests)
            {
                if (mParent.RouteRequests.Count > 0)
                {
                    // Each request is taken off the queue once, and nothing here puts a failed
                    // route back.
                    var req = mParent.RouteRequests.Dequeue();
                    searchStrings = Tuple.Create(req.From, req.To);

                    // Either location can be null, and FindRoute checks for that.
                    return Tuple.Create(mParent.Locations[req.From].Location,
                                        mParent.Locations[req.To].Location);
                }
            }

            return null;
        }

        private void FindRoute(GISCore core, Tuple<string,string> searchStrings, Tuple<GISLocation,GISLocation> thePair, int nrRetriesOnError)
        {
            int nrRetries = 0;

            // When an endpoint is missing, no route is requested and the parent only lowers its
            // total call count.
            if (thePair.Item1 != null && thePair.Item2 != null)
            {
                GISResult<GISRoute> routeres = core.GetRoute(thePair.Item1, thePair.Item2, mParent.OverrideDistances);

                // re-acquire lock
                lock (mParent.mRoutes)
                {
                    // existing? 
                    if (!routeres.Success)
                    {
                        // With nrRetriesOnError = 2 and every attempt failing, GetRoute is called
                        // three times in all before the error is reported.
                        while (!routeres.Success && nrRetriesOnError != nrRetries && !mStopRequested)
                        {
                            // retry!!
                            routeres = core.GetRoute(thePair.Item1, thePair.Item2, mParent.OverrideDistances);
                            nrRetries++;
                        }

                        if (mStopRequested)
                            return;

                        string errMsg = routeres.ErrorMessage;
                        // The suffix states the configured retry count: 1 gives " (1 retry)" and 3
                        // gives " (3 retries)".
                        if (nrRetriesOnError > 0)
                            errMsg += string.Format(" ({0} retr{1})", nrRetriesOnError, nrRetriesOnError > 1 ? "ies" : "y");

                        mParent.Dispatcher.Invoke(() =>
                        mParent.AddRouteError(searchStrings.Item1, searchStrings.Item2, errMsg));
                    }

                    if (mStopRequested)
                        return;

                    // something came up, solve:
                    mParent.Dispatcher.Invoke(() =>
                    {
                        // Runs for successful and failed results alike, after any error has been
                        // reported.
                        mParent.UpdateDistance(searchStrings, routeres);
                    });
                }
            }
            else
            {
                // something came up, solve:
                if (!mStopRequested)
                    mParent.Dispatcher.Invoke(() => mParent.DecrementTotalCalls());
            }
        }

        private void FindLocation(GISCore core, string address, int nrRetriesOnError)
        {
            int nrRetries = 0;

            // The first lookup runs outside the lock so that other users of Locations are not
            // blocked during the request; the retries below do hold the lock.
            GISResult<GISLocation> locres = core.GetLocation(address);

            if (mStopRequested)
                return;

            // re-acquire lock
            lock (mParent.Locations)
            {
                // existing? 
                if (mParent.Locations.ContainsKey(address))
                {
                    // Reached only if the address is still in Locations after the unlocked lookup;
                    // otherwise the result is dropped.
                    if (mStopRequested)
                        return;

                    if (!locres.Success)
                    {
                        while (!locres.Success && nrRetriesOnError != nrRetries && !mStopRequested)
                        {
                            // retry!!
                            locres = core.GetLocation(address);
                            nrRetries++;
                        }

                        if (mStopRequested)
                            return;

                        string errMsg = locres.ErrorMessage;
                        // The suffix text comes from the resource strings and is filled with the
                        // configured retry count and a singular or plural ending.
                        if (nrRetriesOnError > 0)
                            errMsg += string.Format(Properties.Resources.NrRetries_Text, nrRetriesOnError, nrRetriesOnError > 1 ? Properties.Resources.Retry_Plural_Extension : Properties.Resources.Retry_Singular_Extension.Trim());

                        mParent.Dispatcher.Invoke(() =>
                        mParent.AddLocationError(address, errMsg));

                        // no further handling, next one:
                        return;
                    }

                    if (mStopRequested)
                        return;

                    // something came up, solve:
                    mParent.Dispatcher.Invoke(() =>
                    {
                        // Only successful lookups reach the matrix.
                        mParent.AddAddressToMatrix(address, locres.Result);
                    });
                }
            }
        }
        
    }
}
