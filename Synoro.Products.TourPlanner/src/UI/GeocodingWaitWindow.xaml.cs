/*
 * Shows a progress dialog while a DistanceMatrixCtrl runs its calls. A timer polls the control
 * every 200 ms and shows how many calls have finished. Window_Loaded starts the timer only when
 * processing is under way; otherwise the dialog closes at once with DialogResult true. Each tick
 * either refreshes the count or, once processing has stopped, ends the dialog with true. Cancel
 * ends it with false, and every close stops the timer.
 */
namespace Synoro.Products.TourPlanner.UI
{
    using System;
    using System.ComponentModel;
    using System.Timers;
    using System.Windows;
    using Synoro.Products.Common.UI;
    using MapVisualization.UI;

    /// <summary>
    /// Interaction logic for GeocodingWaitWindow.xaml.
    /// </summary>
    public partial class GeocodingWaitWindow : synoroWindow
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread rather than the UI thread, so all
        /// tick handling that touches controls goes through the Dispatcher.
        /// </summary>
        private Timer mTimer;
        private DistanceMatrixCtrl mDistCtrl;

        #region ctor
        public GeocodingWaitWindow(DistanceMatrixCtrl distCtrl)
        {
            this.InitializeComponent();
            mDistCtrl = distCtrl;
            mTimer = new Timer(200);
            mTimer.AutoReset = true;
            mTimer.Elapsed += new ElapsedEventHandler(mTimer_Elapsed);
        }
        #endregion

        #region mTimer_Elapsed
        /// <summary>
        /// Runs off the UI thread. Dispatcher.Invoke blocks this tick until the UI thread has run
        /// the delegate.
        /// </summary>
        void mTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (mDistCtrl.IsProcessing())
            {
                base.Dispatcher.Invoke(new Func<string>(() =>
                {
                    return TBFinishedCalls.Text = mDistCtrl.FinishedCalls.ToString();
                }));
            }
            else
            {
                base.Dispatcher.Invoke(new Action(() =>
                {
                    OnProcessingFinished();
                }));
            }
        }
        #endregion

        #region OnProcessingFinished
        private void OnProcessingFinished()
        {
            // Ticks queued before the timer stopped can still arrive here, after Cancel or an
            // earlier finish. Returning on a disabled timer stops them from setting DialogResult
            // or closing a second time.
            if (!mTimer.Enabled)
            {
                return;
            }
            DialogResult = true;
            mTimer.Stop();
            Close();
        }
        #endregion

        #region BtCancel_Click
        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            mTimer.Stop();
            Close();
        }
        #endregion

        #region Window_Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (mDistCtrl.IsProcessing())
            {
                TBFinishedCalls.Text = mDistCtrl.FinishedCalls.ToString();
                TBTotalCalls.Text = mDistCtrl.TotalCalls.ToString();
                mTimer.Start();
            }
            else
            {
                // There is nothing to wait for, so the dialog ends as completed without starting
                // the timer.
                DialogResult = true;
                Close();
            }
        }
        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            mTimer.Stop();
        }
    }
}
