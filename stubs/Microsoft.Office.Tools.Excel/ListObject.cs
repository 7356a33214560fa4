// Stand-in for Microsoft.Office.Tools.Excel (VSTO): the host object over an Excel table, and the
// factory that hands it out. It reads and writes through the Excel table it wraps, and raises
// Change and SelectionChange when its worksheet reports a change or selection that touches the
// table.
using System;
using System.Runtime.CompilerServices;
using XL = Microsoft.Office.Interop.Excel;

namespace Microsoft.Office.Tools.Excel
{
    /// <summary>The parts of a table that a change touched.</summary>
    [Flags]
    public enum ListRanges
    {
        None = 0,
        HeaderRowRange = 1,
        DataBodyRange = 2
    }

    public delegate void ListObjectChangeHandler(XL.Range targetRange, ListRanges changedRanges);

    public class ListObject
    {
        internal ListObject(XL.ListObject inner)
        {
            InnerObject = inner;
            ((XL.DocEvents_Event)inner.Parent).Change += OnSheetChange;
            ((XL.DocEvents_Event)inner.Parent).SelectionChange += OnSheetSelectionChange;
        }

        public event ListObjectChangeHandler Change;
        public event XL.DocEvents_SelectionChangeEventHandler SelectionChange;

        private XL.ListObject InnerObject { get; set; }
        public string Name { get { return InnerObject.Name; } set { InnerObject.Name = value; } }
        public XL.Range Range { get { return InnerObject.Range; } }
        public XL.Range HeaderRowRange { get { return InnerObject.HeaderRowRange; } }
        public XL.Range DataBodyRange { get { return InnerObject.DataBodyRange; } }
        public XL.ListRows ListRows { get { return InnerObject.ListRows; } }
        public XL.ListColumns ListColumns { get { return InnerObject.ListColumns; } }
        public XL.Sort Sort { get { return InnerObject.Sort; } }

        public void Resize(XL.Range range)
        {
            InnerObject.Resize(range);
        }

        private void OnSheetChange(XL.Range target)
        {
            XL.Range changed = target.Application.Intersect(target, Range);
            if (changed == null || Change == null)
                return;
            ListRanges parts = ListRanges.None;
            if (target.Application.Intersect(changed, HeaderRowRange) != null)
                parts |= ListRanges.HeaderRowRange;
            if (DataBodyRange != null && target.Application.Intersect(changed, DataBodyRange) != null)
                parts |= ListRanges.DataBodyRange;
            Change(changed, parts);
        }

        private void OnSheetSelectionChange(XL.Range target)
        {
            if (SelectionChange != null && target.Application.Intersect(target, Range) != null)
                SelectionChange(target);
        }
    }

    /// <summary>Hands out the host objects; one per Excel table, so what is attached to it stays.</summary>
    public class ApplicationFactory : Factory
    {
        private readonly ConditionalWeakTable<XL.ListObject, ListObject> mTables = new ConditionalWeakTable<XL.ListObject, ListObject>();

        public ListObject GetVstoObject(XL.ListObject listObject)
        {
            return mTables.GetValue(listObject, l => new ListObject(l));
        }
    }
}

namespace Microsoft.Office.Tools.Excel.Extensions
{
    /// <summary>Holds no member: the add-in reaches its tables through the factory, and only names this namespace.</summary>
    public static class ListObjectExtensions
    {
    }
}
