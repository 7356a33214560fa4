// Stand-in for Microsoft.Office.Interop.Excel: tables (list objects) on a worksheet, a header row
// over a body of rows, kept as a rectangle of the sheet's cells.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class ListObjects : IEnumerable
    {
        private readonly List<ListObject> mItems = new List<ListObject>();
        private readonly Worksheet mSheet;

        internal ListObjects(Worksheet sheet)
        {
            mSheet = sheet;
        }

        public int Count { get { return mItems.Count; } }

        public ListObject this[object index]
        {
            get { return index is string ? mItems.Find(t => t.Name == (string)index) : mItems[Convert.ToInt32(index) - 1]; }
        }

        /// <summary>Makes a table of Source, whose first row is the header.</summary>
        public ListObject Add(XlListObjectSourceType SourceType = XlListObjectSourceType.xlSrcRange, object Source = null,
            object LinkSource = null, object XlListObjectHasHeaders = null, object Destination = null)
        {
            var src = (Range)Source;
            var table = new ListObject(mSheet, src.Row, src.Column, src.RowsCount - 1, src.ColumnsCount);
            table.Name = "Table" + (mItems.Count + 1);
            mItems.Add(table);
            return table;
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.ToArray().GetEnumerator();
        }
    }

    public class ListObject
    {
        internal int Top;
        internal int Left;
        internal int BodyRows;
        internal int Width;

        internal ListObject(Worksheet sheet, int top, int left, int bodyRows, int width)
        {
            Parent = sheet;
            Top = top;
            Left = left;
            BodyRows = bodyRows;
            Width = width;
            ListRows = new ListRows(this);
            ListColumns = new ListColumns(this);
            Sort = new Sort();
        }

        public string Name { get; set; }
        public string DisplayName { get { return Name; } set { Name = value; } }
        public Worksheet Parent { get; private set; }
        public Application Application { get { return Parent.Application; } }
        public ListRows ListRows { get; private set; }
        public ListColumns ListColumns { get; private set; }
        public Sort Sort { get; private set; }

        public Range Range { get { return new Range(Parent, Top, Left, BodyRows + 1, Width); } }
        public Range HeaderRowRange { get { return new Range(Parent, Top, Left, 1, Width); } }

        /// <summary>The rows below the header, or null when the table has none.</summary>
        public Range DataBodyRange { get { return BodyRows == 0 ? null : new Range(Parent, Top + 1, Left, BodyRows, Width); } }

        /// <summary>Sets the table to the given range, header row first.</summary>
        public void Resize(Range Range)
        {
            Top = Range.Row;
            Left = Range.Column;
            BodyRows = Range.RowsCount - 1;
            Width = Range.ColumnsCount;
        }
    }

    public class ListRows
    {
        private readonly ListObject mTable;

        internal ListRows(ListObject table)
        {
            mTable = table;
        }

        public int Count { get { return mTable.BodyRows; } }

        /// <summary>Inserts an empty row at Position (1-based) or at the end; the cells below move down.</summary>
        public void Add(object Position = null, object AlwaysInsert = null)
        {
            int pos = Position == null || Position is System.Reflection.Missing ? mTable.BodyRows + 1 : Convert.ToInt32(Position);
            mTable.Parent.ShiftRows(mTable.Top + pos, mTable.Left, mTable.Left + mTable.Width - 1, 1);
            mTable.BodyRows++;
        }
    }

    public class ListColumns
    {
        private readonly ListObject mTable;

        internal ListColumns(ListObject table)
        {
            mTable = table;
        }

        public int Count { get { return mTable.Width; } }

        /// <summary>Inserts a column at Position (1-based) or at the end; the table's cells to its right move right.</summary>
        public void Add(object Position = null)
        {
            int pos = Position == null || Position is System.Reflection.Missing ? mTable.Width + 1 : Convert.ToInt32(Position);
            mTable.Parent.ShiftColumns(mTable.Left + pos - 1, mTable.Top, mTable.Top + mTable.BodyRows, 1);
            mTable.Width++;
        }
    }

    /// <summary>Sorting is not done here: the fields are taken and Apply leaves the rows as they are.</summary>
    public class Sort
    {
        internal Sort()
        {
            SortFields = new SortFields();
        }

        public SortFields SortFields { get; private set; }

        public void Apply()
        {
        }
    }

    public class SortFields
    {
        public void Add(Range Key, object SortOn = null, object Order = null, object CustomOrder = null, object DataOption = null)
        {
        }

        public void Clear()
        {
        }
    }
}
