/*
 * Clears the data rows of the Tour Planner output and errors tables in a workbook, finding each
 * table by its localized sheet name and table name. A missing table or a table without data rows
 * is left as it is; otherwise the column filters are cleared first and the whole data body is then
 * deleted.
 */
namespace Synoro.Products.TourPlanner.Util
{
    using System;
    using Microsoft.Office.Interop.Excel;
    using Synoro.Products.Common.Util;
    using Synoro.Products.TourPlanner.Model;
    using Synoro.Products.TourPlanner;

    /// <summary>
    /// A utility class containing miscellaneous utility methods that work on <i>Microsoft Excel</i> tables and
    /// ranges.
    /// </summary>
    internal class TableUtils : Synoro.Products.Common.Util.TableUtils
    {
        public static void DeleteDataInOutputTable(Workbook wb)
        {
            ListObject table = GetTable(wb, ProgramGlobals.Instance.GetCurrentLocale().GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());
            if (table == null)
            {
                return;
            }

            if (table.DataBodyRange != null)
            {
                // Calling AutoFilter with only a field number removes that column's filter
                // criteria, so all rows are shown before the data body is deleted; here columns 1
                // to 6 are cleared.
                table.Range.AutoFilter(1, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                table.Range.AutoFilter(2, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                table.Range.AutoFilter(3, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                table.Range.AutoFilter(4, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                table.Range.AutoFilter(5, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                table.Range.AutoFilter(6, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                table.DataBodyRange.Delete(Type.Missing);
            }
        }

        internal static void DeleteDataInErrorsTable(Workbook wb)
        {
            ListObject table = GetTable(wb, ProgramGlobals.Instance.GetCurrentLocale().GetValue(TemplateKeys.Sheet_Errors.ToString()), TPTable.Errors.Name());
            if (table == null)
            {
                return;
            }

            // DataBodyRange is null when the table has no data rows, so there is nothing to
            // unfilter or delete; here only columns 1 to 3 carry filters to clear.
            if (table.DataBodyRange != null)
            {
                table.Range.AutoFilter(1, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                table.Range.AutoFilter(2, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                table.Range.AutoFilter(3, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                table.DataBodyRange.Delete(Type.Missing);
            }
        }
    }
}
