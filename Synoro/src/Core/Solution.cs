using System;
using System.IO;
using System.Globalization;
using Synoro.Core.Internal;

using System.Runtime.Serialization.Formatters.Binary;

namespace Synoro.Core
{
    /// <summary>
    /// The base class from which solutions with user-defined structure are inherited.
    /// Each type of solution has a one-to-one link to a type of InputData, represented
    /// by the generic type param
    /// </summary>
    /// <typeparam name="InputDataType">
    /// The type of InputData this is a solution for.
    /// </typeparam>

    [Serializable]
    public abstract class Solution<InputDataType> : ManagedSolution where InputDataType : InputData
    {
        /// <summary>
        /// Returns the score of a solution. This attribute must be non-negative and zero if an only if the
        /// invalidity of the solution is zero.
        /// </summary>
        public abstract override double Value
        {
            get;
        }

        /// <summary>
        /// Returns the amount of constraint-violation. For a feasible solution, this is zero. This attribute
        /// must be non-negative and zero if an only if the score of the solution is zero.
        /// </summary>
        public abstract override double Invalidity
        {
            get;
        }

        
        /// <summary>
        /// Computes a 32bit hash code representing the content / configuration of the solution.
        /// This is required by the simulated annealing solvers to achieve O(1) complexity for
        /// checking solutions that are already existent in the pool. It is not required to
        /// have one specific behavior. It is advised to either return a digit of the score
        /// with a configurable, meaningful precision (e.g. round cost to nearest hundreds
        /// or thousands) or a discretized representation of the state of the solution. As these
        /// values are used to map the solutions in the pool to buckets in order to decide which
        /// solutions to preferably remove if the pool becomes full, removing solutions that
        /// are very close to each other is not harmful. A discretized representation that collects
        /// all solutions inside the pool with the same hash code (e.g. they are the same each day
        /// of week without further respecting time), will reduce the pool size and thus reduce
        /// the search space of the simulated annealing solvers. So be careful as such collisions
        /// might crash the optimizer!
        /// If time does not allow to optimize the hash function, returning 0 is a save option.
        /// </summary>
        /// <returns>A 32-bit representation of the score</returns>
        public abstract override UInt32 ComputeHashValue();

        /// <summary>
        /// Optimizers often require a deep copy of the best solution to add improvements. Without this function the
        /// copy needs to be done by diving into the structure and creating new instances of all level 0 parts, even
        /// if these parts are suitable for using "shallow copies" on the same level. This function can do that efficiently.
        /// </summary>
        public abstract Solution<InputDataType> Copy();

        /// <summary>
        /// Any Solution-type implementation must implement comparison of solutions without dealing with ID's of solutions.
        /// This is required because solutions need to be stored and overwritten in binary pools.
        /// </summary>
        /// <returns>A boolean representing whether the solution's content is equal to the argument's</returns>
        public abstract bool Equals(Solution<InputDataType> s);

        /// <summary>
        ///   A reference to the instance of any subtype of Input that is used internally to store the input data
        ///   for this solution. This provided by the Optimizer instance in its constructor.
        /// </summary>
        [NonSerialized]
        private InputDataType mInputData;

        /// <summary>
        /// Not serialized either, so a deserialized solution always starts out not illegal.
        /// </summary>
        [NonSerialized]
        private bool mIllegal;

        public InputDataType Input
        {
            get { return mInputData; }
            internal set { mInputData = value; }
        }
        protected Solution(InputDataType input)
        {
            mInputData = input;
        }
        protected Solution(Solution<InputDataType> s)
        {
            // The copy shares the same input instance rather than duplicating it. mIllegal is not
            // carried over, so a copy always starts out legal.
            mInputData = s.mInputData;
        }
        public override bool Serialize(Stream stream)
        {
            try
            {
                // Every exception is swallowed and reported as false, so callers must check the
                // return value. Some bytes may already have been written to the stream when false
                // is returned.
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(stream, this);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        [System.Runtime.Serialization.OnDeserializing]
        private void OnDeserializing(System.Runtime.Serialization.StreamingContext context)
        {
            // The input data is marked NonSerialized, so it is not in the stream. The caller must
            // pass the InputDataType instance as the StreamingContext's Context. If the context
            // holds anything else or nothing, Input stays null after deserialization.
            InputDataType initData = context.Context as InputDataType;
            if (initData != null)
                Input = initData;
        }
        public sealed override ManagedSolution internalCopy()
        {
            // This is sealed so the framework always goes through the subclass's Copy.
            return Copy();
        }
        public sealed override bool internalEquals(ManagedSolution s)
        {
            // The cast throws InvalidCastException if s is a solution for a different input type.
            // A null s reaches Equals as null.
            return Equals((Solution<InputDataType>)s);
        }
        /// <summary>
        /// Determines if the solution is feasible / valid.
        /// </summary>
        public bool IsValid()
        {
            // This is an exact comparison with no tolerance, so Invalidity must return exactly 0
            // for a feasible solution. A rounding residue such as 1e-12 counts as invalid.
            return Invalidity == 0;
        }

        public override bool IsIllegal()
        {
            return mIllegal;
        }

        public void MarkIllegal()
        {
            // This flag only ever goes one way; nothing in this class clears it once set.
            mIllegal = true;
        }

        /// <summary>
        /// Returns a string representation of the solution. The default implementation returns the Score
        /// in case the solution is valid, and the invalidity in case the solution is invalid. Override this
        /// method if you want a more meaningful string, e.g. with our imaginary service company you might want to 
        /// list the total travel time and service duration.
        /// </summary>
        public override string ToString()
        {
            double inv = Invalidity;
            // This uses the same exact zero test as IsValid, so the string and IsValid always
            // agree on feasibility.
            if (inv == 0d)
            {
                double val = Value;
                // The magnitude is printed, so a value of -3.5 shows as "Value: 3.5".
                if (val < 0) val = -val;
                // Invariant culture keeps the output the same whatever the thread culture is, e.g.
                // "12.5" and never "12,5".
                return "Value: " + val.ToString(CultureInfo.InvariantCulture);
            }
            else
                return "Invalidity: " + inv.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// This callback is called if Synoro.Core.Optimizer<>.HandleChange() is called with a Change object.
        /// The problem should be updated to reflect this change, and the solution should modify /
        /// reinitialize internal values that depend on the input data.
        /// </summary>
        /// <param name="co">The Change object passed to HandleChange, usually one of Change's subclasses
        /// (e.g. NewTimeChange).</param>
        public virtual void HandleChange(ChangeObject co)
        {
        }
        public sealed override void HandleChangeInternal(ManagedChangeObject co)
        {
            // The cast throws InvalidCastException if the managed change object is not a
            // ChangeObject.
            HandleChange((ChangeObject)co);
        }
    }
}
