using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Spreadsheet;
using Excel = Microsoft.Office.Interop.Excel;

namespace Synoro.Products.Common.Util
{
    /// <summary>
    /// Reads cells of a workbook the same way whether they come from Excel or from a file: an
    /// Excel Range is addressed 1-based from its top-left cell, a list of OpenXml rows 0-based
    /// from the sheet's A1, with its shared string table for text cells.
    /// </summary>
    public static partial class ExcelTools
    {
        /// <summary>
        /// The cell's value as T, or defaultValue when the cell is empty or its value is no T.
        /// Numbers are read as Excel keeps them, so 15 becomes 15 for an int and "15" for a string.
        /// </summary>
        public static T GetValue<R, T>(R cells, int row, int col, T defaultValue, SharedStringTable sharedStrings = null)
        {
            object value = GetCellValue(cells, row, col, sharedStrings);
            if (value == null || (value is string && ((string)value).Length == 0))
                return defaultValue;
            try
            {
                if (typeof(T) == typeof(string))
                    return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
                if (value is string)
                {
                    double number;
                    if (!double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                        && !double.TryParse((string)value, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                        return defaultValue;
                    value = number;
                }
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The cell's value as a date: Excel keeps dates and times as day numbers (OLE Automation
        /// dates); text is parsed as a date. DateTime.MinValue when the cell holds no date.
        /// </summary>
        public static DateTime GetValue<R>(R cells, int row, int col, SharedStringTable sharedStrings = null)
        {
            double serial = GetValue<R, double>(cells, row, col, double.NaN, sharedStrings);
            if (!double.IsNaN(serial))
            {
                try
                {
                    return DateTime.FromOADate(serial);
                }
                catch (ArgumentException)
                {
                    return DateTime.MinValue;
                }
            }
            DateTime date;
            if (DateTime.TryParse(GetValue<R, string>(cells, row, col, "", sharedStrings), out date))
                return date;
            return DateTime.MinValue;
        }

        /// <summary>
        /// Whether the cells of the row from column c1 to c2 (both included) are all empty or blank.
        /// </summary>
        public static bool IsEmptyLine<R>(R cells, int row, int c1, int c2, SharedStringTable sharedStrings = null)
        {
            for (int c = c1; c <= c2; c++)
            {
                if (!String.IsNullOrWhiteSpace(GetValue<R, string>(cells, row, c, "", sharedStrings)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Splits a range reference such as "B2:E9" into 0-based first and last row and column
        /// (1, 1, 8, 4); a single cell gives the same first and last.
        /// </summary>
        public static void GetTableRange(string reference, out int r1, out int c1, out int r2, out int c2)
        {
            string[] corners = reference.Replace("$", "").Split(':');
            GetCellPosition(corners[0], out r1, out c1);
            GetCellPosition(corners[corners.Length - 1], out r2, out c2);
        }

        private static void GetCellPosition(string cellReference, out int row, out int col)
        {
            Match m = Regex.Match(cellReference.ToUpperInvariant(), @"^([A-Z]+)(\d+)$");
            if (!m.Success)
                throw new ArgumentException("Not a cell reference: " + cellReference);
            col = -1;
            foreach (char ch in m.Groups[1].Value)
                col = (col + 1) * 26 + (ch - 'A');
            row = int.Parse(m.Groups[2].Value) - 1;
        }

        private static object GetCellValue<R>(R cells, int row, int col, SharedStringTable sharedStrings)
        {
            var range = cells as Excel.Range;
            if (range != null)
                return range[row, col].Value2;

            var rows = cells as IList<Row>;
            if (rows == null)
                throw new ArgumentException("Cells must be an Excel range or a list of OpenXml rows.");
            // Rows and cells are found by their references, so rows or cells left out of the file
            // (empty ones) read as empty.
            Row line = rows.FirstOrDefault(x => x.RowIndex != null && x.RowIndex.Value == row + 1)
                ?? (row < rows.Count && rows[row].RowIndex == null ? rows[row] : null);
            if (line == null)
                return null;
            List<Cell> lineCells = line.Elements<Cell>().ToList();
            Cell cell = null;
            for (int i = 0; i < lineCells.Count && cell == null; i++)
            {
                int r, c;
                if (lineCells[i].CellReference == null)
                    c = i;
                else
                    GetCellPosition(lineCells[i].CellReference.Value, out r, out c);
                if (c == col)
                    cell = lineCells[i];
            }
            if (cell == null)
                return null;
            if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
                return cell.InlineString == null ? null : cell.InlineString.InnerText;
            if (cell.CellValue == null)
                return null;
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString && sharedStrings != null)
                return sharedStrings.Elements<SharedStringItem>().ElementAt(int.Parse(cell.CellValue.Text)).InnerText;
            return cell.CellValue.Text;
        }
    }
}
