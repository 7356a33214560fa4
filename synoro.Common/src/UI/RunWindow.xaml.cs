using System;
using System.Windows;
using System.Windows.Threading;

namespace Synoro.Products.Common.UI
{
    /// <summary>
    /// Shown while the optimizer runs: its output lines and the run time passed so far. Cancel
    /// only raises OnCancel; the owner stops the optimizer and closes the window.
    /// </summary>
    public partial class RunWindow : synoroWindow
    {
        private DispatcherTimer mTimer;
        private DateTime mStart;

        public event EventHandler OnCancel;

        public RunWindow()
        {
            InitializeComponent();
            mTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            mTimer.Tick += mTimer_Tick;
            Closed += (s, e) => mTimer.Stop();
        }

        /// <summary>
        /// Shows the window without blocking; the bar fills over timeout seconds.
        /// </summary>
        public void StartAndShow(int timeout)
        {
            PBRuntime.Maximum = Math.Max(1, timeout);
            PBRuntime.Value = 0;
            mStart = DateTime.Now;
            mTimer.Start();
            Show();
        }

        /// <summary>
        /// Appends one output line.
        /// </summary>
        public void SetOutputText(string text)
        {
            TBOutput.AppendText(text + Environment.NewLine);
            TBOutput.ScrollToEnd();
        }

        private void mTimer_Tick(object sender, EventArgs e)
        {
            PBRuntime.Value = Math.Min(PBRuntime.Maximum, (DateTime.Now - mStart).TotalSeconds);
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            if (OnCancel != null)
            {
                OnCancel(this, EventArgs.Empty);
            }
        }
    }
}
