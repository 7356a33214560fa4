/*
 * Represents one leg of a tour ending at a single stop. Its times, destination and distance come
 * from its first shipment, while From and FromId are set by the builder in Tour.Segments. Delivery
 * and pickup totals are summed on first read and cached.
 */
using System;
using System.Collections.Generic;

namespace Synoro.Products.TourPlanner.MapVisualization.Data
{
  public class TourSegment
  {
    private int mDeliveryAmount;

    private int mPickupAmount;

    public List<Shipment> Shipments { get; set; }

    /// <summary>
    /// With no shipments, reading the times, ToId or DistanceKM throws ArgumentOutOfRangeException
    /// from the list indexer; only To tolerates an empty list.
    /// </summary>
    public double RelativeStartingDate { get { return Shipments[0].RelativeStartingDate; } }
    public double RelativeArrivalDate { get { return Shipments[0].RelativeArrivalDate; } }
    public double RelativeCompletionDate { get { return Shipments[0].RelativeCompletionDate; } }

    public DateTime StartingDate
    {
      get { return ReferenceDate.AddSeconds(RelativeStartingDate); }
    }
    public DateTime ArrivalDate
    {
      get { return ReferenceDate.AddSeconds(RelativeArrivalDate); }
    }
    public DateTime CompletionDate
    {
      get { return ReferenceDate.AddSeconds(RelativeCompletionDate); }
    }

    public int FromId
    {
      get; set;
    }
    public string From
    {
      get; set;
    }

    public int ToId
    {
      get { return Shipments[0].LocationId; }
    }
    public string To
    {
      // The empty string returned for an empty leg is what Tour.Segments checks to spot the first
      // leg.
      get { return Shipments.Count > 0 ? Shipments[0].LocationName : ""; }
    }

    public decimal DistanceKM
    {
      get { return Shipments[0].DistanceKM; }
    }

    public DateTime ReferenceDate { get; private set; }

    public TourSegment(DateTime referenceDate)
    {
      Shipments = new List<Shipment>();
      // int.MinValue marks "not summed yet", because zero is a valid total; for example, two
      // pickups of 0 give 0, and that 0 stays cached.
      this.mPickupAmount = int.MinValue;
      this.mDeliveryAmount = int.MinValue;
      ReferenceDate = referenceDate;
    }

    public int DeliveryAmount
    {
      get
      {
        if (mDeliveryAmount == int.MinValue)
        {
          mDeliveryAmount = 0;
          foreach (var shipment in Shipments)
            if (shipment.Type == ShipmentType.Delivery)
              mDeliveryAmount += shipment.Amount;
        }

        return mDeliveryAmount;
      }
    }

    public int PickupAmount
    {
      get
      {
        if (mPickupAmount == int.MinValue)
        {
          mPickupAmount = 0;
          foreach (var shipment in Shipments)
            if (shipment.Type == ShipmentType.Pickup)
              mPickupAmount += shipment.Amount;
        }

        return mPickupAmount;
      }
    }
  }
}
