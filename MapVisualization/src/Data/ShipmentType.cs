/*
 * Marks a shipment as delivered or picked up; Pickup equals 1.
 */
using Synoro.Products.TourPlanner.MapVisualization.Data;
namespace Synoro.Products.TourPlanner.MapVisualization.Data
{
  public enum ShipmentType
  {
    Delivery = 0,
    Pickup
  }
}
