/*
 * Edits planner settings bound through DataContext and writes GIS lookup options back to a GISCore
 * configuration. The constructor loads the point search radius, the minimum deviation flag and the
 * referer from that configuration. It also removes the pool, parallelism and CSV controls from the
 * optimization grid. The two parallelism up-downs are each capped at the processor count, and
 * edits that push their product past it are reverted. Closing only hides the window, so the same
 * instance can be shown again.
 */
namespace Synoro.Products.TourPlanner.UI
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Synoro.Products.Common.UI;

    /// <summary>
    /// Interaction logic for SettingsWindow.xaml.
    /// </summary>
    public partial class SettingsWindow : synoroWindow
    {
        /// <summary>
        /// Processor count read at construction. It is the upper bound for each parallelism up-down
        /// and for their product.
        /// </summary>
        private int mNumberOfCores;

        public PlannerSettings Settings { get; private set; }

        #region ctor
        public SettingsWindow(PlannerSettings settings)
            : base()
        {
            InitializeComponent();
            SizeToContent = SizeToContent.Height;
            mNumberOfCores = Environment.ProcessorCount;
            ParallelOptimizersUpDown.Maximum = mNumberOfCores;
            ParallelSolvingUnitsUpDown.Maximum = mNumberOfCores;

            Settings = settings;
            DataContext = this;

            // A new GISCore reads the stored configuration. Its values overwrite whatever radius
            // and deviation flag the passed settings held.
            var core = new MapVisualization.GISCore("Tour Planner");
            Settings.PointSearchRadius = core.PointSearchRadius;
            Settings.FindMinDeviationPoints = core.FindMinDeviationPoints;
            TBReferer.Text = core.Referer;
            // Places the caret after the last character of the referer.
            TBReferer.Select(TBReferer.Text.Length, 0);

            // OptimizationGrid
            UIElement element;
            // Each named control is taken out of the grid so it is not displayed. The generated
            // fields still reference these controls, so code such as DefaultButton_Click can set
            // their values.
            element = (UIElement)OptimizationGrid.FindName("LPoolSize");
            OptimizationGrid.Children.Remove(element);
            element = (UIElement)OptimizationGrid.FindName("PoolSizeUpDown");
            OptimizationGrid.Children.Remove(element);
            element = (UIElement)OptimizationGrid.FindName("LMaxPoolSize");
            OptimizationGrid.Children.Remove(element);
            element = (UIElement)OptimizationGrid.FindName("MaxPoolSizeUpDown");
            OptimizationGrid.Children.Remove(element);
            element = (UIElement)OptimizationGrid.FindName("LParallelOpt");
            OptimizationGrid.Children.Remove(element);
            element = (UIElement)OptimizationGrid.FindName("ParallelOptimizersUpDown");
            OptimizationGrid.Children.Remove(element);
            element = (UIElement)OptimizationGrid.FindName("LParallelSU");
            OptimizationGrid.Children.Remove(element);
            element = (UIElement)OptimizationGrid.FindName("ParallelSolvingUnitsUpDown");
            OptimizationGrid.Children.Remove(element);
            element = (UIElement)OptimizationGrid.FindName("TempFilesCheck");
            OptimizationGrid.Children.Remove(element);
            element = (UIElement)OptimizationGrid.FindName("CsvButton");
            OptimizationGrid.Children.Remove(element);
            element = (UIElement)OptimizationGrid.FindName("CsvDirTextBox");
            OptimizationGrid.Children.Remove(element);
        }
        #endregion

        #region DefaultButton_Click
        private void DefaultButton_Click(object sender, RoutedEventArgs e)
        {
            TimeUpDown.Value = 10;
            PoolSizeUpDown.Value = 100;
            MaxPoolSizeUpDown.Value = 2000;
            ParallelOptimizersUpDown.Value = 1;
            ParallelSolvingUnitsUpDown.Value = 0;
        }
        #endregion

        #region SettingsWin_Closing
        private void SettingsWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding the window keeps this instance and its bound
            // Settings alive for the next time it is shown.
            e.Cancel = true;
            base.Visibility = Visibility.Hidden;
        }
        #endregion

        #region ParallelOptimizersUpDown_ValueChanged
        private void ParallelOptimizersUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Rejects a value whose optimizer × solving-unit product exceeds the core count. With
            // 8 cores and 3 solving units, raising optimizers from 2 to 3 gives 9 > 8, so the
            // value reverts to 2. A null OldValue marks the first assignment, which is not
            // checked. The revert fires this handler again, but the restored product already
            // passed, so it stops there.
            if (e.OldValue != null && ((int)e.NewValue * ParallelSolvingUnitsUpDown.Value) > mNumberOfCores)
            {
                MessageBox.Show(string.Format(Properties.Resources.MsgBox_NrCores_Exceeded, mNumberOfCores), "synoro Tour Planner", MessageBoxButton.OK, MessageBoxImage.Hand);
                ParallelOptimizersUpDown.Value = (int)e.OldValue;
            }
        }
        #endregion

        #region ParallelSolvingUnitsUpDown_ValueChanged
        private void ParallelSolvingUnitsUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The same rule from the other side. With 4 cores and 2 optimizers, raising solving
            // units from 2 to 3 gives 6 > 4, so the value reverts to 2.
            if (e.OldValue != null && ((int)e.NewValue * ParallelOptimizersUpDown.Value) > mNumberOfCores)
            {
                ParallelSolvingUnitsUpDown.Value = (int)e.OldValue;
                MessageBox.Show(string.Format(Properties.Resources.MsgBox_NrCores_Exceeded, mNumberOfCores), "synoro Tour Planner", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #region OK_Click
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            var core = new MapVisualization.GISCore("Tour Planner");
            // Saves the referer, search radius and deviation flag through a new GISCore. An unset
            // (null) checkbox counts as false.
            core.UpdateConfig(TBReferer.Text, PointSearchRadiusUpDown.Value, MinDeviationPointsCheck.IsChecked.HasValue ? MinDeviationPointsCheck.IsChecked.Value : false);

            DialogResult = true;
        }
        #endregion

        private void PointSearchRadiusUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }
    }
}
