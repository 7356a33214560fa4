/*
 * Three display modes for helper lines: off, always, or on modifier key.
 */
namespace Synoro.Products.TourPlanner.MapVisualization.Helpers
{
  public enum HelperLineOptions
  {
    DontShow,
    ShowAlways,
    ShowOnModifierKey
  }
}
