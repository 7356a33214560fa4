using System;
using System.Collections.Generic;
using Synoro.Core.Internal;

namespace Synoro.Core
{
    /// <summary>
    /// Solving Units are the heart of the optimization. They are handed a solution that is chosen at random
    /// by the Optimizer and all of them modify it in order to improve it in respect to its score. A solution can
    /// be changed to an arbitrary amount before being added to the pool and considered the current best solution.
    /// It can for example be extracted from the pool, modified by one Solving Unit, and then directly be put
    /// back as it is while being worse than the best solution so far. It is also possible (and desirable)
    /// for Solving Units to apply a change for an arbitrary period of time while the final result might be worse
    /// than the initial result. Solutions are always picked at random (i.e. multiple iterations of all Solving Units
    /// might be necessary to resolve issues) and moved to the pool's head after being changed. By doing so, the
    /// solution that was worst before becomes the next solution to be handed to all Solving Units.
    /// All Solving Units have an initial score and a runtime that are updated throughout the optimization process.
    /// Solving Units of higher value are selected more often as their value is compared to the sum of all Solving Units'
    /// values.
    /// 
    /// SolvingUnit is the base class for all classes that will be instantiated by the framework and can be
    /// worked with. Instances of class types derived from SolvingUnit can automatically be identified by the
    /// optimization framework and be added to the current pool of SolvingUnits if an Optimizer is created and
    /// run.
    /// This way, the user can provide plenty of different algorithms and techniques that all work on a global
    /// solution space. All instances keep track of the number and time of calls that were made, the number of
    /// times a constraint was violated, and the number of times a solution improvement was achieved.
    /// All SolvingUnits are characterized by a unique name that is automatically retrieved from the class name.
    /// In order to guarantee unique names, each class must have a distinct name. In addition to the type name,
    /// each instance of a type can be characterized by a parameter name that is assigned upon its creation.
    /// SolvingUnits must be bound to a specific type of InputData and only solve problems concerning the according
    /// type or some subtype of InputData.
/// </summary>
/// <typeparam name="SolutionType">
/// The type of the solution this SolvingUnit works with
/// </typeparam>
    public abstract class SolvingUnit<SolutionType, InputDataType> : ManagedSolvingUnit 
        where SolutionType : Solution<InputDataType> 
        where InputDataType: InputData
    {
        /// <summary>
        /// Called by the framework to improve a given solution.
        /// </summary>
        /// <param name="s">
        /// The solution that will be modified to improve the value and not violate any constraints.
        /// </param>
        /// <returns>False if this Solving Unit cannot be used to provide an improved solution; true if the solution
        /// was successfully improved (e.g. this method might fail tasks in a pool exhausting search)</returns>
        public abstract bool Work(SolutionType s);

        /// <summary>
        /// Returns the name of this Solving Unit instance. The name must be unique and may differ from the name of 
        /// the class (classes can have multiple instances as long as they carry unique names).
        /// </summary>
        public string Name
        {
            get { return base.Name; }
        }

        /// <summary>
        /// Creates a Solving Unit instance with a given ParallelizationType, this should be the only constructor
        /// subclasses use. 
        /// If you use ParallelizationType.Multiple you must implement the copy construction so 
        /// that each optimizer thread can work on a deep copy of the solution.
        /// Be sure to override Copy(), too.
        /// </summary>
        protected SolvingUnit(string name, ParallelizationType parType) : base(name, parType) 
        {
            // Every unit starts out active. Only Inactivate or a direct set changes this.
            Active = true;
        }

        /// <summary>
        /// Creates a Solving Unit instance without a name and with the given ParallelizationType. This constructor
        /// is deprecated and only kept for binary stability purposes - solving unit clones are now handled with the
        /// ICloneable interface!
        /// Be sure to override Copy(), too.
        /// </summary>
        protected SolvingUnit(ParallelizationType parType) : this(null, parType) { }

        public sealed override bool WorkInternal(ManagedSolution s)
        {
            // When IgnoreExceptions is set, the cast sits inside the try as well. Any failure,
            // including a wrong solution type or a non-CLS exception caught by the bare catch, is
            // counted and treated like a rejected Work call. Otherwise every exception, including
            // a failed cast, reaches the caller.
            if (IgnoreExceptions)
            {
                try
                {
                    return Work((SolutionType)s);
                }
                catch /* catch any exception no matter its type */
                {
                    // The count is raised before returning false, so NrExceptions includes every
                    // swallowed failure.
                    incNrExceptions();
                    return false;
                }
            }
            else
                return Work((SolutionType)s);
        }

        public override ManagedSolvingUnit CopyInternal()
        {
            // The default Copy yields null for units that do not implement ICloneable. This turns
            // that into an exception, so a Multiple unit without a copy fails here rather than
            // sharing one instance between threads.
            SolvingUnit<SolutionType, InputDataType> su = Copy();
            if (su == null)
            {
                throw new System.Exception("Solving unit class " + GetType().Name + " uses parallelization type Multiple but does not implement Copy method");
            }
            // The exception setting is passed on so that each thread's copy handles failures the
            // same way as the original.
            su.IgnoreExceptions = IgnoreExceptions;
            return su;
        }

        public virtual SolvingUnit<SolutionType, InputDataType> Copy()
        {
            // Without ICloneable there is no way to copy, and CopyInternal reports the null as an
            // error. How deep the copy goes is decided entirely by the subclass's Clone. Any
            // fields it does not duplicate are shared by all thread copies.
            if(!(this is System.ICloneable))
                return null;
            // This throws InvalidCastException if Clone returns an object that is not a
            // SolvingUnit of the same generic arguments.
            return (SolvingUnit<SolutionType, InputDataType>)(this as System.ICloneable).Clone();
        }
        public override bool IsDeterministic()
        {
            // By default every unit reports itself as non-deterministic. A subclass must override
            // this to claim otherwise.
            return false;
        }
        /// <summary>
        /// This hides rather than overrides the base method. A call through a ManagedSolvingUnit
        /// reference runs only the base method and leaves Active true. Only calls through this type
        /// update both.
        /// </summary>
        public new void Inactivate()
        {
            base.Inactivate();
            Active = false;
        }

        /// <summary>
        /// Setting this does not call into the base class. Setting it back to true after Inactivate
        /// changes only this flag.
        /// </summary>
        public bool Active
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the average call runtime in seconds. Returns zero if the solving unit was never called.
        /// </summary>
        public double AvgRuntime
        {
            get { return base.getAvgRuntime(); }
        }
        /// <summary>
        /// Returns the percentage of the total runtime spent by this solving unit calls. 
        /// </summary>
        public double RuntimePercentage
        {
            get { return base.getRuntimePercentage(); }
        }
        /// <summary>
        /// Returns the score of this unit in regard to the other solving units. The sum of the scores of all
        /// solving units is exactly 1. However, note that in parallel mode (which is the default mode), scores
        /// might change after the end of optimization process since scores are updated by the parallel processes.
        /// Score and NrCallsTotal are the only numbers which are updated this way in parallel mode.
        /// </summary>
        public double Score
        {
            // Because the scores are normalized over all units, a unit's score can drop even when
            // its own results are unchanged, whenever other units improve.
            get { return base.getScore(); }
        }
        /// <summary>
        /// Returns the total number of calls of Work.
        /// </summary>
        public long NrCallsTotal
        {
            get { return base.getNrCallsTotal(); }
        }
        /// <summary>
        /// Returns the number of Work calls that returned true. Note that this number does not need to be equal
        /// to the sum of NrImprovements, NrDeteriorations and NrDuplicates as some solutions do not receive any
        /// score modification during Work and are only kept because they promise to introduce a better solution some
        /// time later.
        /// </summary>
        public long NrImprovements
        {
            get { return base.getNrImprovements(); }
        }
        /// <summary>
        /// Returns the number of Work calls that decrease a solution's score. Note that one single call
        /// might serve as a catalyst to an optimal solution, i.e. this unit might be the one
        /// applied to a solution eventually terminating the optimization process. Having a lot of 
        /// "deteriorating" steps in a Solving Unit usually indicates that it is doing a good job, especially
        /// if it has a high success ratio.
        /// </summary>
        public long NrDeteriorations
        {
            get { return base.getNrDeteriorations(); }
        }

        /// <summary>
        /// Returns the number of Work calls that keep a solution's score unchanged.
        /// </summary>
        public long NrEquality
        {
            get { return base.getNrEquality(); }
        }

        public long NrValidToInvalid
        {
            get { return base.getNrValidToInvalid(); }
        }
        public long NrInvalidToValid
        {
            get { return base.getNrInvalidToValid(); }
        }
        public double SumImprovement
        {
            get { return base.getSumImprovement(); }
        }
        public double SumDeterioration
        {
            get { return base.getSumDeterioration(); }
        }
        /// <summary>
        /// Returns the number of Work calls that led to a new best solution, i.e. this was the EXACT unit
        /// to change the current best solution to reach a new one.
        /// </summary>
        public long NrBestFound
        {
            get { return base.getNrBestFound(); }
        }
        /// <summary>
        /// Returns the number of Work calls that introduced a new worst solution. This number will be high
        /// if the termination reason was INTERNAL_FORCED and if the Solving Unit degraded solutions so badly
        /// that the solution pool could not hold them and thus removed solutions that were feasible.
        /// If this case occurs the Solving Unit MIGHT not work and should therefore be inactivated in order
        /// to allow both for more concentrated working of the other Solving Units (since it requires time of the
        /// acting threads) and the avoidance of starvation.
        /// </summary>
        public long NrWorstFound
        {
            get { return base.getNrWorstFound(); }
        }
        /// <summary>
        /// Returns the number of Work calls that returned false (i.e. no modification was applied to 
        /// the input solution). 
        /// </summary>
        
        public long NrRejections
        {
            get { return base.getNrRejections(); }
        }
        /// <summary>
        /// Returns the number of "Existing" rejections (i.e. the solution returned by Work has
        /// already been existent in the database / solution pool.
        /// These solutions MIGHT still receive a better score in the future.
        /// It is set internally within Work calls.
        /// </summary>
        public long NrExisting
        {
            get { return base.getNrExisting(); }
        }
        /// <summary>
        /// Returns the number of "StillTooBad" rejections (i.e. the solution returned by Work is
        /// currently not better than other solutions in the pool (and would only be inserted if it was
        /// good enough). The optimizer took care of testing whether (re-)insertion was useful, and the solving unit
        /// was notified as well.
        /// These solutions MIGHT still receive a better score in the future.
        /// It is set internally within Work calls.
        /// </summary>
        public long NrTooBad
        {
            get { return base.getNrTooBad(); }
        }
        /// <summary>
        /// Returns the number of "Illegal" rejections (i.e. the solution was not solvable in the sense that
        /// all options turned out to be exhausted). Such solutions are further discarded.
        /// This value is usually 0.
        /// It is set internally within Work calls.
        /// </summary>
        public long NrIllegal
        {
            get { return base.getNrIllegal(); }
        }

        /// <summary>
        /// Returns the number of times this solving unit's work method has exited unintentionally with an exception.
        /// </summary>
        public long NrExceptions
        {
            get { return base.getNrExceptions(); }
        }

        /// <summary>
        /// This callback is called if Synoro.Core.Optimizer<>.HandleChange() is called with a Change object.
        /// The solving unit should clear all information that is associated with the Input.
        /// </summary>
        /// <param name="co">The Change object passed to HandleChange, usually one of Change's subclasses
        /// (e.g. NewTimeChange).</param>
        public virtual void HandleChange(ChangeObject co)
        {
        }
        public sealed override void HandleChangeInternal(ManagedChangeObject co)
        {
            // As with solutions, the cast throws InvalidCastException if the change object is not
            // a ChangeObject.
            HandleChange((ChangeObject)co);
        }

        /// <summary>
        /// Solving Units should return true if they are relevant for solving the given InputData.
        /// This way, the Optimizer often makes sure that only relevant solving units are added to the used
        /// unit set, however, even if all units are added, it is the same situation as causing one worker
        /// thread not to make use of one solving unit. Thus, if this method returns false for a solving unit,
        /// there is no need to respect the solving unit in determinism modes. However, if this method always
        /// returns true, this does not affect performance, it only fails at making performance improvements.
        /// </summary>
        public static bool IsRelevant(InputDataType input) { return true; }

        public override string CreateName()
        {
            // This is the runtime type's short name without a namespace. Two unit classes with the
            // same name in different namespaces therefore get the same name, which is why each
            // class needs a distinct name.
            return this.GetType().Name;
        }

        /// <summary>
        /// Overwrite to replace a single instance of a solving unit with multiple instances of it, one
        /// for each parameter set, that must be provided in form of the input. All of these solving unit
        /// instances need to be fully configured (i.e. their constructor has been run and afterwards, their
        /// parameter list has been set internally). The argument "input" is the InputDataType that was
        /// provided to the specific optimizer instance. The list of created instances must exactly contain as many
        /// elements as there should be solving units of this type running. The default is an empty list, causing the
        /// default constructor to be called and exactly one instance to work on the model.
        /// </summary>
        public static List<SolvingUnit<SolutionType, InputDataType>> CreateParameterized(InputDataType input)
        {
            // An empty list means no parameterized instances. In that case a single
            // default-constructed unit is used instead.
            return new List<SolvingUnit<SolutionType, InputDataType>>();
        }
    }
}
