/*
 * Callback signature for a map selection change: a GMap.NET lat/long rectangle and a zoom-to-fit
 * flag.
 */
using GMap.NET;

namespace Synoro.Products.TourPlanner.MapVisualization.Helpers
{
  public delegate void SelectionChange(RectLatLng Selection, bool ZoomToFit);
}
