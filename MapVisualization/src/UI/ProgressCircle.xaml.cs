/*
 * A busy indicator: when it loads, nine ellipses are placed on a circle, and while it is visible a
 * timer turns them 36 degrees every 150 ms. While it runs, the wait cursor shows across the whole
 * application. Becoming visible calls Start. Becoming hidden or being unloaded calls Stop.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Windows.Threading;

namespace Synoro.Products.TourPlanner.MapVisualization.UI
{
    public partial class ProgressCircle 
    {
        public static readonly DependencyProperty FillColorProperty = DependencyProperty.Register("FillColor", typeof(SolidColorBrush), typeof(ProgressCircle), new PropertyMetadata(Brushes.Black));
        public SolidColorBrush FillColor { get { return (SolidColorBrush)GetValue(FillColorProperty); } set { SetValue(FillColorProperty, value); } }

        private readonly DispatcherTimer animationTimer;

        public ProgressCircle()
        {
            InitializeComponent();

            // ContextIdle priority lets ticks run after input and rendering work, so the spinner
            // does not hold up the UI it waits on.
            animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher)
            {
                Interval = new TimeSpan(0,0,0,0, 150)
            };

           this.DataContext = this;
        }

        private void Start()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The handler is added here and removed in Stop. Start and Stop must alternate,
            // because two Starts in a row would add the handler twice.
            animationTimer.Tick += HandleAnimationTick;
            animationTimer.Start();
        }

        private void Stop()
        {
            animationTimer.Stop();
            // Setting OverrideCursor to null gives the application back its normal cursors.
            Mouse.OverrideCursor = null;
            animationTimer.Tick -= HandleAnimationTick;
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // Ten steps make one full turn, which takes 1.5 s. The modulo keeps the angle below
            // 360. For example, 324 + 36 gives 360, which wraps to 0.
            this.RotateTransformer.Angle = (this.RotateTransformer.Angle + 36) % 360;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Slots are 0.2π (36 degrees) apart, matching the rotation step. Nine of the ten slots
            // are filled, which leaves a gap. C0 sits at angle π, which is top centre (50, 0).
            SetPosition(C0, Math.PI, 0, 0.2*Math.PI);
            SetPosition(C1, Math.PI, 1, 0.2*Math.PI);
            SetPosition(C2, Math.PI, 2, 0.2*Math.PI);
            SetPosition(C3, Math.PI, 3, 0.2*Math.PI);
            SetPosition(C4, Math.PI, 4, 0.2*Math.PI);
            SetPosition(C5, Math.PI, 5, 0.2*Math.PI);
            SetPosition(C6, Math.PI, 6, 0.2*Math.PI);
            SetPosition(C7, Math.PI, 7, 0.2*Math.PI);
            SetPosition(C8, Math.PI, 8, 0.2*Math.PI);
        }

        private void SetPosition(System.Windows.Shapes.Ellipse ellipse, double offset, double posOffSet, double step)
        {
            // Places the ellipse's top-left corner on a circle of radius 50 around (50, 50). Left
            // uses sin and Top uses cos. For example, angle 1.2π gives Left ≈ 20.6 and Top ≈ 9.5.
            ellipse.SetValue(Canvas.LeftProperty, 50 + Math.Sin(offset + (posOffSet * step)) * 50);
            ellipse.SetValue(Canvas.TopProperty, 50 + Math.Cos(offset + (posOffSet * step)) * 50);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the new IsVisible value.
            if ((bool)e.NewValue)
                Start();
            else
                Stop();
        }
    }
}
