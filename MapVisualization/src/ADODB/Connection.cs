using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 436

namespace ADODB
{
    /// <summary>
    /// COM interop for an ADODB connection, as an ADOX catalog hands it out through
    /// ActiveConnection. Close releases the data source.
    /// </summary>
    [ComImport()]
    [Guid("00000550-0000-0010-8000-00AA006D2EA4")]
    public interface Connection
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void Close();
    }
}
