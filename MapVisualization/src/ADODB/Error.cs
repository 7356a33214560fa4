/*
 * Declares the COM interface for an ADODB error so managed code can read its Description, the
 * default member, which comes back marshaled from a BSTR string.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 436

namespace ADODB
{
    [ComImport()]
    [Guid("00000500-0000-0010-8000-00AA006D2EA4")]
    [DefaultMember("Description")]
    public interface Error
    {
        [DispId(0)]
        string Description
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
