/*
 * Describes a vehicle as a data contract with name, description, capacity and average speed, plus
 * derived travel data. The durations are three jagged matrices indexed by Location.Index and
 * installed through SetDurationMatrix. The Get methods read these matrices and fail with
 * NullReferenceException until that call has happened. MaxSingleDayDuration and AvgSpeedMS are
 * derived values and are not serialized as data members.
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
    public class Transporter : UIData // Transporters are used by the input data structure and as such also by the interop code.
    {
        #region Properties

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "capacity")]
        public int Capacity { get; set; }

        private double mAvgSpeed;
        [DataMember(Name = "speed")]
        public double AvgSpeed
        {
            get
            {
                return this.mAvgSpeed;
            }
            set
            {
                mAvgSpeed = value;
                // Divides by 3.6, the km/h to m/s factor, so 72 becomes 20. This keeps AvgSpeedMS
                // in step with every assignment, including deserialization through the setter.
                AvgSpeedMS = mAvgSpeed / 3.6;
            }
        }

        [ScriptIgnore]
        public double AvgSpeedMS { get; private set; }

        [ScriptIgnore]
        private int[][] mDurationMatrix;
        [ScriptIgnore]
        private int[][] mDurationWithPausesMatrix;
        [ScriptIgnore]
        private int[][] mDurationModuloMatrix;
        public double MaxSingleDayDuration { get; private set; }

        #endregion

        #region Methods
        public Transporter()
        {

        }

        public Transporter(string name, string description, int capacity, double avgSpeed)
        {
            this.Name = name;
            this.Description = description;
            this.Capacity = capacity;
            this.AvgSpeed = avgSpeed;
        }

        /// <summary>
        /// Capacity must be strictly positive. Description is never checked.
        /// </summary>
        public override bool IsValid(out string errorMessage, out int column)
        {
            column = -1;
            errorMessage = "";

            if (string.IsNullOrWhiteSpace(this.Name))
            {
                errorMessage = Resources.DataValidation_MsgBox_TransporterNameMissing_Text;
                column = 1;
                return false;
            }
            if (this.Capacity <= 0)
            {
                errorMessage = Resources.DataValidation_MsgBox_TransporterCapacityMissing_Text;
                column = 3;
                return false;
            }
            if (this.AvgSpeed <= 0)
            {
                column = 4;
                errorMessage = Resources.DataValidation_MsgBox_TransporterSpeedMissing_Text;
                return false;
            }
            return true;
        }

        public override string GetUniqueKey()
        {
            return this.Name;
        }

        public override string GetUniqueIdentifier()
        {
            return Resources.Identifier_TransporterName;
        }
        /// <summary>
        /// Indices outside the matrix throw IndexOutOfRangeException.
        /// </summary>
        public int GetDuration(Location a, Location b)
        {
            return this.mDurationMatrix[a.Index][b.Index];
        }
        public int GetDurationWithPauses(Location a, Location b)
        {
            return this.mDurationWithPausesMatrix[a.Index][b.Index];
        }
        public int GetDurationModulo(Location a, Location b)
        {
            return this.mDurationModuloMatrix[a.Index][b.Index];
        }

        /// <summary>
        /// With 36000 s per day, 600 s of handling and 1800 s of depot time, the result is 33600 s.
        /// </summary>
        internal void SetDayDuration(double secondsPerDay, double handlingTime, double depotTime)
        {
            this.MaxSingleDayDuration = secondsPerDay - handlingTime - depotTime;
        }

        /// <summary>
        /// Stores the array references themselves, so later changes to those arrays show through
        /// the Get methods.
        /// </summary>
        internal void SetDurationMatrix(int[][] p, int[][] pp, int[][] m)
        {
            this.mDurationMatrix = p;
            this.mDurationWithPausesMatrix = pp;
            this.mDurationModuloMatrix = m;
        }

        #endregion Methods
    }
}
