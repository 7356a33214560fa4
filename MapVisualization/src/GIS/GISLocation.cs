/*
 * Stores a geographic point as database-mapped fixed-point integers (degrees times ten million)
 * plus an address, and lazily rebuilds the double-precision GMap point from them; GISResult pairs
 * a success flag with an error message or a result.
 */
using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using GMap.NET;

namespace Synoro.Products.TourPlanner.MapVisualization.GIS
{
    [Table("Locations")]
    public class GISLocation
	{
		[NotMapped]
		private PointLatLng mPoint;
		
		private long mLatitude;
		private long mLongitude;
		private String mAddress;

        [Key]
        public int Id { get; set; }

		public long Latitude {
			get { return mLatitude; }
			set { mLatitude = value; }
		}
		
		public long Longitude {
			get { return mLongitude; }
			set { mLongitude = value; }
		}

        [StringLength(500)]
		public String Address {
			get { return mAddress; }
			set { mAddress = value; }
		}
		
        [NotMapped]
		public double DLatitude {
			get { return GetPoint().Lat; }
		}
		
        [NotMapped]
		public double DLongitude {
			get { return GetPoint().Lng; }
		}
		
		/// <summary>
		/// Rounds to the nearest 1e-7 degree, e.g. latitude 52.52000655 becomes 525200066, and
		/// keeps the exact point so GetPoint need not convert back.
		/// </summary>
		public GISLocation(PointLatLng dblPoint) : this() {
			Latitude = (long)Math.Round(dblPoint.Lat*10000000);
			Longitude = (long)Math.Round(dblPoint.Lng*10000000);
			
			mPoint = dblPoint;
		}
		
		public GISLocation() {}
		
		public PointLatLng GetPoint() {
			PointLatLng qPoint = mPoint;
			
			// An empty point, as after loading from the database, is rebuilt from the integers and
			// cached; 525200066 gives 52.5200066.
			if(qPoint.IsEmpty) {
				qPoint = new PointLatLng((Latitude / 10000000.0), (Longitude / 10000000.0));
				
				mPoint = qPoint;
			}
			
			return qPoint;
		}
    }
	
    public class GISResult<T> 
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public T Result { get; set; }
    }
}
