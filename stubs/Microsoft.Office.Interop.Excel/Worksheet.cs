// Stand-in for Microsoft.Office.Interop.Excel: a worksheet holding its cells in memory, each with a
// value and the formats set on it (number format, lock, font, alignment, validation); a format set
// on the whole sheet is kept once, for the cells without their own.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public partial class Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        internal readonly Dictionary<(int, int), object> Values = new Dictionary<(int, int), object>();
        internal readonly Dictionary<(int, int), Dictionary<string, object>> Formats = new Dictionary<(int, int), Dictionary<string, object>>();
        internal readonly Dictionary<string, object> SheetFormats = new Dictionary<string, object>();
        internal readonly List<Range> Merged = new List<Range>();

        internal Worksheet(Workbook book, string name)
        {
            Parent = book;
            Name = name;
            ListObjects = new ListObjects(this);
            Visible = XlSheetVisibility.xlSheetVisible;
        }

        public string Name { get; set; }
        public Workbook Parent { get; private set; }
        public Application Application { get { return Parent.Application; } }
        public XlSheetVisibility Visible { get; set; }
        public ListObjects ListObjects { get; private set; }

        public Range Cells { get { return new Range(this, 1, 1, MaxRows, MaxColumns); } }
        public Range Rows { get { return Cells.Rows; } }
        public Range Columns { get { return Cells.Columns; } }

        /// <summary>Indexed like Excel's Range property: Range["A1"], Range["A1", "C3"].</summary>
        public Range Range { get { return Cells; } }

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            return Cells.get_Range(Cell1, Cell2);
        }

        /// <summary>Sheet protection is not kept: there is nothing to lift.</summary>
        public void Unprotect(object Password = null)
        {
        }

        public void Activate()
        {
            bool changed = Parent.ActiveSheet != this;
            Parent.ActiveSheet = this;
            Parent.Activate();
            if (changed)
                Parent.OnSheetActivate(this);
        }

        public void Select(object Replace = null)
        {
            Activate();
        }

        /// <summary>Moves values and formats of the cells in the given columns, from row fromRow down, by dRows.</summary>
        internal void ShiftRows(int fromRow, int col1, int col2, int dRows)
        {
            Move(k => k.Item1 >= fromRow && k.Item2 >= col1 && k.Item2 <= col2, k => (k.Item1 + dRows, k.Item2));
            foreach (ListObject table in ListObjects)
                if (table.Top >= fromRow && table.Left >= col1 && table.Left + table.Width - 1 <= col2)
                    table.Top += dRows;
        }

        /// <summary>Moves values and formats of the cells in the given rows, from column fromCol right, by dCols.</summary>
        internal void ShiftColumns(int fromCol, int row1, int row2, int dCols)
        {
            Move(k => k.Item2 >= fromCol && k.Item1 >= row1 && k.Item1 <= row2, k => (k.Item1, k.Item2 + dCols));
        }

        internal void Move(Func<(int, int), bool> which, Func<(int, int), (int, int)> to)
        {
            foreach (var store in new System.Collections.IDictionary[] { Values, Formats })
            {
                var keys = store.Keys.Cast<(int, int)>().Where(which).ToList();
                var moved = keys.Select(k => new KeyValuePair<(int, int), object>(to(k), store[k])).ToList();
                foreach (var k in keys)
                    store.Remove(k);
                foreach (var kv in moved)
                    if (kv.Key.Item1 >= 1 && kv.Key.Item2 >= 1)
                        store[kv.Key] = kv.Value;
            }
        }
    }
}
