// Stand-in for Microsoft.Office.Tools.Excel (VSTO): the host object over an Excel table, and the
// factory that hands it out. It reads and writes through the Excel table it wraps.
using System.Runtime.CompilerServices;
using XL = Microsoft.Office.Interop.Excel;

namespace Microsoft.Office.Tools.Excel
{
    public class ListObject
    {
        internal ListObject(XL.ListObject inner)
        {
            InnerObject = inner;
        }

        public XL.ListObject InnerObject { get; private set; }
        public string Name { get { return InnerObject.Name; } set { InnerObject.Name = value; } }
        public XL.Range Range { get { return InnerObject.Range; } }
        public XL.Range HeaderRowRange { get { return InnerObject.HeaderRowRange; } }
        public XL.Range DataBodyRange { get { return InnerObject.DataBodyRange; } }
        public XL.ListRows ListRows { get { return InnerObject.ListRows; } }
        public XL.ListColumns ListColumns { get { return InnerObject.ListColumns; } }
        public XL.Sort Sort { get { return InnerObject.Sort; } }
        public bool ShowAutoFilter { get { return InnerObject.ShowAutoFilter; } set { InnerObject.ShowAutoFilter = value; } }

        public void Resize(XL.Range range)
        {
            InnerObject.Resize(range);
        }
    }

    /// <summary>Hands out the host objects; one per Excel table, so what is attached to it stays.</summary>
    public class ApplicationFactory
    {
        private readonly ConditionalWeakTable<XL.ListObject, ListObject> mTables = new ConditionalWeakTable<XL.ListObject, ListObject>();

        public ListObject GetVstoObject(XL.ListObject listObject)
        {
            return mTables.GetValue(listObject, l => new ListObject(l));
        }
    }
}
