using Synoro.OptimizationSuite.Visualization.Util;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Synoro.OptimizationSuite.Visualization.Util
{
    /// <summary>
    /// An overview time bar that supports both double and datetime mode axis
    /// </summary>
    public partial class TimeBar : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        bool mRangeInitialized = false;// first time range is initiated?

        #region Dependency Properties

        /// <summary>
        /// Minimum value
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue",
                typeof(double), typeof(TimeBar), new UIPropertyMetadata((double)0, DomainChangedProperty));

        /// <summary>Minimum value</summary>
        public double MinValue
        {
            get
            {
                return (double)GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
                // SetValue calls DomainChangedProperty only when the value differs.
                // OnPropertyChanged then calls UpdateDomain again, so an assignment here can run
                // UpdateDomain twice. Bindings and styles call SetValue directly, so they only go
                // through the callback.
                OnPropertyChanged("MinValue");
            }
        }

        /// <summary>
        /// Maximum value
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(TimeBar),
            new UIPropertyMetadata((double)0, DomainChangedProperty));

        /// <summary>Maximum value</summary>
        public double MaxValue
        {
            get
            {
                return (double)GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
                // Same double UpdateDomain path as MinValue.
                OnPropertyChanged("MaxValue");
            }
        }

        /// <summary>Cur min value</summary>
        internal static readonly DependencyProperty CurMinValueProperty =
            DependencyProperty.Register("CurMinValue", typeof(double), typeof(TimeBar),
            new UIPropertyMetadata());

        /// <summary>Cur min value</summary>
        internal double CurMinValue
        {
            get
            {
                return (double)GetValue(CurMinValueProperty);
            }
            set
            {
                SetValue(CurMinValueProperty, value);
                OnPropertyChanged("CurMinValue");
            }
        }

        /// <summary>Cur max value</summary>
        internal static readonly DependencyProperty CurMaxValueProperty =
            DependencyProperty.Register("CurMaxValue", typeof(double), typeof(TimeBar),
            new UIPropertyMetadata());

        /// <summary>Cur max value</summary>
        internal double CurMaxValue
        {
            get
            {
                return (double)GetValue(CurMaxValueProperty);
            }
            set
            {
                SetValue(CurMaxValueProperty, value);
                OnPropertyChanged("CurMaxValue");
            }
        }

        #endregion

        #region Constructor

        public TimeBar()
        {
            InitializeComponent();

            // SelectedRangeChangedEvent bubbles up from the chart's own ExtAxisNavigation.
            Chart.AddHandler(ExtAxisNavigation.SelectedRangeChangedEvent, new RoutedEventHandler(OnChartRangeChanged));

            // lettm att inte visa meny - detta kan göra att chart-grafiken hamnar under slidern!
            if (Chart.IsInDateTimeMode)
                (Chart.MainHorizontalAxis as DateTimeAxis).AxisControl.ContextMenu = null;
            else
                (Chart.MainHorizontalAxis as NumericAxis).AxisControl.ContextMenu = null;

            // initialized after first time
            mRangeInitialized = false;

            // Bindings inside the chart resolve against this TimeBar's properties.
            Chart.DataContext = this;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Use Dependency Property event for update domain
        /// </summary>
        private static void DomainChangedProperty(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            (dp as TimeBar).UpdateDomain();
        }

        /// <summary>
        /// Update Slider Range and track
        /// </summary>
        private void UpdateDomain()
        {
            // In date mode MinValue and MaxValue are seconds after Globals.Instance.ReferenceDate,
            // otherwise they are plain axis values. The slider always works in those units and the
            // chart in axis coordinates.
            if (Chart.IsInDateTimeMode)
            {
                // calc time diff, use ref date time
                DateTime refDate = Globals.Instance.ReferenceDate;
                DateTimeAxis da = Chart.MainHorizontalAxis as DateTimeAxis;

                // Example: MinValue 0 and MaxValue 3600 give a domain from the reference date to
                // one hour after it.
                double min = da.ConvertToDouble(refDate.AddSeconds(MinValue));
                double max = da.ConvertToDouble(refDate.AddSeconds(MaxValue));
                Chart.Viewport.Domain = new DataRect(new System.Windows.Point(min, 0), new System.Windows.Point(max, 1));

                Range.Minimum = MinValue;

                // store current lower and upper values 
                double lv = Range.LowerValue;
                double uv = Range.UpperValue;

                // An inverted range collapses the domain to zero width at min. It also gives the
                // slider a span of one, so Min 100 and Max 50 give 100..101. mRangeInitialized
                // stays false, so the first valid domain still resets the slider.
                if (MaxValue < MinValue)
                {
                    Chart.Viewport.Domain = new DataRect(new System.Windows.Point(min, 0), new System.Windows.Point(min, 1));
                    Range.Maximum = MinValue + 1;
                }
                else
                {
                    Chart.Viewport.Domain = new DataRect(new System.Windows.Point(min, 0), new System.Windows.Point(max, 1));
                    Range.Maximum = MaxValue;

                    // The first valid domain shows the whole span on both the slider and the
                    // chart. MaxValue equal to MinValue lands here with a zero-width domain.
                    if (!mRangeInitialized)
                    {
                        /// If it is first time (domain changed), set LowerValue = min & UpperValue = max & Chart.Visible
                        mRangeInitialized = true;
                        Range.LowerValue = MinValue;
                        Range.UpperValue = MaxValue;

                        Chart.Visible = new DataRect(new System.Windows.Point(min, 0), new System.Windows.Point(max, 1));
                    }
                    else
                    {
                        /// Domain changed event is due to from Dataset->ViewerTabClosed then Domain changed
                        /// Please keep the range slider visible.
                        if (MinValue > lv)
                            lv = MinValue;
                        if (lv > MaxValue)
                            lv = MinValue;

                        // Max time is supposed to be fit the domain
                        uv = MaxValue;

                        // The lower end is kept but pulled up to MinValue, and the upper end
                        // always snaps to MaxValue. Example: slider 200..500 and a new domain
                        // 100..800 give 200..800.
                        Chart.Visible = new DataRect(
                            new System.Windows.Point(da.ConvertToDouble(refDate.AddSeconds(lv)), 0),
                            new System.Windows.Point(da.ConvertToDouble(refDate.AddSeconds(uv)), 1));

                        // Math.Round rounds midpoints to even, so 2.5 becomes 2. The clamp then
                        // keeps both ends inside the domain.
                        Range.LowerValue = Math.Max(MinValue, Math.Round(lv, 0));
                        Range.UpperValue = Math.Min(MaxValue, Math.Round(uv, 0));
                    }
                }
            }
            else
            {
                // Same rules as the date branch, with MinValue and MaxValue used directly as axis
                // coordinates.
                NumericAxis da = Chart.MainHorizontalAxis as NumericAxis;

                Chart.Viewport.Domain = new DataRect(
                    new System.Windows.Point(MinValue, 0),
                    new System.Windows.Point(MaxValue, 1));

                double min = MinValue;

                Range.Minimum = min;

                // store current lower and upper values 
                double lv = Range.LowerValue;
                double uv = Range.UpperValue;

                if (MaxValue < MinValue)
                {
                    Chart.Viewport.Domain = new DataRect(
                        new System.Windows.Point(min, 0),
                        new System.Windows.Point(min, 1));

                    Range.Maximum = min + 1;
                }
                else
                {
                    double max = MaxValue;

                    Chart.Viewport.Domain = new DataRect(
                        new System.Windows.Point(min, 0),
                        new System.Windows.Point(max, 1));

                    Range.Maximum = max;

                    if (!mRangeInitialized)
                    {
                        /// If it is first time (domain changed), set LowerValue = min & UpperValue = max & Chart.Visible
                        mRangeInitialized = true;
                        Range.LowerValue = min;
                        Range.UpperValue = max;

                        Chart.Visible = new DataRect(
                            new System.Windows.Point(min, 0),
                            new System.Windows.Point(max, 1));
                    }
                    else
                    {
                        /// Domain changed event is due to from Dataset->ViewerTabClosed then Domain changed
                        /// Please keep the range slider visible.
                        if (min > lv)
                            lv = min;
                        if (lv > max)
                            lv = min;

                        // Max time is supposed to be fit the domain
                        uv = MaxValue;
                        Chart.Visible = new DataRect(
                            new System.Windows.Point(lv, 0),
                            new System.Windows.Point(uv, 1));

                        Range.LowerValue = Math.Max(MinValue, Math.Round(lv, 0));
                        Range.UpperValue = Math.Min(MaxValue, Math.Round(uv, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Handler for main chart navigation AxisRangeChanged. Synchronize Range slider.
        /// </summary>
        private void OnChartRangeChanged(object sender, RoutedEventArgs e)
        {
            // Maps the chart's visible area back to slider units and clamps it to
            // MinValue..MaxValue. Panning or zooming past the data therefore never moves the
            // slider outside the domain.
            DataRect dr = Chart.Visible;
            if (Chart.IsInDateTimeMode)
            {
                // calc time diff, use ref date time
                DateTime refDate = Globals.Instance.ReferenceDate;

                double min = GetDoubleRelativeValue(dr.XMin);
                double max = GetDoubleRelativeValue(dr.XMax);

                Range.LowerValue = Math.Max(MinValue, min);
                Range.UpperValue = Math.Min(MaxValue, max);
            }
            else
            {
                // Numeric mode also rounds to whole units.
                Range.LowerValue = Math.Max(MinValue, Math.Round(dr.XMin, 0));
                Range.UpperValue = Math.Min(MaxValue, Math.Round(dr.XMax, 0));
            }
        }

        /// <summary>
        /// Calc relative to reference date and round. Called from event
        /// </summary>
        private double GetDoubleRelativeValue(double absValue)
        {
            DateTime refDate = Globals.Instance.ReferenceDate;
            DateTime dt = (Chart.MainHorizontalAxis as DateTimeAxis).ConvertFromDouble(absValue);
            TimeSpan ts = dt - refDate;
            // This inverts the refDate.AddSeconds plus ConvertToDouble step in UpdateDomain.
            // Example: a point 90.6 s after the reference date gives 91.
            return Math.Round(ts.TotalSeconds, 0);
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Raises PropertyChanged event
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // This runs on every Min or Max setter call, even when the value is unchanged, on top
            // of the property-changed callback. PropertyChanged is raised either way.
            if (propertyName == "MinValue" || propertyName == "MaxValue")
                UpdateDomain();

            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Used to signal that Max or Min changed and needs updating
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private methods

        private void OnRangeChanged(object sender, RoutedEventArgs e)
        {
            // Slider values are rounded to whole units and clamped into the domain before the
            // chart follows.
            UpdateRangeFromRangeControl(Math.Max(MinValue, Math.Round(Range.LowerValue, 0)), Math.Min(MaxValue, Math.Round(Range.UpperValue, 0)));
        }

        private void UpdateRangeFromRangeControl(double min, double max)
        {
            // set the current values
            CurMinValue = min;
            CurMaxValue = max;

            // min and max are overwritten below with axis coordinates, so CurMinValue and
            // CurMaxValue must be set first. They keep slider units, which are seconds in date
            // mode.
            if (Chart.IsInDateTimeMode)
            {
                // calc time diff, use ref date time
                DateTime refDate = Globals.Instance.ReferenceDate;
                DateTimeAxis da = Chart.MainHorizontalAxis as DateTimeAxis;

                min = da.ConvertToDouble(refDate.AddSeconds(min));
                max = da.ConvertToDouble(refDate.AddSeconds(max));
            }

            // Chart.Visible takes axis coordinates in both modes.
            Chart.Visible = new DataRect(new System.Windows.Point(min, 0), new System.Windows.Point(max, 1));
        }
        
        #endregion
    }
}
