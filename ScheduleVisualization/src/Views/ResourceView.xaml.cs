/*
 * Draws one resource's schedule on an ExtChartPlotter: each assignment becomes a JobShape child,
 * and a dashed line marks the resource's capacity. Assigning Resource clears earlier shapes and
 * rebuilds the chart. Through property change callbacks, the MinValue/MaxValue pair sets the
 * plotter's domain and the SelectedMinValue/SelectedMaxValue pair sets its visible window. The
 * second constructor can wire a click handler that receives an assignment's Tag and can bind each
 * shape's visibility to its job's IsEnabled flag.
 */
using Synoro.OptimizationSuite.Visualization.Util;
using Microsoft.Research.DynamicDataDisplay.Charts;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Synoro.OptimizationSuite.Visualization.Data;

namespace Synoro.OptimizationSuite.Visualization.Views
{
    /// <summary>
    /// Interaction logic for ResourceViewXAML
    /// </summary>
    public partial class ResourceView : UserControl
    {
        /// <summary>
        /// Registered without a change callback, so only the Resource setter below rebuilds the
        /// chart; a binding that sets this property leaves the shapes untouched.
        /// </summary>
        public static readonly DependencyProperty ResourceProperty = DependencyProperty.Register("Resource",
                                                                            typeof(Data.Resource), typeof(ResourceView));

        /// <summary>
        /// The callback calls UpdateRange, which reads Resource.Capacity, so a Resource must be
        /// assigned before either selected value changes; the default is 0.
        /// </summary>
        internal static readonly DependencyProperty SelectedMinValueProperty = DependencyProperty.Register("SelectedMinValue", typeof(double), typeof(ResourceView),
            new UIPropertyMetadata(RangeChangedProperty));

        internal static readonly DependencyProperty SelectedMaxValueProperty = DependencyProperty.Register("SelectedMaxValue", typeof(double), typeof(ResourceView),
            new UIPropertyMetadata(RangeChangedProperty));

        /// <summary>
        /// Changes to the domain call UpdateDomain, which also reads Resource.
        /// </summary>
        internal static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(ResourceView),
            new UIPropertyMetadata(((double)(0)), DomainChangedProperty));

