/*
 * Stores one intermediate point of a GISRoute with its position in the route, using the same
 * fixed-point latitude and longitude scheme as GISLocation and rebuilding the GMap point lazily.
 */
using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using GMap.NET;

namespace Synoro.Products.TourPlanner.MapVisualization.GIS
{
    [Table("WayPoints")]
    public class GISWayPoint
	{
		[NotMapped]
		private PointLatLng mPoint;
		
		private int mRoutePos;
		private long mLatitude;
		private long mLongitude;
		private GISRoute mRoute;

        [Key]
        public int Id { get; set; }
		
		public int RoutePos {
			get { return mRoutePos; }
			set { mRoutePos = value; }
		}
		
		public long Latitude {
			get { return mLatitude; }
			set { mLatitude = value; }
		}
		
		public long Longitude {
			get { return mLongitude; }
			set { mLongitude = value; }
		}

        public int RouteId { get; set; }

		[ForeignKey("RouteId")]
		public GISRoute Route { 
			get { return mRoute; }
			set { mRoute = value; }
		}
		
		public GISWayPoint() {}
		
		/// <summary>
		/// Sets the Route navigation but not RouteId; coordinates are rounded to 1e-7 degree, so
		/// 13.4049540 becomes 134049540.
		/// </summary>
		public GISWayPoint(GISRoute route, int pos, PointLatLng point) : this() {
			Route = route;
			RoutePos = pos;
			
			Latitude = (long)Math.Round(point.Lat*10000000);
			Longitude = (long)Math.Round(point.Lng*10000000);
			
			mPoint = point;
		}
		
		public PointLatLng GetPoint() {
			PointLatLng qPoint = mPoint;
			
			// Recomputes from the integers when the cached point is empty, e.g. after loading from
			// the database.
			if(qPoint.IsEmpty) {
				qPoint = new PointLatLng((Latitude / 10000000.0), (Longitude / 10000000.0));
				
				mPoint = qPoint;
			}
			
			return qPoint;
		}
    }
}
