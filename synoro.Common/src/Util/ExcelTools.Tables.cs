using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Synoro.Products.Common.Properties;
using Excel = Microsoft.Office.Interop.Excel;
using Tools = Microsoft.Office.Tools.Excel;

namespace Synoro.Products.Common.Util
{
    /// <summary>
    /// Members that keep an add-in's tables in shape: their headings, rows, formats and the
    /// selections made in them.
    /// </summary>
    public static partial class ExcelTools
    {
        private const int Red = -16776961;

        /// <summary>
        /// True when the sheet holds the table with the given number of columns; otherwise message
        /// tells what is wrong.
        /// </summary>
        public static bool IsTableValid(Excel.Application app, string sheetName, string tableName, int columns, ref string message)
        {
            Excel.ListObject table = TableUtils.GetTable(app, sheetName, tableName);
            if (table == null)
            {
                message = string.Format(CommonResources.Message_Table_Missing, tableName);
                return false;
            }
            if (table.ListColumns.Count != columns)
            {
                message = string.Format(CommonResources.Message_Table_ColumnCount_Invalid, tableName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gives the table the headings in order: missing columns are added at its end, surplus
        /// ones leave the table and changed headings are written again. Returns by how many
        /// columns the table grew (negative when it shrank), compared with lastCol.
        /// </summary>
        public static int CheckColumns(this Tools.ListObject table, List<string> header, int lastCol)
        {
            while (table.ListColumns.Count < header.Count)
            {
                table.ListColumns.Add();
            }
            if (table.ListColumns.Count > header.Count)
            {
                Excel.Range range = table.Range;
                table.Resize(range.Worksheet.Range[range.Cells[1, 1], range.Cells[range.Rows.Count, header.Count]]);
            }
            for (int i = 1; i <= header.Count; i++)
            {
                Excel.Range cell = table.HeaderRowRange.Cells[1, i] as Excel.Range;
                if (Convert.ToString(cell.Value2) != header[i - 1])
                {
                    cell.Value2 = header[i - 1];
                }
            }
            return header.Count - lastCol;
        }

        /// <summary>
        /// Gives the table's first column the row headings in order, adding missing rows at its
        /// end when insertMissing is set.
        /// </summary>
        public static void CheckRows(this Tools.ListObject table, List<string> rowHeader, int lastRow, bool insertMissing = true)
        {
            while (insertMissing && table.ListRows.Count < rowHeader.Count)
            {
                table.ListRows.Add();
            }
            int rows = Math.Min(rowHeader.Count, table.ListRows.Count);
            for (int i = 1; i <= rows; i++)
            {
                Excel.Range cell = table.DataBodyRange.Cells[i, 1] as Excel.Range;
                if (Convert.ToString(cell.Value2) != rowHeader[i - 1])
                {
                    cell.Value2 = rowHeader[i - 1];
                }
            }
        }

        /// <summary>
        /// Replaces the cell's text by its translation, where there is a dictionary and it has one.
        /// </summary>
        public static void UpdateCell(this Excel.Range range, Dictionary<string, string> translation, int row, int col)
        {
            Excel.Range cell = range.Cells[row, col] as Excel.Range;
            string text = Convert.ToString(cell.Value2);
            string translated;
            if (translation != null && translation.TryGetValue(text, out translated))
            {
                cell.Value2 = translated;
            }
        }

        /// <summary>
        /// UpdateCell for every cell of the range's column col; an empty table's missing body
        /// (null) has none.
        /// </summary>
        public static void UpdateColumns(this Excel.Range range, Dictionary<string, string> translation, int col)
        {
            for (int row = 1; range != null && row <= range.Rows.Count; row++)
            {
                UpdateCell(range, translation, row, col);
            }
        }

        /// <summary>
        /// Formats the table's new extent, up to lastRow and lastColumn: its body is unlocked for
        /// input, with wrapped text when wrapText is set. Cells of the previous extent, up to
        /// previousLastRow and previousLastColumn, that left the table get the sheet's plain,
        /// locked format back.
        /// </summary>
        public static void UpdateTableFormat(Excel.Application app, Excel.Worksheet sheet, Tools.ListObject table, int lastRow, int lastColumn, int previousLastRow, int previousLastColumn, int columns, bool wrapText)
        {
            Excel.Range header = table.HeaderRowRange;
            int firstRow = header.Row;
            int firstColumn = header.Column;
            if (previousLastRow > lastRow)
            {
                Excel.Range left = sheet.Range[sheet.Cells[lastRow + 1, firstColumn], sheet.Cells[previousLastRow, Math.Max(lastColumn, previousLastColumn)]];
                ResetFormat(left);
            }
            if (previousLastColumn > lastColumn)
            {
                Excel.Range left = sheet.Range[sheet.Cells[firstRow, lastColumn + 1], sheet.Cells[Math.Max(lastRow, previousLastRow), previousLastColumn]];
                ResetFormat(left);
            }
            if (table.DataBodyRange != null)
            {
                table.DataBodyRange.Locked = false;
                table.DataBodyRange.WrapText = wrapText;
            }
        }

        private static void ResetFormat(Excel.Range range)
        {
            range.Locked = true;
            range.NumberFormat = "General";
            range.Font.Color = -16777216;
            range.Validation.Delete();
        }

        /// <summary>
        /// Keeps a selection within what may be edited on the sheet: inside the table, or inside
        /// editable when given, and off the locked ranges. Any other selection is moved to target,
        /// or when that is null, to the first cell of the table's column col.
        /// </summary>
        public static void CheckIntersection(Excel.Application app, Excel.Worksheet sheet, Tools.ListObject table, Excel.Range editable, Excel.Range selection, List<Excel.Range> lockedRanges, Excel.Range target, int col)
        {
            if (table == null || selection == null)
            {
                return;
            }
            bool inside = TableUtils.IsSubPartOf(selection, editable ?? table.Range, false);
            bool locked = lockedRanges.Any(r => TableUtils.RangeIntersect(app, selection, r));
            if (inside && !locked)
            {
                return;
            }
            if (target == null)
            {
                Excel.Range first = table.DataBodyRange ?? table.HeaderRowRange;
                target = first.Cells[1, col] as Excel.Range;
            }
            target.Select();
        }

        /// <summary>
        /// A selection reaching above or below the table, e.g. whole columns, is cut down to the
        /// table's rows and selected anew.
        /// </summary>
        public static void AdaptSelectionVertically(ref Excel.Range rng, Tools.ListObject table, Excel.Worksheet sheet)
        {
            Excel.Range range = table.Range;
            int top = range.Row;
            int bottom = range.Row + range.Rows.Count - 1;
            int rngBottom = rng.Row + rng.Rows.Count - 1;
            if (rng.Row >= top && rngBottom <= bottom)
            {
                return;
            }
            int lastColumn = rng.Column + rng.Columns.Count - 1;
            rng = sheet.Range[sheet.Cells[Math.Max(rng.Row, top), rng.Column], sheet.Cells[Math.Min(rngBottom, bottom), lastColumn]];
            rng.Select();
        }

        /// <summary>
        /// While the results are outdated, cells of the output table that are selected keep the
        /// red font that marks them so.
        /// </summary>
        public static void KeepCellFormat(Excel.Application app, Tools.ApplicationFactory factory, Tools.ListObject table, Excel.Range rng, bool isDirty, string outputSheetName, string outputTableName)
        {
            if (!isDirty || table.Name != outputTableName || table.DataBodyRange == null)
            {
                return;
            }
            Excel.Range body = app.Intersect(rng, table.DataBodyRange);
            if (body != null)
            {
                body.Font.Color = Red;
            }
        }

        /// <summary>
        /// Selects the cell of the table named "sheet|table" (row and col counted within the
        /// table's data) when the active workbook has it, then shows the message.
        /// </summary>
        public static void ViewErrorMessage(Excel.Application app, Tools.ApplicationFactory factory, string caption, string tableName, string message, int row, int col)
        {
            string[] names = (tableName ?? "").Split('|');
            Tools.ListObject table = names.Length == 2 ? TableUtils.GetVstoTable(app, factory, names[0], names[1]) : null;
            if (table != null && table.DataBodyRange != null && row > 0 && col > 0)
            {
                (table.DataBodyRange.Cells[row, col] as Excel.Range).Select();
            }
            ShowWarning(message, caption);
        }

        /// <summary>
        /// A method of its own, so that the cell is selected where WPF cannot be loaded.
        /// </summary>
        private static void ShowWarning(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
