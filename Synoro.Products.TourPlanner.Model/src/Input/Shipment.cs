/*
 * Holds one order row as a data contract: id, location name, amount, time window and pickup or
 * delivery type. The resolved Location is not a DataMember and is hidden from
 * JavaScriptSerializer, so it must be attached after loading. IsValid checks fields in a fixed
 * order and reports the first failure with a column number. GetFrom and GetTo snap window bounds
 * onto the working day taken from InputData, and SingleTourDuration prices a depot round trip with
 * a transporter's duration matrix.
 */
using Synoro.Products.Common.Util;
using Synoro.Products.TourPlanner.Model.Properties;
using Synoro.Products.Validation;
using System;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace Synoro.Products.TourPlanner.Model.Input
{
    [DataContract]
    public class Shipment : UIData // Shipments are used by the input data structure and as such also by the interop code.
    {
        #region Properties

        [DataMember(Name = "id")]
        public string ID { get; set; }

        [DataMember(Name = "locationName")]
        public string LocationName { get; set; }

        [ScriptIgnore]
        public Location Location { get; set; }

        [DataMember(Name = "amount")]
        public int Amount { get; set; }

        [DataMember(Name = "isSplittable")]
        public bool IsSplittable { get; set; }
        [DataMember(Name = "from")]
        public DateTime From { get; set; }
        [DataMember(Name = "to")]
        public DateTime To { get; set; }
        [DataMember(Name = "type")]
        public ShipmentType Type { get; set; }

        [DataMember(Name = "fromTime")]
        public DateTime FromTime { get; set; }
        
        [DataMember(Name = "toTime")]
        public DateTime ToTime { get; set; }



        #endregion Properties

        #region Methods
        public Shipment()
        {

        }

        /// <summary>
        /// Location stays null here, so IsValid fails until it is assigned.
        /// </summary>
        public Shipment(string id, string locationName, int amount, bool isSplittable, DateTime from, DateTime to, ShipmentType type)
        {
            this.ID = id;
            this.LocationName = locationName;
            this.Amount = amount;
            this.IsSplittable = isSplittable;
            this.From = from;
            this.To = to;
            this.Type = type;
        }

        /// <summary>
        /// Compares shipments with exception of the ID
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public bool Equals(Shipment s)
        {
            // Object casts force a reference comparison, so two distinct Location instances with
            // the same contents are unequal. s must not be null, and ID and LocationName are not
            // compared.
            if ((object)Location != (object)s.Location)
            {
                return false;
            }
            if (Amount != s.Amount
                || Amount != s.Amount || From != s.From || To != s.To
                || IsSplittable != s.IsSplittable || Type != s.Type)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Columns are fixed per field: 1 id, 2 location, 3 amount, 6 from and 7 to. The
        /// window-order error also reports column 7.
        /// </summary>
        public override bool IsValid(out string errorMessage, out int column)
        {
            column = -1;
            errorMessage = "";

            if (string.IsNullOrWhiteSpace(ID))
            {
                errorMessage = Resources.DataValidation_MsgBox_ShipmentIdMissing_Text;
                column = 1;
                return false;
            }
            // Only the exact empty string is caught here; a null name falls through to the
            // Location check.
            if (LocationName == "")
            {
                errorMessage = Resources.DataValidation_MsgBox_ShipmentLocationMissing_Text;
                column = 2;
                return false;
            }

            if ((object)Location == null)
            {
                errorMessage = Resources.DataValidation_MsgBox_ShipmentLocationInvalid_Text;
                column = 2;
                return false;
            }
            // Zero is allowed; only negative amounts fail.
            if (Amount < 0)
            {
                column = 3;
                errorMessage = Resources.DataValidation_MsgBox_ShipmentAmountMissing_Text;
                return false;
            }
            if (From == DateTime.MinValue)
            {
                column = 6;
                errorMessage = Resources.DataValidation_MsgBox_ShipmentFromInvalid_Text;
                return false;
            }
            if (To == DateTime.MinValue)
            {
                column = 7;
                errorMessage = Resources.DataValidation_MsgBox_ShipmentToInvalid_Text;
                return false;
            }
            // Equal bounds are rejected, so a window must have positive length.
            if (From >= To)
            {
                column = 7;
                errorMessage = Resources.DataValidation_MsgBox_ShipmentTimeWindowInvalid_Text;
                return false;
            }
            return true;
        }

        /// <summary>
        /// With a day of 08:00–18:00 and From at 20:00 on day D, end=true gives D 18:00 and
        /// end=false gives D+1 08:00. From at 06:00 gives D−1 18:00 or D 08:00. Times inside the
        /// window are returned unchanged.
        /// </summary>
        public DateTime GetFrom(InputData input, bool end = true)
        {
            var from = From;
            if (from.TimeOfDay > input.DayEndTime())
            {
                if (end)
                {
                    from = from + (input.DayEndTime() - from.TimeOfDay);
                }
                else
                {
                    from = from.AddDays(1) + input.DayStartTime() - from.TimeOfDay;
                }
            }
            // After the first adjustment the time equals DayEnd or DayStart, so this second branch
            // only acts on values that started before DayStart.
            if (from.TimeOfDay < input.DayStartTime())
            {
                if (end)
                {
                    from = from.AddDays(-1) + input.DayEndTime() - from.TimeOfDay;
                }
                else
                {
                    from = from + (input.DayStartTime() - from.TimeOfDay);
                }
            }
            return from;
        }

        /// <summary>
        /// Same snapping rules as GetFrom, applied to To.
        /// </summary>
        public DateTime GetTo(InputData input, bool end = true)
        {
            var to = To;
            if (to.TimeOfDay > input.DayEndTime())
            {
                if (end)
                {
                    to = to + (input.DayEndTime() - to.TimeOfDay);
                }
                else
                {
                    to = to.AddDays(1) + input.DayStartTime() - to.TimeOfDay;
                }
            }
            if (to.TimeOfDay < input.DayStartTime())
            {
                if (end)
                {
                    to = to.AddDays(-1) + input.DayEndTime() - to.TimeOfDay;
                }
                else
                {
                    to = to + (input.DayStartTime() - to.TimeOfDay);
                }
            }
            return to;
        }

        public override string GetUniqueKey()
        {
            return this.ID;
        }

        public override string GetUniqueIdentifier()
        {
            return Resources.Identifier_ShipmentID;
        }

       

        /// <summary>
        /// only for support in solverservice
        /// </summary>
        /// <param name="input"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public int SingleTourDuration(InputData input, Transporter t)
        {
            return t.GetDuration(input.Depot, this.Location) + t.GetDuration(this.Location, input.Depot);
        }




        #endregion Methods
    }
}
