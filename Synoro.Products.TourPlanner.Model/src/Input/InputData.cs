/*
 * Holds the input for tour planning: configuration values, transporters, locations, shipments and
 * a location-to-location distance matrix. It is filled either row by row from a UI sheet through
 * the Add methods, then checked by IsValid, or loaded from a JSON file by Deserialize, which runs
 * Initialize. Initialize derives the rest in a fixed order. It first relinks shipments and the
 * depot to Location objects and numbers the locations, because every later step reads Depot,
 * Shipment.Location or Location.Index. Transporters with equal average speed share one cached set
 * of duration matrices.
 */
using Synoro.Core;
using Synoro.Products.Globalization;
using Synoro.Products.TourPlanner.Model.Helpers;
using Synoro.Products.TourPlanner.Model.Properties;
using Synoro.Products.Common.Util;
using Synoro.Products.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.IO;

namespace Synoro.Products.TourPlanner.Model.Input
{
    [DataContract]
    public class InputData : Core.InputData
    {
        /// <summary>
        /// Driving-time matrices keyed by transporter AvgSpeedMS, indexed by Location.Index on both
        /// axes; built by SetTransporterDurationMatrix and handed to each transporter.
        /// </summary>
        [ScriptIgnore]
        private Dictionary<double, int[][]> mSpeedToDuration;

        /// <summary>
        /// Same times as mSpeedToDuration plus one MinPauseDuration for every full
        /// MaxNonStopDrivingTime block driven.
        /// </summary>
        [ScriptIgnore]
        private Dictionary<double, int[][]> mSpeedToDurationWithPauses;

        /// <summary>
        /// Driving time left over after removing the full MaxNonStopDrivingTime blocks counted for
        /// the pauses.
        /// </summary>
        [ScriptIgnore]
        private Dictionary<double, int[][]> mSpeedToDurationModulo;

        /// <summary>
        /// Sheet row numbers of blank lines; IsValid rejects the input through
        /// DataValidation.HasEmptyLines before any content check.
        /// </summary>
        private List<int> mEmptyTransporters;
        private List<int> mEmptyLocations;
        private List<int> mEmptyShipments;

        #region Serializable Fields

        [DataMember(Name = "observePauses")]
        public bool ObservePauses { get; set; }

        [DataMember(Name = "depotName")]
        public string DepotName { get; set; }

        /// <summary>
        /// Not a data member; resolved from DepotName by FinalizeModel or RepairReferences and left
        /// null when no location has that name.
        /// </summary>
        [ScriptIgnore]
        public Location Depot { get; set; }

        [DataMember(Name = "dayStart")]
        public DateTime DayStart { get; set; }

        [DataMember(Name = "dayEnd")]
        public DateTime DayEnd { get; set; }

        [DataMember(Name = "maxTourDuration")]
        public int MaxTourDuration { get; set; }

        /// <summary>
        /// Indexed by Location.Index; each value divided by a transporter's AvgSpeedMS gives the
        /// times compared with the second-based limits such as MaxTourDuration.
        /// </summary>
        [DataMember(Name = "distanceMatrix")]
        public int[][] DistanceMatrix { get; set; }

        [DataMember(Name = "isOvernightAllowed")]
        public OvernightConfiguration IsOvernightAllowed { get; set; }

        [DataMember(Name = "drawOvernights")]
        public bool DrawOvernights { get; set; }

        [DataMember(Name = "handlingTime")]
        public int HandlingTime { get; set; }

        [DataMember(Name = "depotTime")]
        public int DepotTime { get; set; }

        /// <summary>
        /// This and the other Exist flags are derived by SetSURelevanceFlags during Initialize.
        /// </summary>
        [ScriptIgnore]
        public bool ExistSplittable { get; private set; }

        [ScriptIgnore]
        public bool ExistDeliveries { get; private set; }

        [ScriptIgnore]
        public bool ExistPickups { get; private set; }

        [ScriptIgnore]
        public bool ExistSameLocationShipments { get; private set; }

