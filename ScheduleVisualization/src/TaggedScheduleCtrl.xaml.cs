using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using Data = Synoro.OptimizationSuite.Visualization.Data;
using Synoro.OptimizationSuite.Visualization.Util;

namespace Synoro.OptimizationSuite.Visualization
{
    /// <summary>
    /// A schedule built in code rather than read from a file. Each assignment carries a Tag, which is
    /// handed on when its job is clicked; resources and jobs are shown only while they are enabled.
    /// </summary>
    public partial class TaggedScheduleCtrl : UserControl
    {
        private const int MAXHEIGHT = 100;
        private const int NORMALHEIGHT = 40;

        private double mHeightPerCapacity;

        /// <summary>
        /// Raised when a job is clicked; the sender is the Tag of the clicked assignment.
        /// </summary>
        public event DGEvent AssignmentClicked;

        public TaggedScheduleCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the input, whose resources must already be arranged (Resource.FinalizeArrangement).
        /// Times are seconds after referenceDate. Each category colour becomes a legend entry; with
        /// none, the legend is hidden.
        /// </summary>
        public void Load(Data.Input input, Dictionary<string, Color> categoryColors, DateTime referenceDate)
        {
            Globals.Instance.Reset();
            Globals.Instance.ReferenceDate = referenceDate;
            Globals.Instance.Input = input;
            Globals.Instance.ShowOperations = Globals.Instance.ShowPrecedence = false;

            TimeBar.Visibility = Visibility.Visible;

            double minValue = input.Resources.Select(x => x.EarliestStarted).DefaultIfEmpty(0).Min();
            double maxValue = input.Resources.Select(x => x.LastFinished).DefaultIfEmpty(0).Max();

            TimeBar.MinValue = minValue;
            TimeBar.MaxValue = maxValue;
            TimeBar.CurMinValue = minValue;
            TimeBar.CurMaxValue = maxValue;

            // Same row heights as ScheduleVizCtrl: 40 per capacity unit, the tallest row at most 100.
            double maxCapacity = input.Resources.Select(x => x.Capacity).DefaultIfEmpty(0).Max();
            mHeightPerCapacity = NORMALHEIGHT * maxCapacity > MAXHEIGHT ? MAXHEIGHT / maxCapacity : NORMALHEIGHT;

            ResourceGrid.Children.Clear();
            ResourceGrid.RowDefinitions.Clear();

            int row = 0;
            foreach (var r in input.Resources)
            {
                CreateResourceRow(ResourceGrid, r, row++);
            }

            LvCategories.ItemsSource = categoryColors.Select(x => new ScheduleVizCtrl.JobWithColor() { ID = x.Key, Color = new SolidColorBrush(x.Value) }).ToList();
            LvCategories.Visibility = categoryColors.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnAssignmentClicked(object tag, EventArgs e)
        {
            if (AssignmentClicked != null)
                AssignmentClicked(tag, e);
        }

        private void CreateResourceRow(Grid g, Data.Resource r, int row)
        {
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            StackPanel panel = new StackPanel();

            panel.SetValue(Grid.RowProperty, row);
            panel.SetValue(Grid.ColumnProperty, 0);
            panel.Style = (Style)this.FindResource("ResourceElement");
            panel.Orientation = Orientation.Vertical;
            // A disabled resource's row is collapsed.
            panel.SetBinding(VisibilityProperty, new Binding("IsEnabled") { Source = r, Converter = new BoolToVisibilityConverter() });

            Views.ResourceView rv = new Views.ResourceView(OnAssignmentClicked, true)
            {
                Resource = r,
                FontFamily = new FontFamily("Calibri"),
                FontSize = 14.0,
                Style = (Style)this.FindResource("ResourceViewElement"),
                Height = mHeightPerCapacity * r.Capacity
            };

            rv.SetBinding(Views.ResourceView.MinValueProperty, new Binding() { Source = TimeBar, Path = new PropertyPath(Util.TimeBar.MinValueProperty) });
            rv.SetBinding(Views.ResourceView.MaxValueProperty, new Binding() { Source = TimeBar, Path = new PropertyPath(Util.TimeBar.MaxValueProperty) });
            rv.SetBinding(Views.ResourceView.SelectedMinValueProperty, new Binding() { Source = TimeBar, Path = new PropertyPath(Util.TimeBar.CurMinValueProperty) });
            rv.SetBinding(Views.ResourceView.SelectedMaxValueProperty, new Binding() { Source = TimeBar, Path = new PropertyPath(Util.TimeBar.CurMaxValueProperty) });

            panel.Children.Add(rv);
            g.Children.Add(panel);
        }
    }
}
