/*
 * Models a planned tour: its ordered shipments, a transporter, start and end locations, and times
 * stored as seconds after ReferenceDate, from which the date and duration properties are computed.
 * Segments turns the shipment list into consecutive legs, running from the start location through
 * each stop to a final return leg. That return leg carries synthetic shipments that bring
 * picked-up goods to the end location. Segments and InitialWeight are computed on first read and
 * cached, so Shipments should be complete before either is read.
 */
using System;
using System.Collections.Generic;

namespace Synoro.Products.TourPlanner.MapVisualization.Data
{
  public class Tour : IFilterItem
  {
    private List<TourSegment> mSegments;
    int mInitialWeight;

    public List<Shipment> Shipments { get; set; }

    public Transporter Transporter { get; set; }

    public Tour(DateTime referenceDate)
    {
      this.Shipments = new List<Shipment>();

      ReferenceDate = referenceDate;
      this.mInitialWeight = 0;
    }

    /// <summary>
    /// Time in sec a driver needs to handle a tour.
    /// </summary>
    public int HandlingTimeInSec { get; set; }

    /// <summary>
    /// Times in sec a driver needs to wait for being ready to drive for a next tour
    /// </summary>
    public int DepotTimeInSec { get; set; }

    public string Id { get; set; }

    /// <summary>
    /// Relative times are seconds after ReferenceDate; for example, with ReferenceDate at midnight,
    /// 28800 gives a StartingDate of 08:00.
    /// </summary>
    public double RelativeStartingDate { get; set; }
    public double RelativeRetourStartingDate { get; set; }
    public double RelativeArrivalDate { get; set; }
    public double RelativeCompletionDate { get; set; }

    /// <summary>
    /// Whole tour span in seconds; for example, a start of 28800 and a completion of 39600 give
    /// 10800.
    /// </summary>
    public double DDuration
    {
      get { return RelativeCompletionDate - RelativeStartingDate; }
    }
    public double DDrivingTime
    {
      get { return RelativeArrivalDate - RelativeStartingDate; }
    }

    public int StartLocationId { get; set; }
    public string StartLocation { get; set; }
    public string StartLocationName { get; set; }

    public int EndLocationId { get; set; }
    public string EndLocation { get; set; }
    public string EndLocationName { get; set; }

    public decimal ReturnDistanceKM { get; set; }

    // Held as object, so that Tour loads where no WPF assembly is present (e.g. under Mono).
    private object mColor;

    public System.Windows.Media.Brush Color
    {
      get { return (System.Windows.Media.Brush)mColor; }
      set { mColor = value; }
    }

    public bool OvernightAllowed { get; set; }

    public DateTime DayStart { get; set; }

    public DateTime DayEnd { get; set; }

    public DateTime ReferenceDate { get; private set; }
    public DateTime StartingDate
    {
      get { return ReferenceDate.AddSeconds(RelativeStartingDate); }
    }
    public DateTime ArrivalDate
    {
      get { return ReferenceDate.AddSeconds(RelativeArrivalDate); }
    }
    public DateTime RetourStartingDate
    {
      get { return ReferenceDate.AddSeconds(RelativeRetourStartingDate); }
    }
    public DateTime CompletionDate
    {
      get { return ReferenceDate.AddSeconds(RelativeCompletionDate); }
    }

    /// <summary>
    /// Zero doubles as "not computed". Delivery amounts, with pickups excluded, are summed on any
    /// read that finds zero, and the sum is kept once it is nonzero. A total of zero is recomputed
    /// on every read.
    /// </summary>
    public int InitialWeight
    {
      get
      {
        if (mInitialWeight == 0)
        {
          foreach (var shipment in Shipments)
            if (shipment.Type == ShipmentType.Delivery)
              mInitialWeight += shipment.Amount;
        }

        return mInitialWeight;
      }
    }

    /// <summary>
    /// Generates a List of Segments
    /// </summary>
    public List<TourSegment> Segments
    {
      get
      {
        if (mSegments == null)
        {
          mSegments = new List<TourSegment>();

          // The first leg starts at the start location with no shipments, so its To stays empty
          // until the first shipment joins it.
          TourSegment current = new TourSegment(ReferenceDate);
          current.FromId = StartLocationId;
          current.From = StartLocationName;
          mSegments.Add(current);

          int load = 0;

          foreach (var shipment in Shipments)
          {
            if (shipment.Type == ShipmentType.Pickup)
              load += shipment.Amount;

            //the first location
            if (string.IsNullOrEmpty(current.To))
              current.Shipments.Add(shipment);
            //same stop
            else if (current.To == shipment.LocationName && current.RelativeCompletionDate == shipment.RelativeCompletionDate)
              current.Shipments.Add(shipment);
            else
            {
              var lastSegment = current;

              // The new leg starts where the previous one ended.
              current = new TourSegment(ReferenceDate);
              mSegments.Add(current);

              current.FromId = lastSegment.ToId;
              current.From = lastSegment.To;
              current.Shipments.Add(shipment);
            }
          }
          // return
          var beforeRetour = current;
          current = new TourSegment(ReferenceDate);
          current.From = beforeRetour.Shipments.Count > 0 ? beforeRetour.To : beforeRetour.From;
          current.FromId = beforeRetour.Shipments.Count > 0 ? beforeRetour.ToId : beforeRetour.FromId;

          foreach (var shipment in CreateReturnShipments())
            current.Shipments.Add(shipment);

          mSegments.Add(current);
        }

        return mSegments;
      }
    }

    /// <summary>
    /// Creates one return delivery per pickup, carrying its amount to the end location with the
    /// tour's return times and ReturnDistanceKM.
    /// </summary>
    List<Shipment> CreateReturnShipments()
    {
      List<Shipment> res = new List<Shipment>();
      foreach (var shipment in Shipments)
      {
        if (shipment.Type == ShipmentType.Pickup)
        {
          Shipment ret = new Shipment();
          ret.Id = string.Format(Properties.Resources.ReturnTour_Text, shipment.Id);
          ret.LocationId = this.EndLocationId;
          ret.LocationName = this.EndLocationName;
          ret.RelativeStartingDate = this.RelativeRetourStartingDate;
          ret.RelativeArrivalDate = this.RelativeArrivalDate;
          ret.RelativeCompletionDate = this.RelativeCompletionDate;

          ret.DistanceKM = ReturnDistanceKM;
          ret.Type = ShipmentType.Delivery;
          ret.Amount = shipment.Amount;
          res.Add(ret);
        }
      }

      // With no pickups, a single zero-amount delivery is still added, so the return leg has the
      // first shipment that TourSegment's Shipments[0] getters read.
      if (res.Count == 0)
      {
        Shipment ret = new Shipment();
        ret.Id = string.Format(Properties.Resources.EmptyReturn_Text);
        ret.LocationId = this.EndLocationId;
        ret.LocationName = this.EndLocationName;
        ret.RelativeStartingDate = this.RelativeRetourStartingDate;
        ret.RelativeArrivalDate = this.RelativeArrivalDate;
        ret.RelativeCompletionDate = this.RelativeCompletionDate;
        ret.DistanceKM = ReturnDistanceKM;
        ret.Type = ShipmentType.Delivery;
        ret.Amount = 0;
        res.Add(ret);
      }

      return res;
    }
  }
}