        /// <summary>
        /// Stays double.MaxValue, as set by the constructor, until ComputeWorstDrivingTime runs.
        /// </summary>
        [ScriptIgnore]
        public double WorstDrivingTime { get; private set; }

        [ScriptIgnore]
        public double MaxTimeSpanFromTo { get; private set; }

        [ScriptIgnore]
        public int TotalShipmentAmount { get; private set; }
        #endregion

        #region Lists
        [DataMember(Name = "transporters")]
        public List<Transporter> Transporters { get; set; }

        [DataMember(Name = "locations")]
        public List<Location> Locations { get; set; }

        [DataMember(Name = "shipments")]
        public List<Shipment> Shipments { get; set; }

        #endregion

        #region Weighting
        [DataMember(Name = "importanceDuration")]
        public double ImportanceDuration { get; set; }

        [DataMember(Name = "importanceStandingTime")]
        public double ImportanceStandingTime { get; set; }

        [DataMember(Name = "importanceTransportationTime")]
        public double ImportanceTransportationTime { get; set; }

        [DataMember(Name = "importanceUsedTransporters")]
        public double ImportanceUsedTransporters { get; set; }
        #endregion

        #region Pauses
        [DataMember(Name = "maxDrivingTime")]
        public int MaxDrivingTime { get; set; }

        [DataMember(Name = "maxNonStopDrivingTime")]
        public int MaxNonStopDrivingTime { get; set; }

        [DataMember(Name = "minPauseDuration")]
        public int MinPauseDuration { get; set; }

        [ScriptIgnore]
        public bool NightIsPause { get; set; }
        #endregion

        /// <summary>
        /// Null until InitDateTimeWorker runs, so DayStartTime, DayEndTime and IsDayTime need
        /// Initialize first.
        /// </summary>
        public DateTimeHelper DateTimeWorker { get; private set; }

        #region Serialization

        public void SerializeData(string filename)
        {
            // The class-level [DataContract] makes Json.NET write only this class's [DataMember]
            // members, so Depot, the Exist flags and the duration matrices are not stored and must
            // be rebuilt by Initialize after loading; PreserveReferencesHandling keeps objects
            // referenced twice as one object.
            var json = JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings
            {
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                Formatting = Formatting.Indented
            });
            File.WriteAllText(filename, json);
        }

