// Stand-in for Microsoft.Office.Interop.Excel: a rectangle of cells on a worksheet. It reads and
// writes the sheet's cells; a format read from several cells gives the top-left cell's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public partial class Range : IEnumerable
    {
        private enum Unit { Cells, Rows, Columns }

        private readonly Unit mUnit;

        internal Range(Worksheet sheet, int row, int column, int rows, int columns)
            : this(sheet, row, column, rows, columns, Unit.Cells)
        {
        }

        private Range(Worksheet sheet, int row, int column, int rows, int columns, Unit unit)
        {
            Worksheet = sheet;
            Row = row;
            Column = column;
            RowsCount = rows;
            ColumnsCount = columns;
            mUnit = unit;
        }

        internal int RowsCount { get; private set; }
        internal int ColumnsCount { get; private set; }

        public Worksheet Worksheet { get; private set; }
        public Application Application { get { return Worksheet.Application; } }
        public int Row { get; private set; }
        public int Column { get; private set; }

        /// <summary>Cells, rows or columns, as the range was taken.</summary>
        public int Count
        {
            get { return mUnit == Unit.Rows ? RowsCount : mUnit == Unit.Columns ? ColumnsCount : RowsCount * ColumnsCount; }
        }

        public Range Rows { get { return new Range(Worksheet, Row, Column, RowsCount, ColumnsCount, Unit.Rows); } }
        public Range Columns { get { return new Range(Worksheet, Row, Column, RowsCount, ColumnsCount, Unit.Columns); } }
        public Range Cells { get { return new Range(Worksheet, Row, Column, RowsCount, ColumnsCount, Unit.Cells); } }

        /// <summary>
        /// [row, column] gives a cell counted from this range's top-left (1-based); [n] gives the n-th
        /// row, column or cell, as the range was taken; addresses ("B2", "A1:C3") are relative to the top-left.
        /// </summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                if (RowIndex is string || RowIndex is Range)
                    return get_Range(RowIndex, ColumnIndex);
                int i = Convert.ToInt32(RowIndex);
                if (IsGiven(ColumnIndex))
                    return new Range(Worksheet, Row + i - 1, Column + Convert.ToInt32(ColumnIndex) - 1, 1, 1);
                if (mUnit == Unit.Rows)
                    return new Range(Worksheet, Row + i - 1, Column, 1, ColumnsCount);
                if (mUnit == Unit.Columns)
                    return new Range(Worksheet, Row, Column + i - 1, RowsCount, 1);
                return new Range(Worksheet, Row + (i - 1) / ColumnsCount, Column + (i - 1) % ColumnsCount, 1, 1);
            }
        }

        /// <summary>The range an address names, relative to this range, or the rectangle spanning two corners.</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            var a = Cell1 as Range ?? Parse((string)Cell1);
            if (!IsGiven(Cell2))
                return a;
            var b = Cell2 as Range ?? Parse((string)Cell2);
            int r1 = Math.Min(a.Row, b.Row), c1 = Math.Min(a.Column, b.Column);
            int r2 = Math.Max(a.Row + a.RowsCount, b.Row + b.RowsCount), c2 = Math.Max(a.Column + a.ColumnsCount, b.Column + b.ColumnsCount);
            return new Range(Worksheet, r1, c1, r2 - r1, c2 - c1);
        }

        private Range Parse(string address)
        {
            // Only single cells like B2 and rectangles like A1:C3 are read here; whole columns or
            // rows (A:A, 1:1), names and comma-separated areas throw, where Excel accepts them.
            var m = Regex.Match(address.Replace("$", "").ToUpperInvariant(), @"^([A-Z]+)(\d+)(?::([A-Z]+)(\d+))?$");
            if (!m.Success)
                throw new ArgumentException("Not a cell address: " + address);
            int r1 = int.Parse(m.Groups[2].Value), c1 = ColumnNumber(m.Groups[1].Value);
            int r2 = m.Groups[3].Success ? int.Parse(m.Groups[4].Value) : r1;
            int c2 = m.Groups[3].Success ? ColumnNumber(m.Groups[3].Value) : c1;
            return new Range(Worksheet, Row + Math.Min(r1, r2) - 1, Column + Math.Min(c1, c2) - 1, Math.Abs(r2 - r1) + 1, Math.Abs(c2 - c1) + 1);
        }

        private static int ColumnNumber(string letters)
        {
            int n = 0;
            foreach (char ch in letters)
                n = n * 26 + (ch - 'A' + 1);
            return n;
        }

        private static bool IsGiven(object arg)
        {
            return arg != null && !(arg is System.Reflection.Missing);
        }

        private IEnumerable<(int, int)> Keys()
        {
            for (int r = Row; r < Row + RowsCount; r++)
                for (int c = Column; c < Column + ColumnsCount; c++)
                    yield return (r, c);
        }

        /// <summary>A single cell's value; for several cells an array [1..rows, 1..columns].</summary>
        public object Value2
        {
            get
            {
                object v;
                if (RowsCount == 1 && ColumnsCount == 1)
                    return Worksheet.Values.TryGetValue((Row, Column), out v) ? v : null;
                var arr = Array.CreateInstance(typeof(object), new[] { RowsCount, ColumnsCount }, new[] { 1, 1 });
                foreach (var k in Keys())
                    if (Worksheet.Values.TryGetValue(k, out v))
                        arr.SetValue(v, k.Item1 - Row + 1, k.Item2 - Column + 1);
                return arr;
            }
            set
            {
                var arr = value as Array;
                foreach (var k in Keys())
                {
                    object v = value;
                    // A one-dimensional array is stored whole in every cell here, where Excel
                    // spreads it along the row; a two-dimensional array smaller than the range
                    // throws, where Excel fills the extra cells with #N/A. Text starting with =
                    // stays text, where Excel makes it a formula.
                    if (arr != null && arr.Rank == 2)
                        v = arr.GetValue(arr.GetLowerBound(0) + k.Item1 - Row, arr.GetLowerBound(1) + k.Item2 - Column);
                    // Excel keeps numbers as doubles and dates as their serial number.
                    if (v is DateTime)
                        v = ((DateTime)v).ToOADate();
                    else if (v is int || v is long || v is float || v is decimal || v is short)
                        v = Convert.ToDouble(v);
                    else if (v is string && (string)v == "")
                        v = null;
                    if (v == null)
                        Worksheet.Values.Remove(k);
                    else
                        Worksheet.Values[k] = v;
                }
                if (value != null)
                    Worksheet.ExpandTables(this);
                Worksheet.OnChange(this);
            }
        }

        public object Value
        {
            // Value is Value2 here; Excel's Value gives dates as DateTime and currency as decimal.
            get { return Value2; }
            set { Value2 = value; }
        }

        /// <summary>The top-left cell's value as text.</summary>
        public object Text
        {
            // NumberFormat is not applied: the raw value is converted, where Excel gives the text
            // as displayed.
            get { return Convert.ToString(this[1, 1].Value2, CultureInfo.CurrentCulture); }
        }

        internal object GetFormat(string name)
        {
            Dictionary<string, object> f;
            object v;
            if (Worksheet.Formats.TryGetValue((Row, Column), out f) && f.TryGetValue(name, out v))
                return v;
            return Worksheet.SheetFormats.TryGetValue(name, out v) ? v : null;
        }

        internal void SetFormat(string name, object value)
        {
            if (RowsCount == Worksheet.MaxRows && ColumnsCount == Worksheet.MaxColumns)
            {
                Worksheet.SheetFormats[name] = value;
                foreach (var cell in Worksheet.Formats.Values)
                    cell.Remove(name);
                return;
            }
            foreach (var k in Keys())
            {
                Dictionary<string, object> f;
                if (!Worksheet.Formats.TryGetValue(k, out f))
                    Worksheet.Formats[k] = f = new Dictionary<string, object>();
                if (value == null)
                    f.Remove(name);
                else
                    f[name] = value;
            }
        }

        public object NumberFormat { get { return GetFormat("NumberFormat") ?? "General"; } set { SetFormat("NumberFormat", value); } }
        /// <summary>Cells are locked unless unlocked, as in Excel.</summary>
        public object Locked { get { return GetFormat("Locked") ?? true; } set { SetFormat("Locked", value); } }
        /// <summary>
        /// Unset, this gives null here; Excel reports xlGeneral.
        /// </summary>
        public object HorizontalAlignment { get { return GetFormat("HorizontalAlignment"); } set { SetFormat("HorizontalAlignment", value); } }
        public object WrapText { get { return GetFormat("WrapText") ?? false; } set { SetFormat("WrapText", value); } }
        public Font Font { get { return new Font(this); } }
        public Validation Validation { get { return new Validation(this); } }

        public ListObject ListObject
        {
            get
            {
                foreach (ListObject table in Worksheet.ListObjects)
                    if (table.Range.Intersect(this[1, 1]) != null)
                        return table;
                return null;
            }
        }

        /// <summary>The merged area holding the top-left cell, or that cell.</summary>
        public Range MergeArea
        {
            get
            {
                var cell = this[1, 1];
                return Worksheet.Merged.Find(m => m.Intersect(cell) != null) ?? cell;
            }
        }

        public dynamic MergeCells
        {
            // True here if any merged area overlaps; Excel gives null where the range is only
            // partly merged.
            get { return Worksheet.Merged.Exists(m => m.Intersect(this) != null); }
            set
            {
                if (Convert.ToBoolean(value))
                    Merge();
                else
                    UnMerge();
            }
        }

        /// <summary>Merges the range into one cell: the top-left value stays, the others are cleared.</summary>
        public void Merge(object Across = null)
        {
            // Across is ignored: the whole range becomes one area, where Excel merges each row on
            // its own when Across is true.
            var first = this[1, 1].Value2;
            UnMerge();
            Value2 = null;
            this[1, 1].Value2 = first;
            Worksheet.Merged.Add(new Range(Worksheet, Row, Column, RowsCount, ColumnsCount));
        }

        private void UnMerge()
        {
            Worksheet.Merged.RemoveAll(m => m.Intersect(this) != null);
        }

        internal Range Intersect(Range other)
        {
            if (other.Worksheet != Worksheet)
                return null;
            int r1 = Math.Max(Row, other.Row), c1 = Math.Max(Column, other.Column);
            int r2 = Math.Min(Row + RowsCount, other.Row + other.RowsCount), c2 = Math.Min(Column + ColumnsCount, other.Column + other.ColumnsCount);
            return r2 > r1 && c2 > c1 ? new Range(Worksheet, r1, c1, r2 - r1, c2 - c1) : null;
        }

        public object ClearContents()
        {
            Value2 = null;
            return true;
        }

        public object Clear()
        {
            Value2 = null;
            foreach (var k in Keys())
                Worksheet.Formats.Remove(k);
            return true;
        }

        public object Select()
        {
            // The sheet is activated first here; Excel fails to select a range on a sheet that is
            // not active.
            Worksheet.Activate();
            Worksheet.Application.Selection = this;
            Worksheet.OnSelectionChange(this);
            return true;
        }

        /// <summary>Column widths and row heights are not kept: nothing to fit.</summary>
        public object AutoFit()
        {
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
                yield return this[i];
        }
    }
}