        internal static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(ResourceView),
            new UIPropertyMetadata(((double)(0)), DomainChangedProperty));

        /// <summary>
        /// Kept so the line can be removed when another resource is assigned and re-evaluated by
        /// UpdateRange.
        /// </summary>
        protected HorizontalLine mCapacityLine;
        /// <summary>
        /// Called with the clicked assignment's Tag; when null, shapes get no mouse handlers.
        /// </summary>
        protected DGEvent mClickShapeHandler;
        /// <summary>
        /// When true, each shape's visibility follows its job's IsEnabled value through
        /// mBoolVisibilityConv, which is only created in that case.
        /// </summary>
        protected bool mRegisterEnabledState;
        protected BoolToVisibilityConverter mBoolVisibilityConv;

        public ResourceView()
        {
            InitializeComponent();
            mAxis = new Microsoft.Research.DynamicDataDisplay.Charts.NumericAxis();
            // The object initializer runs after the ExtChartPlotter constructor, so setting both
            // main axes to null removes the axis that constructor built.
            Plotter = new ExtChartPlotter
            {
                Focusable = false,
                BorderBrush = Brushes.DarkGray,
                BorderThickness = new Thickness(1),
                MainVerticalAxis = null,
                MainHorizontalAxis = null,
            };

            Grid.SetRow(this.Plotter, 1);
            ResourceGrid.Children.Add(this.Plotter);

            // Pointing DataContext at the view lets markup bindings resolve against its own
            // properties.
            DataContext = this;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the plotter exists before the handler and
        /// flag are stored.
        /// </summary>
        public ResourceView(DGEvent clickShapeHandler, bool registerEnabledState) : this()
        {
            this.mClickShapeHandler = clickShapeHandler;
            this.mRegisterEnabledState = registerEnabledState;

            if (mRegisterEnabledState)
            {
                mBoolVisibilityConv = new BoolToVisibilityConverter();
            }
        }

        protected NumericAxis mAxis;

        protected ExtChartPlotter Plotter { get; private set; }

        public Data.Resource Resource { get { return GetValue(ResourceProperty) as Data.Resource; }
            // Assigning the same instance or null does nothing to the chart. Shapes from an
            // earlier resource are removed before the new resource adds its children to the same
            // plotter.
            set
            {
                var old = this.Resource;

                if (value != old)
                {
                    SetValue(ResourceProperty, value);

                    if (value != null)
                    {
                        // ToList takes a snapshot so shapes can be removed without altering the
                        // collection being enumerated.
                        foreach (var shape in Plotter.Children.OfType<JobShape>().ToList())
                        {
                            Plotter.Children.Remove(shape);
                        }

                        if (this.mCapacityLine != null)
                        {
                            Plotter.Children.Remove(this.mCapacityLine);
                        }

                        CreateSchedule();
                    }
                }
            }
        }

        public double MinValue { get { return Convert.ToDouble(GetValue(MinValueProperty)); } set { this.SetValue(MinValueProperty, value); } }
        public double MaxValue { get { return Convert.ToDouble(GetValue(MaxValueProperty)); } set { this.SetValue(MaxValueProperty, value); } }
        public double SelectedMinValue { get { return Convert.ToDouble(GetValue(SelectedMinValueProperty)); } set { SetValue(SelectedMinValueProperty, value); } }
        public double SelectedMaxValue { get { return Convert.ToDouble(GetValue(SelectedMaxValueProperty)); } set { SetValue(SelectedMaxValueProperty, value); } }

        protected void CreateSchedule()
        {
            // The capacity line is added on every rebuild, before any shapes, and needs a non-null
            // Resource; the setter only calls this after checking that.
            CreateCapacityLine();

            if (Resource != null && Resource.Assignments != null && Resource.Assignments.Count > 0)
            {
                foreach (var asgn in Resource.Assignments)
                {
                    var sh = new JobShape(asgn);
                    if (mClickShapeHandler != null)
                    {
                        sh.MouseDown += OnJobMouseDown;
                        sh.MouseEnter += (sender, e) => { Cursor = Cursors.Hand; };
                        sh.MouseLeave += (sender, e) => { Cursor = Cursors.Arrow; };
                    }

                    if (mRegisterEnabledState)
                    {
                        // A job whose IsEnabled is false collapses its shape rather than removing
                        // it from the plotter.
                        sh.SetBinding(JobShape.VisibilityProperty, new Binding() { Source = asgn.Job,
                                                                                    Path = new PropertyPath("IsEnabled"),
                                                                                    Converter = mBoolVisibilityConv });
                    }

                    Plotter.Children.Add(sh);
                }
            }
        }

        private void OnJobMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The handler receives the assignment's Tag as its first argument and EventArgs.Empty
            // as its second.
            var asgn = (sender as JobShape).ElementData;
            mClickShapeHandler(asgn.Tag, EventArgs.Empty);
        }

        protected void CreateCapacityLine()
        {
            this.mCapacityLine = new HorizontalLine(Resource.Capacity);
            this.mCapacityLine.StrokeThickness = 0.5;
            this.mCapacityLine.Stroke = Brushes.Gray;
            this.mCapacityLine.StrokeDashArray = new DoubleCollection(new double[] { 5, 5 });
            // Hidden rather than Collapsed; the line shows only when MaxHeight exceeds Capacity,
            // e.g. 12 over 10.
            this.mCapacityLine.Visibility = Resource.MaxHeight > Resource.Capacity ? Visibility.Visible : Visibility.Hidden;

            Plotter.Children.Add(this.mCapacityLine);
            // A negative Z index draws the line beneath shapes left at the default index 0.
            Panel.SetZIndex(this.mCapacityLine, -5);
        }

        private static void DomainChangedProperty(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            (dp as ResourceView).UpdateDomain();
        }

        private static void RangeChangedProperty(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            (dp as ResourceView).UpdateRange();
        }

        protected void UpdateRange()
        {
            // The window is widened to whole units: SelectedMinValue 3.4 and SelectedMaxValue 7.2
            // show x from 3 to 8, and y spans 0 to the larger of Capacity and MaxHeight.
            double xMin = Math.Floor(this.SelectedMinValue);
            double xMax = Math.Ceiling(this.SelectedMaxValue);

            var maxY = Math.Max(Resource.Capacity, Resource.MaxHeight);

            Plotter.Visible = new Microsoft.Research.DynamicDataDisplay.DataRect(new Point(xMin, 0), new Point(xMax, maxY));

            if (this.mCapacityLine != null)
            {
                this.mCapacityLine.Visibility = Resource.MaxHeight > Resource.Capacity ? Visibility.Visible : Visibility.Hidden;
            }
        }

        protected void UpdateDomain()
        {
            double xMin = Math.Floor(this.MinValue);
            var maxY = Math.Max(Resource.Capacity, Resource.MaxHeight);
            // An inverted pair collapses the domain to zero width at the floored minimum, e.g.
            // MinValue 10.5 and MaxValue 4 give x from 10 to 10.
            if (this.MaxValue < this.MinValue)
            {
                Plotter.Viewport.Domain = new Microsoft.Research.DynamicDataDisplay.DataRect(new Point(xMin, 0), new Point(xMin, maxY));
            }
            else
            {
                double xMax = Math.Ceiling(this.MaxValue);

                Plotter.Viewport.Domain = new Microsoft.Research.DynamicDataDisplay.DataRect(new Point(xMin, 0), new Point(xMax, maxY));
            }

            // The visible window is reapplied after every domain change, so it reflects the
            // current selection.
            this.UpdateRange();
        }
    }
}
