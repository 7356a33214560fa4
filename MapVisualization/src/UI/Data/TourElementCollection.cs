/*
 * Groups all route markers of one tour so that the map can hide, show, highlight or grey them out
 * together. Markers are registered through AddElement, which TourMarker calls whenever a tour
 * collection is attached to it.
 */
using Synoro.Products.TourPlanner.MapVisualization.Data;
using Synoro.Products.TourPlanner.MapVisualization.UI.Markers;
using System.Collections.Generic;
using System.Windows;

namespace Synoro.Products.TourPlanner.MapVisualization.UI.Data
{
    public class TourElementCollection
    {
        public Tour Tour { get; private set; }
        /// <summary>
        /// Filled only through AddElement; a marker for a route shared by several tours also sits
        /// in those other tours' collections.
        /// </summary>
        private List<TourMarker> mMarkers;
        public TourElementCollection(Tour t)
        {
            Tour = t;
            mMarkers = new List<TourMarker>();
        }

        internal void AddElement(TourMarker marker)
        {
            mMarkers.Add(marker);
        }

        internal void Hide()
        {
            foreach (var marker in mMarkers)
            {
                // Hidden rather than Collapsed keeps the shape's layout space while making it
                // invisible.
                marker.Shape.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        internal void Show()
        {
            foreach (var marker in mMarkers)
            {
                marker.Shape.Visibility = System.Windows.Visibility.Visible;
            }
        }

        internal void ShowHighlighted()
        {
            foreach (var marker in mMarkers)
            {
                // Every marker takes this tour's colour, including a route that is shared with
                // other tours.
                marker.ShowHighlighted(Tour.Color);
            }
        }

        internal void ShowInBackground()
        {
            foreach (var marker in mMarkers)
            {
                marker.ShowInBackground();
            }
        }

        internal void RemoveHighlights()
        {
            foreach (var marker in mMarkers)
            {
                marker.RemoveHighlight();
            }
        }
    }
}
