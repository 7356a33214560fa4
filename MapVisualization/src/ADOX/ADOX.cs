/*
 * COM interop declarations for ADOX that let managed code create a database and define its tables.
 * A caller news up Catalog, which the CoClass attribute maps to CatalogClass, and calls Create
 * with a connection string. It then builds a Table, names it, adds columns through Columns.Append
 * and keys through Keys.Append, and finally appends the table to the catalog's Tables. Column
 * provider settings are read and written through Properties and Property.Value. Calls bind through
 * each interface's native vtable, so the order of members inside an interface must not change. The
 * marshaling attributes fix the wire types: BStr for strings and Struct for VARIANTs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 436

namespace ADOX
{
    /// <summary>
    /// One provider property, with Value as its default member, exchanged as a VARIANT in both
    /// directions.
    /// </summary>
    [ComImport()]
    [Guid("00000503-0000-0010-8000-00AA006D2EA4")]
    [DefaultMember("Value")]
    public interface Property
    {
        [DispId(0)]
        object Value
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            // The setter accepts any managed value that marshals to a VARIANT, for example a bool
            // for a true/false property.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }
    /// <summary>
    /// ADOX column data type codes. Each member has an explicit value, so the declaration order
    /// does not matter, but the numbers are passed unchanged to the native library.
    /// </summary>
    public enum DataTypeEnum
    {
        adEmpty = 0,
        adTinyInt = 16,
        adSmallInt = 2,
        adInteger = 3,
        adBigInt = 20,
        adUnsignedTinyInt = 17,
        adUnsignedSmallInt = 18,
        adUnsignedInt = 19,
        adUnsignedBigInt = 21,
        adSingle = 4,
        adDouble = 5,
        adCurrency = 6,
        adDecimal = 14,
        adNumeric = 131,
        adBoolean = 11,
        adError = 10,
        adUserDefined = 132,
        adVariant = 12,
        adIDispatch = 9,
        adIUnknown = 13,
        adGUID = 72,
        adDate = 7,
        adDBDate = 133,
        adDBTime = 134,
        adDBTimeStamp = 135,
        adBSTR = 8,
        adChar = 129,
        adVarChar = 200,
        adLongVarChar = 201,
        adWChar = 130,
        adVarWChar = 202,
        adLongVarWChar = 203,
        adBinary = 128,
        adVarBinary = 204,
        adLongVarBinary = 205,
        adChapter = 136,
        adFileTime = 64,
        adPropVariant = 138,
        adVarNumeric = 139
    }
    [ComImport()]
    [Guid("0000061D-0000-0010-8000-00AA006D2EA4")]
    [DefaultMember("Item")]
    public interface Columns : _Collection
    {
        /// <summary>
        /// Item is sent as a VARIANT, so a Column object and a name string both marshal. When the
        /// optional arguments are omitted, Type falls back to adVarWChar and DefinedSize to 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809345)]
        void Append([In(), MarshalAs(UnmanagedType.Struct)] object Item, [In(), Optional(), DefaultParameterValue(DataTypeEnum.adVarWChar)] DataTypeEnum Type, [In(), Optional(), DefaultParameterValue(0)] int DefinedSize);
    }
    public enum KeyTypeEnum
    {
        adKeyPrimary = 1,
        adKeyForeign = 2,
        adKeyUnique = 3
    }
    [ComImport()]
    [Guid("00000623-0000-0010-8000-00AA006D2EA4")]
    [DefaultMember("Item")]
    public interface Keys : _Collection
    {
        /// <summary>
        /// Omitting Type gives a primary key, and omitting RelatedTable or RelatedColumn passes
        /// empty strings. Column has no default value, so C# sends Type.Missing for it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809345)]
        void Append([In(), MarshalAs(UnmanagedType.Struct)] object Item, [In(), Optional(), DefaultParameterValue(KeyTypeEnum.adKeyPrimary)] KeyTypeEnum Type, [In(), Optional(), MarshalAs(UnmanagedType.Struct)] object Column, [In(), MarshalAs(UnmanagedType.BStr), DefaultParameterValue(""), Optional()] string RelatedTable, [In(), MarshalAs(UnmanagedType.BStr), Optional(), DefaultParameterValue("")] string RelatedColumn);
    }
    [ComImport()]
    [Guid("00000611-0000-0010-8000-00AA006D2EA4")]
    [DefaultMember("Item")]
    public interface Tables : _Collection
    {
        /// <summary>
        /// Item is sent as a VARIANT, so a Table object can be passed directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809345)]
        void Append([In(), MarshalAs(UnmanagedType.Struct)] object Item);
    }
    [ComImport()]
    [Guid("00000504-0000-0010-8000-00AA006D2EA4")]
    public interface Properties : _Collection
    {
        /// <summary>
        /// The key is a VARIANT, so a property name and a numeric position both marshal. The result
        /// comes back as a Property interface pointer.
        /// </summary>
        [DispId(0)]
        Property this[[In(), MarshalAs(UnmanagedType.Struct)] object Item]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    /// <summary>
    /// Base of the ADOX collections: the item count, the enumerator and a refresh from the data
    /// source.
    /// </summary>
    [ComImport()]
    [Guid("00000512-0000-0010-8000-00AA006D2EA4")]
    public interface _Collection
    {
        [DispId(1610743808)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            get;
        }
        /// <summary>
        /// Dispatch id -4 is the standard COM id for a collection's enumerator.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        object _NewEnum();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743810)]
        void Refresh();
    }
    /// <summary>
    /// An ADOX catalog. Create makes a new database from a connection string and leaves its
    /// connection open as ActiveConnection.
    /// </summary>
    [ComImport()]
    [Guid("00000603-0000-0010-8000-00AA006D2EA4")]
    [CoClass(typeof(CatalogClass))]
    public interface Catalog
    {
        [DispId(0)]
        Tables Tables
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// Read-only here; the connection comes back wrapped in a VARIANT.
        /// </summary>
        [DispId(1)]
        object ActiveConnection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }
        /// <summary>
        /// Takes the connection string as a BSTR and returns a VARIANT. A failing HRESULT from the
        /// provider surfaces as an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Create([In(), MarshalAs(UnmanagedType.BStr)] string ConnectString);
    }
    /// <summary>
    /// Coclass behind Catalog. It has no members because the runtime creates the native object by
    /// its Guid, and callers use it through the Catalog interface.
    /// </summary>
    [ComImport()]
    [Guid("00000602-0000-0010-8000-00AA006D2EA4")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CatalogClass
    {
    }
    /// <summary>
    /// An ADOX table. It is written to the database when it is appended to the catalog's Tables.
    /// </summary>
    [ComImport()]
    [Guid("00000610-0000-0010-8000-00AA006D2EA4")]
    [CoClass(typeof(TableClass))]
    public interface Table
    {
        /// <summary>
        /// Columns collection of this table; its Append adds column definitions.
        /// </summary>
        [DispId(0)]
        Columns Columns
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(1)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Keys collection, where primary, foreign and unique keys are added through Keys.Append.
        /// </summary>
        [DispId(4)]
        Keys Keys
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    /// <summary>
    /// Coclass that new Table() creates through the CoClass attribute on Table.
    /// </summary>
    [ComImport()]
    [Guid("00000609-0000-0010-8000-00AA006D2EA4")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TableClass
    {
    }
    /// <summary>
    /// An ADOX column. Provider properties such as AutoIncrement are reachable only once
    /// ParentCatalog is set.
    /// </summary>
    [ComImport()]
    [Guid("0000061C-0000-0010-8000-00AA006D2EA4")]
    [CoClass(typeof(ColumnClass))]
    public interface Column
    {
        /// <summary>
        /// Provider-specific column settings, looked up through the Properties indexer.
        /// </summary>
        [DispId(500)]
        Properties Properties
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(500)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(0)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Data type as a DataTypeEnum, marshaled as its integer value.
        /// </summary>
        [DispId(8)]
        DataTypeEnum Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(8)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(8)]
            [param: In()]
            set;
        }
        /// <summary>
        /// Both get and set pass the Catalog as a COM interface pointer.
        /// </summary>
        [DispId(9)]
        Catalog ParentCatalog
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(9)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(9)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }
    /// <summary>
    /// Coclass that new Column() creates through the CoClass attribute on Column.
    /// </summary>
    [ComImport()]
    [Guid("0000061B-0000-0010-8000-00AA006D2EA4")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ColumnClass
    {
    }
}
