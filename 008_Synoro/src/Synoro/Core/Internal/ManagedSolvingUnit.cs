namespace Synoro.Core.Internal
{
    using System;
    using System.Runtime.InteropServices;

    public abstract class ManagedSolvingUnit
    {
        string mName;
        ParallelizationType mParType;

        unsafe SolvingUnitWrapper* mSolvingUnit = null;

        bool mStopped;
        bool mIgnoreExceptions = false;

        protected ManagedSolvingUnit(string name, ParallelizationType parType)
        {
            mName = name;
            mParType = parType;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool WorkInternal(ManagedSolution s);

        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool IsDeterministic();

        public abstract ManagedSolvingUnit CopyInternal();

        public abstract void HandleChangeInternal(ManagedChangeObject co);

        public abstract String CreateName();

        public String Name
        {
            // Uses the name from the constructor when given; otherwise CreateName is called once
            // and its result is cached.
            get
            {
                if (mName == null)
                {
                    mName = CreateName();
                }
                return mName;
            }
        }

        /// <summary>
        /// Only sets a flag; work already running goes on until it reads IsStopped.
        /// </summary>
        public void Stop()
        {
            mStopped = true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean IsStopped()
        {
            return mStopped;
        }

        public unsafe void Inactivate()
        {
            // The pointer is copied first so the null check and the call both use the same value;
            // before the wrapper is created this does nothing.
            SolvingUnitWrapper* savedPtr = mSolvingUnit;
            if (savedPtr != null)
            {
                Module1.bis((SolvingUnit*)savedPtr);
            }
        }

        /// <summary>
        /// Gets the native wrapper instance associated with this managed object instance.
        /// Instantiates a new wrapper instance the first time this method is called.
        /// </summary>
        /// <returns>
        /// A native pointer to a persistent instance of the underlying SolvingUnitWrapper class.
        /// </returns>
        public unsafe SolvingUnitWrapper* getSolvingUnit()
        {
            // Created lazily on the first call and kept afterwards, so every later call returns
            // the same native pointer until the field is reset.
            if (mSolvingUnit == null)
            {
                // Allocates 160 bytes of native memory for the wrapper; a null result is passed on
                // to callers as a null wrapper.
                SolvingUnitWrapper* savedPtr = (SolvingUnitWrapper*)Module1.@new(160UL);
                Boolean v = false;
                SolvingUnitWrapper* result;
                try
                {
                    if (savedPtr != null)
                    {
                        // The name is resolved here just as in the Name getter, so the native
                        // wrapper always receives a non-null name when CreateName returns one.
                        if (mName == null)
                        {
                            mName = CreateName();
                        }
                        string t = mName;
                        result = Module1.bag(savedPtr, t, this, (ISolvingUnit.ParallelizationType)mParType);
                        v = true;
                    }
                    else
                    {
                        result = null;
                        v = true;
                    }
                }
                finally
                {
                    // The flag is set only after construction returns, so an exception thrown
                    // inside the native constructor frees the raw allocation instead of leaking
                    // it.
                    if (v == false)
                    {
                        Module1.delete(savedPtr);
                    }
                }
                this.mSolvingUnit = result;
            }
            return mSolvingUnit;
        }

        public Boolean IgnoreExceptions
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return mIgnoreExceptions;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                mIgnoreExceptions = value;
            }
        }
    }
}
