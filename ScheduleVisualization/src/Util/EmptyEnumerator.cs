using System.Collections;
using System.Collections.Generic;

namespace Synoro.OptimizationSuite.Visualization.Util
{
    /// <summary>
    /// Overrides IEnumerator interface of a class which will return empty result
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class EmptyEnumerator<T> : IEnumerator<T>
    {
        /// <summary>
        /// Always empty. MoveNext is always false and Current is always default(T), so foreach
        /// never runs its body.
        /// </summary>
        public T Current
        {
            get { return default(T); }
        }

        object IEnumerator.Current
        {
            get { return this.Current; }
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            return false;
        }

        public void Reset()
        {
        }
    }
}
