using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using Excel = Microsoft.Office.Interop.Excel;
using Tools = Microsoft.Office.Tools.Excel;
using Number = System.Int64;
using Number2 = System.Double;

namespace Synoro.Products.Common.Util
{
    public enum NumberType
    {
        Integer,
        Double,
        Percent
    }

    /// <summary>
    /// Compares two values of the same type; what true means is up to the method supplied.
    /// </summary>
    public delegate bool DGCompareOp<T>(T number1, T number2);

    /// <summary>
    /// Static helpers over Excel interop and VSTO tables. Lookups return null rather than throw
    /// when the workbook, sheet or table is absent.
    /// </summary>
    public class TableUtils
    {

        /////////////////////////////////////
        // Methods for Managing Input Data //
        /////////////////////////////////////

        public static string GetCell(Tools.ListObject table, int i, int j)
        {
            // i and j are 1-based within DataBodyRange, so row 1 is the first data row below the
            // header. Value2 gives the raw value: dates come back as serial numbers and currency
            // without formatting. An empty cell yields null, which Convert.ToString turns into an
            // empty string.
            return Convert.ToString((table.DataBodyRange.Cells[i, j] as Excel.Range).Value2);
        }

        // Whether a cell in a table has been populated or not (i.e. empty)
        public static bool IsCellEmpty(Tools.ListObject table, int i, int j)
        {
            // A blank cell and a formula that evaluates to "" both count as empty.
            return String.IsNullOrEmpty(TableUtils.GetCell(table, i, j));
        }

