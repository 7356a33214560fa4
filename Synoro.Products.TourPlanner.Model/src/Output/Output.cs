/*
 * Gathers a planning run's result (its input, an invalidity score, per-transporter assignments and
 * violations) and writes it to or reads it from JSON with Newtonsoft.Json. SerializeData first
 * renumbers every tour, then points each violation at its tour's new id, so ids in the file are
 * unique and match. It writes a second file holding only the input. Deserialize reads back only
 * the main file.
 */
using Synoro.Products.TourPlanner.Model.Input;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Synoro.Products.TourPlanner.Model.Output
{
    public class Output
    {
        public InputData Input { get; set; }
        public double Invalidity { get; set; }
        public List<TransporterAssignment> TransporterAssignments { get; set; }
        public List<TourViolationInformation> Violations { get; set; }

        public Output()
        {
        }

        public void SerializeData(string filename)
        {
            // set the ids of the tour s.t. no multiple tours have the same id
            int id = 0;
            foreach(TransporterAssignment asgn in TransporterAssignments)
            {
                foreach(Tour tour in asgn.MutableTours)
                {
                    // Numbering runs across transporters: two assignments with two tours and one
                    // tour give Tour 0, Tour 1 and Tour 2.
                    tour.ID = string.Format("Tour {0}", id++);
                }
            }
            foreach(TourViolationInformation viol in Violations)
            {
                // This must follow the renumbering above, or violations would keep stale ids.
                viol.TourId = viol.Tour == null ? TourViolationInformation.NoTour : viol.Tour.ID;
            }
            // serialize this object to json file
            string json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented,new JsonSerializerSettings
            {
                PreserveReferencesHandling = PreserveReferencesHandling.Objects
            });

            File.WriteAllText(filename, json);

            // serialize the input as well
            json = JsonConvert.SerializeObject(this.Input, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings
            {
                PreserveReferencesHandling = PreserveReferencesHandling.Objects
            });
            // The name is the full filename plus the suffix, so plan.json gives
            // plan.json-input.json. Its $id numbering is independent of the main file.
            File.WriteAllText(filename + "-input.json", json);

        }
        public static Output Deserialize(string filename)
        {
            // deserialize the object from json file
            string json = File.ReadAllText(filename);
            return JsonConvert.DeserializeObject<Output>
                (json, new JsonSerializerSettings
            {
                PreserveReferencesHandling = PreserveReferencesHandling.Objects
            });
        }
    }
}
