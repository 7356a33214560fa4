using System;
using Synoro.Products.TourPlanner.Common.Properties;
using Synoro.Products.Common.Util;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model;
using Synoro.Products.Globalization;
using DocumentFormat.OpenXml.Spreadsheet;
using TemplateKeys = Synoro.Products.TourPlanner.Model.TemplateKeys;

namespace Synoro.Products.TourPlanner.Common
{
    /// <summary>
    /// Tools to manage Tour Planner excel template
    /// </summary>
    public static class TPExcelTools
    {
        /// <summary>
        /// Parse the locale cell checking it has a value
        /// </summary>
        /// <typeparam name="RangeType">excel range type</typeparam>
        /// <param name="locale">the read locale value</param>
        /// <param name="errormessage">the error message if the locale is invalid</param>
        /// <param name="cells">the excel range</param>
        /// <param name="row">the row number</param>
        /// <param name="col">the column number</param>
        public static void GetLocale<RangeType>(out string locale, out string errormessage, RangeType cells, int row, int col, SharedStringTable stringTable=null)
        {
            // Both outputs start empty so the error message stays empty when a locale is found.
            locale = errormessage = "";
            locale = ExcelTools.GetValue<RangeType, string>(cells, row, col, "", stringTable);
            // An empty cell and a cell that cannot be read both give the default "", so both
            // report the missing locale error.
            if (locale == "")
                errormessage = Resources.Error_LocaleStringMissing;
        }

        /// <summary>
        /// read the configuration values in the excel values
        /// </summary>
        /// <typeparam name="RangeType">type of excel range</typeparam>
        /// <param name="input">the Tour Planner input data</param>
        /// <param name="loc">the template locale</param>
        /// <param name="cells">the excel range to read</param>
        /// <param name="rowStart">the row number to start the read in the excel range</param>
        /// <param name="col">the column number to read in the excel range</param>
        public static void ReadConfiguration<RangeType>(InputData input, TemplateLocale loc, RangeType cells, int rowStart, int col, SharedStringTable stringTable = null)
        {
            // Rows are read at fixed offsets from rowStart in this order: depot name, day start,
            // day end, handling time, depot time, overnight rule, maximum tour length. Moving a
            // template row needs a matching offset change here.
            input.DepotName = ExcelTools.GetValue<RangeType, string>(cells, rowStart, col, "", stringTable);
            input.DayStart = ExcelTools.GetValue<RangeType>(cells, rowStart + 1, col, stringTable);
            input.DayEnd = ExcelTools.GetValue<RangeType>(cells, rowStart + 2, col, stringTable);
            // Template holds minutes and the model keeps seconds, so 15 becomes 900; an unreadable
            // cell yields int.MinValue / 60, which stays negative after the conversion, so the
            // validation refuses it.
            input.HandlingTime = ExcelTools.GetValue<RangeType, int>(cells, rowStart + 3, col, int.MinValue / 60, stringTable) * 60;
            input.DepotTime = ExcelTools.GetValue<RangeType, int>(cells, rowStart + 4, col, int.MinValue / 60, stringTable) * 60;
            // The cell text is matched against the localized words for yes and limited, so the
            // configuration depends on the template locale passed in.
            input.IsOvernightAllowed = TPExcelTools.GetOvernightConfiguration(ExcelTools.GetValue<RangeType, string>(cells, rowStart + 5, col, "", stringTable), loc);
            // Overnights are drawn when allowed or limited; only "no" turns drawing off.
            input.DrawOvernights = input.IsOvernightAllowed != OvernightConfiguration.NotAllowed;
            // Same minutes-to-seconds conversion as the handling time, e.g. 600 minutes becomes
            // 36000 seconds.
            input.MaxTourDuration = ExcelTools.GetValue<RangeType, int>(cells, rowStart + 6, col, int.MinValue / 60, stringTable) * 60;
            // Night counts as a pause when the idle span from DayEnd to the next DayStart is at
            // least MinPauseDuration, e.g. a day ending 18:00 and starting 06:00 gives 12 h;
            // requires MinPauseDuration to be in seconds like TotalSeconds.
            input.NightIsPause = (TimeSpan.FromDays(1) - (input.DayEnd - input.DayStart)).TotalSeconds >= input.MinPauseDuration;
        }

        /// <summary>
        /// Read the cell line values of the Shipments table done in the template and add it to the workset
        /// </summary>
        /// <typeparam name="RangeType">type of excel range</typeparam>
        /// <param name="input">the Tour Planner input data</param>
        /// <param name="loc">the template locale</param>
        /// <param name="cells">the excel range to read</param>
        /// <param name="row">the row number to read in the excel range</param>
        /// <param name="colStart">the number of the first column to read in the excel range</param>
        public static void ReadShipmentsLine<RangeType>(InputData input, TemplateLocale loc, RangeType cells, int row, int colStart, SharedStringTable stringTable = null)
        {
            // The emptiness check spans the same seven columns that are read below; a row is only
            // recorded as empty when all of them are blank.
            if (!ExcelTools.IsEmptyLine(cells, row, colStart, colStart + 6, stringTable))
            {
                string loading = ExcelTools.GetValue<RangeType, string>(cells, row, colStart, "", stringTable);
                string unloading = ExcelTools.GetValue<RangeType, string>(cells, row, colStart + 1, "", stringTable);
                // An unreadable quantity arrives as int.MinValue and is passed on unchanged.
                int qty = ExcelTools.GetValue<RangeType, int>(cells, row, colStart + 2, int.MinValue, stringTable);
                string shipmentType = ExcelTools.GetValue<RangeType, string>(cells, row, colStart + 3, "", stringTable);
                // Order flag is set only by an "x" in the cell, ignoring case; any other content
                // means false.
                bool order = ExcelTools.GetValue<RangeType, string>(cells, row, colStart + 4, "", stringTable).ToLower().Equals("x");
                DateTime latestLoad = ExcelTools.GetValue<RangeType>(cells, row, colStart + 5, stringTable);
                DateTime latestUnload = ExcelTools.GetValue<RangeType>(cells, row, colStart + 6, stringTable);
                // Shipment type "p", ignoring case, sets the flag; everything else is treated as
                // the other type. The source tag combines the localized sheet name and the table
                // name, separated by "|".
                input.AddShipment(loading, unloading, qty, shipmentType.ToLower().Equals("p"), order, latestLoad, latestUnload,
                    string.Format("{0}|{1}", loc.GetValue(TemplateKeys.Sheet_Shipments.ToString()), TPTable.Shipments.Name()), row);
            }
            else
                input.AddEmptyShipmentsLine(row);
        }

