/*
 * Forwards the managed merge hook to the typed Merge, casting the incoming object to ChangeObject.
 */
using Synoro.Core.Internal;

namespace Synoro.Core
{
    public abstract class ChangeObject : ManagedChangeObject
    {
        public abstract void Merge(ChangeObject co);

        public sealed override void MergeInternal(ManagedChangeObject co)
        {
            Merge((ChangeObject)co);
        }
    }
}
