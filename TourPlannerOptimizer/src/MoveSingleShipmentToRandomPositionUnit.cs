/*
 * Tries to move a shipment that is alone in its tour next to a random shipment somewhere in the
 * solution. The target transporter assignment, tour and shipment position are all drawn at random,
 * redrawing until the assignment has tours and the tour has shipments. The result is accepted only
 * when the target shipment lies closer in driving time than the shipment's current DrivingTime.
 * The unit passes isChecked and tryInvalidSolutions as false to MoveShipmentsUnit.
 */
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    class MoveSingleShipmentToRandomPositionUnit : MoveShipmentsUnit
    {
        public MoveSingleShipmentToRandomPositionUnit() : base(isChecked: false, tryInvalidSolutions: false)
        {
        }

        public override SolvingUnit<Solution, InputData> Copy()
        {
            return new MoveSingleShipmentToRandomPositionUnit();
        }

        protected override bool SelectPositions(Solution solution, ReadOnlyAssignedShipment s, ReadOnlyTour t, out int newTA, out int newTour, out int newShipment)
        {
            newTA = newTour = newShipment = -1;
            // Only shipments that make up a whole tour by themselves are moved.
            if (t.Assignments.Count != 1)
                return false;

            do
            {
                // The draw repeats until it hits an assignment that has at least one tour.
                newTA = random.NextUnsynchronized(0, solution.TransporterAssignments.Count);
            }
            while (newTA == -1 || solution.TransporterAssignments[newTA].Tours.Count == 0);
            // newTour starts at -1, so at least one tour is always drawn. Drawing repeats until
            // the tour has assignments.
            while (newTour == -1 || solution.TransporterAssignments[newTA].Tours[newTour].Assignments.Count == 0)
                newTour = random.NextUnsynchronized(0, solution.TransporterAssignments[newTA].Tours.Count);
            // newShipment is an existing index, 0..Count-1, in the target tour.
            newShipment = random.NextUnsynchronized(0, solution.TransporterAssignments[newTA].Tours[newTour].Assignments.Count);

            // noch sicherstellen, dass in Frage kommende Tour nahe genug ist
            // Annahme: die sendung wird dort am kürzesten Weg abgeholt (zum Zeitpunkt der Auswahl wird die neue Position geliefert)
            if (solution.TransporterAssignments[newTA].Transporter.GetDuration(solution.TransporterAssignments[newTA].Tours[newTour].Assignments[newShipment].Shipment.Location, s.Shipment.Location) < s.DrivingTime)
                return true;

            return false;
        }
    }
}
