/*
 * Holds where one shipment sits in a tour: its start, arrival and end times, the amount moved, and
 * three driving-time figures. ReadOnlyAssignedShipment exposes these through protected setters.
 * AssignedShipment re-declares each property with new and a public setter that writes the base
 * property, so one object can be handed out as read-only or edited through the derived type. Copy
 * always yields an editable AssignedShipment. The internal SetNewDates lets code in this assembly
 * shift the three times together.
 */
using System;


namespace Synoro.Products.TourPlanner.Model.Output {
    public class ReadOnlyAssignedShipment {
        public Input.Shipment Shipment { get; protected set; }
        public DateTime DeliveryStartDate { get; protected set; }
        public DateTime DeliveryArrivalDate { get; protected set; }
        public DateTime DeliveryEndDate { get; protected set; }
        public int Amount { get; protected set; }
        public int DrivingTime { get; protected set; }
        public int DrivingTimeWithPauses { get; protected set; }
        public int DrivingTimeModulo { get; protected set; }

        /// <summary>
        /// Lets AssignedShipment build an instance whose properties keep their default values.
        /// </summary>
        protected ReadOnlyAssignedShipment() {
        }

        protected ReadOnlyAssignedShipment(Synoro.Products.TourPlanner.Model.Input.Shipment shipment, DateTime start, DateTime arrival, DateTime end, int amount, int drivingTime, int drivingTimeWithPauses, int drivingTimeModulo) {
            this.Shipment = shipment;
            this.DeliveryStartDate = start;
            this.DeliveryArrivalDate = arrival;
            this.DeliveryEndDate = end;
            this.Amount = amount;
            this.DrivingTime = drivingTime;
            this.DrivingTimeWithPauses = drivingTimeWithPauses;
            this.DrivingTimeModulo = drivingTimeModulo;
        }

        /// <summary>
        /// Compares the three dates, Amount and DrivingTime first, then Shipment through its own
        /// Equals. DrivingTimeWithPauses and DrivingTimeModulo are not compared. This overloads
        /// rather than overrides object.Equals, so it is chosen only when the argument's static
        /// type is ReadOnlyAssignedShipment or derived. The argument must not be null.
        /// </summary>
        public bool Equals(ReadOnlyAssignedShipment a) {
            if (this.DeliveryStartDate != a.DeliveryStartDate || this.DeliveryArrivalDate != a.DeliveryArrivalDate || this.DeliveryEndDate != a.DeliveryEndDate || this.Amount != a.Amount || this.DrivingTime != a.DrivingTime) return false;
            if (!this.Shipment.Equals(a.Shipment)) return false;
            return true;
        }

        /// <summary>
        /// The change of the transporter's load at this stop: negative if this
        /// shipment is delivered (it leaves the transporter) and positive if
        /// it is picked up.
        /// </summary>
        /// <returns>negative load difference for deliveries and positive load difference for pick ups</returns>
        public int GetLoadDelta() {
            // Any type other than Delivery counts as a pickup, so an amount of 5 gives -5 for a
            // delivery and +5 for a pickup.
            if (Shipment.Type == Input.ShipmentType.Delivery) return -Amount;
            else return Amount;
        }

        /// <summary>
        /// Returns the editable subtype whatever the runtime type of this is, carrying the same
        /// eight values into a new object.
        /// </summary>
        public AssignedShipment Copy() {
            return new AssignedShipment(this.Shipment, this.DeliveryStartDate, this.DeliveryArrivalDate, this.DeliveryEndDate, this.Amount, this.DrivingTime, this.DrivingTimeWithPauses, this.DrivingTimeModulo);
        }
    }

    public class AssignedShipment : ReadOnlyAssignedShipment {
        /// <summary>
        /// Each new property hides the base one only when reached through an AssignedShipment
        /// reference. Getter and setter both use the base storage, so the read-only and editable
        /// views always show the same value.
        /// </summary>
        public new Input.Shipment Shipment {
            get { return base.Shipment; }
            set { base.Shipment = value; }
        }

        public new DateTime DeliveryStartDate {
            get { return base.DeliveryStartDate; }
            set { base.DeliveryStartDate = value; }
        }

        public new DateTime DeliveryArrivalDate {
            get { return base.DeliveryArrivalDate; }
            set { base.DeliveryArrivalDate = value; }
        }

        public new DateTime DeliveryEndDate {
            get { return base.DeliveryEndDate; }
            set { base.DeliveryEndDate = value; }
        }

        public new int Amount {
            get { return base.Amount; }
            set { base.Amount = value; }
        }

        public new int DrivingTime {
            get { return base.DrivingTime; }
            set { base.DrivingTime = value; }
        }

        public new int DrivingTimeWithPauses {
            get { return base.DrivingTimeWithPauses; }
            set { base.DrivingTimeWithPauses = value; }
        }

        public new int DrivingTimeModulo {
            get { return base.DrivingTimeModulo; }
            set { base.DrivingTimeModulo = value; }
        }

        /// <summary>
        /// Leaves Shipment null, the dates at DateTime.MinValue and the numbers at zero until they
        /// are set.
        /// </summary>
        public AssignedShipment() {
        }

        public AssignedShipment(Synoro.Products.TourPlanner.Model.Input.Shipment shipment, DateTime start, DateTime arrival, DateTime end, int amount, int drivingTime, int drivingTimeWithPauses, int drivingTimeModulo)
            : base(shipment, start, arrival, end, amount, drivingTime, drivingTimeWithPauses, drivingTimeModulo) {
        }

        /// <summary>
        /// Sets all three dates together without checking that start, arrival and end stay in
        /// order.
        /// </summary>
        internal void SetNewDates(DateTime newStart, DateTime newArrival, DateTime newEnd) {
            DeliveryStartDate = newStart;
            DeliveryArrivalDate = newArrival;
            DeliveryEndDate = newEnd;
        }
    }
}
