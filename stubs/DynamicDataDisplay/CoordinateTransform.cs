// Stand-in for DynamicDataDisplay (Microsoft.Research.DynamicDataDisplay): mapping from screen to data coordinates.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// Maps the visible data rectangle onto a screen rectangle; screen y grows downwards, data y upwards.
    /// </summary>
    public class CoordinateTransform
    {
        internal CoordinateTransform(DataRect visible, Size screen)
        {
            Visible = visible;
            Screen = screen;
        }

        internal DataRect Visible { get; private set; }

        internal Size Screen { get; private set; }
    }

    public static class CoordinateTransformExtensions
    {
        public static Point ScreenToViewport(this Point p, CoordinateTransform t)
        {
            return new Point(t.Visible.XMin + p.X / t.Screen.Width * t.Visible.Width,
                             t.Visible.YMin + (t.Screen.Height - p.Y) / t.Screen.Height * t.Visible.Height);
        }
    }
}
