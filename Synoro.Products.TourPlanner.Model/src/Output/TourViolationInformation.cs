/*
 * Describes one violation found for a tour: its kind, whether it can be resolved, and the tour, of
 * which only the id is serialized because JavaScriptSerializer skips Tour.
 */
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Properties;
using System.Web.Script.Serialization;

namespace Synoro.Products.TourPlanner.Model.Output
{
    public class TourViolationInformation
    {
        public static string NoTour = Resources.NoTour;
        [ScriptIgnore]
        public Tour Tour { get; set; }
        public string TourId { get; set; }
        public ViolationType Type { get; set; }

        public bool IsResolvable { get; set; }

        public TourViolationInformation()
        {
            IsResolvable = true;
        }

        /// <summary>
        /// This constructor leaves IsResolvable false and TourId unset.
        /// </summary>
        public TourViolationInformation(Tour tour, ViolationType type)
        {
            this.Tour = tour;
            this.Type = type;
        }
    }
}
