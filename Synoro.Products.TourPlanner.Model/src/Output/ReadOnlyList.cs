/*
 * Wraps a List<T> so callers see its items typed as ReadOnlyT, a base of T. It offers indexing,
 * Count, First, Last and enumeration, but no way to add, remove or replace items. The struct keeps
 * a reference to the list, so changes the owner makes show through.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Synoro.Products.TourPlanner.Model.Output
{
    /// <summary>
    /// A default instance has a null list, so every member throws until it is built with the
    /// constructor.
    /// </summary>
    public struct ReadOnlyList<T, ReadOnlyT> : IEnumerable<ReadOnlyT> where T : ReadOnlyT
    {
        private List<T> mList;

        public ReadOnlyList(List<T> list)
        {
            mList = list;
        }

        public ReadOnlyT this[int i]
        {
            get { return mList[i]; }
        }

        public int Count
        {
            get { return mList.Count; }
        }

        /// <summary>
        /// First and Last go through the list indexer, so they throw on an empty list.
        /// </summary>
        public ReadOnlyT First()
        {
            return mList[0];
        }

        public ReadOnlyT Last()
        {
            return mList[mList.Count - 1];
        }

        public IEnumerator<ReadOnlyT> GetEnumerator()
        {
            return new ReadOnlyListEnumerator<T, ReadOnlyT>(mList);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new ReadOnlyListEnumerator<T, ReadOnlyT>(mList);
        }
    }

    public class ReadOnlyListEnumerator<T, ReadOnlyT> : IEnumerator<ReadOnlyT> where T : ReadOnlyT
    {
        private List<T> mList;
        /// <summary>
        /// Starts at -1 so the first MoveNext lands on index 0. Reading Current before that call or
        /// after the end throws.
        /// </summary>
        private int mIndex = -1;

        public ReadOnlyListEnumerator(List<T> list)
        {
            mList = list;
        }

        public ReadOnlyT Current
        {
            get { return mList[mIndex]; }
        }

        object IEnumerator.Current
        {
            get { return mList[mIndex]; }
        }

        #region IDisposable Members

        public void Dispose()
        {

        }

        #endregion

        #region IEnumerator Members

        /// <summary>
        /// With Count 2, calls return true, true, then false. Changes to the list mid-loop are not
        /// detected: an item added is visited if its index is reached.
        /// </summary>
        public bool MoveNext()
        {
            return ++mIndex < mList.Count;
        }

        public void Reset()
        {
            mIndex = -1;
        }

        #endregion
    }
}
