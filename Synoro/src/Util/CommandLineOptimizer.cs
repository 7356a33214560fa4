/*
 * Adapts a generic Optimizer to the command-line front end provided by ManagedCommandLineOptimizer
 * and routes option values by name to caller-supplied setters. The Add*Parameter overloads
 * register each option with the base class; when given a setter, they also store it in
 * mSetterMethods under the option's long name. The Set*Parameter overrides look a name up in that
 * map, cast the stored delegate to its value kind and invoke it. Printing, seeding and
 * input-source calls go to default printers, the optimizer, or typed overridable hooks.
 */
using System;
using System.Collections.Generic;
using Synoro.Core;

namespace Synoro.Util
{
    public class CommandLineOptimizer<SolutionType, InputDataType> : Synoro.Util.Internal.ManagedCommandLineOptimizer
        where SolutionType : Solution<InputDataType>
        where InputDataType : InputData
    {
        /// <summary>
        /// Kept with its generic type so that SetInputSource can assign InputSource without a cast;
        /// the same object is also handed to the base constructor.
        /// </summary>
        private Optimizer<SolutionType, InputDataType> mOptimizer;
        public Optimizer<SolutionType, InputDataType> Optimizer { get { return mOptimizer; } }

        /// <summary>
        /// Maps each option's long name to its setter. Values are stored as Delegate so that int,
        /// long, string, double and bool setters can share one map, and each Set*Parameter method
        /// casts the value back to its own delegate type. Registering a name again replaces the
        /// earlier setter, and keys use the default case-sensitive string comparison.
        /// </summary>
        private Dictionary<string, Delegate> mSetterMethods = new Dictionary<string, Delegate>();

        /// <summary>
        /// requireInput and allowCancel are passed straight to the base; opt is kept both there and
        /// in mOptimizer.
        /// </summary>
        public CommandLineOptimizer(Optimizer<SolutionType, InputDataType> opt, bool requireInput = true, bool allowCancel = false)
            : base(opt, requireInput, allowCancel)
        {
            mOptimizer = opt;
        }

        public override bool Run(string[] args)
        {
            return base.Run(args);
        }

        public override void CancelOptimization()
        {
            base.CancelOptimization();
        }

        /// <summary>
        /// Stores the source string on the optimizer exactly as given, with no check here that it
        /// exists or can be read.
        /// </summary>
        public override void SetInputSource(string source)
        {
            mOptimizer.InputSource = source;
        }

        public override void PrintResult()
        {
            DefaultPrintResult(); 
        }

        /// <summary>
        /// Uses the base's default console output; override this to change what is printed.
        /// </summary>
        public override void PrintSolvingUnitStatistics()
        {
            DefaultPrintSolvingUnitStatistics(); 
        }

        /// <summary>
        /// Sealed so subclasses cannot redirect it. The value goes to the static SetInitialSeed of
        /// Optimizer&lt;SolutionType, InputDataType&gt;, so the call does not go through
        /// mOptimizer.
        /// </summary>
        public sealed override void SetGlobalInitialSeed(int value)
        {
            Optimizer<SolutionType, InputDataType>.SetInitialSeed(value);
        }

        /// <summary>
        /// Override this to change how improvements are shown; PrintBestSolutionInternal casts the
        /// base's untyped arguments and calls this method.
        /// </summary>
        public virtual void PrintBestSolution(double time, SolutionType s, SolvingUnit<SolutionType, InputDataType> su)
        {
            DefaultPrintBestSolution(time, s, su); 
        }

        #region parameter registration functions
        /// <summary>
        /// Each value kind has its own delegate type. That is what lets the Set*Parameter methods
        /// cast a stored Delegate back to the right signature and call it.
        /// </summary>
        public delegate void IntSettingMethod(int value);
        /// <summary>
        /// Overloads without a short name pass (char)0 in its place and otherwise forward
        /// unchanged. For example, this overload goes to the char overload that takes a setter.
        /// That overload registers through the char overload without a setter, which casts to sbyte
        /// and reaches the base.
        /// </summary>
        public void AddIntParameter(string group, string name, string description,
            IntSettingMethod setter,
            int minValue = 0, int maxValue = int.MaxValue)
        {
            this.AddIntParameter(group, name, (char)0, description, setter, minValue, maxValue);
        }

        public void AddIntParameter(string group, string name, char shortName, string description,
            IntSettingMethod setter,
            int minValue = 0, int maxValue = int.MaxValue)
        {
            // Registration with the base happens before the setter is stored, so if this call
            // throws, no setter is recorded for the name.
            this.AddIntParameter(group, name, shortName, description, minValue, maxValue);

            // Keyed by the long name only, so two options with the same long name but a different
            // short name or type share one slot, and the later setter wins.
            mSetterMethods[name] = setter;
        }

        /// <summary>
        /// These defaults pass 0 and int.MaxValue to the base as bounds unless the caller supplies
        /// others, so an option that should accept -5 needs an explicit minValue of -5 or lower.
        /// </summary>
        public void AddIntParameter(string group, string name, string description,
            IntSettingMethod setter,
            bool isMandatory, int defaultValue = 0, int minValue = 0, int maxValue = int.MaxValue)
        {
            this.AddIntParameter(group, name, (char)0, description, setter, isMandatory, defaultValue, minValue, maxValue);
        }

        public void AddIntParameter(string group, string name, char shortName, string description,
            IntSettingMethod setter,
            bool isMandatory, int defaultValue = 0, int minValue = 0, int maxValue = int.MaxValue)
        {
            this.AddIntParameter(group, name, shortName, description, isMandatory, defaultValue, minValue, maxValue);

            mSetterMethods[name] = setter;
        }

        /// <summary>
        /// Overloads without a setter only register the option with the base. A value for such an
        /// option reaches SetIntParameter, finds no entry and is reported as unhandled, unless
        /// another overload stored a setter under the same name.
        /// </summary>
        public void AddIntParameter(string group, string name, string description,
            int minValue = 0, int maxValue = int.MaxValue)
        {
            this.AddIntParameter(group, name, (char)0, description, minValue, maxValue);
        }
        
        public void AddIntParameter(string group, string name, char shortName, string description,
            int minValue = 0, int maxValue = int.MaxValue)
        {
            // The (sbyte) cast selects the inherited overload, because no overload in this class
            // takes an sbyte short name. In an unchecked context a character above code 127 wraps
            // to a negative value; code 200, for example, becomes -56.
            this.AddIntParameter(group, name, (sbyte)shortName, description, minValue, maxValue);
        }

        public void AddIntParameter(string group, string name, string description,
            bool isMandatory, int defaultValue = 0, int minValue = 0, int maxValue = int.MaxValue)
        {
            this.AddIntParameter(group, name, (char)0, description, isMandatory, defaultValue, minValue, maxValue);
        }
        
        public void AddIntParameter(string group, string name, char shortName, string description,
            bool isMandatory, int defaultValue = 0, int minValue = 0, int maxValue = int.MaxValue)
        {
            this.AddIntParameter(group, name, (sbyte)shortName, description, isMandatory, defaultValue, minValue, maxValue);
        }



        /// <summary>
        /// Mirrors the int overloads with long values and default bounds of 0 to long.MaxValue. The
        /// setter overloads register through the char overload without a setter before storing the
        /// delegate.
        /// </summary>
        public delegate void Int64SettingMethod(long value);
        public void AddInt64Parameter(string group, string name, string description,
            Int64SettingMethod setter,
            long minValue = 0, long maxValue = long.MaxValue)
        {
            this.AddInt64Parameter(group, name, (char)0, description, setter, minValue, maxValue);
        }

        public void AddInt64Parameter(string group, string name, char shortName, string description,
            Int64SettingMethod setter,
            long minValue = 0, long maxValue = long.MaxValue)
        {
            this.AddInt64Parameter(group, name, shortName, description, minValue, maxValue);

            mSetterMethods[name] = setter;
        }

        public void AddInt64Parameter(string group, string name, string description,
            Int64SettingMethod setter,
            bool isMandatory, long defaultValue = 0, long minValue = 0, long maxValue = long.MaxValue)
        {
            this.AddInt64Parameter(group, name, (char)0, description, setter, isMandatory, defaultValue, minValue, maxValue);
        }

        public void AddInt64Parameter(string group, string name, char shortName, string description,
            Int64SettingMethod setter,
            bool isMandatory, long defaultValue = 0, long minValue = 0, long maxValue = long.MaxValue)
        {
            this.AddInt64Parameter(group, name, shortName, description, isMandatory, defaultValue, minValue, maxValue);

            mSetterMethods[name] = setter;
        }

        public void AddInt64Parameter(string group, string name, string description,
            long minValue = 0, long maxValue = long.MaxValue)
        {
            this.AddInt64Parameter(group, name, (char)0, description, minValue, maxValue);
        }
        
        public void AddInt64Parameter(string group, string name, char shortName, string description,
            long minValue = 0, long maxValue = long.MaxValue)
        {
            this.AddInt64Parameter(group, name, (sbyte)shortName, description, minValue, maxValue);
        }

        public void AddInt64Parameter(string group, string name, string description,
           bool isMandatory, long defaultValue = 0, long minValue = 0, long maxValue = long.MaxValue)
        {
            this.AddInt64Parameter(group, name, (char)0, description, isMandatory, defaultValue, minValue, maxValue);
        }
        
        public void AddInt64Parameter(string group, string name, char shortName, string description,
            bool isMandatory, long defaultValue = 0, long minValue = 0, long maxValue = long.MaxValue)
        {
            this.AddInt64Parameter(group, name, (sbyte)shortName, description, isMandatory, defaultValue, minValue, maxValue);
        }


        /// <summary>
        /// String options take no range, only an optional mandatory flag and a default value.
        /// </summary>
        public delegate void StringSettingMethod(string value);
        public void AddStringParameter(string group, string name, string description,
            StringSettingMethod setter)
        {
            this.AddStringParameter(group, name, (char)0, description, setter);
        }

        public void AddStringParameter(string group, string name, char shortName, string description,
            StringSettingMethod setter)
        {
            this.AddStringParameter(group, name, shortName, description);

            mSetterMethods[name] = setter;
        }

        public void AddStringParameter(string group, string name, string description,
            StringSettingMethod setter,
            bool isMandatory, string defaultValue = "")
        {
            this.AddStringParameter(group, name, (char)0, description, setter, isMandatory, defaultValue);
        }

        public void AddStringParameter(string group, string name, char shortName, string description,
            StringSettingMethod setter,
            bool isMandatory, string defaultValue = "")
        {
            this.AddStringParameter(group, name, shortName, description, isMandatory, defaultValue);

            mSetterMethods[name] = setter;
        }

        public void AddStringParameter(string group, string name, string description)
        {
            this.AddStringParameter(group, name, (char)0, description);
        }

        public void AddStringParameter(string group, string name, char shortName, string description)
        {
            this.AddStringParameter(group, name, (sbyte)shortName, description);
        }

        public void AddStringParameter(string group, string name, string description,
            bool isMandatory, string defaultValue = "")
        {
            this.AddStringParameter(group, name, (char)0, description, isMandatory, defaultValue);
        }

        public void AddStringParameter(string group, string name, char shortName, string description,
            bool isMandatory, string defaultValue = "")
        {
            this.AddStringParameter(group, name, (sbyte)shortName, description, isMandatory, defaultValue);
        }


        /// <summary>
        /// Double options default to bounds of 0 and double.MaxValue, so a range that includes
        /// negative values must be passed explicitly.
        /// </summary>
        public delegate void DoubleSettingMethod(double value);
        public void AddDoubleParameter(string group, string name, string description,
            DoubleSettingMethod setter,
            double minValue = 0, double maxValue = double.MaxValue)
        {
            this.AddDoubleParameter(group, name, (char)0, description, setter, minValue, maxValue);
        }

        public void AddDoubleParameter(string group, string name, char shortName, string description,
            DoubleSettingMethod setter,
            double minValue = 0, double maxValue = double.MaxValue)
        {
            this.AddDoubleParameter(group, name, shortName, description, minValue, maxValue);

            mSetterMethods[name] = setter;
        }

        public void AddDoubleParameter(string group, string name, string description,
            DoubleSettingMethod setter,
            bool isMandatory, double defaultValue = 0, double minValue = 0, double maxValue = double.MaxValue)
        {
            this.AddDoubleParameter(group, name, (char)0, description, setter, isMandatory, defaultValue, minValue, maxValue);
        }

        public void AddDoubleParameter(string group, string name, char shortName, string description,
            DoubleSettingMethod setter,
            bool isMandatory, double defaultValue = 0, double minValue = 0, double maxValue = double.MaxValue)
        {
            this.AddDoubleParameter(group, name, shortName, description, isMandatory, defaultValue, minValue, maxValue);

            mSetterMethods[name] = setter;
        }
        
        public void AddDoubleParameter(string group, string name, string description,
            double minValue = 0, double maxValue = double.MaxValue)
        {
            this.AddDoubleParameter(group, name, (char)0, description, minValue, maxValue);
        }

        public void AddDoubleParameter(string group, string name, char shortName, string description,
            double minValue = 0, double maxValue = double.MaxValue)
        {
            this.AddDoubleParameter(group, name, (sbyte)shortName, description, minValue, maxValue);
        }

        public void AddDoubleParameter(string group, string name, string description,
            bool isMandatory, double defaultValue = 0, double minValue = 0, double maxValue = double.MaxValue)
        {
            this.AddDoubleParameter(group, name, (char)0, description, isMandatory, defaultValue, minValue, maxValue);
        }
        
        public void AddDoubleParameter(string group, string name, char shortName, string description,
            bool isMandatory, double defaultValue = 0, double minValue = 0, double maxValue = double.MaxValue)
        {
            this.AddDoubleParameter(group, name, (sbyte)shortName, description, isMandatory, defaultValue, minValue, maxValue);
        }


        /// <summary>
        /// Unlike the other kinds, the bool char overloads that take a setter call the sbyte base
        /// overload directly, rather than going through a char overload without a setter.
        /// </summary>
        public delegate void BoolSettingMethod(bool value);
        public void AddBoolParameter(string group, string name, string description,
            BoolSettingMethod setter)
		{
			this.AddBoolParameter(group, name, (char)0, description, setter);
		}

        public void AddBoolParameter(string group, string name, char shortName, string description,
            BoolSettingMethod setter)
		{
			this.AddBoolParameter(group, name, (sbyte)shortName, description);

			mSetterMethods[name] = setter;
		}

        /// <summary>
        /// A call with just a setter binds to the four-argument overload above, because C# prefers
        /// the candidate that needs no defaulted parameters. That path registers the option without
        /// passing isMandatory or defaultValue to the base.
        /// </summary>
        public void AddBoolParameter(string group, string name, string description,
            BoolSettingMethod setter,
			bool isMandatory = false, bool defaultValue = false)
		{
			this.AddBoolParameter(group, name, (char)0, description, setter, isMandatory, defaultValue);
		}

        public void AddBoolParameter(string group, string name, char shortName, string description,
            BoolSettingMethod setter,
			bool isMandatory = false, bool defaultValue = false)
		{
			this.AddBoolParameter(group, name, (sbyte)shortName, description, isMandatory, defaultValue);

			mSetterMethods[name] = setter;
		}

        public void AddBoolParameter(string group, string name, string description)
		{
			this.AddBoolParameter(group, name, (char)0, description);
		}

        public void AddBoolParameter(string group, string name, char shortName, string description)
		{
			this.AddBoolParameter(group, name, (sbyte)shortName, description);
		}

        /// <summary>
        /// Reached only when isMandatory is passed, since a three-argument call prefers the
        /// overload that has no optional parameters.
        /// </summary>
        public void AddBoolParameter(string group, string name, string description,
            bool isMandatory = false, bool defaultValue = false)
		{
			this.AddBoolParameter(group, name, (char)0, description, isMandatory, defaultValue);
		}

        public void AddBoolParameter(string group, string name, char shortName, string description,
            bool isMandatory = false, bool defaultValue = false)
		{
			this.AddBoolParameter(group, name, (sbyte)shortName, description, isMandatory, defaultValue);
		}
        #endregion
        
        /// <summary>
        /// Calls the setter stored under the name. A name with no setter is printed and otherwise
        /// ignored, for example: unhandled parameter "threads" - value : 4.
        /// </summary>
        public override void SetIntParameter(string name, int value)
        {
            // The cast assumes the name was registered with an IntSettingMethod; a name registered
            // with another kind makes the cast throw InvalidCastException.
            if (mSetterMethods.ContainsKey(name))
            {
                ((IntSettingMethod)mSetterMethods[name])(value);
            }
            else
            {
                System.Console.WriteLine("unhandled parameter \"{0}\" - value : {1}", name, value);
            }
        }

        /// <summary>
        /// Same lookup as SetIntParameter; the stored delegate must be an Int64SettingMethod, or
        /// the cast throws.
        /// </summary>
        public override void SetInt64Parameter(string name, long value)
        {
            if (mSetterMethods.ContainsKey(name))
            {
                ((Int64SettingMethod)mSetterMethods[name])(value);
            }
            else
            {
                System.Console.WriteLine("unhandled parameter \"{0}\" - value : {1}", name, value);
            }
        }

        /// <summary>
        /// Same lookup; a value for a name registered as a string option reaches its
        /// StringSettingMethod unchanged.
        /// </summary>
        public override void SetStringParameter(string name, string value)
        {
            if (mSetterMethods.ContainsKey(name))
            {
                ((StringSettingMethod)mSetterMethods[name])(value);
            }
            else
            {
                System.Console.WriteLine("unhandled parameter \"{0}\" - value : {1}", name, value);
            }
        }

        /// <summary>
        /// Same lookup; the name must have been registered through an AddDoubleParameter overload
        /// that takes a setter.
        /// </summary>
        public override void SetDoubleParameter(string name, double value)
        {
            if (mSetterMethods.ContainsKey(name))
            {
                ((DoubleSettingMethod)mSetterMethods[name])(value);
            }
            else
            {
                System.Console.WriteLine("unhandled parameter \"{0}\" - value : {1}", name, value);
            }
        }

        /// <summary>
        /// Same lookup; a bool value for a name registered with another kind throws
        /// InvalidCastException at the cast.
        /// </summary>
        public override void SetBoolParameter(string name, bool value)
        {
            if (mSetterMethods.ContainsKey(name))
            {
                ((BoolSettingMethod)mSetterMethods[name])(value);
            }
            else
            {
                System.Console.WriteLine("unhandled parameter \"{0}\" - value : {1}", name, value);
            }
        }

        /// <summary>
        /// Sealed bridge from the base's untyped callback to the typed PrintBestSolution. s and su
        /// must be the SolutionType and SolvingUnit types this class was built for, or the casts
        /// throw InvalidCastException.
        /// </summary>
        public sealed override void PrintBestSolutionInternal(double time, Synoro.Core.Internal.ManagedSolution s, Synoro.Core.Internal.ManagedSolvingUnit su)
        {
            this.PrintBestSolution(time, (SolutionType)s, (SolvingUnit<SolutionType, InputDataType>)su);
        }

        /// <summary>
        /// Returns true whatever values were set; a subclass overrides it to add its own checks.
        /// </summary>
        public override bool CheckParameters()
        {
            return true;
        }
    }
}