        public static InputData Deserialize(string filename)
        {
            try
            {
                // Uses the same settings as SerializeData so the reference ids it wrote are
                // resolved back to shared objects.
                InputData input = JsonConvert.DeserializeObject<InputData>(File.ReadAllText(filename), new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                    Formatting = Formatting.Indented
                });
                Initialize(input);
                return input;
            }
            catch (Exception e)
            {
                // Any failure in reading, parsing or Initialize ends here, and the caller gets
                // null rather than an exception.
                Console.WriteLine(e.Message + "\n" + e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Order matters: RepairReferences must come first because the worst-case, duration and
        /// flag steps look up Depot, Shipment.Location and Location.Index, and InitDateTimeWorker
        /// must run before anything reads DayStartTime or DayEndTime.
        /// </summary>
        public static void Initialize(InputData input)
        {
            input.RepairReferences();
            input.ComputeWorstDrivingTime();
            input.ComputeMaxTimeSpanFromTo();
            input.InitDateTimeWorker();
            input.SetDayDurations();
            input.ComputeShipmentAmount();
            input.SetTransporterDurationMatrix();
            input.SetSURelevanceFlags();
        }

        #endregion Serialization

        #region ConstructorAndUIMethods

        public InputData()
        {
            mEmptyTransporters = new List<int>();
            mEmptyLocations = new List<int>();
            mEmptyShipments = new List<int>();

            Transporters = new List<Transporter>();
            Locations = new List<Location>();
            Shipments = new List<Shipment>();

            //overwrite values in the ctor at the logic level, in order to require an active set to 
            //call these methods at the validation level (optimizer always needs some values)
            WorstDrivingTime = double.MaxValue;
            MaxTimeSpanFromTo = double.MaxValue;
            // Defaults in seconds: 10 h of total driving, 4.5 h non-stop and a 45-minute pause,
            // the same values DoObservePauses(true) sets.
            MaxDrivingTime = 10 * 3600;
            MaxNonStopDrivingTime = 16200;
            MinPauseDuration = 2700;
            NightIsPause = true;
            ObservePauses = true;
        }

        /// <summary>
        /// Call this before Initialize: with pauses off the non-stop limit becomes int.MaxValue, so
        /// in SetTransporterDurationMatrix z is 0 and the pause and modulo matrices equal the plain
        /// durations.
        /// </summary>
        public void DoObservePauses(bool observePauses)
        {
            ObservePauses = observePauses;
            if (observePauses)
            {
                MaxDrivingTime = 10*3600;
                MaxNonStopDrivingTime = 16200;
                MinPauseDuration = 2700;
            }
            else
            {
                MaxDrivingTime = int.MaxValue;
                MaxNonStopDrivingTime = int.MaxValue;
                MinPauseDuration = 0;
            }
        }

        /// <summary>
        /// TableName and Row are kept so validation errors can name the sheet cell the transporter
        /// came from.
        /// </summary>
        public void AddTransporter(string name, string description, int capacity, double speed,
            string tableName, int row)
        {
            var t = new Transporter(name, description, capacity, speed)
            {
                TableName = tableName,
                Row = row
            };
            Transporters.Add(t);
        }

        public void AddLocation(string name, string searchString,
            string tableName, int row)
        {
            var l = new Location(name, searchString)
            {
                TableName = tableName,
                Row = row
            };
            Locations.Add(l);
        }

        /// <summary>
        /// Only LocationName is stored here; the Location reference is filled in later by
        /// FinalizeModel or RepairReferences.
        /// </summary>
        public void AddShipment(string id, string locationName, int amount, bool isPickup, bool isSplittable,
                                DateTime from, DateTime to, string tableName, int row)
        {
            Shipment s;
            if (isPickup)
            {
                s = new Shipment(id, locationName, amount, isSplittable, from, to, ShipmentType.Pickup)
                {
                    TableName = tableName,
                    Row = row
                };
            }
            else
            {
                s = new Shipment(id, locationName, amount, isSplittable, from, to, ShipmentType.Delivery)
                {
                    TableName = tableName,
                    Row = row
                };
            }
            Shipments.Add(s);
        }

        public void AddEmptyTransporterLine(int row)
        {
            mEmptyTransporters.Add(row);
        }

        public void AddEmptyLocationLine(int row)
        {
            mEmptyLocations.Add(row);
        }

        public void AddEmptyShipmentsLine(int row)
        {
            mEmptyShipments.Add(row);
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks run in order and stop at the first failure, with the out values naming the sheet,
        /// row, column and message to show. FinalizeModel runs once the locations are valid and
        /// unique, and before the shipment checks, because ShipmentsHoldAdditionalChecks compares
        /// each shipment's Location with Depot.
        /// </summary>
        public bool IsValid(TemplateLocale loc, out string tableName, out int row, out int col, out string errorMessage)
        {
            if(DataValidation.HasEmptyLines(mEmptyTransporters, loc.GetValue(TemplateKeys.Sheet_Transporters.ToString()),  TPTable.Transporters.Name(), out tableName, out row, out col, out errorMessage))
            {                
                return false;
            }
            if(DataValidation.HasEmptyLines(mEmptyLocations, loc.GetValue(TemplateKeys.Sheet_Locations.ToString()),  TPTable.Locations.Name(), out tableName, out row, out col, out errorMessage))
            {
                return false;
            }
            if(DataValidation.HasEmptyLines(mEmptyShipments, loc.GetValue(TemplateKeys.Sheet_Shipments.ToString()),  TPTable.Shipments.Name(), out tableName, out row, out col, out errorMessage))
            {
                return false;
            }
            if(DataValidation.IsEmptyContainer(Transporters.ConvertAll(x => (UIData)x), loc.GetValue(TemplateKeys.Sheet_Transporters.ToString()),  TPTable.Transporters.Name(), out tableName, out row, out col, out errorMessage))
            {
                return false;
            }
            if(DataValidation.IsEmptyContainer(Locations.ConvertAll(x => (UIData)x), loc.GetValue(TemplateKeys.Sheet_Locations.ToString()),  TPTable.Locations.Name(), out tableName, out row, out col, out errorMessage))
            {
               return false;
            }
            if(DataValidation.IsEmptyContainer(Shipments.ConvertAll(x => (UIData)x), loc.GetValue(TemplateKeys.Sheet_Shipments.ToString()),  TPTable.Shipments.Name(), out tableName, out row, out col, out errorMessage))
            {
                return false;
            }             
            if(!IsValidConfiguration(loc, out tableName, out row, out col, out errorMessage))
            {
                return false;
            }
            if (!DataValidation.IsValidContainer(Locations.ConvertAll(x => (UIData)x), out tableName, out row, out col, out errorMessage))
            {
                return false;
            }
            if (!DataValidation.HasUniqueItems(Locations.ConvertAll(x => (UIData)x), out tableName, out row, out col, out errorMessage))
            {
                return false;
            }
            FinalizeModel();
            if (!DataValidation.IsValidContainer(Transporters.ConvertAll(x => (UIData)x), out tableName, out row, out col, out errorMessage))
            {
                return false;
            }
            if (!DataValidation.HasUniqueItems(Transporters.ConvertAll(x => (UIData)x), out tableName, out row, out col, out errorMessage))
            {
                return false;
            }
            if (!DataValidation.IsValidContainer(Shipments.ConvertAll(x => (UIData)x), out tableName, out row, out col, out errorMessage))
            {                
                return false;
            }
            if (!DataValidation.HasUniqueItems(Shipments.ConvertAll(x => (UIData)x), out tableName, out row, out col, out errorMessage))
            {                
                return false;
            }
            if (!ShipmentsHoldAdditionalChecks(out tableName, out row, out col, out errorMessage))
            {                
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// The row starts at 1 and moves down one row per checked field, so each error points at
        /// its own line of the configuration sheet in column 2; the double step below skips one row
        /// so MaxTourDuration is reported on row 7. The later cross-field checks reset the row to
        /// the field they blame.
        /// </summary>
        private bool IsValidConfiguration(TemplateLocale loc, out string tableName, out int row, out int col, out string errorMessage)
        {
            // The table name is the localized sheet name joined with "|" to the table name.
            tableName = loc.GetValue(TemplateKeys.Sheet_Configuration.ToString()) + "|" + TPTable.Configuration.Name();
            row = 1;
            col = 2;
            errorMessage = Resources.DataValidation_MsgBox_DepotMissing_Text;
            if (string.IsNullOrWhiteSpace(DepotName))
            {
                return false;
            }
            var depotAvailable = false;
            // Exact, case-sensitive name match against every location.
            foreach (var location in Locations)
            {
                if (location.Name == DepotName)
                {
                    depotAvailable = true;
                    break;
                }
            }
            if (!depotAvailable)
            {
                return false;
            }
            row++;
            errorMessage = Resources.DataValidation_MsgBox_InvalidDayStart_Text;
            if (!DataValidation.IsCorrectTimeValue(DayStart))
            {
                return false;
            }
            row++;
            errorMessage = Resources.DataValidation_MsgBox_InvalidDayEnd_Text;
            if (!DataValidation.IsCorrectTimeValue(DayEnd))
            {
                return false;
            }
            row++;
            errorMessage = Resources.DataValidation_MsgBox_InvalidHandlingTime_Text;
            if (HandlingTime < 0)
            {
                return false;
            }
			row++;
            errorMessage = Resources.DataValidation_MsgBox_InvalidDepotTime_Text;
            if (DepotTime < 0)
            {
                return false;
            }
            row++;
			row++;
            errorMessage = Resources.DataValidation_MsgBox_InvalidMaxTourDuration_Text;
            if (MaxTourDuration <= 0)
            {
                return false;
            }
            // Compares full DateTime values, date included, and reports on the day-end row 3.
            if (DayStart >= DayEnd)
            {
                row = 3;
                errorMessage = Resources.DataValidation_MsgBox_EndBeforeStartTime_Text;
                return false;
            }
            // Example: DayStart 08:00 and DayEnd 17:00 give 32400 s, so a HandlingTime of 40000
            // fails here on row 4.
            if ((DayEnd - DayStart).TotalSeconds < HandlingTime)
            {
                row = 4; 
                errorMessage = Resources.DataValidation_MsgBox_ExceedingHandlingTime_Text;
                return false;
            }
            if ((DayEnd - DayStart).TotalSeconds < DepotTime)
            {
                row = 5; 
                errorMessage = Resources.DataValidation_MsgBox_ExceedingDepotTime_Text;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Needs Depot, Shipment.Location and Location.Index set, as after IsValid or Initialize,
        /// plus a DistanceMatrix. Each shipment's depot round trip at the fastest transporter speed
        /// must fit into MaxTourDuration.
        /// </summary>
        public bool CheckDistances(out string tableName, out int row, out int col, out string errorMessage)
        {
            // Max throws InvalidOperationException when there are no transporters.
            var maxSpeed = Transporters.Max(x => x.AvgSpeedMS);
            foreach(var s in Shipments)
            {
                row = s.Row;
                tableName = s.TableName;
                // Example: 30000 each way at speed 20 gives 3000 s; with MaxTourDuration 2400 the
                // message shows 50 and 40 minutes.
                var shipmentTime = (GetDistance(Depot, s.Location) + GetDistance(s.Location, Depot)) / maxSpeed;
                if (shipmentTime > MaxTourDuration)
                {
                    col = 2;
                    errorMessage = string.Format(Resources.DataValidation_MsgBox_TooLargeDistance_Text, Math.Round(shipmentTime / 60, 0), MaxTourDuration/60);
                    return false;
                }
            }
            tableName = "";
            row = -1;
            col = -1;
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Each shipment must not sit at the depot, must fit the largest transporter unless
        /// splittable, and must have a time window that meets the working day. The first failing
        /// shipment sets the out values to its own row and the offending column.
        /// </summary>
        private bool ShipmentsHoldAdditionalChecks(out string tableName, out int row, out int col, out string errorMessage)
        {
            var maxCapacity = Transporters.Max(x => x.Capacity);
            foreach (var s in Shipments)
            {
                row = s.Row;
                tableName = s.TableName;
                // Reference comparison, which works because FinalizeModel resolved Depot and every
                // Location from the same Locations list.
                if (s.Location == Depot)
                {
                    col = 2;
                    string local = s.Type == ShipmentType.Pickup ? Resources.DataValidation_MsgBox_PickupFromDepot_Text : Resources.DataValidation_MsgBox_ShipmentToDepot_Text;
                    errorMessage = string.Format(Resources.DataValidation_MsgBox_DepotShipment_Text, local);
                    return false;
                }
                if (!s.IsSplittable && s.Amount > maxCapacity)
                {
                    col = 3;
                    errorMessage = Resources.DataValidation_MsgBox_ShipmentAmountExceeds_Text;
                    return false;
                }
                // Keeps only the calendar dates of From and To; the working hours are then laid
                // onto them, with seconds of DayStart and DayEnd dropped.
                DateTime date1 = new DateTime(s.From.Year, s.From.Month, s.From.Day);
                DateTime date2 = new DateTime(s.To.Year, s.To.Month, s.To.Day);
                var dayStart = date1.AddHours(DayStart.Hour).AddMinutes(DayStart.Minute);
                var dayEnd = date2.AddHours(DayEnd.Hour).AddMinutes(DayEnd.Minute);
                // The span from DayStart on the From date to DayEnd on the To date is checked
                // against the shipment's own From to To window.
                if (!Common.Util.DateTimeTools.Intersects(dayStart, dayEnd, s.From, s.To))
                {
                    col = 6;
                    errorMessage = Resources.DataValidation_MsgBox_InvalidTimeWindow_Text;
                    return false;
                }
            }
            tableName = "";
            row = -1;
            col = -1;
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Links shipments and the depot by name and numbers the locations in list order, so
        /// DistanceMatrix rows and columns must follow the order of Locations.
        /// </summary>
        private void FinalizeModel()
        {
            Depot = Locations.FirstOrDefault(x => x.Name == DepotName);
            foreach(var s in Shipments)
            {
                // A shipment whose LocationName matches no location gets a null Location.
                s.Location = Locations.FirstOrDefault(x => x.Name == s.LocationName);
            }
            int i = 0;
            //all locations have index
            foreach (var loc in Locations)
            {
                loc.Index = i++;
            }
        }

        #endregion


        #region DistanceMethods

        public int GetDistance(int from, int to)
        {
            return DistanceMatrix[from][to];
        }
        
        /// <summary>
        /// Relies on Index assigned by FinalizeModel or RepairReferences.
        /// </summary>
        public int GetDistance(Location from, Location to)
        {
            return DistanceMatrix[from.Index][to.Index];
        }

        public int GetDistance(string from, string to)
        {
            // Looks up both names on each call; an unknown name yields null from FirstOrDefault
            // and then a NullReferenceException on Index.
            return DistanceMatrix[Locations.FirstOrDefault(x => x.Name == from).Index][Locations.FirstOrDefault(x => x.Name == to).Index];
        }

        #endregion

        #region Initialization-Methods

        /// <summary>
        /// Records which shipment kinds occur. Any type other than Delivery counts as a pickup.
        /// </summary>
        private void SetSURelevanceFlags()
        {
            ExistSplittable = false;
            ExistDeliveries = false;
            ExistPickups = false;
            // With more shipments than locations, at least two must share a location, so the scan
            // below is skipped; for example, 3 locations and 4 shipments set this to true at once.
            ExistSameLocationShipments = Locations.Count < Shipments.Count;
            var seenLocations = new List<Location>();
            for (int i = 0; i < Shipments.Count; i++)
            {
                var s = Shipments[i];
                if (s.IsSplittable)
                {
                    ExistSplittable = true;
                }
                if (s.Type == ShipmentType.Delivery)
                {
                    ExistDeliveries = true;
                }
                else
                {
                    ExistPickups = true;
                }
                if (!ExistSameLocationShipments)
                {
                    // Reference equality on Location objects, which are unique per name after
                    // RepairReferences.
                    if (seenLocations.Exists(x => x == s.Location))
                    {
                        ExistSameLocationShipments = true;
                    }
                    else
                    {
                        seenLocations.Add(s.Location);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the three matrices once for each distinct AvgSpeedMS and gives the same arrays to
        /// every transporter of that speed.
        /// </summary>
        private void SetTransporterDurationMatrix()
        {
            mSpeedToDuration = new Dictionary<double, int[][]>();
            mSpeedToDurationWithPauses = new Dictionary<double, int[][]>();
            mSpeedToDurationModulo = new Dictionary<double, int[][]>();
            foreach (var t in Transporters)
            {
                if (!mSpeedToDuration.ContainsKey(t.AvgSpeedMS))
                {
                    var d = new int[Locations.Count][];
                    var dp = new int[Locations.Count][];
                    var dm = new int[Locations.Count][];
                    for (int i = 0; i < Locations.Count; i++)
                    {
                        d[i] = new int[Locations.Count];
                        dm[i] = new int[Locations.Count];
                        dp[i] = new int[Locations.Count];
                        for (int j = 0; j < Locations.Count; j++)
                        {
                            // The cast truncates the seconds toward zero.
                            var time = (int)(GetDistance(Locations[i], Locations[j]) / t.AvgSpeedMS);
                            // Example: time 18000 with MaxNonStopDrivingTime 16200 gives z = 1, so
                            // the pause matrix holds 18000 + 2700 = 20700 and the modulo matrix
                            // 18000 − 16200 = 1800.
                            var z = (int)Math.Floor((double)time / (double)MaxNonStopDrivingTime);
                            d[i][j] = time;
                            dp[i][j] = time + z * MinPauseDuration;
                            dm[i][j] = time - z * MaxNonStopDrivingTime;
                        }
                    }
                    mSpeedToDuration[t.AvgSpeedMS] = d;
                    mSpeedToDurationWithPauses[t.AvgSpeedMS] = dp;
                    mSpeedToDurationModulo[t.AvgSpeedMS] = dm;
                }
                t.SetDurationMatrix(mSpeedToDuration[t.AvgSpeedMS], mSpeedToDurationWithPauses[t.AvgSpeedMS], mSpeedToDurationModulo[t.AvgSpeedMS]);
            }
        }

        private void SetDayDurations()
        {
            // Difference of the full DateTime values in seconds, passed unchanged to every
            // transporter.
            var dayTime = (DayEnd - DayStart).TotalSeconds;
            for (int i = 0; i < Transporters.Count; i++)
            {
                Transporters[i].SetDayDuration(dayTime, HandlingTime, DepotTime);
            }
        }

        /// <summary>
        /// Uses the object from DateTimeHelper.Instance and sets it up with this input's day bounds
        /// and handling and depot times.
        /// </summary>
        private void InitDateTimeWorker()
        {
            DateTimeWorker = DateTimeHelper.Instance;
            DateTimeWorker.Init(DayStart, DayEnd, HandlingTime, DepotTime);
        }

        /// <summary>
        /// Relinks by name what the JSON does not restore: shipment locations, the depot and the
        /// list-order indices used by GetDistance.
        /// </summary>
        private void RepairReferences()
        {
            foreach (var shipment in Shipments)
            {
                shipment.Location = Locations.FirstOrDefault(x => x.Name == shipment.LocationName);
            }
            Depot = Locations.FirstOrDefault(x => x.Name == DepotName);
            for (int i = 0; i < Locations.Count; i++)
            {
                Locations[i].Index = i;
            }
        }

        /// <summary>
        /// Adds up, for every shipment, the depot round trip at the slowest transporter speed.
        /// Example: round trips of 2000 and 4000 at speed 10 give 600 s. With no shipments the
        /// result is 0; with no transporters Min throws.
        /// </summary>
        public void ComputeWorstDrivingTime()
        {
            var minSpeed = Transporters.Min(x => x.AvgSpeedMS);
            WorstDrivingTime = 0;
            foreach (var s in Shipments)
            {
                //worst case: Depot -> shipment location -> Depot with the slowest transporter
                WorstDrivingTime += (GetDistance(Depot, s.Location) + GetDistance(s.Location, Depot)) / minSpeed;
            }
        }

        private void ComputeShipmentAmount()
        {
            TotalShipmentAmount = 0;
            foreach (var s in Shipments)
            {
                TotalShipmentAmount += s.Amount;
            }
        }

        /// <summary>
        /// Seconds from the earliest shipment From to the latest To, possibly from different
        /// shipments; Min and Max throw InvalidOperationException when Shipments is empty.
        /// </summary>
        public void ComputeMaxTimeSpanFromTo()
        {
            var earliest = Shipments.Min(x => x.From);
            var latest = Shipments.Max(x => x.To);
            MaxTimeSpanFromTo = (latest - earliest).TotalSeconds;
        }

        #endregion

        #region ConvenienceMethods

        public bool IsDayTime(DateTime date)
        {
            // Both bounds are inclusive and only the time of day is compared, so the date of the
            // argument is ignored.
            return date.TimeOfDay <= DayEndTime() && date.TimeOfDay >= DayStartTime();
        }

        public TimeSpan DayStartTime()
        {
            return DateTimeWorker.DayStartTime;
        }

        public TimeSpan DayEndTime()
        {
            return DateTimeWorker.DayEndTime;
        }

        #endregion
    }
}
