/*
 * Describes a place by its name and search string, together with its position in the distance
 * matrix, a map id and a status, all saved under data contract names. Validation reports only the
 * first empty field and its column, and the name serves as the key for the duplicate check.
 */
using Synoro.Products.TourPlanner.Model.Helpers;
using Synoro.Products.TourPlanner.Model.Properties;
using Synoro.Products.Common.Util;
using Synoro.Products.Validation;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Synoro.Products.TourPlanner.Model.Input
{
    [DataContract]
    public class Location : UIData
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "searchstring")]
        public string SearchString { get; set; }

        /// <summary>
        /// Set by InputData from the location's position in its Locations list, and used as both
        /// the row and the column in DistanceMatrix.
        /// </summary>
        [DataMember(Name = "index")]
        public int Index { get; set; }

        [DataMember(Name = "mapId")]
        public int MapId { get; set; }

        [DataMember(Name = "status")]
        public int Status { get; set;}

        public Location()
        {
            Status = 0;
        }

        /// <summary>
        /// Chains to the parameterless constructor so Status starts at 0.
        /// </summary>
        public Location(string name, string searchString) : this()
        {
            Name = name;
            SearchString = searchString;
        }

        /// <summary>
        /// Column 1 holds the name and column 2 the search string; the first empty one is reported.
        /// </summary>
        public override bool IsValid(out string errorMessage, out int column)
        {
            column = -1;
            errorMessage = "";
            // A name made only of whitespace counts as missing.
            if (string.IsNullOrWhiteSpace(Name))
            {
                errorMessage = Resources.DataValidation_MsgBox_LocationNameMissing_Text;
                column = 1;
                return false;
            }
            if (string.IsNullOrWhiteSpace(SearchString))
            {
                errorMessage = Resources.DataValidation_MsgBox_LocationSearchstringMission_Text;
                column = 2;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The name must be unique because shipments and the depot refer to locations by name.
        /// </summary>
        public override string GetUniqueKey()
        {
            return Name;
        }

        public override string GetUniqueIdentifier()
        {
            return Resources.Identifier_LocationName;
        }
    }
}