        /// <summary>
        /// Read the cell line values of the Locations table done in the template and add it to the workset
        /// </summary>
        /// <typeparam name="RangeType">type of excel range</typeparam>
        /// <param name="input">the Tour Planner input data</param>
        /// <param name="loc">the template locale</param>
        /// <param name="cells">the excel range to read</param>
        /// <param name="row">the row number to read in the excel range</param>
        /// <param name="colStart">the number of the first column to read in the excel range</param>
        public static void ReadLocationsLine<RangeType>(InputData input, TemplateLocale loc, RangeType cells, int row, int colStart, SharedStringTable stringTable = null)
        {
            // Only the two columns name and address or coordinates decide whether the location row
            // is empty.
            if (!ExcelTools.IsEmptyLine(cells, row, colStart, colStart + 1, stringTable))
            {
                string name = ExcelTools.GetValue<RangeType, string>(cells, row, colStart, "", stringTable);
                string addressOrCoordinates = ExcelTools.GetValue<RangeType, string>(cells, row, colStart + 1, "", stringTable);
                input.AddLocation(name, addressOrCoordinates, string.Format("{0}|{1}", loc.GetValue(TemplateKeys.Sheet_Locations.ToString()), TPTable.Locations.Name()), row);
            }
            else
                input.AddEmptyLocationLine(row);
        }

        /// <summary>
        /// Read the cell line values of the Transporters table done in the template and add it to the workset
        /// </summary>
        /// <typeparam name="RangeType">type of excel range</typeparam>
        /// <param name="input">the Tour Planner input data</param>
        /// <param name="loc">the template locale</param>
        /// <param name="cells">the excel range to read</param>
        /// <param name="row">the row number to read in the excel range</param>
        /// <param name="colStart">the number of the first column to read in the excel range</param>
        public static void ReadTransportersLine<RangeType>(InputData input, TemplateLocale loc, RangeType cells, int row, int colStart, SharedStringTable stringTable = null)
        {
            // Four columns are checked, matching the four values read below.
            if (!ExcelTools.IsEmptyLine(cells, row, colStart, colStart + 3, stringTable))
            {
                string name = ExcelTools.GetValue<RangeType, string>(cells, row, colStart, "", stringTable);
                string transportersType = ExcelTools.GetValue<RangeType, string>(cells, row, colStart + 1, "", stringTable);
                int qty = ExcelTools.GetValue<RangeType, int>(cells, row, colStart + 2, int.MinValue, stringTable);
                // Unreadable speeds arrive as double.MinValue.
                double speed = ExcelTools.GetValue<RangeType, double>(cells, row, colStart + 3, double.MinValue, stringTable);
                input.AddTransporter(name, transportersType, qty, speed, string.Format("{0}|{1}", loc.GetValue(TemplateKeys.Sheet_Transporters.ToString()), TPTable.Transporters.Name()), row);
            }
            else
                input.AddEmptyTransporterLine(row);
        }

        /// <summary>
        /// Get the overnight configuration parameter
        /// </summary>
        /// <param name="val">value of overnight stays</param>
        /// <param name="loc">the template locale</param>
        /// <returns>the overnight configuration</returns>
        private static OvernightConfiguration GetOvernightConfiguration(string val, TemplateLocale loc)
        {
            // Comparison is exact and case sensitive; any other text, including an empty cell,
            // falls through to NotAllowed instead of failing.
            if (val == loc.GetValue(TemplateKeys.Table_Configuration_OvernightAllowed_Yes.ToString()))
                return OvernightConfiguration.Allowed;
            else if (val == loc.GetValue(TemplateKeys.Table_Configuration_OvernightAllowed_Limited.ToString()))
                return OvernightConfiguration.Limited;
            return OvernightConfiguration.NotAllowed;
        }

        /// <summary>
        /// find table name corresponding to the localized sheet name
        /// </summary>
        /// <param name="sheetNameKey">localized sheetname</param>
        /// <returns>table name without spece</returns>
        public static string GetTableName(string sheetNameKey)
        {
            // Matches the enum member name exactly, case sensitive, and returns its Name() form;
            // an unknown key gives String.Empty rather than throwing.
            foreach (var name in Enum.GetValues(typeof(TPTable)))
                if (name.ToString() == sheetNameKey)
                    return ((TPTable)name).Name();
            return String.Empty;
        }
    }
}
