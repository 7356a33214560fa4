/*
 * Exposes one string-returning identifier method to COM through a dual interface with a fixed
 * GUID.
 */
using System.Runtime.InteropServices;

namespace Synoro.Products.Common.Identification
{
    [ComVisible(true)]
    [Guid("D755E1EF-E858-42E4-8CA7-5E598F824CF5")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAssemblyIdentifier
    {
        string GetId();
    }
}
