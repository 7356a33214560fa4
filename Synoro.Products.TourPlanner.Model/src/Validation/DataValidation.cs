using Synoro.Products.Common.Util;
using System;
using System.Collections.Generic;

namespace Synoro.Products.Validation
{
    /// <summary>
    /// Checks on the rows read from the input tables. Each check that fails fills tableName
    /// ("sheet|table"), row, col and errorMessage with the first problem found; otherwise they
    /// are "", -1, -1 and "".
    /// </summary>
    public static class DataValidation
    {
        /// <summary>
        /// True when blank rows were found between the rows of a table; the first one is reported.
        /// </summary>
        public static bool HasEmptyLines(List<int> emptyRows, string sheetName, string table, out string tableName, out int row, out int col, out string errorMessage)
        {
            if (emptyRows.Count == 0)
            {
                NoError(out tableName, out row, out col, out errorMessage);
                return false;
            }
            tableName = sheetName + "|" + table;
            row = emptyRows[0];
            col = 1;
            errorMessage = "Empty line in table " + sheetName + ".";
            return true;
        }

        /// <summary>
        /// True when a table holds no rows at all.
        /// </summary>
        public static bool IsEmptyContainer(List<UIData> items, string sheetName, string table, out string tableName, out int row, out int col, out string errorMessage)
        {
            if (items.Count > 0)
            {
                NoError(out tableName, out row, out col, out errorMessage);
                return false;
            }
            tableName = sheetName + "|" + table;
            row = 1;
            col = 1;
            errorMessage = "No entries in table " + sheetName + ".";
            return true;
        }

        /// <summary>
        /// False at the first row whose own IsValid fails, with that row's message and column.
        /// </summary>
        public static bool IsValidContainer(List<UIData> items, out string tableName, out int row, out int col, out string errorMessage)
        {
            foreach (var item in items)
            {
                if (!item.IsValid(out errorMessage, out col))
                {
                    tableName = item.TableName;
                    row = item.Row;
                    return false;
                }
            }
            NoError(out tableName, out row, out col, out errorMessage);
            return true;
        }

        /// <summary>
        /// False at the first row whose unique key was already used by an earlier row.
        /// </summary>
        public static bool HasUniqueItems(List<UIData> items, out string tableName, out int row, out int col, out string errorMessage)
        {
            var keys = new HashSet<string>();
            foreach (var item in items)
            {
                if (!keys.Add(item.GetUniqueKey()))
                {
                    tableName = item.TableName;
                    row = item.Row;
                    col = 1;
                    errorMessage = string.Format("{0} \"{1}\" is not unique.", item.GetUniqueIdentifier(), item.GetUniqueKey());
                    return false;
                }
            }
            NoError(out tableName, out row, out col, out errorMessage);
            return true;
        }

        /// <summary>
        /// A time that could not be read from its cell stays at DateTime's default value.
        /// </summary>
        public static bool IsCorrectTimeValue(DateTime value)
        {
            return value != default(DateTime);
        }

        private static void NoError(out string tableName, out int row, out int col, out string errorMessage)
        {
            tableName = "";
            row = -1;
            col = -1;
            errorMessage = "";
        }
    }
}
