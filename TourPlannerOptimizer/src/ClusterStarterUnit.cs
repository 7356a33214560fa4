/*
 * Builds a starting solution: it clears the given solution and tries to place every shipment into
 * tours, using a different shipment order on each call. The first call sorts by GetFrom then
 * GetTo, the second by time-window length, and later calls shuffle; after its twentieth call the
 * unit calls Inactivate. CreateClusterSolution walks the shipments and tries, in order, to join
 * existing tours, then to open new tours where CanInsertTour allows, and finally to append tours
 * without that check. For each tour it creates, the opening shipment and a radius
 * (depot-to-location duration times a randomized relative radius) are inserted into mMiddle and
 * mRadius at the tour's position. Both arrays are passed to the solution's FitShipmentInTour and
 * FitWholeShipmentInTour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synoro.Core;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Util;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    // class to build clusters of shipments to the same time / location
    // the clusters are sequential
    internal class ClusterStarterUnit : SolvingUnit<Solution, InputData>
    {
        /// <summary>
        /// Number of completed Work calls: 0 and 1 pick fixed shipment orders, higher values pick a
        /// shuffle, and reaching 20 inactivates the unit.
        /// </summary>
        private int mCount;
        /// <summary>
        /// Per transporter assignment, by Index, the shipment that opened each tour, kept at that
        /// tour's index; the arrays are reallocated on every CreateClusterSolution run, and an
        /// assignment's list is created when it first gets a tour here.
        /// </summary>
        private List<Shipment>[] mMiddle;
        /// <summary>
        /// Parallel to mMiddle: entry k holds the depot-to-shipment-location duration times that
        /// run's radius for tour k of the assignment.
        /// </summary>
        private List<double>[] mRadius;
        /// <summary>
        /// Base relative radius; each CreateClusterSolution run scales it by a random percentage.
        /// </summary>
        private readonly double mRelRadius;
        
        private Randomizer random = new Randomizer();

        protected ClusterStarterUnit(double relRadius)
            : base(ParallelizationType.InParallel)
        {
            mRelRadius = relRadius;
        }

        public override SolvingUnit<Solution, InputData> Copy()
        {
            // Only the relative radius carries over, so a copy restarts at mCount 0 with the
            // deterministic first ordering.
            return new ClusterStarterUnit(mRelRadius);
        }

        public override bool Work(Solution s)
        {
            s.Clear();

            Shipment[] shipments = null;


            // With mCount 0, shipments stays null, so CreateClusterSolution applies its default
            // sort by GetFrom and GetTo.
            if (mCount > 1)
            {
                shipments = s.Input.Shipments.ToArray();
                random.RandomShuffleUnsynchronized(shipments);
            }
            else if (mCount == 1)
            {
                // Shortest time window (To minus From) comes first, e.g. a 2-hour window is placed
                // before an 8-hour one.
                shipments = s.Input.Shipments.OrderBy(x => (x.To - x.From).TotalSeconds).ToArray();

            }

            CreateClusterSolution(s, true, shipments);
            s.Update();

            ++mCount;

            // After 20 runs (the two fixed orders plus 18 shuffles) the unit calls Inactivate.
            if (mCount == 20)
            {
                Inactivate();
            }
            return true;
        }

        private void CreateClusterSolution(Solution s, bool findBestPosition = false, Shipment[] shipments = null)
        {
            mMiddle = new List<Shipment>[s.TransporterAssignments.Count];
            mRadius = new List<double>[s.TransporterAssignments.Count];
            // With relRadius 0.25 and a draw of 90, radius = 0.25 * 90 / 100 = 0.225, so the
            // cluster size varies between runs.
            double radius = mRelRadius * random.NextUnsynchronized(70, 131) / 100.0;

            // copying the shipments just to get the same result as the last version
            if (shipments == null)
            {
                shipments = s.Input.Shipments.OrderBy(x => x.GetFrom(s.Input, true)).ThenBy(x => x.GetTo(s.Input, true)).ToArray();
            }

            // now try to place all shipment in shipments
            foreach (Shipment sp in shipments)
            {
                // Splittable shipments are spread over several tours; each pass tries to join
                // existing tours first and restarts from there as soon as any amount was placed.
                if (sp.IsSplittable)
                {
                    // now split the shipment to reduce fragmentation
                    int restAmount = sp.Amount;


                    // first try to find a place in a used tour order by last tour end and transporter capacity desc
                    while (restAmount > 0)
                    {
                        int oldRestAmount = restAmount;

                        // Used assignments, earliest last-tour end first, then larger capacity
                        // first; any amount FitShipmentInTour adds to existing tours restarts the
                        // loop.
                        IOrderedEnumerable<TransporterAssignment> transporterAssignments = s.MutableTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x => x.Tours.Last().TourEndDate).ThenByDescending(y => y.Transporter.Capacity);
                        s.FitShipmentInTour(sp, transporterAssignments, mMiddle, mRadius, ref restAmount);
                        if (oldRestAmount != restAmount)
                        {
                            continue;
                        }
                        // now try to find a place in a used tour order by transporter capacity desc
                        var transporterAssignments2 = s.MutableTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x => x.Tours.Last().TourEndDate).ThenByDescending(y => y.Transporter.Capacity);
                        // Opens new tours in used assignments wherever CanInsertTour allows;
                        // oldRestAmount is reset afterwards, so the later progress checks only
                        // measure the unused-assignment and forced steps.
                        FitShipment(s, sp, transporterAssignments2, ref restAmount, radius);
                        if (restAmount == 0)
                        {
                            break;
                        }
                        oldRestAmount = restAmount;

                        // now try to find a place in a unused tour order by transporter capacity desc
                        var transporterAssignments3 = s.MutableTransporterAssignments.FindAll(x => x.Tours.Count == 0).OrderByDescending(y => y.Transporter.Capacity);
                        FitShipment(s, sp, transporterAssignments3, ref restAmount, radius);
                        if (oldRestAmount != restAmount)
                        {
                            continue;
                        }
                        if (restAmount > 0)
                        {
                            // now really create a new tour order by transporter capacity desc
                            var transporterAssignments4 = s.MutableTransporterAssignments.FindAll(x => x.Tours.Count == 0).OrderByDescending(y => y.Transporter.Capacity);
                            // From here tours are appended without the CanInsertTour check; this
                            // is only reached when no checked step placed any amount in this pass.
                            ForceShipment(s, sp, transporterAssignments4, ref restAmount, radius);
                            if (restAmount == 0)
                            {
                                break;
                            }
                            // now try to find a used tour order by transporter capacity desc
                            var transporterAssignments5 = s.MutableTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x => x.Tours.Last().TourEndDate).ThenByDescending(y => y.Transporter.Capacity);
                            // When no unused transporter is left, parts are appended to used ones;
                            // if no transporter can take a part, the rest stays unplanned.
                            ForceShipment(s, sp, transporterAssignments5, ref restAmount, radius);
                            // oldRestAmount was taken before the unused-assignment step, so the
                            // loop ends only when neither forced call placed anything, e.g. when
                            // both candidate lists are empty.
                            if (oldRestAmount == restAmount)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // transporter assignments sorted by last tour end and capacity
                    var transporterAssignments = s.MutableTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x => x.Tours.Last().TourEndDate).ThenBy(y => y.Transporter.Capacity);
                    
                    // Fallback chain: join an existing tour, open a checked tour in a used
                    // assignment, then in an unused one, then append unchecked to an unused one
                    // and finally to a used one; after that no further attempt is made.
                    if (!s.FitWholeShipmentInTour(sp, transporterAssignments, mMiddle, mRadius, findBestPosition))
                    {
                        if (!FitWholeShipment(s, sp, transporterAssignments, radius))
                        {
                            var transporterAssignments3 = s.MutableTransporterAssignments.FindAll(x => x.Tours.Count == 0).OrderBy(y => y.Transporter.Capacity);
                            if (!FitWholeShipment(s, sp, transporterAssignments3, radius))
                            {
                                if (!ForceWholeShipment(s, sp, transporterAssignments3, radius))
                                {
                                    ForceWholeShipment(s, sp, transporterAssignments, radius);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the whole shipment as one new tour in the first assignment whose capacity covers
        /// it and that has a feasible position, trying the end first and then earlier positions;
        /// returns false if none fits.
        /// </summary>
        private bool FitWholeShipment(Solution s, Shipment shipment, IOrderedEnumerable<TransporterAssignment> transporterAssignments, double radius)
        {
            foreach (TransporterAssignment transporterAssignment in transporterAssignments)
            {
                
                if (shipment.Amount <= transporterAssignment.Transporter.Capacity)
                {
                    // take all shipment times for new tour
                    Tour newTour = s.NewTour(shipment, transporterAssignment, shipment.Amount);

                    for (int position = transporterAssignment.Tours.Count; position >= 0; --position)
                    {
                        if (transporterAssignment.CanInsertTour(position, newTour))
                        {
                            if (mMiddle[transporterAssignment.Index] == null)
                            {
                                mMiddle[transporterAssignment.Index] = new List<Shipment>();
                                mRadius[transporterAssignment.Index] = new List<double>();
                            }
                            // Shipment and radius are inserted at the tour's own position, so
                            // index k in mMiddle and mRadius keeps matching tour k after
                            // InsertTour.
                            mMiddle[transporterAssignment.Index].Insert(position, shipment);
                            mRadius[transporterAssignment.Index].Insert(position, transporterAssignment.Transporter.GetDuration(s.Input.Depot, shipment.Location) * radius);

                            transporterAssignment.InsertTour(newTour, position);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Like FitWholeShipment but without CanInsertTour: the first assignment with enough
        /// capacity gets the tour after its last one, with its cluster entries at index Tours.Count
        /// read before the insert.
        /// </summary>
        public bool ForceWholeShipment(Solution s, Shipment shipment, IOrderedEnumerable<TransporterAssignment> transporterAssignments, double radius)
        {
            foreach (TransporterAssignment transporterAssignment in transporterAssignments)
            {
                if (shipment.Amount <= transporterAssignment.Transporter.Capacity)
                {
                    // take all shipment times for new tour
                    Tour newTour = s.NewTour(shipment, transporterAssignment, shipment.Amount);
                    
                    if (mMiddle[transporterAssignment.Index] == null)
                    {
                        mMiddle[transporterAssignment.Index] = new List<Shipment>();
                        mRadius[transporterAssignment.Index] = new List<double>();
                    }
                    mMiddle[transporterAssignment.Index].Insert(transporterAssignment.Tours.Count, shipment);
                    mRadius[transporterAssignment.Index].Insert(transporterAssignment.Tours.Count, transporterAssignment.Transporter.GetDuration(s.Input.Depot, shipment.Location) * radius);

                    transporterAssignment.InsertTour(newTour, -1);
                    return true;

                }
            }
            return false;
        }


        /// <summary>
        /// Opens new tours of up to one capacity each, trying every position from the end down to 0
        /// in each assignment, possibly several in the same one; e.g. restAmount 30 and capacity 12
        /// may yield tours of 12, 12 and 6. An assignment without tours is tried only at position
        /// 0.
        /// </summary>
        private void FitShipment(Solution s, Shipment shipment, IOrderedEnumerable<TransporterAssignment> transporterAssignments, ref int restAmount, double radius)
        {
            foreach (TransporterAssignment transporterAssignment in transporterAssignments)
            {
                for (int position = transporterAssignment.Tours.Count; position >= 0; --position)
                {
                    int amount = Math.Min(restAmount, transporterAssignment.Transporter.Capacity);

                    // take all shipment times for new tour
                    Tour newTour = s.NewTour(shipment, transporterAssignment, amount);

                    if (transporterAssignment.CanInsertTour(position, newTour))
                    {
                        if (mMiddle[transporterAssignment.Index] == null) 
                        {
                            mMiddle[transporterAssignment.Index] = new List<Shipment>();
                            mRadius[transporterAssignment.Index] = new List<double>();
                        }
                        mMiddle[transporterAssignment.Index].Insert(position, shipment);
                        mRadius[transporterAssignment.Index].Insert(position, transporterAssignment.Transporter.GetDuration(s.Input.Depot, shipment.Location) * radius);


                        transporterAssignment.InsertTour(newTour, position);
                        // restAmount is passed by ref, so the caller sees the reduced remainder.
                        restAmount -= amount;
                        if (restAmount == 0)
                        {
                            break;
                        }
                    }
                }
                if (restAmount == 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Gives each assignment, in order, one appended tour of min(restAmount, capacity) without
        /// a feasibility check until nothing remains; e.g. rest 25 with capacities 20 and 10 gives
        /// tours of 20 and 5. Any remainder stays in restAmount.
        /// </summary>
        private void ForceShipment(Solution s, Shipment shipment, IOrderedEnumerable<TransporterAssignment> transporterAssignments, ref int restAmount, double radius)
        {
            foreach (TransporterAssignment transporterAssignment in transporterAssignments)
            {
                int amount = Math.Min(restAmount, transporterAssignment.Transporter.Capacity);

                // take all shipment times for new tour
                Tour newTour = s.NewTour(shipment, transporterAssignment, amount);

                if (mMiddle[transporterAssignment.Index] == null)
                {
                    mMiddle[transporterAssignment.Index] = new List<Shipment>();
                    mRadius[transporterAssignment.Index] = new List<double>();
                }
                mMiddle[transporterAssignment.Index].Insert(transporterAssignment.Tours.Count, shipment);
                mRadius[transporterAssignment.Index].Insert(transporterAssignment.Tours.Count, transporterAssignment.Transporter.GetDuration(s.Input.Depot, shipment.Location) * radius);


                transporterAssignment.InsertTour(newTour, -1);
                restAmount -= amount;
                if (restAmount == 0)
                {
                    break;
                }
            }
        }

        

        public override string CreateName()
        {
            // The relative radius in the suffix gives the three parameterized instances distinct
            // names.
            return base.CreateName() + "(" + mRelRadius + ")";
        }

        /// <summary>
        /// Three instances whose relative radius halves each time, from 0.25 down to 0.0625; input
        /// is not used.
        /// </summary>
        public static List<SolvingUnit<Solution, InputData>> CreateParameterized(InputData input)
        {
            return new List<SolvingUnit<Solution, InputData>>
            {
                new ClusterStarterUnit(.25),
                new ClusterStarterUnit(.125),
                new ClusterStarterUnit(.0625)
            };
        }
    }
}
