/*
 * A two-thumb range selector that keeps its lower and upper sliders in order, draws a draggable
 * overlay band between them and raises a bubbling RangeChanged event after each slider change. The
 * overlay is placed from LowerValue, UpperValue, Minimum and Maximum on resize and through the
 * property setters. The drag and double-click handlers write the two slider controls' values
 * directly. The tooltip shows each value as seconds after the shared reference date.
 */
using System;
using System.Linq;
using Synoro.OptimizationSuite.Visualization.Properties;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Synoro.OptimizationSuite.Visualization.Util
{
    /// <summary>
    /// Interaction logic for RangeSlider.xaml
    /// </summary>
    public partial class RangeSlider : UserControl
    {
        public static readonly RoutedEvent RangeChangedEvent = EventManager.RegisterRoutedEvent(
                                    "RangeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RangeSlider));

        public event RoutedEventHandler RangeChanged
        {
            add { this.AddHandler(RangeChangedEvent, value); }
            remove { this.RemoveHandler(RangeChangedEvent, value); }
        }

        /// <summary>
        /// None of the four properties has a change callback; only assignments through the CLR
        /// setters below refresh the overlay, while a binding or a direct SetValue writes to the
        /// property store without it.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
         "Minimum", typeof(double), typeof(RangeSlider), new UIPropertyMetadata((double)0));

        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register(
          "LowerValue", typeof(double), typeof(RangeSlider), new UIPropertyMetadata((double)0));

        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register(
          "UpperValue", typeof(double), typeof(RangeSlider), new UIPropertyMetadata((double)0));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
          "Maximum", typeof(double), typeof(RangeSlider), new UIPropertyMetadata((double)1));

        #region Public members
        public RangeSlider()
        {
            // This overlay update normally does nothing: ActualWidth is still 0, so with Minimum 0
            // and Maximum 1 the scale is -20 and the guard skips it.
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Slider_Loaded);
            UpdateOverlay();
            this.SizeChanged += RangeSlider_SizeChanged;
            mDragStarted = false;
        }

        void RangeSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateOverlay();
        }

        private void UpdateOverlay()
        {
            // The scale is pixels per value unit after holding back 20 pixels. A non-positive
            // scale, as when the control is at most 20 pixels wide or Maximum lies below Minimum,
            // leaves the overlay as it was.
            var scale = GetScale();

            if (scale > 0)
            {
                string templ = Properties.Resources.RangeSlider_Range_Template;
                string txtRange = "";
                var refVal = Globals.Instance.ReferenceDate;
                string refDateFmt = Globals.DateFormatString;
                
                txtRange = String.Format(Properties.Resources.RangeSlider_Domain_Text, refVal.AddSeconds(Minimum).ToString(refDateFmt), refVal.AddSeconds(Maximum).ToString(refDateFmt));
                txtRange += "\n";
                txtRange += String.Format(templ, refVal.AddSeconds(LowerValue).ToString(refDateFmt), refVal.AddSeconds(UpperValue).ToString(refDateFmt));

                // With width 220, Minimum 0 and Maximum 100 the scale is 2, so LowerValue 10 puts
                // the left edge at 25 and UpperValue 40 gives a width of 70, including the fixed 5
                // and 10 pixel margins.
                System.Windows.Controls.Canvas.SetLeft(this.Overlay, 5 + scale * (LowerValue - Minimum));
                var width = Math.Abs(UpperValue - LowerValue);
                this.Overlay.Width = width * scale + 10;
                this.Overlay.ToolTip = txtRange;
            }
        }

        private void RaiseRangeChangedEvent()
        {
            this.RaiseEvent(new RoutedEventArgs(RangeSlider.RangeChangedEvent));
        }

        private double GetScale()
        {
            return (this.ActualWidth - 20) / (Maximum - Minimum);
        }

        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            // Slider changes are only handled once the control has loaded, so value changes before
            // then raise no RangeChanged.
            this.LowerSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(LowerSlider_ValueChanged);
            this.UpperSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(UpperSlider_ValueChanged);
        }

        private void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Pushing the upper thumb up keeps lower at or below upper; if that changes
            // UpperSlider.Value, its own handler runs too, so one move can raise RangeChanged
            // twice.
            this.UpperSlider.Value = Math.Max(this.UpperSlider.Value, this.LowerSlider.Value);
            this.UpdateOverlay();
            RaiseRangeChangedEvent();
        }

        private void UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Mirrors the rule above from the upper side: moving upper below lower drags lower
            // down with it.
            this.LowerSlider.Value = Math.Min(this.UpperSlider.Value, this.LowerSlider.Value);
            this.UpdateOverlay();
            RaiseRangeChangedEvent();
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); UpdateOverlay(); }
        }

        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); UpdateOverlay(); }
        }

        public double UpperValue
        {
            get { return (double)GetValue(UpperValueProperty); }
            set { SetValue(UpperValueProperty, value); UpdateOverlay(); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); UpdateOverlay(); }
        }
        #endregion

        #region Private members
        /// <summary>
        /// True from a mouse-down on the overlay until the next mouse-up; mLastX holds the pointer
        /// X, relative to this control, at the last processed move.
        /// </summary>
        private Boolean mDragStarted;
        private double mLastX;
        #endregion

        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.SizeWE;
        }

        private void Thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        private void Overlay_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = Cursors.Hand;
            if (!mDragStarted)
            {
                // Capturing the mouse keeps move and up events coming to the overlay even when the
                // pointer leaves it.
                System.Windows.Input.Mouse.Capture(this.Overlay);
                mDragStarted = true;
                mLastX = System.Windows.Input.Mouse.GetPosition(this).X;
            }
        }

        private void Overlay_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            System.Windows.Input.Mouse.Capture(null);
            mDragStarted = false;
        }

        private void Overlay_MouseMove(object sender, MouseEventArgs e)
        {
            if (mDragStarted)
            {
                var curX = System.Windows.Input.Mouse.GetPosition(this).X;
                if (curX - mLastX != 0)
                {
                    // Move-by value
                    var delta = (curX - mLastX) / GetScale();

                    // A pixel offset becomes a value offset; at scale 2, a 6 pixel move shifts
                    // both thumbs by 3.
                    var newL = this.LowerSlider.Value + delta;
                    var newU = this.UpperSlider.Value + delta;

                    // The band moves only if both ends stay inside the domain; a rejected step is
                    // dropped, yet mLastX still advances, so movement past an edge is not stored
                    // up.
                    if (newL >= this.Minimum && newU <= this.Maximum)
                    {
                        this.LowerSlider.Value = newL;
                        this.UpperSlider.Value = newU;
                    }

                    mLastX = curX;
                }
            }
        }

        private void Overlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                this.LowerSlider.Value = this.Minimum;
                this.UpperSlider.Value = this.Maximum;
            }
        }
    }
}
