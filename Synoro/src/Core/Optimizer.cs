using System.Collections;
using System.Collections.Generic;
using Synoro.Core.Internal;
using System.IO;
using System.Reflection;
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace Synoro.Core
{
    /// <summary>
    /// The central class of the framework that manages and stores all runtime information of an optimization process.
    /// Methods that are directly accessed must not call methods in writing mode (e.g. an implementation of Work).
    /// Optimizer inherits from the abstract base class ManagedOptimizer. 
    /// </summary>
    public abstract class Optimizer<SolutionType, InputDataType> : ManagedOptimizer where SolutionType : Solution<InputDataType> where InputDataType : InputData
    {
        public delegate void BestSolutionFoundHandler(Optimizer<SolutionType, InputDataType> opt,
            double time, SolutionType solution, SolvingUnit<SolutionType,InputDataType> su);

        public delegate void SecondPassedHandler(double time);

        #region ---external interface ---
        /// <summary>
        /// A reference to the an instance of type InputDataType that is used internally to store the input data for
        /// solutions. It returns the exact same reference returned by CreateInputData().
        /// May be null in case the InputData could not be generated (i.e. there is no user implementation of
        /// CreateInputData() or the function returns null).
        /// </summary>
        
        private InputDataType mInput;
        /// <summary>
        /// A reference to the an instance of type InputDataType that is used internally to store the input data for
        /// solutions. It returns the exact same reference returned by CreateInputData().
        /// May be null in case the InputData could not be generated (i.e. there is no user implementation of
        /// CreateInputData() or the function returns null).
        /// </summary>
        public InputDataType Input
        {
            get { return mInput; }
        }

        /// <summary>
        /// Optional meta data that can be used to store the actual source of the input.
        /// It is included in log files and written next to the name of the optimizer.
        /// This attribute must be set before creating instances of Solving Units.
        /// If the input is read from a file, the optimizer can set it automatically (use full path of input file).
        /// </summary>
        private string mInputSource;
        /// <summary>
        /// Optional meta data that can be used to store the actual source of the input.
        /// It is included in log files and written next to the name of the optimizer.
        /// This attribute must be set before creating instances of Solving Units.
        /// If the input is read from a file, the optimizer can set it automatically (use full path of input file).
        /// </summary>
        public string InputSource
        {
            get { return mInputSource; }
            set
            {
                mInputSource = value;
                internalSetInputSource(mInputSource);
            }
        }

        /// <summary>
        /// Determines whether the optimizer continues execution if a solving unit throws an exception.
        /// </summary>
        public bool IgnoreSolvingUnitExceptions
        {
            get { return base.IgnoreSolvingUnitExceptions; }
            set { base.IgnoreSolvingUnitExceptions = value; }
        }
        /// <summary>
        /// The main function. Optimization is performed until a user defined time has elapsed.
        /// </summary>
        public bool Run()
        {
            return base.Run();
        }

        /// <summary>
        /// Creates new instances of all non-abstract Solvingunit classes that are defined in the assembly of the 
        /// user's Optimizer. Since the Optimizer instance is working on the basis of a specified set of Solving Units,
        /// all non-abstract subclasses of SolvingUnit are collected. The type name serves as unique identifier to
        /// log and manage the Solving Units. All added Solving Units must support the same SolutionType as
        /// the optimizer.
        /// Do not overload this function, overload CreateSolvingUnitList().
        /// </summary>
        public override IEnumerable CreateSolvingUnits()
        {
            return CreateSolvingUnitList();
        }

        /// <summary>
        /// Creates new instances of all non-abstract Solvingunit classes that are defined in the assembly of the 
        /// user's Optimizer. Since the Optimizer instance is working on the basis of a specified set of Solvingunits,
        /// all non-abstract subclasses of Solvingunit are collected. The type name serves as unique identifier to
        /// log and manage the Solvingunits. All added Solvingunits must support the same SolutionType as
        /// the optimizer.
        /// </summary>
        protected List<SolvingUnit<SolutionType, InputDataType>> CreateSolvingUnitList()
        {
            List<SolvingUnit<SolutionType, InputDataType>> sus = new List<SolvingUnit<SolutionType, InputDataType>>();
            foreach (Assembly assembly in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // Types whose base classes cannot be loaded (e.g. WPF under Mono) hold no solving units.
                    types = System.Array.FindAll(e.Types, t => t != null);
                }
                // We sort the array of types so the order is clear
                System.Array.Sort(types, (Type t1, Type t2) => string.CompareOrdinal(t1.Name, t2.Name));
                foreach (Type type in types)
                {
                    if (!type.IsAbstract && type.IsSubclassOf(typeof(SolvingUnit<SolutionType, InputDataType>)))
                    {
                        MethodInfo isRelevantMI = GetIsRelevantMethod(type);
                        if (isRelevantMI != null && (bool)isRelevantMI.Invoke(null, new object[] { Input }))
                        {
                            // first, we add the default instance of this solving unit (without initialization parameters)
                            if (type.GetConstructor(Type.EmptyTypes) != null)
                                sus.Add((SolvingUnit<SolutionType, InputDataType>)Activator.CreateInstance(type));
                            // now, we try to add all initialized instances of this solving unit
                            List<SolvingUnit<SolutionType, InputDataType>> paraSUs = GetParameterizedUnits(type);
                            if (paraSUs != null && paraSUs.Count > 0)
                            {
                                foreach (SolvingUnit<SolutionType, InputDataType> su in paraSUs)
                                    sus.Add(su);
                            }
                        }
                    }
                }
            }
            return sus;
        }

        /// <summary>
        /// Try to get a list of new, initialized instances of the solving unit type
        /// identified by the provided type.
        /// </summary>
        /// <returns>A list of new instances or null, if no parameterized instances are provided.</returns>
        private List<SolvingUnit<SolutionType, InputDataType>> GetParameterizedUnits(Type t)
        {
            List<SolvingUnit<SolutionType, InputDataType>> sus = null;
            var cur = t;
            MethodInfo methodInfo = null;
            do
            {
                methodInfo = cur.GetMethod(
    "CreateParameterized",
    BindingFlags.Public | BindingFlags.Static,
    null, new Type[] { typeof(InputDataType) }, null);
                if (methodInfo != null && typeof(List<SolvingUnit<SolutionType, InputDataType>>).IsAssignableFrom(methodInfo.ReturnType))
                {
                    break;
                }
                else
                {
                    methodInfo = null;
                    cur = cur.BaseType;
                }
            } while (cur != typeof(SolvingUnit<SolutionType, InputDataType>));
            if (methodInfo != null)
            {
                var result = methodInfo.Invoke(null, new object[] { Input });
                if (result != null)
                {
                    sus = (List<SolvingUnit<SolutionType, InputDataType>>)result;
                }
            } 
            return sus;
        }

        /// <summary>
        /// Since instances of the solvingunit type are created using reflection, not only default solving units
        /// (with no parameters specified) are created, but also initialized parameterizable solving units.
        /// For this creation process we need a method that determines whether a solving unit class is relevant for 
        /// a given input.
        /// </summary>
        private MethodInfo GetIsRelevantMethod(Type t)
        {
            Type type = t;
            MethodInfo isRelevant_mi = null;
            // we search all super types for the isRelevant method, as they might have been overriden in some solving units
            while (true)
            {
                isRelevant_mi = type.GetMethod("IsRelevant",
                    BindingFlags.Public | BindingFlags.Static,
                    null, new Type[] { typeof(InputDataType) }, null);
                if (isRelevant_mi != null && isRelevant_mi.ReturnType == typeof(bool))
                    break;
                if (type == typeof(SolvingUnit<SolutionType, InputDataType>))
                    return null;
                type = type.BaseType;
            }
            return isRelevant_mi;
        }

        #endregion

        #region --- abstract methods that must be overwritten ---

        /// <summary>
        /// A user defined function that parses input files and creates an instance of the corresponding InputDataType.
        /// </summary>
        protected abstract InputDataType CreateInputData();
        public sealed override ManagedInputData internalCreateInputData()
        {
            mInput = CreateInputData();
            return (ManagedInputData)(InputData)mInput;
        }

        public sealed override ManagedSolution internalCreateInitialSolution()
        {
            return (ManagedSolution)(Solution<InputDataType>)CreateInitialSolution();
        }
        public sealed override ManagedInputData internalDeserializeInputData(Stream stream)
        {
            mInput = DeserializeInputData(stream);
            return (ManagedInputData)(InputData)mInput;
        }
        public virtual InputDataType DeserializeInputData(Stream stream)
        {
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                return bf.Deserialize(stream) as InputDataType;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        public sealed override ManagedSolution internalDeserializeSolution(Stream stream)
        {
            return (ManagedSolution)(Solution<InputDataType>)DeserializeSolution(stream);
        }

        public virtual SolutionType DeserializeSolution(Stream stream)
        {
            try
            {
                // the current input is passed as streaming context so that the deserialized solution refers to it
                BinaryFormatter bf = new BinaryFormatter(null, new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All, (object)mInput));
                return bf.Deserialize(stream) as SolutionType;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// A user defined function that creates an initial solution to the given problem. It is called only once.
        /// An instance of type SolutionType is returned. If none can be constructed (e.g. of insufficient computational 
        /// resources), null is returned. This does not prevent the optimization from working, however, it disables two
        /// features: The Solving Units cannot create new random solutions, and the start solution is not automatically
        /// added to the solution pool. Run() first tries to load the initial solution from file. If this is not
        /// possible, CreateInitialSolution() is called. If the created solution is valid it is added to the solution
        /// pool. Example code:
        /// override SomeSolution CreateInitialSolution()
        /// {
        ///		SomeSolution s = new SomeSolution();
        ///		if(s.AnyProblems()) return null;
        ///		return s;
        /// }
        /// </summary>
        protected abstract SolutionType CreateInitialSolution();

        #endregion
        public new SolutionType GetBestSolution()
        {
            return (SolutionType)internalGetBestSolution();
        }
        public new SolutionType GetMinInvalidSolution()
        {
            return (SolutionType)internalGetMinInvalidSolution();
        }
        public new SolutionType GetBestValidOrInvalidSolution()
        {
            return (SolutionType)internalGetBestValidOrInvalidSolution();
        }
        /// <summary>
        /// Returns a deep copy of the best solution in order to manipulate it without synchronization
        /// of the optimizer's pool. These solutions are never written to log files or returned by
        /// GetAllFinalSolutions(). 
        /// Should be used by all Solving Units if they use the current best solution for any purpose.
        /// If no existing solution is of a type for which only a copy can be obtained, or the Solving Unit
        /// does not change the solution in-place, calling this function is overhead.
        /// </summary>
        public SolutionType GetCopyOfBestSolution()
        {
            SolutionType s = GetBestSolution();
            if (s == null)
                return null;
            return (SolutionType)s.Copy();
        }
        /// <summary>
        /// Returns a deep copy of the invalid solution with minimum invalidity in order to manipulate it without synchronization
        /// of the optimizer's pool. These solutions are never written to log files or returned by
        /// GetAllFinalSolutions(). 
        /// Should be used by all Solving Units if they use the current min invalid solution for any purpose.
        /// If no existing solution is of a type for which only a copy can be obtained, or the Solving Unit
        /// does not change the solution in-place, calling this function is overhead.
        /// </summary>
        public SolutionType GetCopyOfMinInvalidSolution()
        {
            SolutionType s = GetMinInvalidSolution();
            if (s == null) return null;
            return (SolutionType)s.Copy();
        }
        public SolutionType GetCopyOfBestValidOrInvalidSolution()
        {
            SolutionType s = GetBestValidOrInvalidSolution();
            if (s == null) return null;
            return (SolutionType)s.Copy();
        }
        public new List<SolutionType> GetAllFinalSolutions()
        {
            return internalGetAllFinalSolutions<SolutionType>();
        }
        public new List<SolutionType> GetAllValidFinalSolutions()
        {
            return internalGetAllValidFinalSolutions<SolutionType>();
        }

        public event BestSolutionFoundHandler BestSolutionFound;
        public event SecondPassedHandler SecondPassed;

        /// <summary>
        /// Total time in seconds after which Run() is terminated.
        /// </summary>
        public new int Runtime
        {
            get { return base.GetRuntime(); }
            set { base.SetRuntime(value); }
        }

        /// <summary>
        /// Maximum size of the solution pool (soft limit). A minimum size of 2 is automatically enforced to 
        /// guarantee at least one elitism build.
        /// </summary>
        public new int PoolSize
        {
            get { return base.GetPoolSize(); }
            set { base.SetPoolSize(value); }
        }

        /// <summary>
        /// Maximum size of the solution pool (absolute limit). Used only on solution copies to ensure that enough
        /// memory is reserved to swap the primary and secondary pool. Furthermore, the primary pool's invariant warrants
        /// that even if a Solving Unit call worsened the pool tremendously, the new pool will be able to "absorb" the
        /// former's solutions up until this limit is reached.
        /// </summary>
        public new int MaxPoolSize
        {
            get { return base.GetMaxPoolSize(); }
            set { base.SetMaxPoolSize(value); }
        }
        /// <summary>
        /// The number of parallel workers allowed to run. Must be between 0 and the number of available CPU cores
        /// inclusively.
        /// </summary>
        public new int NrParallelOptimizers
        {
            get { return base.GetNrParallelOptimizers(); }
            set { base.SetNrParallelOptimizers(value); }
        }
        /// <summary>
        /// Determines the maximum number of solving units that are called simultaneously by different worker threads of
        /// the same optimizer.
        /// </summary>
        /// <example>
        /// An optimizer runs with 3 worker threads obtains 10 solving unit instances from the implementation of
        /// CreateSolvingUnits, where 9 of them are parallel while 1 is sequential. If the value of this variable is 1,
        /// all 10 solving units are potentially called in parallel by the 4 worker threads hardly utilizing any
        /// synchronization. If the value is 2, the 9 parallel solving units will be called simultaneously by at most 2
        /// threads, while the last one must wait until both remaining parallel solving units are occupied. Going down to
        /// value 0 enforces synchronization among all worker threads when calling any parallel solving unit.
        /// </example>
        public new int NrParallelSolvingUnits
        {
            get { return base.GetNrParallelSolvingUnits(); }
            set { base.SetNrParallelSolvingUnits(value); }
        }
        /// <summary>
        /// If not null or empty, the optimizer writes a log of the evolution of the best solution (score evolution)
        /// to a file with this name.
        /// </summary>
        public new string LogScoreEvolution
        {
            get { return base.GetLogScoreEvolution(); }
            set { base.SetLogScoreEvolution(value); }
        }
        /// <summary>
        /// If not null or empty, the optimizer writes a complete log of the evolution of the best solution to a file
        /// with this name. Caution: If the total number of best solutions exceeds the memory, the optimizer might crash.
        /// </summary>
        public new string LogSolutionEvolution
        {
            get { return base.GetLogSolutionEvolution(); }
            set { base.SetLogSolutionEvolution(value); }
        }

        /// <summary>
        /// The optimizer can count the number of Work calls for each solution that exceeds the minimum value in the
        /// solution pool. If this variable is not null or empty, this information is written to log file (ordered by
        /// score).
        /// </summary>
        public new string LogSolutionAges
        {
            get { return base.GetLogSolutionAges(); }
            set { base.SetLogSolutionAges(value); }
        }
        /// <summary>
        /// Collects plenty of data from each solving unit and writes it to a log file as CSV. If no file name is
        /// provided, nothing is logged.
        /// </summary>
        public new string LogSolvingUnitStatistics
        {
            get { return base.GetLogSolvingUnitStatistics(); }
            set { base.SetLogSolvingUnitStatistics(value); }
        }
        public new string LogCleaningInfo
        {
            get { return base.GetLogCleaningInfo(); }
            set { base.SetLogCleaningInfo(value); }
        }
        public new bool UseUserLocale
        {
            get { return base.GetUseUserLocale(); }
            set { base.SetUseUserLocale(value); }
        }

        public new int NrMaxIterations
        {
            get { return base.GetNrMaxIterations(); }
            set { base.SetNrMaxIterations(value); }
        }
        /// <summary>
        /// If one run()-execution takes the specified percent of its specified runtime without finding a solution
        /// of score smaller or equal to TerminationValue, the execution is terminated immediately even
        /// if the predefined total runtime is not reached. This variable ignores the minimum runtime and minimum
        /// number of iterations.
        /// </summary>
        public new double TerminationValue
        {
            get { return base.GetTerminationValue(); }
            set { base.SetTerminationValue(value); }
        }

        /// <summary>
        /// If the optimizer seems to work well, it might be faster to increase the value to e.g. 3.
        /// This doe not mean that the pool directly grows by this factor. It allows the solution pool to grow
        /// "virtually" by this factor and successively increases the actual pool size if this seems beneficial.
        /// </summary>
        public new double PoolGrowingFactor
        {
            get { return base.GetPoolGrowingFactor(); }
            set { base.SetPoolGrowingFactor(value); }
        }

        public new int PoolGrowingRate
        {
            get { return base.GetPoolGrowingRate(); }
            set { base.SetPoolGrowingRate(value); }
        }

        public new double MaxScore
        {
            get { return base.GetMaxScore(); }
            set { base.SetMaxScore(value); }
        }

        /// <summary>
        /// Determines whether the optimizations are performed single-threaded but in a random sequence instead
        /// of having multiple threads run solving units in a non-deterministic manner.
        /// </summary>
        public new bool UseSingleThreadedDeterminism
        {
            get { return base.GetUseSingleThreadedDeterminism(); }
            set { base.SetUseSingleThreadedDeterminism(value); }
        }
        /// <summary>
        /// Specify the minimum runtime in seconds before the optimizer might actually terminate. If NrRunnables and / or
        /// NrAbortedRunnables have not run yet, the Optimizer waits until the last terminates. The actual time might
        /// be less than MinRuntime.
        /// </summary>
        public new int MinRuntime
        {
            get { return base.GetMinRuntime(); }
            set { base.SetMinRuntime(value); }
        }

        /// <summary>
        /// Forces a minimum number of iterations so an optimizer does not stop after just a few iterations when
        /// the time to find a new solution is short despite a large forth and back iteration. This property must NOT
        /// be used for parameter tuning or test runs since it relieves CPU power from the solving units in the beginning.
        /// </summary>
        public new int MinNrIterations
        {
            get { return base.GetMinNrIterations(); }
            set { base.SetMinNrIterations(value); }
        }

        public new bool RelativeTimeTermination
        {
            get { return base.GetRelativeTimeTermination(); }
            set { base.SetRelativeTimeTermination(value); }
        }
        public new bool RelativeTimeToLastTermination
        {
            get { return base.GetRelativeTimeToLastTermination(); }
            set { base.SetRelativeTimeToLastTermination(value); }
        }
        public new bool ValueTailingOffTermination
        {
            get { return base.GetValueTailingOffTermination(); }
            set { base.SetValueTailingOffTermination(value); }
        }
        public new bool ValueTrendTailingOffTermination
        {
            get { return base.GetValueTrendTailingOffTermination(); }
            set { base.SetValueTrendTailingOffTermination(value); }
        }
        public new double RelativeTimeTerminationFactor
        {
            get { return base.GetRelativeTimeTerminationFactor(); }
            set { base.SetRelativeTimeTerminationFactor(value); }
        }
        public new int TerminationMinNrBestSolutions
        {
            get { return base.GetTerminationMinNrBestSolutions(); }
            set { base.SetTerminationMinNrBestSolutions(value); }
        }
        public new double RelativeTimeToLastTerminationFactor
        {
            get { return base.GetRelativeTimeToLastTerminationFactor(); }
            set { base.SetRelativeTimeToLastTerminationFactor(value); }
        }
        public new double RelativeTimeToLastTerminationInterval
        {
            get { return base.GetRelativeTimeToLastTerminationInterval(); }
            set { base.SetRelativeTimeToLastTerminationInterval(value); }
        }
        public new double ValueTailingOffTerminationFactor
        {
            get { return base.GetValueTailingOffTerminationFactor(); }
            set { base.SetValueTailingOffTerminationFactor(value); }
        }
        public new int ValueTailingOffTerminationSteps
        {
            get { return base.GetValueTailingOffTerminationSteps(); }
            set { base.SetValueTailingOffTerminationSteps(value); }
        }
        public new double ValueTrendTailingOffTerminationFactor
        {
            get { return base.GetValueTrendTailingOffTerminationFactor(); }
            set { base.SetValueTrendTailingOffTerminationFactor(value); }
        }
        public new int ValueTrendTailingOffTerminationNrDerivations
        {
            get { return base.GetValueTrendTailingOffTerminationNrDerivations(); }
            set { base.SetValueTrendTailingOffTerminationNrDerivations(value); }
        }
        public new TailingDivisionType ValueTailingOffTerminationDivisionType
        {
            get { return base.GetValueTailingOffTerminationDivisionType(); }
            set { base.SetValueTailingOffTerminationDivisionType(value); }
        }
        public new TailingOffTerminationReference ValueTailingOffTerminationReference
        {
            get { return base.GetValueTailingOffTerminationReference(); }
            set { base.SetValueTailingOffTerminationReference(value); }
        }
        public new TerminationReason TerminationReason
        {
            get { return base.GetTerminationReason(); }
        }
        #region ---Optimizer-specific variables ---

        /// <summary>
        /// Determines how exchanged solutions are integrated.
        /// </summary>
        public new SolutionExchangeMode SolutionExchangeMode
        {
            get { return base.GetSolutionExchangeMode(); }
            set { base.SetSolutionExchangeMode(value); }
        }

        /// <summary>
        /// Determines the time interval (in seconds) between two successful solution exchanges. Set this value to 0 to
        /// disable automatic solution exchange (the same effect is achieved by setting SolutionExchangeMode to
        /// OnlyLocalDB).
        /// </summary>
        public new int SolutionExchangeInterval
        {
            get { return base.GetSolutionExchangeInterval(); }
            set { base.SetSolutionExchangeInterval(value); }
        }

        #endregion

        public new bool UseRuntimeForScores
        {
            get { return base.UsesRuntimeForScores(); }
            set { base.SetUseRuntimeForScores(value); }
        }

        /// <summary>
        /// Telling the optimizer to set its Work to deterministic mode. 
        /// `isDeterministic()` clearly is to run each solving unit in only one thread,
        /// meaning that per work invocation non-determinism is eliminated.
        /// But there are some parameters that can bring non-determinism between 
        /// work invocations:
        ///   - the LNS unit puts a global time limit on the parallel task that it does,
        ///   - parallel solving unit works that terminate based on time limits are
        ///     inherently non-deterministic
        /// So determinism mode will render all solving units uninterruptible by 
        /// deactivating the global time limit and replacing time limited terminations
        /// with step limited terminations.
        /// With this, each now called in only one thread work invocation is expected
        /// to be deterministic, since non-determinism coming from parallelism is eliminated,
        /// as well as non-determinism from time limit terminations.
        /// However, setting determinism mode does not update behavior of IfWorseCriterion 
        /// and IfBetterCriterion reactively. Each time one of those is invoked, the function
        /// checks for deterministic mode.
        /// If no initial seed has been set yet, the seed 0 is used.
        /// </summary>
        public new void SetDeterministicMode()
        {
            base.SetDeterministicMode();
            if (!mInitialSeedSet)
                SetInitialSeed(0);
        }
        public new bool IsInDeterministicMode
        {
            get { return base.IsDeterministicMode(); }
        }
        public new int OptimizerConnectionPort
        {
            get { return base.GetOptimizerConnectionPort(); }
        }
        /// <summary>
        /// Sets the secure port on which this optimizer listens for insertion requests.
        /// </summary>
        /// <param name="port">The TCP/IP port on which the optimizer listens for insertion requests</param>
        /// <returns>true if successful</returns>
        public new bool SetSecureOptimizerConnectionPort(int port)
        {
            return base.SetSecureOptimizerConnectionPort(port);
        }

        /// <summary>
        /// Sets the port on which this optimizer listens for insertion requests.
        /// </summary>
        /// <param name="port">The TCP/IP port on which the optimizer listens for insertion requests</param>
        /// <returns>true if successful</returns>
        public new bool SetOptimizerConnectionPort(int port)
        {
            return base.SetOptimizerConnectionPort(port);
        }
        public new int SecureOptimizerConnectionPort
        {
            get { return base.GetSecureOptimizerConnectionPort(); }
        }

        /// <summary>
        /// Connects this optimizer with a remote optimizer so that it can insert its own best solutions via
        /// networking.
        /// </summary>
        /// <param name="host">The remote host (IP address). Can be 127.0.0.1 is running locally</param>
        /// <param name="port">The secure port of the remote host, e.g. _remote_optimizer.GetSecureOptimizerConnectionPort()</param>
        /// <param name="secure">If true, this specifies that the target port is secure (in the former case). If this
        /// is true but in fact the port is not secure, establishing a connection will fail. If port is secure, this
        /// should be true.</param>
        public new bool ConnectToOptimizer(string host, int port, bool secure = false)
        {
            return base.ConnectToOptimizer(host, port, secure);
        }

        /// <summary>
        /// Stores meta data of this optimizer to be recognized by other optimizers when connections are negotiated.
        /// This should be a short, optional, string. The user can store any identifier (e.g. a simple pool number or
        /// a complex string).
        /// </summary>
        public new string OptimizerConnectionId
        {
            get { return base.GetOptimizerConnectionId(); }
            set { base.SetOptimizerConnectionId(value); }
        }
        
        /// <summary>
        /// Telling this optimizer to request input data from other optimizers without notifying them.
        /// This might result in moderate overhead. Use when using remote servers with auto-start optimizers.
        /// </summary>
        public new void EnableInputDataFetching()
        {
            base.EnableInputDataFetching();
        }

        /// <summary>
        /// Determines whether input data fetching is enabled.
        /// </summary>
        public new bool InputDataFetchingEnabled
        {
            get { return base.IsInputDataFetchingEnabled(); }
        }

        /// <summary>
        /// Telling this (consuming) optimizer to request an initial solution from other optimizers in addition to
        /// asking for input data.
        /// This might result in moderate overhead. Use when using remote servers with auto-start optimizers.
        /// </summary>
        public new void EnableInitialSolutionFetching()
        {
            base.EnableInitialSolutionFetching();
        }
        /// <summary>
        /// Determines whether initial solution fetching is enabled.
        /// </summary>
        public new bool InitialSolutionFetchingEnabled
        {
            get { return base.IsInitialSolutionFetchingEnabled(); }
        }

        /// <summary>
        /// The interval in seconds in which solutions are sent to the connected optimizers.
        /// </summary>
        public new int SolutionDistributionInterval
        {
            get { return base.GetSolutionDistributionInterval(); }
            set { base.SetSolutionDistributionInterval(value); }
        }
        /// <summary>
        /// The interval in seconds in which solutions are sent to the connected optimizers the first time.
        /// </summary>
        public new int FirstSolutionDistributionInterval
        {
            get { return base.GetFirstSolutionDistributionInterval(); }
            set { base.SetFirstSolutionDistributionInterval(value); }
        }
        /// <summary>
        /// Sets the number of bytes of any data that is written or read before a check for compression
        /// takes place.
        /// </summary>
        public new int DataCompressionThreshold
        {
            get { return base.GetDataCompressionThreshold(); }
            set { base.SetDataCompressionThreshold(value); }
        }
        /// <summary>
        /// Determines whether an optimizer is currently working.
        /// </summary>
        public new bool IsRunning
        {
            get { return base.IsRunning(); }
        }
        /// <summary>
        /// Specify an initial seed for the internal random number generator of the optimizer.
        /// If a different value is specified for each optimizer in a group of optimizers 
        /// working together, exchange will be performed in a different order which helps 
        /// avoid clogging.
        /// </summary>
        private const int INITIAL_SEED_ADDITION = 1000;
        private static bool mInitialSeedSet = false;

        public new static void SetInitialSeed(int seed)
        {
            ManagedOptimizer.SetInitialSeed(seed);

            // Since we can't change randomization of existing
            // instances, change global seed.
            Synoro.Util.Randomizer.SetGlobalSeed(seed + INITIAL_SEED_ADDITION);

            // Set indicator for later determinancy calls.
            mInitialSeedSet = true;
        }
        /// <summary>
        /// Determines if the optimizer is in the state Terminated.
        /// </summary>
        public new bool IsFinished
        {
            get { return base.IsFinished(); }
        }
        /// <summary>
        /// Forces the optimizer to terminate even if time has not yet elapsed. May be called
        /// by a solving unit.
        /// That especially affects paralleled solving units. You need to be careful how to
        /// check termination status then, since all temporary values that are written would
        /// be kept. You need to be aware of that and check whether any of the paralleled solv-
        /// ing units possibly have set the termination immediate, or if the optimizer is
        /// terminated. If you have critical temporary changes to the state then, you might
        /// want to check, if the termination immediate is final or if it comes from one
        /// of the many solving unit paths.
        /// </summary>
        public new void Stop()
        {
            base.Stop();
        }
        /// <summary>
        /// Pause an optimizer that is currently running. May be called by another thread (then 
        /// this call does not block) or a solving unit. If called by a solving unit this function
        /// blocks in order not to "deadlock".
        /// </summary>
        public new void Pause()
        {
            base.Pause();
        }
        /// <summary>
        /// Resume the optimization process of a paused optimizer. Can be called from inside a solving unit
        /// in which case the function blocks until another thread calls Pause() on the same object.
        /// </summary>
        public new void Resume()
        {
            base.Resume();
        }
        /// <summary>
        /// Inserts a feasible solution into the pool. Source is a string used to identify the source of the solution.
        /// This function may replace the "current best solution" at any later point in time and it is written
        /// to the trace files! It is highly recommended to invoke CheckSolution() before, because any later
        /// functions DO NOT check the solution's integrity. The optimizer may crash or behave strangely if 
        /// inconsistent solutions are inserted. In case source is not empty, the solution is
        /// only successfully inserted if it is valid (invalidity = 0).
        /// </summary>
        public new void Inject(SolutionType s, string source = "")
        {
            base.Inject((ManagedSolution)s, source);
        }
        /// <summary>
        /// If a change in the underlying problem occurs, this method sets the appropriate status
        /// flags in order to indicate the necessity of partial re-optimization.
        /// It is STRONGLY recommended to call this function after changing the underlying input.
        /// Use the new SolutionChangedCallback (method OnSolutionChanged).
        /// </summary>
        public new void HandleChange(ChangeObject co)
        {
            base.HandleChange((ManagedChangeObject)co);
        }

        #region --- Monitoring ---

        /// <summary>
        /// Returns the real time (seconds) that the optimizer is running (0 if the optimizer is not running).
        /// This is the total optimization time (after resumation all times are added up,
        /// i.e a double resumation results in the triple time shown!).
        /// </summary>
        public double Duration
        {
            get { return base.GetDuration(); }
        }
        /// <summary>
        /// Returns the total number of iterations the optimizer passed so far.
        /// </summary>
        public new long NrIterations
        {
            get { return base.GetNrIterations(); }
        }
        /// <summary>
        /// Returns the total number of calls of all solving units.
        /// </summary>
        public long NrSolvingUnitCalls
        {
            get { return base.GetNrSolvingUnitCalls(); }
        }
        /// <summary>
        /// Returns the total CPU time that was required by the optimization process
        /// that is currently running (sum over all threads).
        /// </summary>
        public double CPUTime
        {
            get { return base.GetCPUTime(); }
        }
        /// <summary>
        /// Returns the average chain length since the last log write process (which is done cyclic approx.
        /// every second). The average chain length is defined as the quota of the number of successful
        /// iterations (i.e. the iteration timestep is increased) and the number
        /// of solutions that are deleted from the pool because a new one is added.
        /// </summary>
        public double AverageChainLength
        {
            get { return base.GetAverageChainLength(); }
        }
        /// <summary>
        /// Returns the solution collision factor since the last log write process (which is done cyclic approx.
        /// every second). The solution collision factor is defined as the quota of the number of 
        /// all possible iterations and the number of successful iterations (i.e. the iteration
        /// timestep is increased).
        /// </summary>
        public double SolutionCollisionFactor
        {
            get { return base.GetSolutionCollisionFactor(); }
        }
        /// <summary>
        /// Returns the total time spent in cleaning the pool during the last run (if run() was not called, the
        /// value is zero).
        /// Cleaning the pool does not mean that it becomes smaller; only solutions in the pool are sorted
        /// or removed if they exceed the maximum pool size.
        /// </summary>
        public double CleaningTime
        {
            get { return base.GetCleaningTime(); }
        }

        #endregion
        public override void OnBestSolutionFound(double time, ManagedSolution solution, ManagedSolvingUnit su)
        {
            if(BestSolutionFound != null)
                BestSolutionFound(this, time, (SolutionType)solution, (SolvingUnit<SolutionType,InputDataType>)su);
        }
        public override void OnSecondPassed(double time)
        {
            if (SecondPassed != null)
                SecondPassed(time);
        }

        /// <summary>
        /// Returns the Solving Units used by the optimizer. The list is built once and then reused.
        /// </summary>
        public List<SolvingUnit<SolutionType, InputDataType>> GetSolvingUnits()
        {
            if (mSolvingUnits == null)
            {
                IEnumerable<ManagedSolvingUnit> su = internalGetSolvingUnits();
                if (su == null)
                    return null;
                mSolvingUnits = new List<SolvingUnit<SolutionType, InputDataType>>();
                foreach (SolvingUnit<SolutionType, InputDataType> s in su)
                    mSolvingUnits.Add(s);
            }
            return mSolvingUnits;
        }

        List<SolvingUnit<SolutionType, InputDataType>> mSolvingUnits = null;
    }
}
