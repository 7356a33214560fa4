// Stand-in for DynamicDataDisplay (Microsoft.Research.DynamicDataDisplay): the plotter's viewport.
namespace Microsoft.Research.DynamicDataDisplay.Common
{
    /// <summary>
    /// The data domain of a plotter and the part of it that is shown.
    /// </summary>
    public class Viewport2D
    {
        public DataRect Domain { get; set; }

        public DataRect Visible { get; set; }
    }
}
