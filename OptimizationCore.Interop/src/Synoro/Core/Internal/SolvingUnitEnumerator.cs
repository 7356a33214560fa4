/*
 * Walks a native solving-unit collection by index and yields each unit as a ManagedSolvingUnit.
 * The unit count is read once in the constructor, while Current queries the collection again on
 * every access.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace Synoro.Core.Internal
{
    partial class SolvingUnitEnumerator : System.Collections.Generic.IEnumerator<ManagedSolvingUnit>
    {
        /// <summary>
        /// The pointer is only read through, and Dispose releases nothing, so the collection must
        /// outlive the enumerator.
        /// </summary>
        unsafe ISolvingUnitCollection* mSolvingUnits;
        /// <summary>
        /// A snapshot of the count taken at construction; later changes to the collection don't
        /// change where MoveNext stops.
        /// </summary>
        int mNrSolvingUnits;
        int mCurIndex;

        public unsafe SolvingUnitEnumerator(ISolvingUnitCollection* solvingUnits)
        {
            mSolvingUnits = solvingUnits;
            mNrSolvingUnits = solvingUnits->GetNrSolvingUnits();
            mCurIndex = -1;
        }

        #region IEnumerator<ManagedSolvingUnit> Members

        public unsafe ManagedSolvingUnit Current
        {
            // Read this only after MoveNext has returned true, because the index is passed through
            // unchecked and is still -1 before the first move.
            get { return mSolvingUnits->GetSolvingUnit(mCurIndex); }
        }

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public virtual unsafe bool MoveNext()
        {
            // Pre-increment: the first call after Reset moves from -1 to 0, and with zero units it
            // already returns false.
            return ++mCurIndex < mNrSolvingUnits;
        }

        public virtual unsafe void Reset()
        {
            // -1 sits before the first unit, so the next MoveNext lands on index 0.
            mCurIndex = -1;
        }
        #endregion
        #endregion

        protected virtual void Dispose(bool disposing)
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
