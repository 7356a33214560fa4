using Synoro.Products.TourPlanner.MapVisualization.GIS;
using Synoro.Products.Common;
using System;

namespace Synoro.Products.TourPlanner.MapVisualization.Data
{
    /// <summary>
    /// Represents a specific pickup or delivery task in a <see cref="Tour"/>
    /// </summary>
    public class Shipment
    {
        /// <summary>
        /// Which type of shipment is this?
        /// </summary>
        public ShipmentType Type { get; set; }
        /// <summary>
        /// Start time in seconds
        /// </summary>
        public double RelativeStartingDate { get; set; }
        /// <summary>
        /// Arrival time at shipment location in seconds
        /// </summary>
        public double RelativeArrivalDate { get; set; }
        /// <summary>
        /// Completion time in seconds
        /// </summary>
        public double RelativeCompletionDate { get; set; }
        /// <summary>
        /// The Id of the location for performing the loading/unloading task
        /// </summary>
        public int LocationId { get; set; }
        /// <summary>
        /// The name of the location for performing the loading/unloading task
        /// </summary>
        public string LocationName { get; set; }
        /// <summary>
        /// The location (lat-long) for performing the loading/unloading task
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// Positive values denote a delivery shipment while negative values are associated with a pickup task
        /// </summary>
        public int Amount { get; set; }
        /// <summary>
        /// The distance in km from the start of tour to this shipment location
        /// </summary>
        public decimal DistanceKM { get; set; }

        public string Id { get; set; }

    }


    /// <summary>
    /// Represents a specific pickup or delivery task in a <see cref="Tour"/>
    /// </summary>
    public class ShipmentDetails
    {
        /// <summary>
        /// Only the arrival time is used, not the start or completion time. DeliveryAmount and
        /// PickupAmount stay 0 until they are set.
        /// </summary>
        public ShipmentDetails(DateTime refDate, Tour t, Shipment s)
        {
            Tour = t;
            RelativeDate = s.RelativeArrivalDate;
            // The absolute time is the reference date plus the relative seconds. For example, a
            // reference of 08:00 and an arrival of 5400 seconds give 09:30.
            Date = refDate.AddSeconds(RelativeDate);
            ReferenceDate = refDate;
        }

        public double RelativeDate { get; private set; }
        public DateTime Date { get; private set; }
        /// <summary>
        /// Read on every access, and this throws when Tour or its Transporter is null.
        /// </summary>
        public string Transporter => Tour.Transporter.Id;
        public Tour Tour { get; private set; }
        /// <summary>
        /// Amount of goods that need to be delivered
        /// </summary>
        public int DeliveryAmount { get; set; }
        /// <summary>
        /// Amount of goods to pick-up
        /// </summary>
        public int PickupAmount { get; set; }

        public DateTime ReferenceDate { get; private set; }
    }
}
