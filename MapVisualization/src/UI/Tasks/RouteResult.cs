/*
 * Holds a two-string key together with the GIS route result computed for it.
 */
using System;

using Synoro.Products.TourPlanner.MapVisualization.GIS;

namespace Synoro.Products.TourPlanner.MapVisualization.UI.Tasks
{
    public class RouteResult
    {
        public Tuple<string, string> Pair { get; set; }
        public GISResult<GISRoute> Result { get; set; }
    }
}
