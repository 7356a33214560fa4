/*
 * Supplies an OnPropertyChanged hook for subclasses; its body does nothing.
 */
using System.Diagnostics.CodeAnalysis;

namespace Synoro.Products.TourPlanner.MapVisualization.GIS
{
    public class MessageObject
    {
        protected void OnPropertyChanged(string propertyName)
        {
        }
    }
}
