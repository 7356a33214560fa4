// Stand-in for Microsoft.Office.Interop.Excel: tables (list objects) on a worksheet, a header row
// over a body of rows, kept as a rectangle of the sheet's cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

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
            object LinkSource = null, XlYesNoGuess XlListObjectHasHeaders = XlYesNoGuess.xlYes, object Destination = null)
        {
            var src = (Range)Source;
            var table = new ListObject(mSheet, src.Row, src.Column, src.RowsCount - 1, src.ColumnsCount);
            table.Name = "Table" + (mItems.Count + 1);
            mItems.Add(table);
            return table;
        }

        internal void Remove(ListObject table)
        {
            mItems.Remove(table);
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
            Sort = new Sort(this);
            ShowAutoFilter = true;
        }

        public string Name { get; set; }
        public string DisplayName { get { return Name; } set { Name = value; } }
        public Worksheet Parent { get; private set; }
        public Application Application { get { return Parent.Application; } }
        public bool ShowAutoFilter { get; set; }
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

        /// <summary>Turns the table back into plain cells.</summary>
        public void Unlist()
        {
            Parent.ListObjects.Remove(this);
        }

        public void Delete()
        {
            Range.Clear();
            Unlist();
        }
    }

    public class ListRows : IEnumerable
    {
        private readonly ListObject mTable;

        internal ListRows(ListObject table)
        {
            mTable = table;
        }

        public int Count { get { return mTable.BodyRows; } }

        public ListRow this[object index] { get { return new ListRow(mTable, Convert.ToInt32(index)); } }

        /// <summary>Inserts an empty row at Position (1-based) or at the end; the cells below move down.</summary>
        public ListRow Add(object Position = null, object AlwaysInsert = null)
        {
            int pos = Position == null || Position is System.Reflection.Missing ? mTable.BodyRows + 1 : Convert.ToInt32(Position);
            mTable.Parent.ShiftRows(mTable.Top + pos, mTable.Left, mTable.Left + mTable.Width - 1, 1);
            mTable.BodyRows++;
            return new ListRow(mTable, pos);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
                yield return this[i];
        }
    }

    public class ListRow
    {
        private readonly ListObject mTable;

        internal ListRow(ListObject table, int index)
        {
            mTable = table;
            Index = index;
        }

        public int Index { get; private set; }
        public Range Range { get { return new Range(mTable.Parent, mTable.Top + Index, mTable.Left, 1, mTable.Width); } }

        /// <summary>Removes the row; the cells below move up.</summary>
        public void Delete()
        {
            Range.Clear();
            mTable.Parent.ShiftRows(mTable.Top + Index + 1, mTable.Left, mTable.Left + mTable.Width - 1, -1);
            mTable.BodyRows--;
        }
    }

    public class ListColumns : IEnumerable
    {
        private readonly ListObject mTable;

        internal ListColumns(ListObject table)
        {
            mTable = table;
        }

        public int Count { get { return mTable.Width; } }

        /// <summary>A column by its 1-based position or its header.</summary>
        public ListColumn this[object index]
        {
            get
            {
                if (!(index is string))
                    return new ListColumn(mTable, Convert.ToInt32(index));
                for (int i = 1; i <= Count; i++)
                    if (Convert.ToString(mTable.HeaderRowRange[1, i].Value2) == (string)index)
                        return new ListColumn(mTable, i);
                throw new ArgumentException("No column " + index);
            }
        }

        /// <summary>Inserts a column at Position (1-based) or at the end; the table's cells to its right move right.</summary>
        public ListColumn Add(object Position = null)
        {
            int pos = Position == null || Position is System.Reflection.Missing ? mTable.Width + 1 : Convert.ToInt32(Position);
            mTable.Parent.ShiftColumns(mTable.Left + pos - 1, mTable.Top, mTable.Top + mTable.BodyRows, 1);
            mTable.Width++;
            var col = new ListColumn(mTable, pos);
            col.Name = "Column" + pos;
            return col;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
                yield return this[i];
        }
    }

    public class ListColumn
    {
        private readonly ListObject mTable;

        internal ListColumn(ListObject table, int index)
        {
            mTable = table;
            Index = index;
        }

        public int Index { get; private set; }

        /// <summary>The column's header text.</summary>
        public string Name
        {
            get { return Convert.ToString(mTable.HeaderRowRange[1, Index].Value2); }
            set { mTable.HeaderRowRange[1, Index].Value2 = value; }
        }

        public Range Range { get { return new Range(mTable.Parent, mTable.Top, mTable.Left + Index - 1, mTable.BodyRows + 1, 1); } }
        public Range DataBodyRange { get { return mTable.BodyRows == 0 ? null : new Range(mTable.Parent, mTable.Top + 1, mTable.Left + Index - 1, mTable.BodyRows, 1); } }
    }

    public class Sort
    {
        private readonly ListObject mTable;

        internal Sort(ListObject table)
        {
            mTable = table;
            SortFields = new SortFields();
        }

        public SortFields SortFields { get; private set; }

        /// <summary>Orders the table's body rows by the sort fields, first field first; rows that compare equal keep their order.</summary>
        public void Apply()
        {
            var body = mTable.DataBodyRange;
            if (body == null || SortFields.Count == 0)
                return;
            var rows = Enumerable.Range(0, mTable.BodyRows).ToList();
            IOrderedEnumerable<int> ordered = null;
            foreach (SortField field in SortFields)
            {
                int col = field.Key.Column;
                Func<int, object> key = r => body.Worksheet.Values.TryGetValue((body.Row + r, col), out var v) ? v : null;
                bool asc = field.Order == XlSortOrder.xlAscending;
                ordered = ordered == null
                    ? (asc ? rows.OrderBy(key, CellComparer.Instance) : rows.OrderByDescending(key, CellComparer.Instance))
                    : (asc ? ordered.ThenBy(key, CellComparer.Instance) : ordered.ThenByDescending(key, CellComparer.Instance));
            }
            var order = ordered.ToList();
            // Rows are moved out of the way below the sheet's end, then back in their new order.
            int park = Worksheet.MaxRows * 2;
            int c1 = body.Column, c2 = body.Column + body.ColumnsCount - 1;
            body.Worksheet.Move(k => k.Item1 >= body.Row && k.Item1 < body.Row + mTable.BodyRows && k.Item2 >= c1 && k.Item2 <= c2,
                k => (k.Item1 + park, k.Item2));
            for (int i = 0; i < order.Count; i++)
            {
                int from = body.Row + order[i] + park, to = body.Row + i;
                body.Worksheet.Move(k => k.Item1 == from, k => (to, k.Item2));
            }
        }

        /// <summary>Numbers before text, text ignoring case, empty cells last.</summary>
        private class CellComparer : IComparer<object>
        {
            internal static readonly CellComparer Instance = new CellComparer();

            public int Compare(object a, object b)
            {
                if (a == null || b == null)
                    return (a == null ? 1 : 0) - (b == null ? 1 : 0);
                if (a is double && b is double)
                    return ((double)a).CompareTo((double)b);
                if (a is double || b is double)
                    return a is double ? -1 : 1;
                return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    public class SortFields : IEnumerable
    {
        private readonly List<SortField> mItems = new List<SortField>();

        public int Count { get { return mItems.Count; } }

        public SortField Add(Range Key, object SortOn = null, object Order = null, object CustomOrder = null, object DataOption = null)
        {
            var field = new SortField(Key, Order == null ? XlSortOrder.xlAscending : (XlSortOrder)Order);
            mItems.Add(field);
            return field;
        }

        public void Clear()
        {
            mItems.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }

    public class SortField
    {
        internal SortField(Range key, XlSortOrder order)
        {
            Key = key;
            Order = order;
        }

        public Range Key { get; private set; }
        public XlSortOrder Order { get; private set; }
    }
}
