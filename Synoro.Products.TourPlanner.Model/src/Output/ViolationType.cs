/*
 * Categories of plan violations reported in output.
 */
namespace Synoro.Products.TourPlanner.Model.Output
{
    public enum ViolationType { Overnight, Unplannable, AmountCapacity, Internal}
}
