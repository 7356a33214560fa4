/*
 * Checks that the open Excel workbook follows the tour-planning template and keeps cell validation
 * rules on its tables. The structure check reads a locale code from the sheet named "Locale" and
 * loads the matching .lang file from the language directory. It makes that locale current, then
 * checks six tables, found by localized sheet name, against expected column counts. Each
 * Update*Validation method works only when its table has data rows: it clears rules on free-text
 * columns, and for typed columns it calls a Validate* method and then an Add* method with the same
 * arguments. TableDataException carries a message plus settable row and column.
 */
using Synoro.Products.TourPlanner.Model;
using Microsoft.Office.Interop.Excel;
using Synoro.Products.Common.Util;
using System;
using System.IO;
using Synoro.Products.Globalization;
using Synoro.Products.TourPlanner.Common;
using Synoro.Products.TourPlanner.Properties;
using Excel = Microsoft.Office.Interop.Excel;

namespace Synoro.Products.TourPlanner.Util {
    /// <summary>
    /// Exception if invalid data is given.
    /// </summary>
    internal class TableDataException : Exception {

        /// <summary>
        /// Constructor for TableDataException.
        /// </summary>
        /// <param name="message">The given message.</param>
        public TableDataException(string message) : base(message) {
        }

        /// <summary>
        /// The affected row.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// The affected column.
        /// </summary>
        public int Column { get; set; }
    }

    /// <summary>
    /// Holds the workbook structure check and one validation-refresh method per template table; all
    /// members are static, so there is no shared state apart from the locale set on ProgramGlobals.
    /// </summary>
    internal static class Validation {

        /// <summary>
        /// Returns only the true/false outcome of the structure check, which reads the workbook
        /// through the add-in's Application object.
        /// </summary>
        internal static bool IsValidWorkbook(Workbook Wb) {
            String message;
            return IsWorkbookStructureValid(out message);
        }

        /// <summary>
        /// Fails in four cases: the locale sheet is missing or its code is empty, the .lang file
        /// does not exist, the file deserializes to null or an incomplete locale, or any table
        /// check fails. When deserialization fails, message stays empty.
        /// </summary>
        private static bool IsWorkbookStructureValid(out string message) {
            var app = Globals.ThisAddIn.Application;
            message = "";
            String loc;
            if (!GetLocale(out loc, app, out message)) return false;
            // For a locale code "en", the path becomes the language directory followed by
            // "\en.lang".
            String locFilePath = ProgramGlobals.GetLanguageDirectory() + @"\" + loc + ".lang";
            if (!File.Exists(locFilePath)) {
                message = Resources.MsgBox_InvalidLocale_Text;
                return false;
            }
            TemplateLocale locale = TemplateLocale.Deserialize(locFilePath);
            if (locale == null || locale.IsIncomplete) {
                return false;
            }
            // The locale becomes current before the tables are checked, so it stays set even when
            // a later table check returns false.
            ProgramGlobals.Instance.SetCurrentLocale(locale, false);

            // The || chain stops at the first failing table, so message describes only that table.
            // The count passed for each table matches the highest column index its Update method
            // below touches (Transporters 4, Shipments 7, Output 6, Errors 3).
            if (
                    ! ExcelTools.IsTableValid(app, locale.GetValue(TemplateKeys.Sheet_Configuration.ToString()), TPTable.Configuration.Name(), 2, ref message)
                    || ! ExcelTools.IsTableValid(app, locale.GetValue(TemplateKeys.Sheet_Locations.ToString()), TPTable.Locations.Name(), 2, ref message)
                    || ! ExcelTools.IsTableValid(app, locale.GetValue(TemplateKeys.Sheet_Transporters.ToString()), TPTable.Transporters.Name(), 4, ref message)
                    || ! ExcelTools.IsTableValid(app, locale.GetValue(TemplateKeys.Sheet_Shipments.ToString()), TPTable.Shipments.Name(), 7, ref message)
                    || ! ExcelTools.IsTableValid(app, locale.GetValue(TemplateKeys.Sheet_Errors.ToString()), TPTable.Errors.Name(), 3, ref message)
                    || ! ExcelTools.IsTableValid(app, locale.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name(), 6, ref message)
               ) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both out values start as empty strings, so callers get defined values on every path.
        /// </summary>
        private static bool GetLocale(out string locale, Excel.Application app, out String message) {
            Worksheet localeSheet;
            message = locale = "";

            // The locale sheet is looked up by the fixed name "Locale", not by a localized name,
            // because the locale is not known yet.
            localeSheet = TableUtils.GetSheet(app, "Locale");
            if (localeSheet == null) {
                locale = "";
                message = Resources.MsgBox_LocaleSheetMissing_Text;
                return false;
            } else {
                // Reads the locale code from cell (1,1) of the sheet. An empty result counts as
                // failure, and the message is whatever TPExcelTools reported.
                TPExcelTools.GetLocale<Range>(out locale, out message, localeSheet.Cells, 1, 1);
                return locale != "";
            }
        }

        /// <summary>
        /// Transporters: columns 1 and 2 lose any rule, column 3 takes a double and column 4 an
        /// integer, both from zero up to Decimal.MaxValue.
        /// </summary>
        internal static void UpdateTransportersValidation(Microsoft.Office.Tools.Excel.ListObject table, int rows, int cols, TemplateLocale loc) {
            // DataBodyRange is null when the table has no data rows, so an empty table is left
            // untouched instead of throwing.
            if (table.DataBodyRange != null) {
                // Column indexes are 1-based and relative to the table body, not to the sheet.
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[1] as Excel.Range);
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[2] as Excel.Range);

                Excel.Range r = table.DataBodyRange.Columns[3] as Excel.Range;
                // The Validate and Add calls take identical arguments; when a limit changes, both
                // must change together or the checked values and the Excel rule will disagree.
                RangeValidation.ValidateNumberValue(r, NumberType.Double, true, System.Decimal.Zero, false, System.Decimal.MaxValue);
                RangeValidation.AddNumberValidation(r, NumberType.Double, true, System.Decimal.Zero, false, System.Decimal.MaxValue);

                r = table.DataBodyRange.Columns[4] as Excel.Range;
                RangeValidation.ValidateNumberValue(r, NumberType.Integer, true, System.Decimal.Zero, false, System.Decimal.MaxValue);
                RangeValidation.AddNumberValidation(r, NumberType.Integer, true, System.Decimal.Zero, false, System.Decimal.MaxValue);
            }
        }

