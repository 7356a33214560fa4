/*
 * Declares an abstract change-object base whose only member, MergeInternal, each subclass
 * implements to take in another change object.
 */
namespace Synoro.Core.Internal
{
    public abstract class ManagedChangeObject
    {
        public abstract void MergeInternal(ManagedChangeObject co);
    }
}
