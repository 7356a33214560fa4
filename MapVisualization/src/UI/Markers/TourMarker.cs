/*
 * Draws one geocoded route as a GMap polyline and ties it to one or more tour collections, so a
 * route shared by several tours appears only once. The first attached collection decides the
 * default colour, the tour highlighted on hover and the tour opened on click, while the tooltip
 * lists the Id of every attached tour. Initialize must run first: it fills the points, adds the
 * route to the map and only then casts the generated shape to a Path, which the colour and tooltip
 * methods rely on.
 */
using GMap.NET.WindowsPresentation;
using Synoro.Products.TourPlanner.MapVisualization.GIS;
using Synoro.Products.TourPlanner.MapVisualization.UI.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Synoro.Products.TourPlanner.MapVisualization.UI.Markers
{
    public class TourMarker : GMapRoute
    {

        // Members:
        private static ResourceDictionary sResourceDict;
        private MapCtrl mCtrl;

        public GISRoute Route { get; private set; }
        public List<TourElementCollection> TourCollections { get; private set; }
        /// <summary>
        /// The effect the generated shape had before any highlight; RemoveHighlight puts it back.
        /// </summary>
        private Effect mDefaultEffect;
        private Path mPath;

        static TourMarker()
        {
            sResourceDict = new ResourceDictionary();
            sResourceDict.Source = new Uri("/MapVisualization;component/Resources/MapCtrlResources.xaml", UriKind.RelativeOrAbsolute);
        }

        public TourMarker()
            : base(new List<GMap.NET.PointLatLng>())
        {
            TourCollections = new List<TourElementCollection>();
        }

        public void Initialize(MapCtrl mapCtrl, GISRoute route, TourElementCollection tourColl)
        {
            // Route points to polyline
            Points.AddRange(route.GetPoints());

            mCtrl = mapCtrl;
            Route = route;

            // Member for later
            AddTourCollection(tourColl);

            // Add to map
            mCtrl.MainMap.Markers.Add(this);

            // Update
            RegenerateShape(mCtrl.MainMap);

            // Properties for rendering new shape
            mPath = Shape as Path;
            // The shape exists only after RegenerateShape. AddTourCollection above skipped the
            // tooltip because mPath was still null, so ComputeTooltip runs at the end.
            mPath.Stroke = tourColl.Tour.Color;
            mPath.Fill = tourColl.Tour.Color;
            // Z order used across markers: 100 for background, 200 for normal, 250 for
            // highlighted, with location markers at 300.
            ZIndex = 200; // Let path stand out slightly
            Shape.IsHitTestVisible = true;

            // Handle new shape
            Shape.MouseDown += OnMouseDown;
            Shape.MouseEnter += OnMouseEnter;
            Shape.MouseLeave += OnMouseLeave;

            // Save default effect
            mDefaultEffect = Shape.Effect;

            ComputeTooltip();
        }

        private void ComputeTooltip()
        {
            int numTours = 0;
            string details = "";
            foreach(var col in TourCollections)
            {
                // An empty tour Id raises an exception, so every attached tour needs an Id.
                if (col.Tour.Id == "")
                    throw new Exception("errrrrorrrrr");
                // Appends each Id on its own line: tours "A" then "B" give "A", a newline, then
                // "B".
                details = string.Format("{2}{0}{1}",numTours>0? "\n": "", col.Tour.Id,details); 
                numTours++;
            }

            mPath.ToolTip = details;
        }

        public void AddTourCollection(TourElementCollection coll)
        {
            // Store tour collection for mouse event handling
            TourCollections.Add(coll);

            // Add to tour tuple
            coll.AddElement(this);

            // Before Initialize has created the path, there is no tooltip to update.
            if(mPath != null)
            {
                ComputeTooltip();
            }
        }

        public void Reset()
        {
            // Clears the state and unhooks the mouse handlers; the colour methods use mPath, so
            // they need a new Initialize after this.
            TourCollections.Clear();
            mCtrl = null;
            Route = null;
            Points.Clear();
            mPath = null;

            Shape.MouseDown -= OnMouseDown;
            Shape.MouseEnter -= OnMouseEnter;
            Shape.MouseLeave -= OnMouseLeave;
        }

        public void ShowHighlighted(Brush color)
        {
            // Show highlighted
            Shape.Effect = new DropShadowEffect() { BlurRadius = 5.0, ShadowDepth=2.0 };
            // Uses the colour passed in, which TourElementCollection takes from its own tour, so a
            // shared route shows the colour of the tour being highlighted.
            mPath.Stroke = color;
            mPath.Fill = color;
            ZIndex = 250; // Highlighted tours shall stand out
        }

        internal void ShowInBackground()
        {
            mPath.Stroke = Brushes.LightGray;
            mPath.Fill = Brushes.LightGray;
            ZIndex = 100; // Background tours shall not stand out
        }

        public void RemoveHighlight()
        {
            Shape.Effect = mDefaultEffect;
            // Restores the colour of the first attached tour, not of the tour that was
            // highlighted.
            mPath.Stroke = TourCollections[0].Tour.Color;
            mPath.Fill = TourCollections[0].Tour.Color;
            ZIndex = 200; // Set back to default
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Return original cursor
            mCtrl.ChangeCursor(true);

            mCtrl.RemoveTourHighlights();
        }

        /// <summary>
        /// Hovering always highlights the first attached tour through the map control.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Show different cursor
            Mouse.OverrideCursor = Cursors.Hand;

            // Show highlighted
            mCtrl.HighlightTour(TourCollections[0]);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var detailsDlg = new TourDetailsDlg() { Tour = TourCollections[0].Tour };
            // ShowDialog returns a nullable bool; only a true result narrows the map down to this
            // tour.
            if (detailsDlg.ShowDialog().Value)
            {
                mCtrl.ShowSingleTour(TourCollections[0].Tour);
            }

            // Keeps the click from also reaching the map.
            e.Handled = true;
        }
    }
}
