/*
 * Holds one tour-planning solution as a list of transporter assignments, one per input
 * transporter, and builds, scores and compares it. Copies share the list and its assignments. Two
 * ownership flags make the first mutable access copy the list or the borrowed assignments, so
 * every change must go through MutableTransporterAssignments, GetMutableTransporterAssignment or
 * the construction methods. The Create and Put methods place shipments by inserting into existing
 * tours, adding new tours that pass CanInsertTour, or forcing tours in, each strategy in its own
 * order. Update then walks every tour, re-checks the dirty ones, caches their results, and derives
 * the total invalidity, the weighted value and the hash that Equals relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Core;
using Synoro.Core.Internal;

namespace Synoro.Products.TourPlanner.Model.Output {
    /// <summary>
    /// Keeps the cached totals (value, invalidity, hash, counts, dates) beside the assignment list.
    /// The totals are only correct after Update has run on the current assignments.
    /// </summary>
    public class Solution : Synoro.Core.Solution<InputData> {

        /// <summary>
        /// Assignments in transporter order; entry i belongs to Input.Transporters[i]. A copy made
        /// by the copy constructor shares this list with its source until
        /// ChangeTransporterAssignments or GetMutableTransporterAssignment replaces it.
        /// </summary>
        private List<TransporterAssignment> mTransporterAssignments;
        /// <summary>
        /// True once this solution has its own list instance, so replacing entries cannot affect
        /// another solution. The entries may still belong to another solution.
        /// </summary>
        private bool mOwnTransporterAssignments;
        /// <summary>
        /// True once the list and every entry in it belong to this solution.
        /// ChangeTransporterAssignments then has nothing left to copy.
        /// </summary>
        private bool mOwnAllTransporterAssignments;

        /// <summary>
        /// Wraps the current list in a read-only view without copying anything, so reading never
        /// triggers copy-on-write.
        /// </summary>
        public ReadOnlyList<TransporterAssignment, ReadOnlyTransporterAssignment> TransporterAssignments {
            get {
                return new ReadOnlyList<TransporterAssignment, ReadOnlyTransporterAssignment>(mTransporterAssignments);
            }
        }
        /// <summary>
        /// Makes the list and all its assignments owned by this solution before returning it, so
        /// the caller can change them without touching the solution this one was copied from.
        /// </summary>
        public List<TransporterAssignment> MutableTransporterAssignments {
            get {
                ChangeTransporterAssignments();
                return mTransporterAssignments;
            }
        }

        /// <summary>
        /// Number of transporter assignments with at least one tour, as counted by the last Update.
        /// </summary>
        private int mTransportersNeeded {
            set;
            get;
        }
        /// <summary>
        /// Total number of tours over all assignments, as counted by the last Update.
        /// </summary>
        private int mToursNeeded {
            set;
            get;
        }
        /// <summary>
        /// Sum over tours of the calendar days between tour start date and tour end date, as
        /// counted by the last Update.
        /// </summary>
        private int mOvernights{
            set;
            get;
        }
        /// <summary>
        /// Sum of TotalDrivingTime over all tours. It feeds the value and the hash.
        /// </summary>
        private int mDrivingTime {
            set;
            get;
        }
        /// <summary>
        /// Sum of the standing times cached on each tour, recomputed for dirty tours during Update.
        /// </summary>
        private double mStandingTime {
            set;
            get;
        }

        /// <summary>
        /// Latest TourEndDate over all tours. Update resets it to DateTime.MinValue first, so with
        /// no tours it stays at that value.
        /// </summary>
        public DateTime EndDate {
            private set;
            get;
        }
        /// <summary>
        /// Earliest TourStartDate over all tours. It is reset to DateTime.MaxValue first and is
        /// used only together with EndDate for the duration ratio.
        /// </summary>
        private DateTime EarliestStartDate {
            set;
            get;
        }
        /// <summary>
        /// Sum of the per-tour invalidities plus solution-wide penalties. When it is non-zero it
        /// also carries a small share of the value, which Update adds at the end.
        /// </summary>
        private double mInvalidity;
        private double mValue;

        /// <summary>
        /// Static, so it switches the extra consistency checks in Update on or off for every
        /// Solution at once. When on, each inconsistency found calls Illegal.
        /// </summary>
        public static bool DetailedUpdate {
            set;
            get;
        }

        /// <summary>
        /// Built during Update from tour counts per position and from the totals, and returned by
        /// ComputeHashValue. Equals uses it as a quick reject before comparing assignments.
        /// </summary>
        private uint mHashValue;

        #region constructors

        /// <summary>
        /// Creates one empty assignment for each of the first numOfTransporterAssignments input
        /// transporters, passing its index. The count must not exceed Input.Transporters.Count, or
        /// the indexer fails.
        /// </summary>
        public Solution(InputData input, int numOfTransporterAssignments) : base(input) {

            SetTransporterAssignments(new List<TransporterAssignment>(numOfTransporterAssignments));
            for (int a = 0; a < numOfTransporterAssignments; a++) {
                mTransporterAssignments.Add(new TransporterAssignment(input.Transporters[a], input, this, a));
            }

            // A fresh list of fresh assignments belongs wholly to this solution, so no copy is
            // ever needed for it.
            mOwnAllTransporterAssignments = true;
        }

        /// <summary>
        /// Builds a complete starting solution: one assignment per transporter, every shipment
        /// placed with the deep strategy, then Update so the value, invalidity and hash are valid
        /// at once.
        /// </summary>
        public Solution(InputData input) : this(input, input.Transporters.Count) {

            CreateDeepSolution();
            Update();
        }

        /// <summary>
        /// Shallow copy: the assignment list object is shared with s. Both ownership flags keep
        /// their default false, so the first mutable access in either direction copies what it
        /// changes instead of altering s.
        /// </summary>
        public Solution(Solution s) : base(s) {

            mTransporterAssignments = s.mTransporterAssignments;

            mInvalidity = s.mInvalidity;
            mValue = s.mValue;

            mDrivingTime = s.mDrivingTime;
            mStandingTime = s.mStandingTime;
            mHashValue = s.mHashValue;
            mTransportersNeeded = s.mTransportersNeeded;
            mToursNeeded = s.mToursNeeded;
            mOvernights = s.mOvernights;

            EndDate = s.EndDate;
            EarliestStartDate = s.EarliestStartDate;
        }

        /// <summary>
        /// Copy-on-write for the whole list. If the list is not owned, every assignment is copied
        /// into a new list. If the list is owned, only the entries whose Solution is another
        /// instance are replaced by copies. Either way the flag then records full ownership, so
        /// later calls return at once.
        /// </summary>
        private void ChangeTransporterAssignments() {
            if (!mOwnAllTransporterAssignments) {
                int count = mTransporterAssignments.Count;
                if (!mOwnTransporterAssignments) {
                    List<TransporterAssignment> tanew = new List<TransporterAssignment>(count);
                    for (int a = 0; a < count; a++) {
                        tanew.Add(mTransporterAssignments[a].Copy(this));
                    }
                    SetTransporterAssignments(tanew);
                } else {
                    for (int a = 0; a < count; a++) {
                        if (mTransporterAssignments[a].Solution != this) {
                            mTransporterAssignments[a] = mTransporterAssignments[a].Copy(this);
                        }
                    }
                }
                mOwnAllTransporterAssignments = true;
            }


        }
        #endregion
        /// <summary>
        /// Installs a list this solution now owns. It does not touch mOwnAllTransporterAssignments,
        /// because the entries may still belong to another solution.
        /// </summary>
        private void SetTransporterAssignments(List<TransporterAssignment> assignments) {

            mTransporterAssignments = assignments;
            mOwnTransporterAssignments = true;
        }

        #region mutable accessor methods

        /// <summary>
        /// Copy-on-write for a single entry. A borrowed list is first copied shallowly (same
        /// entries, new list), then only the entry at index is replaced by a copy if another
        /// solution owns it. Other entries stay shared, which is cheaper than
        /// ChangeTransporterAssignments when one transporter is edited.
        /// </summary>
        private TransporterAssignment GetMutableTransporterAssignment(ReadOnlyTransporterAssignment ta, int index) {

            if (!mOwnTransporterAssignments) {
                SetTransporterAssignments(new List<TransporterAssignment>(mTransporterAssignments));
            }
            TransporterAssignment newta = mTransporterAssignments[index];
            if (!ReferenceEquals(newta.Solution, this)) {
                newta = newta.Copy(this);
                mTransporterAssignments[index] = newta;
            }
            return newta;

        }

        /// <summary>
        /// Returns the assignment at index, owned by this solution and safe to modify.
        /// </summary>
        public TransporterAssignment GetMutableTransporterAssignment(int index) {

            return GetMutableTransporterAssignment(mTransporterAssignments[index], index);
        }

        /// <summary>
        /// Uses the index stored in the read-only assignment to find the slot, so ta must come from
        /// this solution's list layout.
        /// </summary>
        public TransporterAssignment GetMutableTransporterAssignment(ReadOnlyTransporterAssignment ta) {
            return GetMutableTransporterAssignment(ta, ta.Index);
        }

        #endregion

        /// <summary>
        /// Empties every assignment while keeping one per transporter.
        /// </summary>
        public void Clear() {

            // With an owned list, assignments that belong to this solution and have tours are
            // cleared in place. Every other slot gets a new empty assignment, so a borrowed
            // assignment is never changed.
            if (mOwnTransporterAssignments) {
                for (int index = 0; index < mTransporterAssignments.Count; index++) {
                    TransporterAssignment ta = mTransporterAssignments[index];
                    if (ReferenceEquals(ta.Solution, this) && ta.Tours.Count > 0) {
                        ta.MutableTours.Clear();
                    } else {
                        mTransporterAssignments[index] = new TransporterAssignment(mTransporterAssignments[index].Transporter, Input, this, index);
                    }
                }
            } else {
                // With a borrowed list, a new list of empty assignments is built, so the shared
                // list and its entries stay unchanged.
                int count = mTransporterAssignments.Count;
                List<TransporterAssignment> tas = new List<TransporterAssignment>(count);
                for (int a = 0; a < count; a++) {
                    tas.Add(new TransporterAssignment(mTransporterAssignments[a].Transporter, Input, this, a));
                }
                mOwnAllTransporterAssignments = true;
                SetTransporterAssignments(tas);
            }
        }

        /// <summary>
        /// Returns the hash cached by the last Update; it is not recomputed here.
        /// </summary>
        public override uint ComputeHashValue() {

            return mHashValue;
        }

        /// <summary>
        /// Produces a cheap copy that shares the assignment list, as described at the copy
        /// constructor.
        /// </summary>
        public override Synoro.Core.Solution<InputData> Copy() {

            return new Solution(this);
        }

        /// <summary>
        /// The explicit cast assumes sol is this Solution type; any other subclass throws
        /// InvalidCastException. The cheap checks on value, count and cached hash come first, and
        /// the assignment-by-assignment comparison runs only when all three match.
        /// </summary>
        public override bool Equals(Synoro.Core.Solution<InputData> sol) {
            Solution s = (Solution)sol;
            if (mValue != s.Value || mTransporterAssignments.Count != s.mTransporterAssignments.Count || ComputeHashValue() != s.ComputeHashValue()) return false;

            for (int a = 0; a < mTransporterAssignments.Count; a++) {

                if (!mTransporterAssignments[a].Equals(s.mTransporterAssignments[a])) {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Cached by Update; zero means no violation was counted.
        /// </summary>
        public override double Invalidity {
            get {
                return mInvalidity;
            }
        }

        /// <summary>
        /// Cached by Update. It is the negated weighted cost, so higher means less cost; before the
        /// first Update it is 0.
        /// </summary>
        public override double Value {
            get {
                return mValue;
            }
        }

        #region initialization of solutions

        /// <summary>
        /// Wide strategy: each shipment prefers new tours, including on transporters not yet in
        /// use, before filling spare room in existing tours. Without an explicit array, shipments
        /// are taken in order of their from value, then their to value, so placement is repeatable.
        /// </summary>
        public void CreateWideSolution(bool findBestPosition = false, Shipment[] shipments = null) {
            // Takes ownership of all assignments first, because the Put methods change them
            // directly through the list.
            ChangeTransporterAssignments();

            if (shipments == null) {
                shipments = Input.Shipments.OrderBy(x => x.GetFrom(Input)).ThenBy(x => x.GetTo(Input)).ToArray();
            }
            foreach (Shipment s in shipments) {
                PutShipmentInWideSolution(s, findBestPosition);
            }
        }

        /// <summary>
        /// Places one shipment in the wide order. Splittable shipments may be cut into several
        /// assignments; whole shipments go to exactly one place.
        /// </summary>
        public void PutShipmentInWideSolution(Shipment s, bool findBestPosition) {
            if (s.IsSplittable) {
                int restAmount = s.Amount;
                // Phase one creates new tours, first on empty transporters with the largest
                // capacity first, then on used ones ordered by last tour end. It repeats while any
                // unit was placed, since each pass adds new tours and changes which transporters
                // count as used.
                while (restAmount != 0) {
                    int lastRestAmount = restAmount;
                    //try fill tour-free TAs with max capacity
                    IOrderedEnumerable<TransporterAssignment> tasSort = mTransporterAssignments.FindAll(x => x.Tours.Count == 0).OrderByDescending(y => y.Transporter.Capacity);
                    // Both filter lists are rebuilt on every pass, because an insertion can move a
                    // transporter from the empty group to the used group.
                    FitShipment(s, tasSort, ref restAmount);
                    if (restAmount == 0) return;

                    //try fill tour-bearing TAS with max capacity
                    tasSort = mTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x => x.Tours.Last().TourEndDate).ThenByDescending(y => y.Transporter.Capacity);
                    FitShipment(s, tasSort, ref restAmount);
                    //None of these attempts were successfull
                    if (lastRestAmount == restAmount) {
                        break;
                    }

                }

                //All free spaces have been used. Now try each tour- bearing TAs. looking for spaces left in tours.
                while (restAmount != 0) {
                    int coldrestamount = restAmount;
                    IOrderedEnumerable<TransporterAssignment> tasSort = mTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x => x.Tours.Last().TourEndDate).ThenByDescending(y => y.Transporter.Capacity);
                    FitShipmentInTour(s, tasSort, null, null, ref restAmount);
                    if (coldrestamount == restAmount) {
                        break;
                    }
                }

                //Empty spaces in tours have been exhausted, but amount is still not reached
                //No loss-tolerant fit attempt was successfull. Try forcing  the solution using the rest amount. 
                while (restAmount != 0) {
                    int lastRestAmount = restAmount;
                    IOrderedEnumerable<TransporterAssignment> tasSort = mTransporterAssignments.FindAll(x => x.Tours.Count == 0).OrderByDescending(y => y.Transporter.Capacity);
                    ForceShipment(s, tasSort, ref restAmount);
                    if (restAmount == 0) return;

                    tasSort = mTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x=>x.Tours.Last().TourEndDate).ThenByDescending(y=>y.Transporter.Capacity);
                    ForceShipment(s, tasSort, ref restAmount);
                    if (lastRestAmount == restAmount) {
                        break;
                    }
                }
                return;


            } else {
                // Empty transporters are sorted by ascending capacity, so the smallest one that
                // can carry the whole amount is chosen first.
                IOrderedEnumerable<TransporterAssignment> freeTas = mTransporterAssignments.FindAll(x => x.Tours.Count == 0).OrderBy(y => y.Transporter.Capacity);

                if (!FitWholeShipment(s, freeTas)) {
                    // This ordered sequence is used for up to three attempts. The FindAll list
                    // stays fixed, but each enumeration sorts again, which matters only if an
                    // earlier attempt changed tours, and a failed attempt changes none.
                    IOrderedEnumerable<TransporterAssignment> tourTas = mTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x => x.Tours.Last().TourEndDate).ThenBy(y => y.Transporter.Capacity);
                    if (!FitWholeShipment(s, tourTas)) {
                        if (!FitWholeShipmentInTour(s, tourTas, null, null, findBestPosition)) {
                            // Forcing tries an empty transporter first and a used one only after
                            // that. Neither checks time windows, only that capacity is at least
                            // the amount.
                            if (!ForceWholeShipment(s, freeTas)) {
                                ForceWholeShipment(s, tourTas);
                            }
                        }


                    }
                }
            }


        }
        /// <summary>
        /// Deep strategy: each shipment prefers being added into tours that already exist, then new
        /// tours on used transporters, and only then empty transporters. This tends to use fewer
        /// transporters than the wide strategy. The default shipment order and the ownership step
        /// match CreateWideSolution.
        /// </summary>
        public void CreateDeepSolution(bool findBestPosition = false, Shipment[] shipments = null) {

            ChangeTransporterAssignments();

            if (shipments == null) {
                shipments = Input.Shipments.OrderBy(x => x.GetFrom(Input)).ThenBy(x => x.GetTo(Input)).ToArray();
            }
            foreach (Shipment s in shipments) {
                PutShipmentInDeepSolution(s, findBestPosition);
            }
        }

        /// <summary>
        /// Places one shipment in the deep order, with the same splittable and whole-shipment split
        /// as the wide version.
        /// </summary>
        public void PutShipmentInDeepSolution(Shipment s, bool findBestPosition) {
            if (s.IsSplittable) {
                int restAmount = s.Amount;
                // First fills free room in existing tours. When no transporter has a tour yet, the
                // pass places nothing and the loop ends at once.
                while (restAmount != 0) {
                    int lastRestAmount = restAmount;
                    IOrderedEnumerable<TransporterAssignment> tasSort;

                    //try fill tour-bearing TAS with max capacity
                    tasSort = mTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x => x.Tours.Last().TourEndDate).ThenByDescending(y => y.Transporter.Capacity);
                    FitShipmentInTour(s, tasSort, null, null, ref restAmount);
                    if (lastRestAmount == restAmount) {
                        break;
                    }
                }

                // Then adds new tours, on used transporters before empty ones, so new transporters
                // come into use only when the used ones cannot take more.
                while (restAmount != 0) {
                    int lastRestAmount = restAmount;
                    IOrderedEnumerable<TransporterAssignment> tasSort;

                    //try new tours in tour-bearing TAs
                    tasSort = mTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x => x.Tours.Last().TourEndDate).ThenByDescending(y => y.Transporter.Capacity);
                    FitShipment(s, tasSort, ref restAmount);
                    if (restAmount == 0) return;
                    //try fill tour-free TAs with max capacity
                    tasSort = mTransporterAssignments.FindAll(x => x.Tours.Count == 0).OrderByDescending(y => y.Transporter.Capacity);
                    FitShipment(s, tasSort, ref restAmount);
                    //None of these attempts were successfull
                    if (lastRestAmount == restAmount) {
                        break;
                    }

                }

                //No loss-tolerant fit attempt was successfull. Try forcing  the solution using the rest amount. 
                while (restAmount != 0) {
                    int lastRestAmount = restAmount;
                    IOrderedEnumerable<TransporterAssignment> tasSort = mTransporterAssignments.FindAll(x => x.Tours.Count == 0).OrderByDescending(y => y.Transporter.Capacity);
                    ForceShipment(s, tasSort, ref restAmount);
                    if (restAmount == 0) return;

                    tasSort = mTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x => x.Tours.Last().TourEndDate).ThenByDescending(y => y.Transporter.Capacity);
                    ForceShipment(s, tasSort, ref restAmount);
                    if (lastRestAmount == restAmount) {
                        break;
                    }
                }
                return;


            } else {
                //Deepening phase: First try to fit in existing tours
                IOrderedEnumerable<TransporterAssignment> tourTas;
                // Used transporters are ordered by the end date of their last tour, then by
                // ascending capacity.
                tourTas = mTransporterAssignments.FindAll(x => x.Tours.Count > 0).OrderBy(x => x.Tours.Last().TourEndDate).ThenBy(y => y.Transporter.Capacity);



                // Whole shipments first try insertion into an existing tour. findBestPosition
                // decides between the first feasible position and the one with the least added
                // driving time.
                if (!FitWholeShipmentInTour(s, tourTas, null, null, findBestPosition)) {
                    // Widening phase: Then try to fit in existing transporters, but as new tours
                    if (!FitWholeShipment(s, tourTas)) {
                        //Then try new tours in tour-free transporters

                        IOrderedEnumerable<TransporterAssignment> tasSort = mTransporterAssignments.FindAll(x => x.Tours.Count == 0).OrderBy(y => y.Transporter.Capacity);
                        if (!FitWholeShipment(s, tasSort)) {

                            //Forcing phase: none of the methods before suceeded in bearing the shipment. Forcing lack of capacity as last attempt.
                            if (ForceWholeShipment(s, tasSort)) {
                                return;
                            } else {
                                ForceWholeShipment(s, tourTas);
                            }
                        }
                    }
                }
            }



        }

        /// <summary>
        /// Inserts the whole shipment as one assignment into an existing tour. Transporters are
        /// taken in the given order and tours from last to first. When middle is non-null, a tour
        /// is only considered if the duration from middle[ta.Index][tour].Location to the shipment
        /// is within radius[ta.Index][tour]. The two arrays must then be indexed the same way as
        /// the tours. Returns whether an insertion happened.
        /// </summary>
        public bool FitWholeShipmentInTour(Shipment s, IOrderedEnumerable<TransporterAssignment> transporterAssignments, List<Shipment>[] middle, List<double>[] radius, bool findBestPosition = false) {

            TransporterAssignment chosenTA = null;
            int chosenTour = -1, chosenPosition = -1;

            // Smallest added driving time seen so far. It is only used when findBestPosition is
            // true.
            int minInsertion = int.MaxValue;

            foreach (TransporterAssignment ta in transporterAssignments) {
                ReadOnlyList<Tour,ReadOnlyTour> tours = ta.Tours;
                for (int tourPosition = tours.Count - 1; tourPosition >= 0; tourPosition--) {
                    if (middle == null || (ta.Transporter.GetDuration(middle[ta.Index][tourPosition].Location, s.Location) <= radius[ta.Index][tourPosition])) {
                        // Int32.MinValue is the not-yet-searched marker. It is turned into -1
                        // below so the first search starts at position 0. A real -1 from the
                        // search means no further position exists and ends the loop.
                        int assignmentPosition = Int32.MinValue;
                        tours = ta.Tours;
                        ReadOnlyTour tour = tours[tourPosition];
                        // The search resumes one past the last position found, so each feasible
                        // position in the tour is visited once. The loop also ends once a position
                        // reaches NrAssignments, the append position.
                        while (assignmentPosition != -1 && assignmentPosition < tour.NrAssignments) {
                            if (assignmentPosition == Int32.MinValue) {
                                assignmentPosition = -1;
                            }
                            //Look for further positions with least driving time insertion
                            assignmentPosition = ta.FirstAssignmentInsertPosition(tourPosition, s, s.Amount, assignmentPosition + 1, -1);
                            if (assignmentPosition!=-1) {

                                // Without the best-position search, the first feasible position
                                // found is used at once, and the remaining transporters and tours
                                // are not examined.
                                if (!findBestPosition) {
                                    //End search by inserting if the first free position was found. If you would go on, you might find another position, but you would be much slower! (You have to agree)
                                    ta.InsertAssignment(s, s.Amount, tourPosition, assignmentPosition);
                                    return true;
                                }
                                int insertionDrivingTime = tour.GetDrivingTimeDifference(assignmentPosition, s);
                                // The strict comparison keeps the earliest candidate on ties, so
                                // transporter order and the last-tour-first order decide between
                                // equal insertion costs.
                                if (insertionDrivingTime < minInsertion) {
                                    minInsertion = insertionDrivingTime;
                                    chosenTA = ta;
                                    chosenTour = tourPosition;
                                    chosenPosition = assignmentPosition;
                                }
                            }
                        }
                    }
                }
            }
            // The chosen values stay at -1 and null unless some position was recorded, so this
            // only inserts when the best-position search found a candidate.
            if (chosenPosition != -1) {
                chosenTA.InsertAssignment(s, s.Amount, chosenTour, chosenPosition);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds parts of a splittable shipment into existing tours, with the same transporter
        /// order, tour order and radius filter as FitWholeShipmentInTour. Each tour gets at most
        /// one new assignment per call, and restAmount is reduced by what was placed.
        /// </summary>
        public void FitShipmentInTour(Shipment s, IOrderedEnumerable<TransporterAssignment> transporterAssignments, List<Shipment>[] middle, List<double>[] radius, ref int restAmount) {

            foreach (TransporterAssignment ta in transporterAssignments) {
                for (int tourPosition = ta.Tours.Count - 1; tourPosition >= 0; tourPosition--) {
                    if (middle == null || ta.Transporter.GetDuration(middle[ta.Index][tourPosition].Location, s.Location) <= radius[ta.Index][tourPosition]) {
                        //Look for first insert position

                        int assignmentPosition = ta.FirstAssignmentInsertPosition(tourPosition, s, 1, 0, -1);

                        if (assignmentPosition != -1) {
                            // Example: restAmount 10 and GetMaxAddLoadAt returns 4, so 4 units are
                            // inserted and 6 remain for later tours or passes. A position with no
                            // spare load gives 0 and is skipped.
                            int fitAmount = Math.Min(restAmount, ta.Tours[tourPosition].GetMaxAddLoadAt(assignmentPosition));
                            if (fitAmount > 0) {
                                ta.InsertAssignment(s, fitAmount, tourPosition, assignmentPosition);
                                restAmount -= fitAmount;
                                if (restAmount == 0) {
                                    return;
                                }
                            }

                        }
                    }
                }
                if (restAmount == 0) {
                    return;
                }
            }

        }

        /// <summary>
        /// Places the whole shipment as a new one-assignment tour on the first transporter whose
        /// capacity covers the amount and where CanInsertTour accepts the tour. Transporters with
        /// less capacity are skipped without a tour being built.
        /// </summary>
        private bool FitWholeShipment(Shipment s, IOrderedEnumerable<TransporterAssignment> transporterAssignments) {
            foreach (TransporterAssignment ta in transporterAssignments) {
                if (s.Amount <= ta.Transporter.Capacity) {
                    Tour newTour = NewTour(s, ta, s.Amount);
                    ReadOnlyList<Tour, ReadOnlyTour> tours = ta.Tours;
                    // Positions run from Tours.Count, after the last tour, down to 0, so appending
                    // is tried before any insertion between existing tours. The same new tour
                    // object is tested at each position.
                    for (int tourPosition = tours.Count; tourPosition >= 0; tourPosition--) {

                        if (ta.CanInsertTour(tourPosition, newTour)) {
                            ta.InsertTour(newTour, tourPosition);
                            return true;
                        }

                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Like FitWholeShipment, but without the CanInsertTour check: the first transporter with
        /// enough capacity gets the tour at position -1. Returns false only if no transporter's
        /// capacity covers the amount.
        /// </summary>
        public bool ForceWholeShipment(Shipment s, IOrderedEnumerable<TransporterAssignment> transporterAssignments) {
            foreach (TransporterAssignment ta in transporterAssignments) {
                if (s.Amount <= ta.Transporter.Capacity) {
                    Tour newTour = NewTour(s, ta, s.Amount);
                    ta.InsertTour(newTour, -1);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits a shipment into new tours, each at most the transporter's capacity. Several tours
        /// may go to one transporter at different positions; positions are tried from the end down
        /// to 0. Example: 25 units on a transporter of capacity 10 whose positions all accept give
        /// tours of 10, 10 and 5.
        /// </summary>
        private void FitShipment(Shipment s, IOrderedEnumerable<TransporterAssignment> transporterAssignments, ref int restAmount) {
            foreach (TransporterAssignment ta in transporterAssignments) {
                ReadOnlyList<Tour, ReadOnlyTour> tours = ta.Tours;
                for (int tourPosition = tours.Count; tourPosition >= 0; tourPosition--) {
                    int fitAmount = Math.Min(restAmount, ta.Transporter.Capacity);
                    // A new tour is built for each position tried, because an inserted tour object
                    // cannot be reused for the next part.
                    Tour newTour = NewTour(s, ta, fitAmount);
                    if (ta.CanInsertTour(tourPosition, newTour)) {
                        ta.InsertTour(newTour, tourPosition);
                        restAmount -= fitAmount;
                        if (restAmount == 0) {
                            break;
                        }
                    }
                }
                if (restAmount == 0) {
                    return;
                }
            }
        }

        /// <summary>
        /// Gives each transporter in the given order one forced tour of up to its capacity, with no
        /// CanInsertTour check. Example: 25 units with capacities 10 and 8 place 10 and 8 and leave
        /// 7, which the calling loop handles on its next pass.
        /// </summary>
        private void ForceShipment(Shipment s, IOrderedEnumerable<TransporterAssignment> transporterAssignments, ref int restAmount) {
            foreach (TransporterAssignment ta in transporterAssignments) {
                int fitAmount = Math.Min(restAmount, ta.Transporter.Capacity);
                Tour newTour = NewTour(s, ta, fitAmount);
                ta.InsertTour(newTour, -1);
                restAmount -= fitAmount;
                if (restAmount == 0) {
                    return;
                }
            }
        }


        /// <summary>
        /// Builds a tour for the transporter holding a single assignment of amount units. It is not
        /// yet added to ta; the caller inserts it.
        /// </summary>
        public Tour NewTour(Shipment s, TransporterAssignment ta, int amount) {
            Transporter transporter = ta.Transporter;
            Tour newTour = new Tour(Input, transporter); 
            newTour.AddAssignment(s, amount);
            return newTour;
        }
        #endregion

        /// <summary>
        /// Returns the assignments with at least one tour, in transporter order, as read-only views
        /// of the current entries.
        /// </summary>
        public List<ReadOnlyTransporterAssignment> GetUsedTransporterAssignments() {

            List<ReadOnlyTransporterAssignment> usedtransporterassignments = new List<ReadOnlyTransporterAssignment>();
            for (int a = 0; a < mTransporterAssignments.Count; a++) {
                ReadOnlyTransporterAssignment ta = mTransporterAssignments[a];
                if (ta.Tours.Count != 0) {
                    usedtransporterassignments.Add(ta);
                }
            }
            return usedtransporterassignments;
        }

        /// <summary>
        /// Recomputes the cached totals without building a violation list.
        /// </summary>
        public void Update() {
            Update(false);
        }

        /**
    * Checks loads, assignments and visits for all transporters and tours.
    * 
    * Also computes the invalidity for each tour, the overall invalidity and the value,
    * and the needed hashValue.
    */
        public List<TourViolationInformation> Update(bool updateErrorsList, bool allDirty = false) {
            
            // The list exists only on request. Every Add below is therefore guarded by
            // updateErrorsList.
            List<TourViolationInformation> errors =  updateErrorsList? new List<TourViolationInformation>(): null;

            
            // initialize information needed for the solution's value
            mToursNeeded = 0;
            // All running totals are reset, so Update always recomputes from scratch, including
            // for tours whose own cached values are reused.
            mHashValue = 0;
            int assignedAmount = 0;
            mDrivingTime = 0;
            mStandingTime = 0;

            EndDate = DateTime.MinValue;
            EarliestStartDate = DateTime.MaxValue;

            mInvalidity = 0;
            // Double.MinValue stands for the value while it is being computed; the real value is
            // assigned at the end.
            mValue = Double.MinValue;

            mTransportersNeeded = 0;
            mOvernights = 0;

            // only needed for check
            int[] actualAmount = null;

            // With allDirty every tour is rewritten, so the whole list and every assignment are
            // made this solution's own first.
            if (allDirty) ChangeTransporterAssignments();

            // Each shipment's expected net load starts at minus its amount for deliveries and plus
            // its amount otherwise. Subtracting each assignment's load delta below must bring
            // every entry to exactly zero, or the final check marks the solution illegal.
            if (DetailedUpdate) {
                actualAmount = new int[Input.Shipments.Count];
                for (int i = 0; i < Input.Shipments.Count; i++) {
                    if (Input.Shipments[i].Type == ShipmentType.Delivery) {
                        actualAmount[i] = -Input.Shipments[i].Amount;
                    } else {
                        actualAmount[i] = Input.Shipments[i].Amount;
                    }
                }
            }

            // Counts in step with i. It checks that position i holds the assignment of
            // Input.Transporters[i].
            int taNumber = 0;

            // for all transporter assignments do
            for (int i = 0; i < mTransporterAssignments.Count; i++) {

                // get transporter assignment
                TransporterAssignment ta = mTransporterAssignments[i];

                // Check mode: a copy whose tours are recomputed must equal the stored assignment.
                // A difference means the stored tour data was out of date.
                if (DetailedUpdate) {
                    TransporterAssignment cp = ta.Copy(this);
                    cp.UpdateTours();
                    if (!cp.Equals(ta)) {
                        Illegal();
                    }
                    if (!ReferenceEquals(ta.Transporter, Input.Transporters[taNumber])) {
                        Illegal();
                    }
                }

                // get all tours
                ReadOnlyList<Tour,ReadOnlyTour> tours = ta.Tours;

                // Example: 3 tours at position 2 add 3*2*0x100000. The same tour counts at
                // different positions therefore give different hashes.
                mHashValue += (uint)(tours.Count * i * 0x100000);
                //Prima ausgedacht. Misst die Reihenfolge der TAS.

                if (tours.Count != 0) {
                    mTransportersNeeded++;
                    mToursNeeded += tours.Count;
                    // Pause and maximum-driving-time violations are counted per transporter and go
                    // straight into the solution total, not into any tour's cached invalidity.
                    if (Input.ObservePauses) {
                        int pauseViolations = ta.GetNrDrivingTimeViolations(this);
                        if (pauseViolations > 0) {
                            IncreaseInvalidity(pauseViolations);
                        }
                    }

                    foreach (int t in ta.GetDrivingTimeList()) {
                        if (t > Input.MaxDrivingTime) {
                            IncreaseInvalidity(1);
                        }
                    }

                    // This starting value matters only when the first tour is clean; dirty tours
                    // set it from GetPreviousStop and the tour start.
                    DateTime previousStop = tours[0].TourStartDate;

                    for (int j = 0; j < tours.Count; j++) {
                        
                        // there is at least one assignment in this tour
                        ReadOnlyTour t = tours[j];
                        // Example: 4 assignments in tour 1 add 4 to the hash; tour 0 adds nothing
                        // whatever its size.
                        mHashValue += (uint)(t.NrAssignments * j);
                        // With allDirty the tour is taken through the mutable accessor, so the
                        // cast and the cached-value write-back below act on an object this
                        // solution owns.
                        if (allDirty) t = GetMutableTransporterAssignment(i).MutableTours[j];

                        if (DetailedUpdate) {
                            if (t.NrAssignments > 0 && t.TimeValidity) {
                                if (t.RetourStart < t.Assignments.Last().DeliveryEndDate) {
                                    Illegal();
                                }
                            }
                            if (t.NrAssignments == 0) {
                                Illegal();
                            }
                            if (!ReferenceEquals(t.Transporter, ta.Transporter)) {
                                Illegal();
                            }
                            if (t.NrAssignments != 0){
                                if (t.LastDrivingTime != t.Transporter.GetDuration(t.Assignments.Last().Shipment.Location, Input.Depot)) {
                                    Illegal();
                                }
                            }


                            // Recomputes whether the tour should allow overnights. With the
                            // Limited setting, a tour allows overnights as soon as one of its
                            // shipments alone needs longer than the transporter's single-day
                            // maximum. The result must match the flag stored on the tour.
                            bool isOvernightAllowed=false;
                            if (Input.IsOvernightAllowed == OvernightConfiguration.Allowed) {
                                isOvernightAllowed = true;
                            }else if (Input.IsOvernightAllowed == OvernightConfiguration.Limited) {
                                for (int a2 = 0; a2 < t.NrAssignments; a2++) {
                                    if (t.Assignments[a2].Shipment.SingleTourDuration(Input, t.Transporter) > t.Transporter.MaxSingleDayDuration) {
                                        isOvernightAllowed = true;
                                        break;
                                    }
                                }

                            }
                            if (t.IsOvernightAllowed != isOvernightAllowed) {
                                Illegal();
                            }
                        }

                        int invalidity = 0;
                        double standingTime = 0;
                        Tour realT = null;
                        // break, if this tour is unmodified and this operation is not a check
                        if (!allDirty && !DetailedUpdate && !t.IsDirty) {
                            assignedAmount += t.InitialLoad + t.EndLoad;
                            // else: update need to be performed
                        } else {
                            // The tour is cast to the writable Tour, both for the violation
                            // records and for storing the recomputed cached values.
                            realT = (Tour)t;
                            previousStop = ta.GetPreviousStop(j);
                            // Each failed check raises the tour's local invalidity count by 1.
                            // Checks that also call Illegal mark an internal inconsistency rather
                            // than only a planning violation.
                            if (!t.TimeValidity) {
                                IncreaseInvalidity(ref invalidity);
                                if (updateErrorsList) {
                                    errors.Add(new TourViolationInformation(realT, ViolationType.Unplannable){IsResolvable=false});
                                }
                                
                            }
                            if (t.TourEndDate < t.TourArrivalDate) { 
                                IncreaseInvalidity(ref invalidity);
                                Illegal();
                                if (updateErrorsList) {
                                    errors.Add(new TourViolationInformation(realT, ViolationType.Internal));
                                }
                                
                            }

                            // The load at tour start and the load at tour end must each fit the
                            // transporter's capacity.
                            if (t.InitialLoad > t.Transporter.Capacity) {
                                IncreaseInvalidity(ref invalidity);
                                if (updateErrorsList) {
                                    errors.Add(new TourViolationInformation(realT, ViolationType.AmountCapacity));
                                }
                                
                            }
                            if (t.EndLoad > t.Transporter.Capacity) {
                                IncreaseInvalidity(ref invalidity);
                                if (updateErrorsList) {
                                    errors.Add(new TourViolationInformation(realT, ViolationType.AmountCapacity));
                                }
                                
                            }

                            // From here previousStop follows the tour's own timeline: the first
                            // assignment must not start before the tour start, and each later one
                            // not before the previous assignment's delivery end.
                            previousStop = t.TourStartDate;
                            if (DateTime.Compare(t.TourStartDate, t.TourArrivalDate) > 0) {
                                IncreaseInvalidity(ref invalidity);
                                Illegal();
                                if (updateErrorsList) {
                                    errors.Add(new TourViolationInformation(realT, ViolationType.Internal));
                                }
                                
                            }
                            if (DateTime.Compare(t.TourArrivalDate, t.TourEndDate) > 0) {
                                IncreaseInvalidity(ref invalidity);
                                Illegal();
                                if (updateErrorsList) {
                                    errors.Add(new TourViolationInformation(realT, ViolationType.Internal));
                                }
                                
                            }
                            // The return to the depot must fall within the working-day hours set
                            // by the input.
                            if (t.TourArrivalDate.TimeOfDay > Input.DayEndTime() || t.TourArrivalDate.TimeOfDay < Input.DayStartTime()) {
                                IncreaseInvalidity(ref invalidity);
                                if (updateErrorsList) {
                                    errors.Add(new TourViolationInformation(realT, ViolationType.Internal));
                                }
                                
                            }
                            // A tour that ends on a later calendar date than it starts is only
                            // valid if the tour allows overnights.
                            if (t.TourStartDate.Date != t.TourEndDate.Date && !t.IsOvernightAllowed) {
                                IncreaseInvalidity(ref invalidity);
                                if (updateErrorsList) {
                                    errors.Add(new TourViolationInformation(realT, ViolationType.Overnight));
                                }
                                
                            }
                            if (t.TourStartDate.TimeOfDay < Input.DayStartTime() || t.TourEndDate.TimeOfDay>Input.DayEndTime()) {
                                IncreaseInvalidity(ref invalidity);
                                if (updateErrorsList) {
                                    errors.Add(new TourViolationInformation(realT, ViolationType.Unplannable));
                                }
                                
                            }

                            // Standing time is summed per assignment index k below, plus the entry
                            // at index NrAssignments.
                            standingTime += t.ComputeStandingTime(t.NrAssignments);
                            
                            int actualIL = 0;
                            int actualEL = 0;

                            // Starts from the last driving time, the leg after the final
                            // assignment, and adds each assignment's leg. The sum must equal the
                            // tour's TotalDrivingTime, which is checked after the loop.
                            int actualDrivingTime = t.LastDrivingTime;
                            // for all assignmentes do
                            for (int k = 0; k < t.NrAssignments; k++) {
                                // get assignment

                                ReadOnlyAssignedShipment asgns = t.Assignments[k];
                                actualDrivingTime += asgns.DrivingTime;

                                // Start equal to arrival means a leg of no driving time. That is
                                // only accepted when the previous stop is the same location
                                // object, or is so close that distance divided by average speed is
                                // below 1. The first assignment always drives from the depot, so a
                                // zero leg there is always flagged.
                                if (asgns.DeliveryStartDate == asgns.DeliveryArrivalDate) {
                                    if (k == 0 || (!ReferenceEquals(t.Assignments[k - 1].Shipment.Location, asgns.Shipment.Location) && Input.GetDistance(t.Assignments[k - 1].Shipment.Location, asgns.Shipment.Location) / t.Transporter.AvgSpeedMS >= 1)) {
                                        IncreaseInvalidity(ref invalidity);
                                        Illegal();
                                        if (updateErrorsList) {
                                            errors.Add(new TourViolationInformation(realT, ViolationType.Internal));
                                        }
                                        
                                    }
                                }
                                // With a non-zero handling time, an assignment reached by driving
                                // must not end at the moment it arrives.
                                if (Input.HandlingTime != 0 && asgns.DeliveryStartDate != asgns.DeliveryArrivalDate && asgns.DeliveryArrivalDate == asgns.DeliveryEndDate) {
                                    IncreaseInvalidity(ref invalidity);
                                    Illegal();
                                    if (updateErrorsList) {
                                        errors.Add(new TourViolationInformation(realT, ViolationType.Internal));
                                    }
                                    
                                }

                                // Deliveries count towards the expected initial load and other
                                // shipments towards the expected end load. Both are compared with
                                // the tour's stored loads after the loop.
                                if (asgns.Shipment.Type == ShipmentType.Delivery) {
                                    actualIL += asgns.Amount;
                                } else {
                                    actualEL += asgns.Amount;
                                }

                                if (DetailedUpdate) {
                                    actualAmount[Input.Shipments.IndexOf(asgns.Shipment)] -= asgns.GetLoadDelta();

                                    // Checks each stored leg against the transporter's duration:
                                    // from the depot for the first assignment, and from the
                                    // previous location for middle ones. The last assignment is
                                    // not checked here.
                                    if (k == 0 && asgns.DrivingTime != t.Transporter.GetDuration(Input.Depot, asgns.Shipment.Location) || k > 0 && k < t.NrAssignments - 1 && asgns.DrivingTime != t.Transporter.GetDuration(t.Assignments[k - 1].Shipment.Location, asgns.Shipment.Location)) {
                                        Illegal();
                                    }

                                    // The arrival must be what the date worker derives from start
                                    // time plus driving time with pauses, overnights included.
                                    if (asgns.DeliveryArrivalDate != Input.DateTimeWorker.GetNewDateWithOvernight(asgns.DeliveryStartDate, asgns.DrivingTimeWithPauses, Input.DrawOvernights)) {
                                        Illegal();
                                    }

                                    // When no pause time was added, the driving time with pauses
                                    // must also equal the modulo driving time.
                                    if (asgns.DrivingTime == asgns.DrivingTimeWithPauses && asgns.DrivingTimeWithPauses != asgns.DrivingTimeModulo) {
                                        Illegal();
                                    }
                                }
                                assignedAmount += asgns.Amount;
                                // && binds tighter than ||: a whole shipment must be carried in
                                // full, and no assignment may exceed its shipment's amount.
                                if (!asgns.Shipment.IsSplittable && asgns.Amount != asgns.Shipment.Amount || asgns.Amount > asgns.Shipment.Amount) {
                                    IncreaseInvalidity(ref invalidity);
                                    Illegal();
                                    if (updateErrorsList) {
                                        errors.Add(new TourViolationInformation(realT, ViolationType.Internal));
                                    }
                                    
                                }

                                standingTime += t.ComputeStandingTime(k);

                                // The load carried at each assignment, not only at tour start and
                                // end, must fit the capacity.
                                if (t.GetLoadAt(k) > t.Transporter.Capacity) {
                                    IncreaseInvalidity(ref invalidity);
                                    if (updateErrorsList) {
                                        errors.Add(new TourViolationInformation(realT, ViolationType.AmountCapacity));
                                    }
                                    
                                }

                                if (DateTime.Compare(previousStop, asgns.DeliveryStartDate) > 0) {
                                    IncreaseInvalidity(ref invalidity);
                                    if (updateErrorsList) {
                                        errors.Add(new TourViolationInformation(realT, ViolationType.Unplannable));
                                    }
                                    
                                }

                                previousStop = asgns.DeliveryEndDate;
                            }// end for all assignments
                            if (actualIL != t.InitialLoad || actualEL != t.EndLoad || actualDrivingTime!=t.TotalDrivingTime) {
                                IncreaseInvalidity(ref invalidity);
                                Illegal();
                                if (updateErrorsList) {
                                    errors.Add(new TourViolationInformation(realT, ViolationType.Internal));
                                }
                                
                            }
                            if (t.TotalDrivingTime > Input.MaxTourDuration) {
                                
                                IncreaseInvalidity(ref invalidity);
                                if (updateErrorsList) {
                                    errors.Add(new TourViolationInformation(realT, ViolationType.Unplannable));
                                }
                                
                            }
                        } // end if update needed
                        // Start and end dates are tracked for clean and dirty tours alike, because
                        // the solution's duration spans all of them.
                        if (DateTime.Compare(EarliestStartDate, t.TourStartDate) > 0) {
                            EarliestStartDate = t.TourStartDate;
                        }
                        if (DateTime.Compare(EndDate, t.TourEndDate) < 0) {
                            EndDate = t.TourEndDate;
                        }
                        
                            
                        // Tours whose dates are still MinValue or MaxValue are left out. Otherwise
                        // the count is whole calendar days: a tour from 20:00 one day to 06:00 the
                        // next adds 1.
                        if (t.TourStartDate != DateTime.MinValue && t.TourEndDate != DateTime.MinValue && t.TourStartDate != DateTime.MaxValue && t.TourEndDate != DateTime.MaxValue) {

                            mOvernights += (int)(t.TourEndDate.Date - t.TourStartDate.Date).TotalDays;
                        }
                        mDrivingTime += t.TotalDrivingTime;
                        // Dirty tours store the freshly computed standing time and invalidity and
                        // are marked clean. Check mode instead requires a clean tour's cached
                        // values to match the recomputed ones.
                        if (t.IsDirty | allDirty) {

                            realT.StandingTime = standingTime;
                            realT.Invalidity = invalidity;
                            realT.UpdateIsDirty(false);
                        } else if (DetailedUpdate) {
                            if (t.StandingTime != standingTime || t.Invalidity != invalidity) {
                                Illegal();
                            }
                        }
                        // Totals are read from the tour's cached values. A clean tour therefore
                        // contributes what was stored at its last recomputation.
                        mStandingTime += t.StandingTime;
                        mInvalidity += t.Invalidity;
                    }// end for all tours
                }
                taNumber++;
            }// end for all transporters

            // After all tours, each entry must have returned to zero. Otherwise a shipment's units
            // were assigned too often or too rarely.
            if (DetailedUpdate) {
                foreach (int amount in actualAmount) {
                    if (amount != 0) {
                        Illegal();
                    }
                }
            }

            // Every unit of every shipment has to be assigned exactly once. A mismatch adds the
            // absolute difference to the total as invalidity, so it outweighs any single tour violation.
            if (assignedAmount != Input.TotalShipmentAmount) {
                // The violation is recorded without a tour, as it concerns the solution as a
                // whole.
                if (updateErrorsList) {
                    errors.Add(new TourViolationInformation(null, ViolationType.Internal));
                }
                
                Illegal();
                IncreaseInvalidity(Math.Abs(assignedAmount - Input.TotalShipmentAmount));
            }

            // Compute value of solution.

            double transporterRatio = mTransportersNeeded / (double)Input.Transporters.Count;
            // Driving time is expressed relative to the input's worst driving time, so the
            // weighted terms are on comparable scales.
            double drivingTimeRatio = mDrivingTime / Input.WorstDrivingTime;
            // Standing time is measured against the largest available time span multiplied by the
            // transporter count, which is the most standing time the fleet could accumulate.
            double standingTimeRatio = mStandingTime/(Input.MaxTimeSpanFromTo * Input.Transporters.Count);
            // Without any tour, EndDate stays MinValue and EarliestStartDate stays MaxValue, so
            // the duration is taken as 0 in that case.
            double durationRatio = mToursNeeded == 0 ? 0 : (EndDate - EarliestStartDate).TotalSeconds / Input.MaxTimeSpanFromTo;
            // Overnights are averaged over the number of shipments.
            double overnightsRatio = mOvernights / (double)Input.Shipments.Count;
            int overnightBonus;

            // Overnights count against the value only when the input does not plainly allow them,
            // that is for the Limited setting and for any other non-Allowed setting.
            if (Input.IsOvernightAllowed == OvernightConfiguration.Allowed) {
                overnightBonus = 0;
            }else{
                overnightBonus = 1;
            }


            // The value is the negated weighted cost. Example: all weights 1, half the
            // transporters used (0.5), driving ratio 0.2 and all other ratios 0 give a value of
            // -0.7.
            mValue = -(overnightBonus * overnightsRatio + Input.ImportanceUsedTransporters * transporterRatio + Input.ImportanceTransportationTime * drivingTimeRatio + Input.ImportanceStandingTime * standingTimeRatio + Input.ImportanceDuration * durationRatio);

            // Adds the totals with different factors, so solutions with equal tour counts but
            // different driving time, standing time or overnights usually hash differently.
            mHashValue += (uint)(mTransportersNeeded + mDrivingTime * 4 + mStandingTime * 2 + mOvernights * 8);
                                //One shipment overnight should matter much, as should a transporter buy.
            
            
            if (mInvalidity != 0) {
                // The value is not positive whenever the weights are not negative, so subtracting
                // a hundredth of it adds to invalidity. With a value of -0.7 an invalid solution
                // gains 0.007, which ranks invalid solutions of equal violation count by their
                // cost.
                mInvalidity -= mValue/100;
            }
            return errors;
        }

        /// <summary>
        /// Adds directly to the solution's total invalidity. It is used for penalties that belong
        /// to no single tour.
        /// </summary>
        private void IncreaseInvalidity(int i = 1) {
            mInvalidity += i;
        }

        /// <summary>
        /// Adds to the given per-tour counter, which is stored on the tour and summed into the
        /// total later.
        /// </summary>
        private void IncreaseInvalidity(ref int j, int i = 1) {
            j = j + i;
        }

        /// <summary>
        /// Marks the solution as internally inconsistent through the base class; the counts of
        /// invalidity stay separate.
        /// </summary>
        private void Illegal() {
            MarkIllegal();
        }

        /// <summary>
        /// Owns all assignments and reruns Update with every tour treated as dirty and violations
        /// collected, so the result reflects a full recomputation and not cached tour values.
        /// </summary>
        public Output GetOutput() {
            ChangeTransporterAssignments();
            List<TourViolationInformation> errors =  Update(true, true);
            
            Output output = new Output();
            output.Input = Input;
            // Nearby split parts are merged after Update, so the invalidity and violations passed
            // to the output come from the state before merging.
            foreach (TransporterAssignment ta in mTransporterAssignments) {
                ta.MergeSplittedNearbyShipments();
            }
            // The output receives this solution's own list object, so later changes to the
            // solution also show in the output.
            output.TransporterAssignments = mTransporterAssignments;
            output.Invalidity = Invalidity;
            output.Violations = errors;
            return output;
        }

        /// <summary>
        /// Invalid solutions use the base description. Valid ones print the cost as a positive
        /// number with invariant-culture formatting, so the text does not change with the machine's
        /// locale.
        /// </summary>
        public override String ToString() {
            if (mInvalidity > 0){
                return base.ToString();
            }
            return "Value: " + (-mValue).ToString(System.Globalization.CultureInfo.InvariantCulture) + ", Transporters: " + mTransportersNeeded
            + ", Tours: " + mToursNeeded + ", DrivingTime:" + (mDrivingTime).ToString(System.Globalization.CultureInfo.InvariantCulture) + ", StandingTime:"
                + (mStandingTime).ToString(System.Globalization.CultureInfo.InvariantCulture) + ", Overnights:" + mOvernights;
        }

        /// <summary>
        /// Splits the assignments into two groups by location. The two farthest-apart assignments
        /// start the groups, and the rest are added one at a time to whichever group has the better
        /// nearest candidate. The caller's list is copied first, so it is not changed.
        /// </summary>
        public void DistributeShipments(List<AssignedShipment> shipments, out List<ReadOnlyAssignedShipment> shipments1, out List<ReadOnlyAssignedShipment> shipments2) {
            List<AssignedShipment> allShipments = new List<AssignedShipment>(shipments);
            shipments1 = new List<ReadOnlyAssignedShipment>();
            shipments2 = new List<ReadOnlyAssignedShipment>();

            // With two or fewer entries no distances are needed: the first goes to group one and a
            // second one to group two.
            if (allShipments.Count <= 2) {
                if (allShipments.Count > 0) {
                    shipments1.Add(allShipments[0]);
                }
                if (allShipments.Count == 2) {
                    shipments2.Add(allShipments[1]);
                }
                return;
            }

            // Starting at 0 means only pairs at a positive distance can become seeds.
            int maxdistance = 0;
            AssignedShipment mse1 = null;
            AssignedShipment mse2 = null;

            AssignedShipment as1 = null;
            AssignedShipment as2 = null;

            for (int i = 0; i < allShipments.Count - 1; i++) {
                as1 = allShipments[i];
                for (int j = i + 1; j < allShipments.Count; j++) {
                    as2 = allShipments[j];
                    int dist = Input.GetDistance(as1.Shipment.Location, as2.Shipment.Location);
                    if (dist > maxdistance) {
                        maxdistance = dist;
                        mse1 = as1;
                        mse2 = as2;
                    }
                }
            }

            // No pair was farther apart than 0, so all assignments share a location and all go to
            // group one.
            if (maxdistance == 0) { // all are in the same city
                for (int i = 0; i < allShipments.Count; i++) {
                    shipments1.Add(allShipments[i]);
                }
                return;                         // (no split needed
                                                // any more)
            }

            shipments1.Add(mse1);
            shipments2.Add(mse2);
            allShipments.Remove(mse1);
            allShipments.Remove(mse2);

            ReadOnlyAssignedShipment near1 = null;
            ReadOnlyAssignedShipment near2 = null;

            while (allShipments.Count > 0) {

                // Finds the remaining assignment closest to any member of group one, and which
                // member it is closest to.
                int dist1 = Int32.MaxValue;
                for (int j = 0; j < shipments1.Count; j++) {
                    ReadOnlyAssignedShipment as1x1 = shipments1[j];
                    for (int i = 0; i < allShipments.Count; i++) {
                        AssignedShipment as1x2 = allShipments[i];
                        int ndist1 = Input.GetDistance(as1x1.Shipment.Location, as1x2.Shipment.Location);
                        if (ndist1 < dist1) {
                            dist1 = ndist1;
                            near1 = as1x1;
                            mse1 = as1x2;
                        }
                    }
                }

                int dist2 = Int32.MaxValue;
                for (int j = 0; j < shipments2.Count; j++) {
                    ReadOnlyAssignedShipment as2x1 = shipments2[j];
                    for (int i = 0; i < allShipments.Count; i++) {
                        AssignedShipment as2x2 = allShipments[i];
                        int ndist2 = Input.GetDistance(as2x1.Shipment.Location, as2x2.Shipment.Location);
                        if (ndist2 < dist2) {
                            dist2 = ndist2;
                            near2 = as2x1;
                            mse2 = as2x2;
                        }
                    }
                }

                // Compares dist1 times the distance from group one's nearest member to group two's
                // candidate with dist2 times the distance from group two's nearest member to group
                // one's candidate. Ties go to group one. The long cast keeps the products from
                // overflowing int. Example: dist1 2 and cross distance 10 give 20, dist2 3 and
                // cross distance 5 give 15, so group two takes its candidate.
                if ((long)dist1 * Input.GetDistance(near1.Shipment.Location, mse2.Shipment.Location) <= (long)dist2
                    * Input.GetDistance(near2.Shipment.Location, mse1.Shipment.Location)) {
                    shipments1.Add(mse1);
                    allShipments.Remove(mse1);
                } else {
                    shipments2.Add(mse2);
                    allShipments.Remove(mse2);
                }
            }
        }

        public void RedistributeTours(int posTa1, int posTa2, int posTour1,
            int posTour2, List<AssignedShipment> shipments1,
            List<AssignedShipment> shipments2) {
        }

    }
}
