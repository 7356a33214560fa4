using System;
using System.Linq;
using Synoro.Core.Internal;

/// <summary>
/// The members of Module1 that OptimizationCore.Interop calls, written in C# in place of the native core's exports
/// (Module1.cs, the C++ runtime part, is left out of the build). No licence format is known, so
/// the licence functions never report a licence.
/// </summary>
internal partial class Module1
{
    static unsafe char* sHardwareId;

    internal static unsafe void* @new(ulong size) => NativeHeap.Allocate((int)size);

    internal static unsafe void delete(void* pointer) => NativeHeap.Free(pointer);

    internal static unsafe void bdr(sbyte* buffer) => NativeHeap.Free(buffer);

    internal static unsafe SolvingUnitWrapper* bag(SolvingUnitWrapper* wrapper, string name, ManagedSolvingUnit unit, Synoro.Core.ISolvingUnit.ParallelizationType parType)
        => wrapper->Create(name, unit, parType);

    /// <summary>
    /// Inactivates a solving unit: the engine no longer picks it.
    /// </summary>
    internal static unsafe void bis(Synoro.Core.SolvingUnit* unit) => unit->Record.Active = false;

    /// <summary>
    /// Stops the running optimizers and closes their connections.
    /// </summary>
    internal static void axl() => IOptimizerCore2.Optimizer.ReleaseAll();

    /// <summary>
    /// Frees the buffers the core handed out.
    /// </summary>
    internal static unsafe void bep()
    {
        NativeHeap.Free(sHardwareId);
        sHardwareId = null;
    }

    internal static LicenseStatus bei() => LicenseStatus.NoLicense;

    internal static Synoro.Core.FeatureStatus beh(DeveloperFeature feature) => Synoro.Core.FeatureStatus.UnlicensedFeature;

    internal static Synoro.Core.FeatureStatus bem(ProductionFeature feature) => Synoro.Core.FeatureStatus.UnlicensedFeature;

    internal static uint bej() => 0;

    internal static bool bel(int flag) => false;

    /// <summary>
    /// The machine's hardware id, a null-terminated buffer: 16 hex digits of a hash of the machine's
    /// name and its network adapters' addresses.
    /// </summary>
    internal static unsafe char* beo()
    {
        if (sHardwareId == null)
        {
            string machine = Environment.MachineName + string.Join(",", System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().ToString()).OrderBy(a => a));
            byte[] hash = System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(machine));
            // a null-terminated copy on the process heap, which NativeHeap.Free releases
            sHardwareId = (char*)System.Runtime.InteropServices.Marshal.StringToHGlobalUni(BitConverter.ToString(hash, 0, 8).Replace("-", ""));
        }
        return sHardwareId;
    }
}
