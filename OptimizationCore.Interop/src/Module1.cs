/*
 * Binds managed code to native optimizer, runtime and standard-library code, and holds the glue
 * both sides need: extern declarations, GCHandle slots that let native structures hold managed
 * objects, small pointer and allocator helpers, and module load and unload bookkeeping. Each
 * native slot stores a GCHandle in its first 8 bytes. A Create*Root method allocates the handle,
 * Get* and Set* methods read or retarget it, and a Free*Root method frees it and zeroes the slot,
 * so a slot must be created before use and freed once. Loading runs through LoadModuleSafely,
 * which keeps a failure message in a string handle and counts the module in akh; OnUnloadEvent and
 * RunExitCleanup run exit callbacks and reset shared static flags. ScopeDepth controls when the
 * lock object returned by bcy() is created and released, and the exit-list setup methods need that
 * object before they allocate their encoded callback tables.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using b;

[assembly: System.Reflection.AssemblyFileVersionAttribute("2.0.0.1")]
[assembly: System.Reflection.AssemblyProductAttribute("OptimizationCore.Interop")]
[assembly: System.Reflection.AssemblyTitleAttribute("OptimizationCore.Interop")]
[assembly: System.Reflection.AssemblyVersionAttribute("2.0.0.1")]

internal partial class Module1
{
    /// <summary>
    /// Win32 counterpart of EncodePointer. Any slot filled through EncodePointer, such as
    /// __onexitbegin_app_domain, must pass through this before it is dereferenced.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern unsafe void* DecodePointer(void* Ptr);

    /// <summary>
    /// C runtime export returning the encoded form of a null pointer, for comparison with slots
    /// that hold EncodePointer results.
    /// </summary>
    [DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern unsafe void* _encoded_null();

    /// <summary>
    /// _initatexit_m and _initatexit_app_domain store only the encoded form of the tables they
    /// allocate, so any reader needs DecodePointer first.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern unsafe void* EncodePointer(void* Ptr);

    /// <summary>
    /// ResetPrimaryProgressState sets this to Progress.State.Uninitialized. FixedAddressValueType
    /// keeps this static at one address for the life of the domain, so native code can hold a
    /// pointer to it; the same holds for every field below.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress.State PrimaryProgressState;

    /// <summary>
    /// ResetIsInitialized sets this back to false.
    /// </summary>
    [FixedAddressValueType]
    internal static bool IsInitialized;

    /// <summary>
    /// ResetQuaternaryProgressState returns this to Progress.State.Uninitialized.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress.State QuaternaryProgressState;

    /// <summary>
    /// ResetSecondaryProgressState returns this to Progress.State.Uninitialized.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress.State SecondaryProgressState;

    /// <summary>
    /// Holds 0 or 1. OnUnloadEvent swaps it to 1 with Interlocked.Exchange, so only the first
    /// unload event to arrive runs the exit work. ResetUnloadInProgress returns it to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int UnloadInProgress;

    /// <summary>
    /// OnUnloadEvent ignores every event while this is 0. ResetHandlerCount zeroes it.
    /// </summary>
    [FixedAddressValueType]
    internal static int HandlerCount;

    /// <summary>
    /// ResetTertiaryProgressState returns this to Progress.State.Uninitialized.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress.State TertiaryProgressState;

    /// <summary>
    /// Capacity of the app-domain exit table in entries. _initatexit_app_domain sets it to 32,
    /// which is the 256 allocated bytes divided by 8 bytes per function pointer.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Encoded address of the first entry of the app-domain exit table. Decode it with
    /// DecodePointer before reading entries.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Encoded end marker of the same table. Setup makes it equal to __onexitbegin_app_domain, so
    /// an empty table has begin equal to end.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Nesting depth of EnsureLockObject/ReleaseScope pairs. IncrementScopeLock restarts it at 0
    /// whenever it creates a new lock object, and DecrementScopeLock calls bcz() when it returns to
    /// 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int ScopeDepth;

    /// <summary>
    /// Raw GCHandle pointer. GetManagedValueFromHandle treats null as no value, and
    /// SetManagedValueHandle clears it before calling bcx.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* ManagedValueHandle;

    /// <summary>
    /// AssignLocale calls this on the facet pointer it has just copied into another locale.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void LocaleFacetIncref(std.locale.facet* facet);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(ulong size);

    /// <summary>
    /// One of several C++ exception-runtime entry points declared here, along with
    /// __CxxDetectRethrow, _CxxThrowException, __CxxRegisterExceptionObject,
    /// __CxxUnregisterExceptionObject and __CxxExceptionFilter. They all work on native exception
    /// records through untyped pointers.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* exceptionObject);

    /// <summary>
    /// Builds a native command-line optimizer in caller-provided storage (retval) around an
    /// existing solver. Both flags cross as single bytes (U1) to match a one-byte native bool.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Synoro.Util.CommandLineOptimizer* ConstructCommandLineOptimizer(Synoro.Util.CommandLineOptimizer* retval, Synoro.Core.Optimizer* solver, [MarshalAs(UnmanagedType.U1)] bool multithreading, [MarshalAs(UnmanagedType.U1)] bool profiling);

    /// <summary>
    /// Counterpart of ConstructCommandLineOptimizer for the same instance pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyCommandLineOptimizer(Synoro.Util.CommandLineOptimizer* instance);

    /// <summary>
    /// Native session-start callback. OnBeginSession forwards here, and OnGeneration and
    /// OnEndSession forward to the two declarations that follow, each after reinterpreting a
    /// wrapper pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void BeginSessionCallback(Synoro.Util.CommandLineOptimizer* instance, double time, Synoro.Core.Solution* solution, Synoro.Core.SolvingUnit* solvingUnit);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void GenerationCallback(Synoro.Util.CommandLineOptimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void EndSessionCallback(Synoro.Util.CommandLineOptimizer* instance);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* exceptionObject, int rethrow);

    /// <summary>
    /// Native scalar delete. DeallocateChars, DeallocateWideChars, DeallocatePointers and
    /// DeallocateSolutions all release through it and ignore their size arguments.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* pointer);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* destination);

    /// <summary>
    /// Array counterpart of delete. AllocateBuffer pairs it with NewArray, and FreeBuffer calls it.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteArray(void* pointer);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

    /// <summary>
    /// The count is in bytes, so the wide-character helpers below double their element counts
    /// before they call it.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* destination, void* source, ulong count);

    /// <summary>
    /// AssignExceptionPtr copies through this and then returns its destination.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrCopy(void* destination, void* source);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowLengthError(sbyte* message);

    /// <summary>
    /// Pairs with DestroyLockit on the same caller-provided instance.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std._Lockit* ConstructLockit(std._Lockit* retval, int kind);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyLockit(std._Lockit* instance);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowOutOfRange(sbyte* message);

    /// <summary>
    /// Two constructors, both taking caller storage. One copies from another exception; the other
    /// builds from a pointer to a message pointer.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.exception* ConstructException(std.exception* retval, std.exception* source);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.exception* ConstructException(std.exception* retval, sbyte** message);

    /// <summary>
    /// DestroyRuntimeError, DestroySystemError and DestroyIosFailure all end here after casting to
    /// std.exception*. That cast relies on each derived object starting with its std.exception
    /// part.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyException(std.exception* instance);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void OrphanAllIterators(std._Container_base0* container);

    /// <summary>
    /// Parameter readers come in pairs for int, long, list, double and bool values. The longer
    /// overload adds a useIndex flag, and for the numeric types also a minimum bound beside the
    /// period length and maximum; the shorter overload leaves these out. The bool pair differs
    /// instead by the even and odd flags.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReadIntParameter(Synoro.Util.CommandLineOptimizer* instance, std.bn* result, std.bn* value, sbyte parameterIndex, std.bn* index, [MarshalAs(UnmanagedType.U1)] bool useIndex, int periodicityLength, int minKnotCount, int maxKnotCount);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReadIntParameter(Synoro.Util.CommandLineOptimizer* instance, std.bn* result, std.bn* value, sbyte parameterIndex, std.bn* index, int periodicityLength, int maxKnotCount);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReadLongParameter(Synoro.Util.CommandLineOptimizer* instance, std.bn* result, std.bn* value, sbyte parameterIndex, std.bn* index, [MarshalAs(UnmanagedType.U1)] bool useIndex, long periodLength, long minFunctionCount, long maxFunctionCount);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReadLongParameter(Synoro.Util.CommandLineOptimizer* instance, std.bn* result, std.bn* value, sbyte parameterIndex, std.bn* index, long periodLength, long maxFunctionCount);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReadListParameter(Synoro.Util.CommandLineOptimizer* instance, std.bn* result, std.bn* value, sbyte parameterIndex, std.bn* index, [MarshalAs(UnmanagedType.U1)] bool useIndex, std.bx* kvs);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReadListParameter(Synoro.Util.CommandLineOptimizer* instance, std.bn* result, std.bn* value, sbyte parameterIndex, std.bn* index);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReadDoubleParameter(Synoro.Util.CommandLineOptimizer* instance, std.bn* result, std.bn* value, sbyte parameterIndex, std.bn* index, [MarshalAs(UnmanagedType.U1)] bool useIndex, double periodLength, double minRepetitionLength, double maxRepetitionLength);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReadDoubleParameter(Synoro.Util.CommandLineOptimizer* instance, std.bn* result, std.bn* value, sbyte parameterIndex, std.bn* index, double periodLength, double maxRepetitionLength);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReadBoolParameter(Synoro.Util.CommandLineOptimizer* instance, std.bn* result, std.bn* value, sbyte parameterIndex, std.bn* index, [MarshalAs(UnmanagedType.U1)] bool even, [MarshalAs(UnmanagedType.U1)] bool odd);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReadBoolParameter(Synoro.Util.CommandLineOptimizer* instance, std.bn* result, std.bn* value, sbyte parameterIndex, std.bn* index);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyOptimizer(Synoro.Core.Optimizer* instance);

    /// <summary>
    /// Standard Win32 conversion. It returns the number of bytes written, or the number required
    /// when multiByteLength is 0, and 0 on failure.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint codePage, uint flags, char* wideString, int wideLength, sbyte* multiByteString, int multiByteLength, sbyte* defaultChar, int* usedDefaultChar);

    /// <summary>
    /// Array allocation by byte count, used by AllocateBuffer.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* NewArray(ulong size);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyProfilingInfo(std.bx* instance);

    /// <summary>
    /// License and feature queries. ActivateLicense takes three wide-character strings and a
    /// persistent flag and returns a LicenseStatus, while CheckLicenseOption answers one int option
    /// with a one-byte bool.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Synoro.Core.Internal.FeatureStatus GetDeveloperFeatureStatus(Synoro.Core.Internal.DeveloperFeature feature);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Synoro.Core.Internal.LicenseStatus GetLicenseStatus();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int GetLicenseValue();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Synoro.Core.Internal.LicenseStatus ActivateLicense(char* licenseFilePath, char* licenseUsername, char* licensePassword, [MarshalAs(UnmanagedType.U1)] bool persistent);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool CheckLicenseOption(int option);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern Synoro.Core.Internal.FeatureStatus GetProductionFeatureStatus(Synoro.Core.Internal.ProductionFeature feature);

    /// <summary>
    /// Writes the major, minor and build numbers through the three pointers and returns a one-byte
    /// bool.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool GetVersion(int* major, int* minor, int* build);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* GetVersionText();

    /// <summary>
    /// Process-wide core calls. Neither this one nor ConfigureCore takes an optimizer pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void InitializeCore();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ConfigureCore(int value);

    /// <summary>
    /// Every optimizer member from here on takes the native optimizer pointer first. Most setters
    /// return a one-byte bool; SetIntSetting1, SetGenerations, SetWeighting, SetKnotsLowerBound and
    /// SetReplicateRoot return nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool OptimizerQuery1(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool OptimizerQuery2(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool OptimizerQuery3(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void OptimizerCommand1(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void OptimizerCommand2(Synoro.Core.Optimizer* instance);

    /// <summary>
    /// Runs the optimizer from an initial solution, with the output file path passed as a native
    /// object pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void RunOptimizer(Synoro.Core.Optimizer* instance, Synoro.Core.Solution* init, std.bn* outputFilePath);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting1(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetIntSetting1(Synoro.Core.Optimizer* instance, int value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting2(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetIntSetting2(Synoro.Core.Optimizer* instance, int value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting3(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetIntSetting3(Synoro.Core.Optimizer* instance, int value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double GetDoubleSetting1(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetDoubleSetting1(Synoro.Core.Optimizer* instance, double value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting4(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetIntSetting4(Synoro.Core.Optimizer* instance, int value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double GetDoubleSetting2(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetDoubleSetting2(Synoro.Core.Optimizer* instance, double value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting5(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetIntSetting5(Synoro.Core.Optimizer* instance, int value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting6(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetIntSetting6(Synoro.Core.Optimizer* instance, int value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetSolutionExchangeMode(Synoro.Core.Optimizer* instance, Synoro.Core.IOptimizer2.SolutionExchangeMode value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Synoro.Core.IOptimizer2.SolutionExchangeMode GetSolutionExchangeMode(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetIntSetting7(Synoro.Core.Optimizer* instance, int value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting7(Synoro.Core.Optimizer* instance);

    /// <summary>
    /// Three solution getters, each returning a raw native Solution pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Synoro.Core.Solution* GetSolution1(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Synoro.Core.Solution* GetSolution2(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Synoro.Core.Solution* GetSolution3(Synoro.Core.Optimizer* instance);

    /// <summary>
    /// This and GetOffspringPopulation take caller storage (pS, QS) and return the same pointer
    /// type that GetSolutionIterator accepts.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.gy* GetParentPopulation(Synoro.Core.Optimizer* instance, std.gy* pS);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.gy* GetOffspringPopulation(Synoro.Core.Optimizer* instance, std.gy* QS);

    /// <summary>
    /// Fills the caller's kvs object. It is the same pointer type that ReadListParameter,
    /// DestroyVector and DestroyProfilingInfo take.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void GetKnotVectors(Synoro.Core.Optimizer* instance, std.bx* kvs);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ApplyChange(Synoro.Core.Optimizer* instance, Synoro.Core.ChangeObject* co);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetStringSetting1(Synoro.Core.Optimizer* instance, std.bn* value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.bn* GetStringSetting1(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetStringSetting2(Synoro.Core.Optimizer* instance, std.bn* value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.bn* GetStringSetting2(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetStringSetting3(Synoro.Core.Optimizer* instance, std.bn* value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.bn* GetStringSetting3(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetStringSetting4(Synoro.Core.Optimizer* instance, std.bn* value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.bn* GetStringSetting4(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetStringSetting5(Synoro.Core.Optimizer* instance, std.bn* value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.bn* GetStringSetting5(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetGenerations(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetGenerations(Synoro.Core.Optimizer* instance, int generations);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double GetWeighting(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetWeighting(Synoro.Core.Optimizer* instance, double weighting);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetKnotsLowerBound(Synoro.Core.Optimizer* instance, [MarshalAs(UnmanagedType.U1)] bool knotsLowerBound);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool GetKnotsLowerBound(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void OptimizerCommand3(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool OptimizerQuery4(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetThreadCount(Synoro.Core.Optimizer* instance, int threadCount);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetThreadCount(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetMaxGenerations(Synoro.Core.Optimizer* instance, int maxGenerations);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetMaxGenerations(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetFlag1(Synoro.Core.Optimizer* instance, [MarshalAs(UnmanagedType.U1)] bool enabled);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool GetFlag1(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetFlag2(Synoro.Core.Optimizer* instance, [MarshalAs(UnmanagedType.U1)] bool enabled);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool GetFlag2(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetFlag3(Synoro.Core.Optimizer* instance, [MarshalAs(UnmanagedType.U1)] bool enabled);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool GetFlag3(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetFlag4(Synoro.Core.Optimizer* instance, [MarshalAs(UnmanagedType.U1)] bool enabled);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool GetFlag4(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetDoubleSetting3(Synoro.Core.Optimizer* instance, double value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double GetDoubleSetting3(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetIntSetting8(Synoro.Core.Optimizer* instance, int value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting8(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetDoubleSetting4(Synoro.Core.Optimizer* instance, double value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double GetDoubleSetting4(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetDoubleSetting5(Synoro.Core.Optimizer* instance, double value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double GetDoubleSetting5(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetDoubleSetting6(Synoro.Core.Optimizer* instance, double value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double GetDoubleSetting6(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetIntSetting9(Synoro.Core.Optimizer* instance, int value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting9(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetTailingDivisionType(Synoro.Core.Optimizer* instance, Synoro.Core.IOptimizer2.TailingDivisionType value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Synoro.Core.IOptimizer2.TailingDivisionType GetTailingDivisionType(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetDoubleSetting7(Synoro.Core.Optimizer* instance, double value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double GetDoubleSetting7(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetIntSetting10(Synoro.Core.Optimizer* instance, int value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting10(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Synoro.Core.IOptimizer2.TerminationReason GetTerminationReason(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetTailingOffTerminationReference(Synoro.Core.Optimizer* instance, Synoro.Core.IOptimizer2.TailingOffTerminationReference value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Synoro.Core.IOptimizer2.TailingOffTerminationReference GetTailingOffTerminationReference(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetDuplicateParents(Synoro.Core.Optimizer* instance, [MarshalAs(UnmanagedType.U1)] bool duplicateParents);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool GetDuplicateParents(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetReplicateRoot(Synoro.Core.Optimizer* instance, [MarshalAs(UnmanagedType.U1)] bool replicateRoot);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool GetReplicateRoot(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetSeed(Synoro.Core.Optimizer* instance, int seed);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetSeed(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetSelectionCountAmongFittest(Synoro.Core.Optimizer* instance, int selectionCountAmongFittest);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetSelectionCountAmongFittest(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool AddCustomEntry(Synoro.Core.Optimizer* instance, std.bn* customName, int size, [MarshalAs(UnmanagedType.U1)] bool unlimited);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetConfigurationText(Synoro.Core.Optimizer* instance, std.bn* str);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.bn* GetConfigurationText(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void OptimizerCommand4(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool OptimizerQuery5(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void OptimizerCommand5(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool OptimizerQuery6(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetIntSetting11(Synoro.Core.Optimizer* instance, int maxGenerations);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting11(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetWorkerThreadCount(Synoro.Core.Optimizer* instance, int threadCount);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetWorkerThreadCount(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetIntSetting12(Synoro.Core.Optimizer* instance, int maxGenerations);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetIntSetting12(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroySolvingUnit(Synoro.Core.SolvingUnit* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* FormatNumber(sbyte* buffer, int* v);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyVector(std.bx* instance);

    /// <summary>
    /// Builds an optimizer in caller storage. DestroyOptimizer and ReleaseOptimizer take the same
    /// pointer type, while ReleaseOptimizerView further down does nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Synoro.Core.Optimizer* ConstructOptimizer(Synoro.Core.Optimizer* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseOptimizer(Synoro.Core.Optimizer* instance);

    /// <summary>
    /// Stream helpers over ios_base, streams and output iterators, each taking the stream or
    /// iterator pointer first. StreamWidth has a getter overload and a setter overload that takes
    /// the new width.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool IsStreamGood(std.ios_base* instance);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetStreamFlags(std.ios_base* instance);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long StreamWidth(std.ios_base* instance);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long StreamWidth(std.ios_base* instance, long width);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetStreamState(std.ck* instance, int c, [MarshalAs(UnmanagedType.U1)] bool canSucceed);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cc* GetOutputIterator(std.ck* instance);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cm* CopyWideOutputIterator(std.cm* iterator);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PutChar(std.cc* iterator, sbyte c);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cm* GetWideOutputIterator(std.ck* instance);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyWideOutputIterator(std.cm* instance);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long PutChars(std.cc* instance, sbyte* str, long count);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte GetFillChar(std.ck* stream);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsUncaughtException();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.bn* GetSolvingUnitName(Synoro.Core.SolvingUnit* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.bn* GetSolvingUnitDescription(Synoro.Core.SolvingUnit* instance);

    /// <summary>
    /// Solving-unit accessor. ConstructSolvingUnit below builds a unit in caller storage from a
    /// parallel-mode list and a parallelization type.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.bx* GetParallelModes(Synoro.Core.SolvingUnit* instance);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Synoro.Core.SolvingUnit* ConstructSolvingUnit(Synoro.Core.SolvingUnit* instance, std.bx* pm, Synoro.Core.ISolvingUnit.ParallelizationType parallelizationType);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// C runtime exit with an error code. Nearby, Sleep takes milliseconds and RunExitCleanup calls
    /// _cexit.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int code);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint milliseconds);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    /// <summary>
    /// Reads the first 8 bytes of the native handle as a GCHandle and returns its target cast to
    /// ManagedChangeObject. A zero slot, as left by FreeChangeObjectRoot, makes the GCHandle
    /// conversion throw. A target of another type makes the cast throw.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Synoro.Core.Internal.ManagedChangeObject GetManagedChangeObject(NativeHandle* instance)
    {
        IntPtr   h = new IntPtr(value: *(long*)instance);
        GCHandle h2 = (GCHandle)h;
        return (Synoro.Core.Internal.ManagedChangeObject)h2.Target;
    }

    /// <summary>
    /// Reads the slot exactly as GetManagedChangeObject does.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Synoro.Core.Internal.ManagedChangeObject GetManagedChangeObjectTarget(NativeHandle* instance)
    {
        IntPtr   h = new IntPtr(value: *(long*)instance);
        GCHandle h2 = (GCHandle)h;
        return (Synoro.Core.Internal.ManagedChangeObject)h2.Target;
    }

    /// <summary>
    /// memmove counts bytes, while a C# char is 2 bytes, hence 2 * _N. Moving 5 characters copies
    /// 10 bytes, and overlapping ranges are allowed as with memmove.
    /// </summary>
    internal static unsafe char* wmemmove(char* _S1, char* _S2, ulong _N) => (char*)memmove(_S1, _S2, 2 * _N);

    /// <summary>
    /// Assignment form: copies _Rhs into i and returns i.
    /// </summary>
    [SpecialName]
    internal static unsafe std._Exception_ptr* AssignExceptionPtr(std._Exception_ptr* i, std._Exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy(i, _Rhs);
        return i;
    }

    /// <summary>
    /// Same byte arithmetic as wmemmove; _Count counts characters.
    /// </summary>
    internal static unsafe char* CopyWideChars(char* _First1, char* _First2, ulong _Count) => (char*)memmove(_First1, _First2, 2 * _Count);

    /// <summary>
    /// Copies one 2-byte character by reading and writing both sides as short.
    /// </summary>
    internal static unsafe void AssignWideChar(char* _Left, char* _Right) => *(short*)_Left = *(short*)_Right;

    /// <summary>
    /// Narrow counterpart of CopyWideChars: one sbyte per element, so _Count passes to memmove
    /// unchanged.
    /// </summary>
    internal static unsafe sbyte* CopyChars(sbyte* _First1, sbyte* _First2, ulong _Count) => (sbyte*)memmove(_First1, _First2, _Count);

    internal static unsafe void AssignChar(sbyte* _Left, sbyte* _Right) => *_Left = *_Right;

    /// <summary>
    /// Does nothing, since nothing is held.
    /// </summary>
    internal static unsafe void DestroyIteratorBase12(std._Iterator_base12* i)
    {
    }

    /// <summary>
    /// Returns i without reading s, so the target keeps its contents.
    /// </summary>
    [SpecialName]
    internal static unsafe std.bl* AssignBitset(std.bl* i, std.bl* s) => i;

    /// <summary>
    /// Releases only the std.exception part, reached by a pointer cast.
    /// </summary>
    internal static unsafe void DestroyRuntimeError(std.runtime_error* i) => DestroyException((std.exception*)i);

    [SpecialName]
    internal static unsafe std.locale* AssignLocale(std.locale* i, std.locale* _Right)
    {
        // Copies the facet pointer stored at the start of _Right into i, then passes it to
        // LocaleFacetIncref so both locales account for the shared facet. Without the increment,
        // releasing one locale could drop a facet the other still uses.
        var s = *(std.locale.facet**)_Right;
        *(std.locale.facet**)i = s;
        LocaleFacetIncref(s);
        return i;
    }

    internal static unsafe void DestroySystemError(std.system_error* i) => DestroyException((std.exception*)i);

    internal static unsafe void DestroyIosFailure(std.ios_base.failure* i) => DestroyException((std.exception*)i);

    /// <summary>
    /// Reinterprets the wrapper pointer as a CommandLineOptimizer pointer and forwards. The wrapper
    /// must begin with that object for the cast to hold.
    /// </summary>
    internal static unsafe void OnBeginSession(Synoro.Util.CommandLineOptimizerWrapper* i, double time, Synoro.Core.Solution* s, Synoro.Core.SolvingUnit* su) => BeginSessionCallback((Synoro.Util.CommandLineOptimizer*)i, time, s, su);

    /// <summary>
    /// Per-generation forward, using the same pointer reinterpretation as OnBeginSession.
    /// </summary>
    internal static unsafe void OnGeneration(Synoro.Util.CommandLineOptimizerWrapper* i) => GenerationCallback((Synoro.Util.CommandLineOptimizer*)i);

    /// <summary>
    /// Session-end forward, using the same reinterpretation.
    /// </summary>
    internal static unsafe void OnEndSession(Synoro.Util.CommandLineOptimizerWrapper* i) => EndSessionCallback((Synoro.Util.CommandLineOptimizer*)i);

    /// <summary>
    /// Both Print overloads ignore the wrapper and write a null-terminated string to the console
    /// with a newline. This one reads 8-bit characters; the next reads 16-bit ones.
    /// </summary>
    internal static unsafe void Print(Synoro.Util.CommandLineOptimizerWrapper* i, sbyte* str) => Console.WriteLine(new string(str));

    internal static unsafe void Print(Synoro.Util.CommandLineOptimizerWrapper* i, char* str) => Console.WriteLine(new string(str));

    /// <summary>
    /// GCHandle.Alloc with the default Normal type keeps t reachable without pinning it, and the
    /// handle value goes into the first 8 bytes of the slot. Each call allocates a new handle, so
    /// calling it twice on one slot overwrites the earlier handle without freeing it.
    /// </summary>
    internal static unsafe NativeRef* CreateCommandLineOptimizerRoot(NativeRef* i, Synoro.Util.Internal.ManagedCommandLineOptimizer t)
    {
        IntPtr s = (IntPtr)GCHandle.Alloc(t);
        *(void**)i = s.ToPointer();
        return i;
    }

    /// <summary>
    /// Frees the handle held in the slot and writes 0 back. The slot must hold a live handle, so a
    /// second call on the zeroed slot throws in the GCHandle conversion instead of freeing twice.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeCommandLineOptimizerRoot(NativeRef* i)
    {
        IntPtr   h  = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        h2.Free();
        *(long*)i = 0L;
    }

    /// <summary>
    /// Returns the object stored by CreateCommandLineOptimizerRoot. It is only valid between that
    /// call and FreeCommandLineOptimizerRoot.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Synoro.Util.Internal.ManagedCommandLineOptimizer GetManagedCommandLineOptimizer(NativeRef* i)
    {
        IntPtr   h = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        return (Synoro.Util.Internal.ManagedCommandLineOptimizer)h2.Target;
    }

    /// <summary>
    /// Same root pattern as CreateCommandLineOptimizerRoot, for the ManagedOptimizer behind a
    /// NativeToken. GetManagedOptimizer reads it back and FreeOptimizerRoot releases it.
    /// </summary>
    internal static unsafe NativeToken* CreateOptimizerRoot(NativeToken* i, Synoro.Core.Internal.ManagedOptimizer t)
    {
        IntPtr s = (IntPtr)GCHandle.Alloc(t);
        *(void**)i = s.ToPointer();
        return i;
    }

    /// <summary>
    /// Frees the optimizer handle and zeroes the token, so later reads throw instead of reaching a
    /// freed handle.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeOptimizerRoot(NativeToken* i)
    {
        IntPtr   h  = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        h2.Free();
        *(long*)i = 0L;
    }

    /// <summary>
    /// Reads a NativeSlot the same way GetManagedSolution does, returning the ManagedSolution
    /// stored by CreateSolutionRoot or SetSolutionRoot.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Synoro.Core.Internal.ManagedSolution GetSolutionTarget(NativeSlot* i)
    {
        IntPtr   h = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        return (Synoro.Core.Internal.ManagedSolution)h2.Target;
    }

    /// <summary>
    /// Same read as GetManagedSolvingUnit: the handle in the NativeTicket slot, cast to
    /// ManagedSolvingUnit.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Synoro.Core.Internal.ManagedSolvingUnit GetSolvingUnitTarget(NativeTicket* i)
    {
        IntPtr   h = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        return (Synoro.Core.Internal.ManagedSolvingUnit)h2.Target;
    }

    /// <summary>
    /// Construction returns the storage untouched, and DestroyCharAllocProxy does nothing. The
    /// wide-character proxy pair below behaves the same way.
    /// </summary>
    internal static unsafe std.dh* ConstructCharAllocProxy(std.dh* i, std.NativeCopyHelper* _Al) => i;

    internal static unsafe void DestroyCharAllocProxy(std.dh* i)
    {
    }

    /// <summary>
    /// Copy-assignment leaves i as it is and never reads s. CopyWideAllocator does the same.
    /// </summary>
    [SpecialName]
    internal static unsafe std.NativeCopyHelper* CopyCharAllocator(std.NativeCopyHelper* i, std.NativeCopyHelper* s) => i;

    internal static unsafe std.di* ConstructWideAllocProxy(std.di* i, std.NativeMoveHelper* _Al) => i;

    internal static unsafe void DestroyWideAllocProxy(std.di* i)
    {
    }

    [SpecialName]
    internal static unsafe std.NativeMoveHelper* CopyWideAllocator(std.NativeMoveHelper* i, std.NativeMoveHelper* s) => i;

    /// <summary>
    /// Ignores the size argument because delete needs only the pointer.
    /// </summary>
    internal static unsafe void DeallocateChars(std.NativeCopyHelper* i, sbyte* _Ptr, ulong __unnamed001) => delete(_Ptr);

    internal static unsafe void DeallocateWideChars(std.NativeMoveHelper* i, char* _Ptr, ulong __unnamed001) => delete(_Ptr);

    /// <summary>
    /// Fixed bounds that ignore the instance. This one is ulong.MaxValue − 1, PointerVectorMaxSize
    /// is long.MaxValue − 1, CharMaxSize is ulong.MaxValue and WideCharMaxSize is long.MaxValue.
    /// </summary>
    internal static unsafe ulong DoubleVectorMaxSize(std.bn* i) => 18446744073709551614ul;

    internal static unsafe ulong PointerVectorMaxSize(std.bx* i) => 9223372036854775806ul;

    internal static unsafe ulong CharMaxSize(std.NativeCopyHelper* i) => ulong.MaxValue;

    internal static unsafe ulong WideCharMaxSize(std.NativeMoveHelper* i) => 9223372036854775807ul;

    /// <summary>
    /// Root pattern for the ManagedInputData behind a NativeCookie. Allocate it here, read it with
    /// GetManagedInputData and release it with FreeInputDataRoot.
    /// </summary>
    internal static unsafe NativeCookie* CreateInputDataRoot(NativeCookie* i, Synoro.Core.Internal.ManagedInputData t)
    {
        IntPtr s = (IntPtr)GCHandle.Alloc(t);
        *(void**)i = s.ToPointer();
        return i;
    }

    /// <summary>
    /// Frees and zeroes the cookie slot. It must run exactly once for each CreateInputDataRoot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeInputDataRoot(NativeCookie* i)
    {
        IntPtr   h  = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        h2.Free();
        *(long*)i = 0L;
    }

    /// <summary>
    /// The cast throws if the handle's target is not a ManagedInputData.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Synoro.Core.Internal.ManagedInputData GetManagedInputData(NativeCookie* i)
    {
        IntPtr   h = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        return (Synoro.Core.Internal.ManagedInputData)h2.Target;
    }

    /// <summary>
    /// Placement form: allocates nothing and returns _Where, so construction happens in storage the
    /// caller already owns. Its matching two-argument delete below does nothing.
    /// </summary>
    internal static unsafe void* @new(ulong __unnamed000, void* _Where) => _Where;

    internal static unsafe void delete(void* i, void* s)
    {
    }

    internal static unsafe void DestroyIteratorBase0(std._Iterator_base0* i, void* s)
    {
    }

    /// <summary>
    /// Stores the address of a new native array of _size bytes in the buffer's first slot.
    /// FreeBuffer releases it unless ReleaseBuffer has handed it off first.
    /// </summary>
    internal static unsafe msclr.interop.details.MarshalBuffer* AllocateBuffer(msclr.interop.details.MarshalBuffer* i, ulong _size)
    {
        *(void**)i = NewArray(_size);
        return i;
    }

    /// <summary>
    /// Frees whatever the slot holds, which is null after ReleaseBuffer.
    /// </summary>
    internal static unsafe void FreeBuffer(msclr.interop.details.MarshalBuffer* i) => DeleteArray(*(void**)i);

    /// <summary>
    /// Reads the current pointer without changing who owns it.
    /// </summary>
    internal static unsafe sbyte* GetBufferPointer(msclr.interop.details.MarshalBuffer* i) => *(sbyte**)i;

    /// <summary>
    /// Hands ownership to the caller: returns the pointer and zeroes the slot. The caller must then
    /// free the memory with DeleteArray, and a later FreeBuffer no longer reaches it.
    /// </summary>
    internal static unsafe sbyte* ReleaseBuffer(msclr.interop.details.MarshalBuffer* i)
    {
        var s = *(sbyte**)i;
        *(long*)i = 0L;
        return s;
    }

    /// <summary>
    /// Copies the 8-byte pointer at the start of i into s and returns s.
    /// </summary>
    internal static unsafe std.hk* CopyVbReference(std.hj* i, std.hk* s)
    {
        *(long*)s = *(long*)i;
        return s;
    }

    internal static unsafe char** GetVbPointer(std.hk* i) => *(char***)i;

    internal static unsafe std.NativeCopyHelper* GetCharAllocator(std.NativeCopyHelper* i) => i;

    internal static unsafe std.NativeMoveHelper* GetWideAllocator(std.NativeMoveHelper* i) => i;

    /// <summary>
    /// Does nothing. The range is neither taken over here nor released by ReleaseVbRange.
    /// </summary>
    internal static unsafe void AdoptVbRange(std.hj* i, char** s, char** t)
    {
    }

    internal static unsafe void ReleaseVbSize(std.hn* i)
    {
    }

    internal static unsafe std.hl* GetPointerAllocator(std.hl* i) => i;

    [SpecialName]
    internal static unsafe std.hl* CopyPointerAllocator(std.hl* i, std.hl* s) => i;

    /// <summary>
    /// Stores _Parg as the iterator position. _Pvector is not recorded, so the iterator keeps no
    /// link to its container.
    /// </summary>
    internal static unsafe std.hk* ConstructVbIterator(std.hk* i, char** _Parg, std._Container_base0* _Pvector)
    {
        *(char***)i = _Parg;
        return i;
    }

    /// <summary>
    /// Reads the position pointer stored at the start of the iterator.
    /// </summary>
    internal static unsafe char** GetVbIteratorPointer(std.ho* i) => *(char***)i;

    /// <summary>
    /// Passes both pointers to arf with 0 and ulong.MaxValue as the last two arguments.
    /// CopyDoubleVector makes the same call.
    /// </summary>
    internal static unsafe std.bn* AssignDoubleVector(std.bn* i, std.bn* _Right) => arf(i, _Right, 0ul, ulong.MaxValue);

    /// <summary>
    /// Returns s and ignores i.
    /// </summary>
    internal static unsafe std.NativeCopyHelper* SelectCharAllocator(std.bn* i, std.NativeCopyHelper* s) => s;

    /// <summary>
    /// Same shape as AssignDoubleVector but through arl. CopyPointerVector makes the same call, and
    /// MovePointerVector calls arl with two arguments.
    /// </summary>
    internal static unsafe std.bx* AssignPointerVector(std.bx* i, std.bx* _Right) => arl(i, _Right, 0ul, ulong.MaxValue);

    internal static unsafe std.NativeMoveHelper* SelectWideAllocator(std.bx* i, std.NativeMoveHelper* s) => s;

    /// <summary>
    /// Equals ulong.MaxValue / 8 with integer division. PointerAllocatorMaxSize returns the same
    /// bound.
    /// </summary>
    internal static unsafe ulong VbIteratorMaxSize(std.hj* i) => 2305843009213693951ul;

    internal static unsafe void ReleaseVbRange(std.hj* i, char** _First, char** _Last)
    {
    }

    /// <summary>
    /// Ignores the count and releases with scalar delete.
    /// </summary>
    internal static unsafe void DeallocatePointers(std.hl* i, char** _Ptr, ulong __unnamed001) => delete(_Ptr);

    internal static unsafe std.ho* ConstructVbPointerIterator(std.ho* i, char** _Parg, std._Container_base0* _Pvector)
    {
        *(char***)i = _Parg;
        return i;
    }

    internal static unsafe std.bn* CopyDoubleVector(std.bn* i, std.bn* _Right) => arf(i, _Right, 0ul, ulong.MaxValue);

    internal static unsafe std.bx* CopyPointerVector(std.bx* i, std.bx* _Right) => arl(i, _Right, 0ul, ulong.MaxValue);

    internal static unsafe ulong PointerAllocatorMaxSize(std.hl* i) => 2305843009213693951ul;

    /// <summary>
    /// The Forward* helpers return their argument unchanged.
    /// </summary>
    internal static unsafe std.NativeCopyHelper* ForwardCharAllocator(std.NativeCopyHelper* _Arg) => _Arg;

    internal static unsafe std.bn* ForwardDoubleVector(std.bn* _Arg) => _Arg;

    internal static unsafe std.NativeMoveHelper* ForwardWideAllocator(std.NativeMoveHelper* _Arg) => _Arg;

    internal static unsafe std.bx* ForwardPointerVector(std.bx* _Arg) => _Arg;

    internal static unsafe char** ForwardPointer(char** _Val) => _Val;

    internal static unsafe char** ForwardConstPointer(char** _Arg) => _Arg;

    /// <summary>
    /// Copies one 8-byte pointer from _Src into _Pdest when _Pdest is not null. __tmp_catch_flag is
    /// set on both normal paths, so the finally block calls the no-op placement delete only if the
    /// copy itself throws.
    /// </summary>
    internal static unsafe void ConstructPointer(std.hl* _Alval, char** _Pdest, char** _Src)
    {
        var _Pdest_ = _Pdest;
        var __tmp_catch_flag = false;
        try
        {
            // A null destination is skipped and nothing is written.
            if (_Pdest == null)
            {
                __tmp_catch_flag = true;
            }
            else
            {
                *(long*)_Pdest = *(long*)_Src;
                __tmp_catch_flag = true;
            }
        }
        finally
        {
            // The flag can still be false here only when the try block threw.
            if (!__tmp_catch_flag)
            {
                delete(_Pdest_, _Pdest);
            }
        }
    }

    /// <summary>
    /// This always returns false and CharAllocatorsEqual always returns true, so any two of these
    /// allocators compare as interchangeable. The wide-character pair behaves the same way.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CharAllocatorsDiffer(std.NativeCopyHelper* _Left, std.NativeCopyHelper* _Right) => false;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WideAllocatorsDiffer(std.NativeMoveHelper* _Left, std.NativeMoveHelper* _Right) => false;

    /// <summary>
    /// Does nothing, because elements of type char** need no destruction.
    /// </summary>
    internal static unsafe void DestroyPointerRange(char** _First, char** _Last, std.hl* _Al)
    {
    }

    /// <summary>
    /// Same null-guarded 8-byte copy and throw-only cleanup as ConstructPointer.
    /// </summary>
    internal static unsafe void ConstructPointerAt(std.hl* i, char** _Ptr, char** _Val)
    {
        var _Ptr_   = _Ptr;
        var __tmp_catch_flag = false;
        try
        {
            if (_Ptr == null)
            {
                __tmp_catch_flag = true;
            }
            else
            {
                *(long*)_Ptr = *(long*)_Val;
                __tmp_catch_flag = true;
            }
        }
        finally
        {
            if (!__tmp_catch_flag)
            {
                delete(_Ptr_, _Ptr);
            }
        }
    }

    /// <summary>
    /// Counterpart of CharAllocatorsDiffer: always true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CharAllocatorsEqual(std.NativeCopyHelper* i, std.NativeCopyHelper* s) => true;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WideAllocatorsEqual(std.NativeMoveHelper* i, std.NativeMoveHelper* s) => true;

    /// <summary>
    /// Returns the default tag. The four-argument DestroyPointerRange overload accepts this tag
    /// type.
    /// </summary>
    internal static unsafe std._Scalar_ptr_iterator_tag GetPointerIteratorCategory(char** i, char** s)
    {
        return default(std._Scalar_ptr_iterator_tag);
    }

    internal static unsafe void DestroyPointerRange(char** _First, char** _Last, std.hl* _Al, std._Scalar_ptr_iterator_tag __unnamed003)
    {
    }

    /// <summary>
    /// Returns null whatever i holds.
    /// </summary>
    internal static unsafe char** GetNullPointer(char** i) => null;

    internal static unsafe std.bx* MovePointerVector(std.bx* i, std.bx* _Right) => arl(i, _Right);

    /// <summary>
    /// Root pattern for the ManagedChangeObject behind a NativeHandle. Read it with
    /// GetManagedChangeObject, retarget it with SetChangeObjectRoot and release it with
    /// FreeChangeObjectRoot.
    /// </summary>
    internal static unsafe NativeHandle* CreateChangeObjectRoot(NativeHandle* i, Synoro.Core.Internal.ManagedChangeObject t)
    {
        IntPtr s = (IntPtr)GCHandle.Alloc(t);
        *(void**)i = s.ToPointer();
        return i;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot, so later reads through it throw.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeChangeObjectRoot(NativeHandle* i)
    {
        IntPtr   h  = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        h2.Free();
        *(long*)i = 0L;
    }

    /// <summary>
    /// Points the existing handle at t without allocating a new one. The slot value stays the same
    /// and the previous target needs no Free. The slot must already hold a live handle from
    /// CreateChangeObjectRoot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe NativeHandle* SetChangeObjectRoot(NativeHandle* i, Synoro.Core.Internal.ManagedChangeObject t)
    {
        IntPtr   h = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        h2.Target = t;
        return i;
    }

    /// <summary>
    /// Builds an iterator by copying the first 8 bytes of i into s.
    /// </summary>
    internal static unsafe std.ie* GetSolutionIterator(std.gy* i, std.ie* s)
    {
        *(long*)s = *(long*)i;
        return s;
    }

    /// <summary>
    /// Returns the current position as a pointer to a Solution pointer.
    /// </summary>
    internal static unsafe Synoro.Core.Solution** DereferenceSolutionIterator(std.ie* i) => *(Synoro.Core.Solution***)i;

    /// <summary>
    /// Advances by 8 bytes, one Solution pointer in a 64-bit process. An iterator at 0x1000 moves
    /// to 0x1008.
    /// </summary>
    internal static unsafe std.ie* IncrementSolutionIterator(std.ie* i)
    {
        *(long*)i = *(long*)i + 8L;
        return i;
    }

    /// <summary>
    /// Compares the stored positions. The == 0 test inverts the 1/0 byte, so equal positions give
    /// false and different ones give true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SolutionIteratorsDiffer(std.ie* i, std.ie* _Right) => (byte)(*(long*)i == *(long*)_Right ? 1 : 0) == 0;

    internal static unsafe void DestroySolutionIterator(std.ig* i)
    {
    }

    /// <summary>
    /// Stores _Parg; the container pointer is not kept.
    /// </summary>
    internal static unsafe std.ie* ConstructSolutionIterator(std.ie* i, Synoro.Core.Solution** _Parg, std._Container_base0* _Pvector)
    {
        *(Synoro.Core.Solution***)i = _Parg;
        return i;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SolutionIteratorsEqual(std.ie* i, std.ie* _Right) => *(long*)i == *(long*)_Right;

    /// <summary>
    /// Does nothing. This range release and both DestroySolutions overloads leave the solutions
    /// themselves untouched.
    /// </summary>
    internal static unsafe void ReleaseSolutionRange(std.gy* i, Synoro.Core.Solution** _First, Synoro.Core.Solution** _Last)
    {
    }

    /// <summary>
    /// Frees only the array of pointers and ignores the count.
    /// </summary>
    internal static unsafe void DeallocateSolutions(std.ih* i, Synoro.Core.Solution** _Ptr, ulong __unnamed001) => delete(_Ptr);

    internal static unsafe void DestroySolutionIteratorValue(std.ie* i, std.ie* s)
    {
    }

    internal static unsafe void DestroySolutions(Synoro.Core.Solution** _First, Synoro.Core.Solution** _Last, std.ih* _Al)
    {
    }

    internal static unsafe std._Scalar_ptr_iterator_tag GetSolutionIteratorCategory(Synoro.Core.Solution** i, Synoro.Core.Solution** s)
    {
        return default(std._Scalar_ptr_iterator_tag);
    }

    internal static unsafe void DestroySolutions(Synoro.Core.Solution** _First, Synoro.Core.Solution** _Last, std.ih* _Al, std._Scalar_ptr_iterator_tag __unnamed003)
    {
    }

    /// <summary>
    /// Does nothing, unlike DestroyOptimizer and ReleaseOptimizer, which go to native code.
    /// </summary>
    internal static unsafe void ReleaseOptimizerView(Synoro.Core.Optimizer* i)
    {
    }

    /// <summary>
    /// Returns the ManagedOptimizer stored by CreateOptimizerRoot. It throws after
    /// FreeOptimizerRoot has zeroed the token.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Synoro.Core.Internal.ManagedOptimizer GetManagedOptimizer(NativeToken* i)
    {
        IntPtr   h = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        return (Synoro.Core.Internal.ManagedOptimizer)h2.Target;
    }

    internal static unsafe void DestroyBoolStruct(std._Bool_struct* i)
    {
    }

    /// <summary>
    /// Compares the two pointed-to ints; the 1/0 byte round trip does not change the result. For
    /// example, 3 and 3 give true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IntsEqual(int* _Left, int* _Right) => (byte)(*_Left == *_Right ? 1 : 0) != 0;

    internal static int GetMinusOne() => -1;

    /// <summary>
    /// Every solution counts as valid; the pointer is never read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SolutionIsValid(Synoro.Core.Solution* i) => true;

    /// <summary>
    /// Does nothing, so a change sent through this path leaves the solution untouched.
    /// </summary>
    internal static unsafe void ApplySolutionChange(Synoro.Core.Solution* i, Synoro.Core.ChangeObject* co)
    {
    }

    /// <summary>
    /// Root pattern for the ManagedSolution behind a NativeSlot. GetManagedSolution and
    /// GetSolutionTarget read it, and SetSolutionRoot retargets it.
    /// </summary>
    internal static unsafe NativeSlot* CreateSolutionRoot(NativeSlot* i, Synoro.Core.Internal.ManagedSolution t)
    {
        IntPtr s = (IntPtr)GCHandle.Alloc(t);
        *(void**)i = s.ToPointer();
        return i;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeSolutionRoot(NativeSlot* i)
    {
        IntPtr   h  = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        h2.Free();
        *(long*)i = 0L;
    }

    /// <summary>
    /// Retargets the live handle to t; the slot value does not change.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe NativeSlot* SetSolutionRoot(NativeSlot* i, Synoro.Core.Internal.ManagedSolution t)
    {
        IntPtr   h = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        h2.Target = t;
        return i;
    }

    [SecuritySafeCritical]
    internal static unsafe Synoro.Core.Internal.ManagedSolution GetManagedSolution(NativeSlot* i)
    {
        IntPtr   h = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        return (Synoro.Core.Internal.ManagedSolution)h2.Target;
    }

    /// <summary>
    /// Reports no parent, and GetParentSolvingUnit returns null, so any walk up through parents
    /// stops at the first unit.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SolvingUnitHasParent(Synoro.Core.SolvingUnit* i) => false;

    internal static unsafe Synoro.Core.SolvingUnit* GetParentSolvingUnit(Synoro.Core.SolvingUnit* i) => null;

    internal static unsafe void ApplySolvingUnitChange(Synoro.Core.SolvingUnit* i, Synoro.Core.ChangeObject* co)
    {
    }

    /// <summary>
    /// Root pattern for the ManagedSolvingUnit behind a NativeTicket.
    /// </summary>
    internal static unsafe NativeTicket* CreateSolvingUnitRoot(NativeTicket* i, Synoro.Core.Internal.ManagedSolvingUnit t)
    {
        IntPtr s = (IntPtr)GCHandle.Alloc(t);
        *(void**)i = s.ToPointer();
        return i;
    }

    /// <summary>
    /// Frees the handle and zeroes the ticket.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeSolvingUnitRoot(NativeTicket* i)
    {
        IntPtr   h  = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        h2.Free();
        *(long*)i = 0L;
    }

    [SecuritySafeCritical]
    internal static unsafe Synoro.Core.Internal.ManagedSolvingUnit GetManagedSolvingUnit(NativeTicket* i)
    {
        IntPtr   h = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        return (Synoro.Core.Internal.ManagedSolvingUnit)h2.Target;
    }

    /// <summary>
    /// uint.MaxValue, which is −1 read as unsigned, marks a reason field as not set. 1 and 0 are
    /// the Win32 process attach and detach reasons tested below.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeDllMainNotMinusOne() => __native_dllmain_reason != uint.MaxValue;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeDllMainAttached() => __native_dllmain_reason == 1u;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeDllMainDetached() => __native_dllmain_reason == 0u;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeVcclritNotMinusOne() => __native_vcclrit_reason != uint.MaxValue;

    /// <summary>
    /// True when the DllMain reason was never set (uint.MaxValue), when the vcclrit reason has been
    /// set to anything, or when the DllMain reason is neither attach (1) nor detach (0). For
    /// example, DllMain reason 1 with vcclrit still at uint.MaxValue gives false, while reason 2
    /// gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeLoaderStateUnknown()
    {
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }

        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }

        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    /// <summary>
    /// Wraps both the original load failure and the failure raised during cleanup, so neither is
    /// lost.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException) => throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);

    internal static void ThrowModuleLoadException(string errorMessage) => throw new ModuleLoadException(errorMessage);

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException) => throw new ModuleLoadException(errorMessage, innerException);

    /// <summary>
    /// Adds the handler to the module uninitializer. FailUnloadEventRegistration registers
    /// OnUnloadEvent this way.
    /// </summary>
    internal static void RegisterUninitializeHandler(EventHandler handler) => ModuleUninitializer._ModuleUninitializer.AddHandler(handler);

    /// <summary>
    /// Ignores the cookie and returns 0. The KeepAlive call only holds a boxed constant.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when bbp() holds and akd is clear, or when bbq() holds, akg is clear and native startup
    /// is still __uninitialized. The byte round trip on result does not change it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    [SecuritySafeCritical]
    internal static bool ShouldRunStartupShutdown()
    {
        int result;
        if ((bbp() && !akd) || (bbq() && !akg && __native_startup_state == __enative_startup_state.__uninitialized))
        {
            result = 1;
        }
        else
        {
            result = 0;
        }

        return (byte)result != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetInitializedFlag() => akf;

    /// <summary>
    /// These reset helpers put shared static state back to its start values: counters to 0, flags
    /// to false and each progress state to Uninitialized.
    /// </summary>
    internal static void ResetHandlerCount() => HandlerCount = 0;

    internal static void ResetUnloadInProgress() => UnloadInProgress = 0;

    internal static void ResetIsInitialized() => IsInitialized = false;

    internal static void ResetPrimaryProgressState() => PrimaryProgressState = Progress.State.Uninitialized;

    internal static void ResetSecondaryProgressState() => SecondaryProgressState = Progress.State.Uninitialized;

    internal static void ResetTertiaryProgressState() => TertiaryProgressState = Progress.State.Uninitialized;

    internal static void ResetQuaternaryProgressState() => QuaternaryProgressState = Progress.State.Uninitialized;

    /// <summary>
    /// Stores the default-appdomain failure text in the message handle before calling bbt(). A load
    /// failure reported after this point carries that text.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void FailAppDomainInitialization(LanguageSupport* p00)
    {
        SetStringHandleTarget((NativeLink*)p00, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        bbt();
    }

    /// <summary>
    /// Sets the failure text for the unload-event stage first and then registers OnUnloadEvent. If
    /// registration throws, the message already names this stage.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FailUnloadEventRegistration(LanguageSupport* p0)
    {
        SetStringHandleTarget((NativeLink*)p0, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUninitializeHandler(new EventHandler(OnUnloadEvent));
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback and clears akd. When akp is set, it also calls _cexit and returns native
    /// startup to __uninitialized, which ShouldRunStartupShutdown checks. It always clears akg and
    /// returns 0.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int RunExitCleanup(void* cookie)
    {
        _exit_callback();
        akd = false;
        if (akp)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            akp = false;
        }

        akg = false;
        return 0;
    }

    /// <summary>
    /// Runs the unload work at most once. HandlerCount must be nonzero, and only the caller that
    /// swaps UnloadInProgress from 0 to 1 goes on. It then lowers akh by one, runs the app-exit
    /// callback and calls bck() only if akh reached 0: a drop from 1 to 0 calls bck, a drop from 2
    /// to 1 does not.
    /// </summary>
    [PrePrepareMethod]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnUnloadEvent(object source, EventArgs arguments)
    {
        if (HandlerCount != 0 && Interlocked.Exchange(ref UnloadInProgress, 1) == 0)
        {
            var num = Interlocked.Decrement(ref akh) == 0;
            RunAppExitCallback();
            if (num)
            {
                bck();
            }
        }
    }

    /// <summary>
    /// Undoes the akh increment made by LoadModuleSafely after a failed load, with the same
    /// callback and bck() step as OnUnloadEvent. Anything thrown during this cleanup is rethrown as
    /// a nested load exception that also carries innerException.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void ReleaseOnFailure(LanguageSupport* p0, Exception innerException)
    {
        try
        {
            var num = Interlocked.Decrement(ref akh) == 0;
            RunAppExitCallback();
            if (num)
            {
                bck();
            }
        }
        catch (Exception ex)
        {
            ThrowNestedModuleLoadException(innerException, ex);
        }
        catch
        {
            // A non-Exception throw carries no object, so null is passed as the nested exception.
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Allocates the message handle with a null target. SetStringHandleTarget fills it later, and
    /// FreeLanguageSupportHandle releases it.
    /// </summary>
    [SecurityCritical]
    internal static unsafe LanguageSupport* CreateLanguageSupportHandle(LanguageSupport* p0)
    {
        AllocateStringHandle((NativeLink*)p0);
        return p0;
    }

    [SecurityCritical]
    internal static unsafe void FreeLanguageSupportHandle(LanguageSupport* p0) => FreeStringHandle((NativeLink*)p0);

    /// <summary>
    /// Loads the module with failure reporting: it sets the generic message, counts the module in
    /// akh, then calls bch(p0). On any exception it runs ReleaseOnFailure only if the increment
    /// happened, then throws ModuleLoadException with the text the handle holds last. That is the
    /// default-appdomain message if FailAppDomainInitialization set it.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void LoadModuleSafely(LanguageSupport* p0)
    {
        var flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetStringHandleTarget((NativeLink*)p0, "The C++ module failed to load.\n");
            // The increment sits in the finally of an empty try, so a thread abort cannot land
            // between incrementing akh and setting flag. Otherwise the cleanup could skip or
            // repeat the decrement.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref akh);
                flag = true;
            }

            bch(p0);
        }
        catch (Exception ex)
        {
            if (flag)
            {
                ReleaseOnFailure(p0, ex);
            }

            // Uses the message current at the time of failure, not necessarily the generic one set
            // above.
            ThrowModuleLoadException(GetStringHandleTarget((NativeLink*)p0), ex);
        }
        catch
        {
            if (flag)
            {
                ReleaseOnFailure(p0, null);
            }

            ThrowModuleLoadException(GetStringHandleTarget((NativeLink*)p0), null);
        }
    }

    /// <summary>
    /// Allocates a normal handle with no target yet and stores its value in the first 8 bytes of
    /// the slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe NativeLink* AllocateStringHandle(NativeLink* i)
    {
        IntPtr s = (IntPtr)GCHandle.Alloc(null);
        *(void**)i = s.ToPointer();
        return i;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot, so the same pointer cannot be freed a second time
    /// without throwing.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeStringHandle(NativeLink* i)
    {
        IntPtr   h  = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        h2.Free();
        *(long*)i = 0L;
    }

    /// <summary>
    /// Retargets the existing handle to the string without allocating a new one, so it can be
    /// called again as each load stage begins.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe NativeLink* SetStringHandleTarget(NativeLink* i, string t)
    {
        IntPtr   h  = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        h2.Target = t;
        return i;
    }

    /// <summary>
    /// Returns null while the target is still null, for example right after AllocateStringHandle.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string GetStringHandleTarget(NativeLink* i)
    {
        IntPtr   h  = new IntPtr(value: *(long*)i);
        GCHandle h2 = (GCHandle)h;
        return (string)h2.Target;
    }

    /// <summary>
    /// Returns null when no handle pointer is stored. Otherwise it returns the GCHandle rebuilt
    /// from that pointer, boxed as a ValueType.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ValueType GetManagedValueFromHandle()
    {
        if (ManagedValueHandle != null)
        {
            var h = new IntPtr(ManagedValueHandle);
            return (ValueType)GCHandle.FromIntPtr(h);
        }

        return null;
    }

    /// <summary>
    /// Clears ManagedValueHandle first, so GetManagedValueFromHandle returns null unless bcx stores
    /// a new pointer.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void SetManagedValueHandle(object value)
    {
        ManagedValueHandle = null;
        bcx(value);
    }

    /// <summary>
    /// The object returned by bcy() is also the monitor that EnterLock and ExitLock use.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasLockObject() => bcy() != null;

    /// <summary>
    /// The first use creates the lock object and restarts ScopeDepth at 0 before counting. Two
    /// calls in a row leave depth 2, and only the second DecrementScopeLock reaches 0 and calls
    /// bcz().
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void IncrementScopeLock()
    {
        if (!HasLockObject())
        {
            SetManagedValueHandle(new object());
            ScopeDepth = 0;
        }

        ScopeDepth++;
    }

    /// <summary>
    /// Must stay paired with IncrementScopeLock. An extra call takes the depth below 0, and bcz()
    /// is only called at exactly 0.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void DecrementScopeLock()
    {
        ScopeDepth--;
        if (ScopeDepth == 0)
        {
            bcz();
        }
    }

    /// <summary>
    /// Blocks until the monitor on bcy()'s object is taken. A null object makes Monitor.Enter
    /// throw, which is why TryEnterLock checks HasLockObject first.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        Monitor.Enter(bcy());
    }

    /// <summary>
    /// Must follow an EnterLock on the same thread, or Monitor.Exit throws.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(bcy());
    }

    /// <summary>
    /// Returns false without locking when no lock object exists.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        var result = false;
        if (HasLockObject())
        {
            EnterLock();
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Returns false without unlocking when no lock object exists.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        var result = false;
        if (HasLockObject())
        {
            ExitLock();
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Counts one scope and reports whether a lock object now exists. Each call needs a matching
    /// ReleaseScope.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EnsureLockObject()
    {
        IncrementScopeLock();
        return HasLockObject();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseScope() => DecrementScopeLock();

    /// <summary>
    /// Allocates a 256-byte native table for 32 function pointers of 8 bytes each. It stores only
    /// the encoded address in amp and amq, sets amo to 32 and returns 1, or returns 0 when no lock
    /// object is available.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        var result = 0;
        if (EnsureLockObject())
        {
            var intPtr = Marshal.AllocHGlobal(256);
            // The table is kept only in encoded form. Begin and end start out equal, so the table
            // starts empty.
            amp = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            amq = amp;
            amo = 32uL;
            result = 1;
        }

        return result;
    }

    /// <summary>
    /// Same table setup as _initatexit_m for the app-domain list, but it returns 1 even when no
    /// lock object is available and nothing was allocated.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (EnsureLockObject())
        {
            var intPtr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }

        return 1;
    }

    /// <summary>
    /// Module containing ThisModule, used to resolve metadata tokens.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle() => typeof(ThisModule).Module.ModuleHandle;

    /// <summary>
    /// Treats the numeric value of methodToken, cut to 32 bits, as a metadata token. It resolves
    /// that token to a method in this module and returns the method's native entry point.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveManagedMethodPointer(delegate*<void*> methodToken)
    {
        var methodPointer = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer();
        return (delegate*<void*>)methodPointer.ToPointer();
    }
}
