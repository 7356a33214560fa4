/*
 * Two route display modes; Multi is the default value, zero.
 */
using System;

namespace Synoro.Products.TourPlanner.MapVisualization.UI.Data
{
  public enum RouteMode { Multi, Single }
}
