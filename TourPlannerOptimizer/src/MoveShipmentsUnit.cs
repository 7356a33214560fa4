using System.Collections.Generic;

using Synoro.Core;
using Synoro.Util;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;


namespace Synoro.Products.TourPlanner.Optimizer.SolvingUnits
{
    /// <summary>
    /// Abstract class for SolvingUnits that move a shipment from one tour to another
    /// while all of the shipments amount in the start tour
    /// </summary>
    internal abstract class MoveShipmentsUnit : SolvingUnit<Solution, InputData>
    {
        protected Randomizer random = new Randomizer();

        protected bool mTryInvalidSolutions;
        protected bool mChecked;

        protected MoveShipmentsUnit(bool isChecked = false, bool tryInvalidSolutions = false) :
            base(ParallelizationType.UseManyThreadsWithSyncOutput)
        {
            mChecked = isChecked;
            mTryInvalidSolutions = tryInvalidSolutions;
        }

        /// <summary>
        ///   Chooses the positions in the list of shipments from the
        ///   tour where the shipment should be moved to.
        /// </summary>
        protected abstract bool SelectPositions(Solution solution, ReadOnlyAssignedShipment s,
            ReadOnlyTour t, out int newTA, out int newTour, out int newShipment);

        protected int[] posTA;
        private List<Tour> mRemoveTours = new List<Tour>();
        private List<int> posTour = new List<int>();


        public override bool Work(Solution solution)
        {
            // Units built with tryInvalidSolutions work only on invalid plans; the others work
            // only on valid plans.
            if ((solution.Invalidity == 0) == mTryInvalidSolutions)
            {
                return false;
            }


            int newTA = -1;
            int newTour = -1;
            int newShipment = -1;
            bool changed = false;

            _ = solution.Value;
            // Go through the tours
            if (posTA == null)
            {
                // The index array is built once from the first solution's assignment count and
                // then reused and reshuffled on every call.
                posTA = new int[solution.TransporterAssignments.Count];
                for (int i = 0; i < solution.TransporterAssignments.Count; i++)
                {
                    posTA[i] = i;
                }
            }

            random.RandomShuffleUnsynchronized(posTA);
            foreach (int posSourceTA in posTA)
            {

                ReadOnlyTransporterAssignment ta = solution.TransporterAssignments[posSourceTA];

                mRemoveTours.Clear();
                posTour.Clear();
                for (int i = 0; i < ta.Tours.Count; i++)
                {
                    posTour.Add(i);
                }
                random.RandomShuffle(posTour);
                for (int k = 0; k < posTour.Count; k++)
                {
                    int posSourceTour = posTour[k];

                    ReadOnlyTour sourceTour = ta.Tours[posSourceTour];

                    // Go trough all routing actions of the tour
                    for (int posSourceAssignment = 0; posSourceAssignment < sourceTour.Assignments.Count; posSourceAssignment++)
                    {

                        ReadOnlyAssignedShipment sourceAssignedShipment = sourceTour.Assignments[posSourceAssignment];

                        // Get a suitable position in a new tour for the routing action
                        if (SelectPositions(solution, sourceAssignedShipment, sourceTour, out newTA, out newTour,
                            out newShipment))
                        {
                            // The new tour is in another transformer assignment
                            if (newTA != posSourceTA)
                            {
                                // If the positions are not checked yet, the shipment may not fit
                                if (!mChecked)
                                {

                                    // We need to check if we can insert the shipment into the tour
                                    if (!solution.TransporterAssignments[newTA].CanInsertAssignment(newTour,
                                        newShipment, sourceAssignedShipment.Shipment,
                                        sourceAssignedShipment.Amount))
                                    {
                                        // An infeasible insertion skips only this shipment; the
                                        // next shipment of the same tour is tried.
                                        continue;
                                    }
                                }

                                TransporterAssignment mSourceTA = solution.GetMutableTransporterAssignment(ta);
                                TransporterAssignment mNewTA = solution.GetMutableTransporterAssignment(newTA);

                                // Removal comes before insertion; both indices refer to different
                                // assignments here, so they do not shift each other.
                                mSourceTA.RemoveAssignment(posSourceTour, posSourceAssignment);
                                mNewTA.InsertAssignment(sourceAssignedShipment.Shipment, sourceAssignedShipment.Amount,
                                    newTour, newShipment);

                                // If there is a now an empty tour, remove it,
                                // but wait with that until we apply all
                                // insertions (other tours need possibly shipments
                                // from this tour)
                                Tour mSourceTour = mSourceTA.MutableTours[posSourceTour];
                                // The empty tour is not removed at once, because removing it would
                                // shift tour indices while the loop is still using posSourceTour.
                                if (mSourceTour.Assignments.Count == 0)
                                {
                                    mRemoveTours.Add(mSourceTour);
                                }

                                changed = true;

                                // If we had a modification, go to the next step
                                break;

                                // The are in the same transformer assignment:
                                // Check if we can insert the shipment into the tour
                            }
                            else
                            {
                                if (newTour == posSourceTour)
                                {
                                    // After removal, later positions in the same tour shift down
                                    // by one, so the target index is decreased. Example: moving
                                    // index 1 to index 4 becomes insert at 3.
                                    if (newShipment > posSourceAssignment)
                                    {
                                        newShipment--;
                                    }
                                    else if (newShipment >= posSourceAssignment - 1)
                                    {
                                        // A target equal to the source index or the one before it
                                        // would put the shipment back where it was, so such moves
                                        // are skipped.
                                        continue;
                                    }
                                }


                                // With mChecked set, SelectPositions is expected to return
                                // feasible positions, so the same-assignment check is skipped.
                                if (mChecked || ta.CanMoveAssignment(posSourceTour,
                                    posSourceAssignment, newTour, newShipment))
                                {
                                    TransporterAssignment mSourceTA = solution.GetMutableTransporterAssignment(ta);

                                    mSourceTA.RemoveAssignment(posSourceTour, posSourceAssignment);
                                    mSourceTA.InsertAssignment(sourceAssignedShipment.Shipment,
                                        sourceAssignedShipment.Amount,
                                        newTour, newShipment);


                                    // If there is a now an empty tour, remove it,
                                    // but wait with that until we apply all
                                    // insertions (other tours need possibly shipments
                                    // from this tour)
                                    Tour mSourceTour = mSourceTA.MutableTours[posSourceTour];
                                    if (mSourceTour.Assignments.Count == 0)
                                    {
                                        mRemoveTours.Add(mSourceTour);
                                    }

                                    changed = true;

                                    // If we had a modification, go to the next step
                                    break;
                                }
                            }
                        }
                    }

                    // If we had a modification, go to the next step
                    if (changed)
                    {
                        break;
                    }
                }

                // Check if we removed a shipment from a tour. If yes, remove the empty tour.
                if (mRemoveTours.Count > 0)
                {
                    // Empty tours are removed only from the source assignment, after all
                    // index-based edits for it are done.
                    TransporterAssignment mTA = solution.GetMutableTransporterAssignment(ta);
                    for (int i = 0; i < mRemoveTours.Count; i++)
                    {
                        Tour tourToRemove = mRemoveTours[i];
                        mTA.RemoveTour(tourToRemove);
                    }
                }

                // If we had a modification, go to the next step
                if (changed)
                {
                    break;
                }
            }

            // Reading Value may force evaluation before Update; the result is not used.
            double v = solution.Value;
            if (changed)
            {
                solution.Update();
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
