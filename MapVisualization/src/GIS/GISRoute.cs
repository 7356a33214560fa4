/*
 * Persists a route as start and end locations, a distance and an ordered list of way points, and
 * rebuilds the full point sequence on demand. The constructor that takes a GMap route turns its
 * points into GISWayPoint rows numbered from zero. GetPoints joins start, way points and end into
 * one cached list, which SetPoints can replace.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

using EntityFramework.Triggers;

using GMap.NET;

namespace Synoro.Products.TourPlanner.MapVisualization.GIS
{
    [Table("Routes")]
    public class GISRoute
	{
		[NotMapped]
		private List<PointLatLng> mPoints;
		
		private GISLocation mStart;
		private GISLocation mEnd;
		private int mDistance;

        [Key]
        public int Id { get; set; }
        
		public int StartId { get; set; }

		[ForeignKey("StartId")]
		public GISLocation Start { 
			get { return mStart; }
			set { mStart = value; }
		}

		public int EndId { get; set; }

		[ForeignKey("EndId")]
		public GISLocation End { 
			get { return mEnd; }
			set { mEnd = value; }
		}

		public int Distance { 
			get { return mDistance; }
			set { mDistance = value; }
		}

        public DateTime? InsertionDate { get; private set; }
		
		/// <summary>
		/// Chains to the parameterless constructor so WayPoints exists before the loop fills it;
		/// the ids copy whatever ids the passed locations hold at this moment.
		/// </summary>
		public GISRoute(GISLocation start, GISLocation end, MapRoute route) : this() {			
			Start = start;
			End = end;
			
            StartId = Start.Id;
            EndId = End.Id;
			
			// Multiplied by 1000 and rounded, so a route distance of 12.3456 is stored as 12346.
			Distance = (int)Math.Round(route.Distance * 1000);
			
            int nWayPointOrder = 0;
            foreach (PointLatLng qPoint in route.Points)
            {
                WayPoints.Add(new GISWayPoint(this, nWayPointOrder, qPoint));
                nWayPointOrder++;
            }
		}

        static GISRoute()
        {
            // This handler stamps InsertionDate when a GISRoute is inserted; the private setter
            // leaves it the only writer here. The static constructor adds it once.
            Triggers<GISRoute>.Inserting 
                += entry => entry.Entity.InsertionDate = DateTime.Now;
        }

        public GISRoute()
        {
            WayPoints = new List<GISWayPoint>();
        }
		
		public List<PointLatLng> GetPoints() {
			// Built only on the first call; later changes to WayPoints are not picked up unless
			// SetPoints replaces the cached list. Start and End must be set, as their points are
			// read here.
			if(mPoints == null) {
				List<PointLatLng> qPointList = new List<PointLatLng>();
				
				qPointList.Add(mStart.GetPoint());
                foreach (GISWayPoint qPointDetail in WayPoints)
				        qPointList.Add(qPointDetail.GetPoint());
				qPointList.Add(mEnd.GetPoint());
				
				mPoints = qPointList;
			}
			
			return mPoints;
		}

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Needed for EF")]
        public virtual IList<GISWayPoint> WayPoints { get; set; }
		
		public void SetPoints(List<PointLatLng> points) {
			mPoints = points;
		}
    }
}