        /// <summary>
        /// Iterate through all of the sheets until you find the worksheet with the given name
        /// </summary>
        /// <param name="app">Main Excel Application</param>
        /// <param name="name">Sheet name ('Optimization-Input', 'My Sheet', etc.)</param>
        /// <returns>Worksheet corresponding to the name given</returns>
        public static Excel.Worksheet GetSheet(Excel.Application app, string name)
        {
            // Only the active workbook is searched, and null is returned when no workbook is open.
            // The name comparison is case-sensitive, so "input" does not match a sheet named
            // "Input".
            if (app.ActiveWorkbook != null)
            {
                foreach (Excel.Worksheet sheet in app.ActiveWorkbook.Worksheets)
                {
                    if (sheet.Name == name)
                    {
                        return sheet;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Iterate through all of the sheets until you find the worksheet with the given name
        /// </summary>
        /// <param name="wb">Main Excel Workbook</param>
        /// <param name="name">Sheet name ('Optimization-Input', 'My Sheet', etc.)</param>
        /// <returns>Worksheet corresponding to the name given</returns>
        public static Excel.Worksheet GetSheet(Excel.Workbook wb, string name)
        {

            // Workbook variant; it works the same whichever workbook is active.
            if (wb != null)
            {
                foreach (Excel.Worksheet sheet in wb.Worksheets)
                {
                    if (sheet.Name == name)
                    {
                        return sheet;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Iterate through all of the sheets in the workbook and find the sheet
        /// that contains the table that has the given name, then retrieve that table.
        /// </summary>
        /// <param name="app">Main Excel application (excluding Tools.Office.Excel)</param>
        /// <param name="worksheet">Sheet that has the table to be retrieved</param>
        /// <param name="tableName">Table name to be retrieved</param>
        /// <returns>Corresponding table found in the given sheet</returns>
        public static Excel.ListObject GetTable(Excel.Application app, string worksheet, string tableName)
        {
            // The table is looked up only on the named sheet. The first table with the exact name
            // wins.
            Excel.Worksheet sheet = GetSheet(app, worksheet);
            if (sheet == null)
            {
                return null;
            }
            foreach (Excel.ListObject table in sheet.ListObjects)
            {
                if (table.Name == tableName)
                {
                    return table;
                }
            }
            return null;
        }

        public static Excel.ListObject GetTable(Excel.Workbook wb, string worksheet, string tableName)
        {
            Excel.Worksheet sheet = GetSheet(wb, worksheet);
            if (sheet == null)
            {
                return null;
            }
            foreach (Excel.ListObject table in sheet.ListObjects)
            {
                if (table.Name == tableName)
                {
                    return table;
                }
            }
            return null;
        }

        public static Tools.ListObject GetInputVstoTable(Excel.Application app, Tools.ApplicationFactory factory, string sheetName, string tableName)
        {
            return TableUtils.GetVstoTable(app, factory, sheetName, tableName);
        }

        /// <summary>
        /// Workbook variant of the lookup above.
        /// </summary>
        public static Tools.ListObject GetInputVstoTable(Excel.Workbook wb, Tools.ApplicationFactory factory, string sheetName, string tableName, int foo)
        {
            return TableUtils.GetVstoTable(wb, factory, sheetName, tableName);
        }

        /// <summary>
        /// Retrieve table data, but retrieve the table as a ListObject instead of a regular Table
        /// </summary>
        /// <param name="app">Main Excel Application</param>
        /// <param name="factory">Factory that has the necessary data to convert Table to ListObject</param>
        /// <param name="worksheet">Sheet that has the table to be retrieved</param>
        /// <param name="tableName">Table name to be retrieved</param>
        /// <returns></returns>
        public static Tools.ListObject GetVstoTable(Excel.Application app, Tools.ApplicationFactory factory, string worksheet, string tableName)
        {
            Excel.ListObject node = GetTable(app, worksheet, tableName);
            if (node == null)
            {
                return null;
            }
            // Wraps the interop table in its VSTO host object so VSTO-only members become
            // available.
            return factory.GetVstoObject(node);
        }

        public static Tools.ListObject GetVstoTable(Excel.Workbook wb, Tools.ApplicationFactory factory, string worksheet, string tableName)
        {
            Excel.ListObject node = GetTable(wb, worksheet, tableName);
            if (node == null)
            {
                return null;
            }
            return factory.GetVstoObject(node);
        }


        ///////////////////////////////////
        // Protection / Locking / Unlock //
        ///////////////////////////////////

        public static void ProtectSheet(Excel.Application app, string sheetName)
        {
            Excel.Worksheet sheet = GetSheet(app, sheetName);
            if (sheet == null)
            {
                return;
            }
            // Locked only takes effect while the sheet is protected; this method does not protect
            // the sheet.
            sheet.Cells.Locked = true;
        }

        public static void UnProtectSheet(Excel.Application app, string sheetName)
        {
            Excel.Worksheet sheet = GetSheet(app, sheetName);
            if (sheet == null)
            {
                return;
            }
            sheet.Cells.Locked = false;
        }

        /////////////////////////////
        // Range Manipulation Code //
        /////////////////////////////

        public static bool RangeIntersect(Excel.Application app, Microsoft.Office.Interop.Excel.Range a, Microsoft.Office.Interop.Excel.Range b)
        {
            // Intersect takes two required ranges plus 28 optional ones, filled with Type.Missing.
            // It returns null when the ranges share no cell.
            return (app.Intersect(a, b, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing) != null);
        }

        /// <summary>
        /// Compares position and size only, not the sheet. The same address on two different sheets
        /// compares equal.
        /// </summary>
        public static bool HasEqualRangeMeasures(Microsoft.Office.Interop.Excel.Range range1, Microsoft.Office.Interop.Excel.Range range2)
        {
            // measures for range 1
            int left1 = range1.Column;
            int top1 = range1.Row;
            // Example: B2:D5 gives left 2, top 2, right 2 + 3 - 1 = 4, bottom 2 + 4 - 1 = 5.
            int right1 = left1 + range1.Columns.Count - 1;
            int bottom1 = top1 + range1.Rows.Count - 1;

            // measures for range 2
            int left2 = range2.Column;
            int top2 = range2.Row;
            int right2 = left2 + range2.Columns.Count - 1;
            int bottom2 = top2 + range2.Rows.Count - 1;

            return left1 == left2 && top1 == top2 && right1 == right2 && bottom1 == bottom2;
        }

        public static bool IsSubPartOf(Microsoft.Office.Interop.Excel.Range subRange, Microsoft.Office.Interop.Excel.Range range, bool verticalOnly)
        {
            // null check before proceed
            if (range == null || subRange == null)
            {
                return false;
            }

            // range 1 where you want to determine if range2 is a part of range 1 (horizontal and vertical bounds)
            int left1 = range.Column;
            int top1 = range.Row;
            int right1 = left1 + range.Columns.Count - 1;
            int bottom1 = top1 + range.Rows.Count - 1;

            // range 2 where you want to determine if it is a subset of range 1 (horizontal and vertical bounds)
            int left2 = subRange.Column;
            int top2 = subRange.Row;
            int right2 = left2 + subRange.Columns.Count - 1;
            int bottom2 = top2 + subRange.Rows.Count - 1;

            // check boundaries
            if (verticalOnly)
            {
                // Columns are ignored here; only the row span of subRange must lie within range.
                return top2 >= top1 && bottom2 <= bottom1;
            }
            // Bounds are inclusive. With range A1:C10, B2:B10 is contained, but B2:D2 is not
            // because its right edge 4 exceeds 3.
            return !(left2 < left1 || top2 < top1 || right2 > right1 || bottom2 > bottom1);
        }


        ///////////////////////////////////////////////
        // Supplemental Code for Retrieving Metadata //
        ///////////////////////////////////////////////

        public static void SetTableDimension(Excel.Application app, Tools.ApplicationFactory factory, string sheetName, string tableName, out int lastRow, out int lastCol)
        {
            // The table must exist; if it is missing this returns null and the next line throws.
            Tools.ListObject table = GetVstoTable(app, factory, sheetName, tableName);
            // Example: header at C5 with 4 columns gives lastCol 4 + (3 - 1) = 6 (column F). With
            // 10 data rows, lastRow is 10 + 5 = 15. ListRows does not count the header row.
            lastCol = table.ListColumns.Count + (table.HeaderRowRange.Column - 1);
            lastRow = table.ListRows.Count + table.HeaderRowRange.Row;
        }


        //////////////////////////////////
        // Functions To Sort The Tables //
        //////////////////////////////////

        // performs table sort based on the sorting criteria parameter criteria which is a list of tuples of the form:
        // (Column Name, Column Letter, Direction)
        public static void SortTable(Excel.Worksheet sheet, Tools.ListObject table, List<Tuple<string, string, bool>> criteria)
        {

            // Only sheet is checked for null; table must not be null.
            if (sheet == null)
            {
                return;
            }

            // clear prior sorting criteria
            table.Sort.SortFields.Clear();

            // Sort fields stay on the table between calls, so without the Clear above, earlier
            // keys would remain and take precedence. Keys apply in list order, first tuple
            // primary. Item1 and Item2 are passed as the two corner references of the key range,
            // so both must be addresses valid on this sheet. Item3 true means ascending.
            foreach (Tuple<string, string, bool> kvp in criteria)
            {
                Excel.XlSortOrder sortOrder = kvp.Item3 ? Excel.XlSortOrder.xlAscending : Excel.XlSortOrder.xlDescending;
                // add the given sort criteria to the sort fields
                table.Sort.SortFields.Add(sheet.get_Range(kvp.Item1, kvp.Item2), Excel.XlSortOn.xlSortOnValues, sortOrder);
            }

            // apply the given sort
            table.Sort.Apply();

        }
    }

}
