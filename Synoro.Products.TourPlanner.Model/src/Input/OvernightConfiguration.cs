/*
 * Overnight policy modes and the pickup-or-delivery kind of a shipment.
 */
namespace Synoro.Products.TourPlanner.Model.Input
{
    public enum OvernightConfiguration { Allowed, Limited, NotAllowed }
    public enum ShipmentType { Pickup, Delivery }
}