        /// <summary>
        /// Locations: both columns only have their rules removed.
        /// </summary>
        internal static void UpdateLocationsValidation(Microsoft.Office.Tools.Excel.ListObject table, int rows, int cols, TemplateLocale loc) {
            if (table.DataBodyRange != null) {
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[1] as Excel.Range);
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[2] as Excel.Range);
            }
        }

        /// <summary>
        /// Shipments: columns 1 and 2 are free text, column 3 is a non-negative double, column 4
        /// accepts "D" or "P", column 5 accepts "x", and columns 6 and 7 are date-time values.
        /// </summary>
        internal static void UpdateShipmentsValidation(Microsoft.Office.Tools.Excel.ListObject table, int rows, int cols, TemplateLocale loc) {
            if (table.DataBodyRange != null) {
                Excel.Range r = table.DataBodyRange.Columns[1] as Excel.Range;
                RangeValidation.RemoveValidation(r);
                r = table.DataBodyRange.Columns[2] as Excel.Range;
                RangeValidation.RemoveValidation(r);
                r = table.DataBodyRange.Columns[3] as Excel.Range;
                RangeValidation.ValidateNumberValue(r, NumberType.Double, true, System.Decimal.Zero, false, System.Decimal.MaxValue);
                RangeValidation.AddNumberValidation(r, NumberType.Double, true, System.Decimal.Zero, false, System.Decimal.MaxValue);
                r = table.DataBodyRange.Columns[4] as Excel.Range;
                RangeValidation.ValidateStringValues(r, new string[] {"D", "P"}, false, true);
                RangeValidation.AddStringValuesValidation(r, new string[] { "D", "P" }, false, true);
                r = table.DataBodyRange.Columns[5] as Excel.Range;
                RangeValidation.ValidateStringValues(r, new string[] { "x" }, false, true);
                RangeValidation.AddStringValuesValidation(r, new string[] { "x" }, false, true);
                r = table.DataBodyRange.Columns[6] as Excel.Range;
                // The first string is the format also given to the Add call. The second is an
                // Excel cell number format, whose ";@" section shows text entries as typed.
                RangeValidation.ValidateDateValues(r, "dd/MM/YYYY HH:mm:ss", "dd/mm/yyyy hh:mm:ss;@");
                RangeValidation.AddDateValidation(r, "dd/MM/YYYY HH:mm:ss");
                r = table.DataBodyRange.Columns[7] as Excel.Range;
                RangeValidation.ValidateDateValues(r, "dd/MM/YYYY HH:mm:ss", "dd/mm/yyyy hh:mm:ss;@");
                RangeValidation.AddDateValidation(r, "dd/MM/YYYY HH:mm:ss");
            }
        }

        /// <summary>
        /// Configuration is a key/value table, so single cells in column 2 of body rows 1 to 7 are
        /// addressed instead of whole columns; adding or reordering rows shifts these indexes.
        /// </summary>
        internal static void UpdateConfigurationValidation(Microsoft.Office.Tools.Excel.ListObject table, int rows, int cols, TemplateLocale loc) {
            if (table.DataBodyRange != null) {
                Excel.Range r = table.DataBodyRange.Cells[1, 2] as Excel.Range;
                RangeValidation.RemoveValidation(r);
                r = table.DataBodyRange.Cells[2, 2] as Excel.Range;
                // In the Excel format "[hh]:mm", the brackets let the hour count go past 24
                // instead of wrapping.
                RangeValidation.ValidateTimeValue(r, "HH:mm", "[hh]:mm;@", false);
                RangeValidation.AddTimeValidation(r, "HH:mm");
                r = table.DataBodyRange.Cells[3, 2] as Excel.Range;
                RangeValidation.ValidateTimeValue(r, "HH:mm", "[hh]:mm;@", false);
                RangeValidation.AddTimeValidation(r, "HH:mm");
                r = table.DataBodyRange.Cells[4, 2] as Excel.Range;
                // Rows 4 and 5 use the same double range as the other numeric cells but pass false
                // where the row 7 call passes true.
                RangeValidation.ValidateNumberValue(r, NumberType.Double, false, System.Decimal.Zero, false, System.Decimal.MaxValue);
                RangeValidation.AddNumberValidation(r, NumberType.Double, false, System.Decimal.Zero, false, System.Decimal.MaxValue);
                r = table.DataBodyRange.Cells[5, 2] as Excel.Range;
                RangeValidation.ValidateNumberValue(r, NumberType.Double, false, System.Decimal.Zero, false, System.Decimal.MaxValue);
                RangeValidation.AddNumberValidation(r, NumberType.Double, false, System.Decimal.Zero, false, System.Decimal.MaxValue);
                r = table.DataBodyRange.Cells[6, 2] as Excel.Range;
                // The allowed overnight choices come from the locale, so the accepted texts change with
                // the workbook language; the same list must be built for the check and for the
                // rule.
                RangeValidation.ValidateStringValues(r, new string[] { loc.GetValue(TemplateKeys.Table_Configuration_OvernightAllowed_Yes.ToString()), loc.GetValue(TemplateKeys.Table_Configuration_OvernightAllowed_Limited.ToString()), loc.GetValue(TemplateKeys.Table_Configuration_OvernightAllowed_No.ToString()) }, false, false);
                RangeValidation.AddStringValuesValidation(r, new string[] { loc.GetValue(TemplateKeys.Table_Configuration_OvernightAllowed_Yes.ToString()), loc.GetValue(TemplateKeys.Table_Configuration_OvernightAllowed_Limited.ToString()), loc.GetValue(TemplateKeys.Table_Configuration_OvernightAllowed_No.ToString())}, false, false);
                r = table.DataBodyRange.Cells[7, 2] as Excel.Range;
                // Row 7 matches the numeric columns of the other tables, with true in the third
                // argument.
                RangeValidation.ValidateNumberValue(r, NumberType.Double, true, System.Decimal.Zero, false, System.Decimal.MaxValue);
                RangeValidation.AddNumberValidation(r, NumberType.Double, true, System.Decimal.Zero, false, System.Decimal.MaxValue);
            }
        }

        /// <summary>
        /// Output: only column 4 keeps a rule, a double from zero upward; columns 1 to 3, 5 and 6
        /// are cleared.
        /// </summary>
        internal static void UpdateOutputValidation(Microsoft.Office.Tools.Excel.ListObject table, int rows, int cols, TemplateLocale loc) {
            if (table.DataBodyRange != null) {
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[1] as Excel.Range);
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[2] as Excel.Range);
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[3] as Excel.Range);
                Excel.Range r = table.DataBodyRange.Columns[4] as Excel.Range;
                RangeValidation.ValidateNumberValue(r, NumberType.Double, false, System.Decimal.Zero, false, System.Decimal.MaxValue);
                RangeValidation.AddNumberValidation(r, NumberType.Double, false, System.Decimal.Zero, false, System.Decimal.MaxValue);
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[5] as Excel.Range);
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[6] as Excel.Range);
            }
        }

        /// <summary>
        /// Errors: all three columns are cleared and get no new rule.
        /// </summary>
        internal static void UpdateErrorsValidation(Microsoft.Office.Tools.Excel.ListObject table, int rows, int cols, TemplateLocale loc) {
            if (table.DataBodyRange != null) {
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[1] as Excel.Range);
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[2] as Excel.Range);
                RangeValidation.RemoveValidation(table.DataBodyRange.Columns[3] as Excel.Range);
            }
        }
    }
}
