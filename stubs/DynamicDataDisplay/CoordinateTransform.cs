// Stand-in for DynamicDataDisplay (Microsoft.Research.DynamicDataDisplay): mapping between screen and data coordinates.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// Maps the visible data rectangle onto a screen rectangle; screen y grows downwards, data y upwards.
    /// </summary>
    public class CoordinateTransform
    {
        public CoordinateTransform(DataRect visible, Size screen)
        {
            Visible = visible;
            Screen = screen;
        }

        public DataRect Visible { get; private set; }

        public Size Screen { get; private set; }
    }

    public static class CoordinateTransformExtensions
    {
        public static Point ScreenToViewport(this Point p, CoordinateTransform t)
        {
            return new Point(t.Visible.XMin + p.X / t.Screen.Width * t.Visible.Width,
                             t.Visible.YMin + (t.Screen.Height - p.Y) / t.Screen.Height * t.Visible.Height);
        }

        public static Point ViewportToScreen(this Point p, CoordinateTransform t)
        {
            return new Point((p.X - t.Visible.XMin) / t.Visible.Width * t.Screen.Width,
                             t.Screen.Height - (p.Y - t.Visible.YMin) / t.Visible.Height * t.Screen.Height);
        }
    }
}
