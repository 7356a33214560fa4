/*
 * Moves data between the workbook and the optimizer in both directions. GenerateInputData reads
 * the configuration, transporter, location and shipment tables into an InputData, checks that
 * every address can be found and routed, builds the distance matrix and can serialize the result
 * for the optimizer. DisplayOptimizerOutput reads the optimizer's result file back, relinks its
 * shipments and violations to the objects of the given InputData, and writes one row per
 * assignment and per return trip into the output table. When the result holds violations, it also
 * fills the errors table and makes that sheet visible. All sheet and table lookups use names taken
 * from the current locale, so the same code works for each localized template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Synoro.Products.Common.Optimizer;
using Synoro.Products.Common.Util;
using Synoro.Products.Globalization;
using Synoro.Products.TourPlanner.Common;
using Synoro.Products.TourPlanner.MapVisualization.UI;
using Synoro.Products.TourPlanner.Model;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Products.TourPlanner.Optimizer;
using Synoro.Products.TourPlanner.Properties;
using Synoro.Products.TourPlanner.UI;
using Synoro.Products.TourPlanner.Util;
using Microsoft.Office.Interop.Excel;
using TableUtils = Synoro.Products.Common.Util.TableUtils;

// ReSharper disable SuggestVarOrType_Elsewhere
// ReSharper disable PossibleNullReferenceException

namespace Synoro.Products.TourPlanner
{
    class UIController
    {
        /// <summary>
        /// Returns null without touching the workbook when the output sheet or table is missing.
        /// Otherwise it returns the deserialized Output whose Input is the given data. The
        /// errorMessage out value is empty when the method returns.
        /// </summary>
        public Output DisplayOptimizerOutput(Workbook wb, string filename, InputData input, bool isInvalidSolution, out string errorMessage)
        {
            Microsoft.Office.Interop.Excel.Application app = Globals.ThisAddIn.Application;
            var factory = Globals.Factory;
            errorMessage = "";

            // The file is read before any sheet is looked up, so a missing or unreadable file
            // stops the method before anything in the workbook changes.
            Output output = Output.Deserialize(filename);

            output.Input = input;
            // Must follow setting output.Input, because CorrectReferences looks up shipments in
            // output.Input.
            CorrectReferences(output);
            
            var loc = ProgramGlobals.Instance.GetCurrentLocale();
            var sheet = TableUtils.GetSheet(wb, loc.GetValue(TemplateKeys.Sheet_Output.ToString()));
            if (sheet == null)
                return null;
            var TableOutput = TableUtils.GetVstoTable(wb, factory, loc.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());
            if (TableOutput == null)
                return null;

            // The old rows are cleared only after both lookups have succeeded, so an early null
            // return leaves the previous output in place.
            sheet.Unprotect("<sheet-password>");
            Util.TableUtils.DeleteDataInOutputTable(wb);

            // The change handler of the output table stays detached during the bulk writes below
            // and is attached again at the end of this method. No return statement lies between
            // the two calls.
            Globals.ThisAddIn.DetachOutputTableChange(wb);

            int numOutputLines = 0;
            foreach (TransporterAssignment tourAssignment in output.TransporterAssignments)
            {
                foreach (ReadOnlyTour availableTour in tourAssignment.Tours)
                {
                    // Each tour takes one row per assignment plus one row for its return trip. For
                    // example, tours with 3 and 2 assignments give 4 + 3 = 7 rows. Tours without
                    // assignments are not written below, so they take no rows.
                    if (availableTour.NrAssignments == 0)
                        continue;
                    numOutputLines += availableTour.NrAssignments + 1;
                }
            }

            // Each column is built as an array of n rows by 1 column, so it can be written to a
            // one-column range through Value2 in a single assignment.
            string[,] tourNames = new string[numOutputLines, 1];
            string[,] transporterAssigned = new string[numOutputLines, 1];
            string[,] shipmentAssigned = new string[numOutputLines, 1];
            int[,] amountAssigned = new int[numOutputLines, 1];
            DateTime[,] startTimes = new DateTime[numOutputLines, 1];
            DateTime[,] endTimes = new DateTime[numOutputLines, 1];

            // i counts the rows written so far. After both loops it equals numOutputLines, because
            // the same tours are skipped here and in the counting loop above.
            int i = 0;
            DateTime endDate = DateTime.Now;
            foreach (TransporterAssignment tourAssignment in output.TransporterAssignments)
            {
                foreach (ReadOnlyTour availableTour in tourAssignment.Tours)
                {
                    if (availableTour.NrAssignments == 0)
                        continue;

                    foreach (var assignment in availableTour.Assignments)
                    {
                        var start = assignment.DeliveryStartDate;
                        var end = assignment.DeliveryEndDate;
                        // The test uses the end date, but the whole interval is moved. The start
                        // becomes 1 January 1900 and the duration is kept. For example, 00:00 to
                        // 02:30 on a day before 1900 becomes 1900-01-01 00:00 to 1900-01-01 02:30.
                        if (assignment.DeliveryEndDate < new DateTime(1900, 1, 1))
                        {
                            var duration = end - start;
                            start = new DateTime(1900, 1, 1);
                            end = start + duration;
                        }

                        tourNames[i, 0] = availableTour.ID;
                        transporterAssigned[i, 0] = tourAssignment.Transporter.Name;
                        shipmentAssigned[i, 0] = assignment.Shipment.ID;
                        amountAssigned[i, 0] = assignment.Amount;
                        startTimes[i, 0] = start;
                        endTimes[i, 0] = end;
                        endDate = end;

                        i++;
                    }
                    // The return-trip row follows the tour's last assignment row. It starts at
                    // RetourStart and carries the tour's EndLoad as its amount.
                    tourNames[i, 0] = availableTour.ID;
                    transporterAssigned[i, 0] = tourAssignment.Transporter.Name;
                    shipmentAssigned[i, 0] = string.Format(Resources.ReturnTour_Text, availableTour.ID);
                    amountAssigned[i, 0] = availableTour.EndLoad;
                    endDate = availableTour.RetourStart;
                    startTimes[i, 0] = endDate;
                    // The end time is TourEndDate, unless that date is before 1900. In that case
                    // the row ends at its own start, RetourStart.
                    endTimes[i, 0] = (availableTour.TourEndDate < new DateTime(1900, 1, 1)) ? endDate : availableTour.TourEndDate;
                    i++;

                }
            }

            // Data rows start right below the header row. A table whose header is on row 4 with 7
            // output lines gets rows 5 to 11 in column 1.
            var firstCell = sheet.Cells[TableOutput.HeaderRowRange.Row + 1, 1] as Microsoft.Office.Interop.Excel.Range;
            var lastCell = sheet.Cells[TableOutput.HeaderRowRange.Row + numOutputLines, 1] as Microsoft.Office.Interop.Excel.Range;
            var range = sheet.Range[firstCell, lastCell];
            range.Value2 = tourNames;
            // Each column gets its format after its values are written. Columns 2 to 6 are then
            // auto-fitted to their new content.
            ArrangeAsStringColumn(range);
         
            firstCell = sheet.Cells[TableOutput.HeaderRowRange.Row + 1, 2] as Microsoft.Office.Interop.Excel.Range;
            lastCell = sheet.Cells[TableOutput.HeaderRowRange.Row + numOutputLines, 2] as Microsoft.Office.Interop.Excel.Range;
            range = sheet.Range[firstCell, lastCell];
            range.Value2 = transporterAssigned;
            ArrangeAsStringColumn(range);
            ((Microsoft.Office.Interop.Excel.Range)sheet.Columns[2]).AutoFit();

            firstCell = sheet.Cells[TableOutput.HeaderRowRange.Row + 1, 3] as Microsoft.Office.Interop.Excel.Range;
            lastCell = sheet.Cells[TableOutput.HeaderRowRange.Row + numOutputLines, 3] as Microsoft.Office.Interop.Excel.Range;
            range = sheet.Range[firstCell, lastCell];
            range.Value2 = shipmentAssigned;
            ArrangeAsStringColumn(range);
            ((Microsoft.Office.Interop.Excel.Range)sheet.Columns[3]).AutoFit();

            firstCell = sheet.Cells[TableOutput.HeaderRowRange.Row + 1, 4] as Microsoft.Office.Interop.Excel.Range;
            lastCell = sheet.Cells[TableOutput.HeaderRowRange.Row + numOutputLines, 4] as Microsoft.Office.Interop.Excel.Range;
            range = sheet.Range[firstCell, lastCell];
            range.Value2 = amountAssigned;
            ArrangeAsIntegerColumn(range);
            ((Microsoft.Office.Interop.Excel.Range)sheet.Columns[4]).AutoFit();

            firstCell = sheet.Cells[TableOutput.HeaderRowRange.Row + 1, 5] as Microsoft.Office.Interop.Excel.Range;
            lastCell = sheet.Cells[TableOutput.HeaderRowRange.Row + numOutputLines, 5] as Microsoft.Office.Interop.Excel.Range;
            range = sheet.Range[firstCell, lastCell];
            // The date columns are emptied and set to General before the DateTime values go in.
            // ArrangeAsDateTimeColumn then applies the date format to the written values.
            range.Value2 = null;
            range.NumberFormat = "General";
            range.Value2 = startTimes;
            ArrangeAsDateTimeColumn(range);
            ((Microsoft.Office.Interop.Excel.Range)sheet.Columns[5]).AutoFit();

            firstCell = sheet.Cells[TableOutput.HeaderRowRange.Row + 1, 6] as Microsoft.Office.Interop.Excel.Range;
            lastCell = sheet.Cells[TableOutput.HeaderRowRange.Row + numOutputLines, 6] as Microsoft.Office.Interop.Excel.Range;
            range = sheet.Range[firstCell, lastCell];
            range.Value2 = null;
            range.NumberFormat = "General";
            range.Value2 = endTimes;
            ArrangeAsDateTimeColumn(range);
            ((Microsoft.Office.Interop.Excel.Range)sheet.Columns[6]).AutoFit();

            // The errors table is written only when violations exist.
            if (output.Violations.Count > 0)
                DisplayOutputErrors(wb, output);

            // The validation is rebuilt over the table's size after the write, since the number of
            // rows may have changed.
            int rows = TableOutput.ListRows.Count;
            int cols = TableOutput.ListColumns.Count;
            Util.Validation.UpdateOutputValidation(TableOutput, rows, cols, loc);

            // The warning box only informs the user. The rows above have already been written, and
            // the Output is still returned.
            if (isInvalidSolution)
            {
                errorMessage = Resources.MsgBox_InvalidSolution;
                ShowWarning(errorMessage);
            }

            errorMessage = "";

            // This runs before the change handler is attached again, so the row-count update does
            // not trigger that handler.
            Globals.ThisAddIn.UpdateOutputRowCount(wb, loc);
            Globals.ThisAddIn.AttachOutputTableChange(wb);

            return output;
        }

        /// <summary>
        /// Kept apart from DisplayOptimizerOutput, so that only showing the box needs WPF.
        /// </summary>
        private static void ShowWarning(string message)
        {
            System.Windows.MessageBox.Show(message, @"synoro Tour Planner", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Fills the errors table with one row per distinct violation and makes the errors sheet
        /// visible if it is hidden. It returns silently if the errors sheet or its table is
        /// missing.
        /// </summary>
        private void DisplayOutputErrors(Workbook wb, Output output)
        {
            Microsoft.Office.Interop.Excel.Application app = Globals.ThisAddIn.Application;
            var factory = Globals.Factory;

            var loc = ProgramGlobals.Instance.GetCurrentLocale();
            var sheet = TableUtils.GetSheet(wb, loc.GetValue(TemplateKeys.Sheet_Errors.ToString()));
            if (sheet == null)
                return;
            var TableOutput = TableUtils.GetVstoTable(wb, factory, loc.GetValue(TemplateKeys.Sheet_Errors.ToString()), TPTable.Errors.Name());
            if (TableOutput == null)
                return;

            sheet.Unprotect("<sheet-password>");
            Util.TableUtils.DeleteDataInErrorsTable(wb);

            List<TourViolationInformation> violations = new List<TourViolationInformation>();
            // Removes duplicate violations. Two violations are treated as equal when their TourId,
            // Type and IsResolvable all match. The first of each group is kept, and the input
            // order is preserved. For example, three Overnight violations on one tour, two of them
            // resolvable, give two rows.
            foreach (var v in output.Violations)
            {
                if (violations.FirstOrDefault(x => x.TourId == v.TourId && x.Type == v.Type && x.IsResolvable == v.IsResolvable) == null)
                {
                    violations.Add(v);
                }
            }

            int numLines = violations.Count;
            string[,] tourIds = new string[numLines, 1];
            string[,] types = new string[numLines, 1];
            string[,] isResolvable = new string[numLines, 1];

            int i = 0;
            foreach (var v in violations)
            {
                // Tour is set only by CorrectReferences, and only when a tour with the violation's
                // ID was found. Violations without a tour show "---" instead of an ID.
                tourIds[i, 0] = v.Tour == null ? "---" : v.TourId;
                types[i, 0] = GetViolationString(v.Type, loc);
                isResolvable[i, 0] = GetBoolString(v.IsResolvable, loc);
                i++;
            }

            var firstCell = sheet.Cells[TableOutput.HeaderRowRange.Row+1, 1] as Microsoft.Office.Interop.Excel.Range;
            var lastCell = sheet.Cells[TableOutput.HeaderRowRange.Row+numLines, 1] as Microsoft.Office.Interop.Excel.Range;
            var range = sheet.Range[firstCell, lastCell];
            range.Value2 = tourIds;
            ArrangeAsStringColumn(range);

            firstCell = sheet.Cells[TableOutput.HeaderRowRange.Row+1, 2] as Microsoft.Office.Interop.Excel.Range;
            lastCell = sheet.Cells[TableOutput.HeaderRowRange.Row+numLines, 2] as Microsoft.Office.Interop.Excel.Range;
            range = sheet.Range[firstCell, lastCell];
            range.Value2 = types;
            ArrangeAsStringColumn(range);

            firstCell = sheet.Cells[TableOutput.HeaderRowRange.Row+1, 3] as Microsoft.Office.Interop.Excel.Range;
            lastCell = sheet.Cells[TableOutput.HeaderRowRange.Row+numLines, 3] as Microsoft.Office.Interop.Excel.Range;
            range = sheet.Range[firstCell, lastCell];
            range.Value2 = isResolvable;
            ArrangeAsStringColumn(range);

            // Showing the sheet requires the workbook structure to be unprotected. Afterwards the
            // workbook is protected again, with structure protection on and window protection off.
            if (sheet.Visible != XlSheetVisibility.xlSheetVisible)
            {
                wb.Unprotect("<sheet-password>");
                PExcelObject results = new PExcelObject(TableUtils.GetSheet(wb, loc.GetValue(TemplateKeys.Sheet_Errors.ToString())));
                results["Visible"] = XlSheetVisibility.xlSheetVisible;
                wb.Protect("<sheet-password>", true, false);
            }
        }

        /// <summary>
        /// Maps the flag to the locale's own words for yes and no.
        /// </summary>
        private string GetBoolString(bool flag, TemplateLocale loc)
        {
            return loc.GetValue(flag ? TemplateKeys.x_x_x_Yes.ToString() : TemplateKeys.x_x_x_No.ToString());
        }

        /// <summary>
        /// Returns the localized name of the violation type. Any type not listed in the switch
        /// gives an empty string.
        /// </summary>
        private string GetViolationString(ViolationType type, TemplateLocale loc)
        {
            switch (type)
            {
                case ViolationType.Internal:
                    return loc.GetValue(TemplateKeys.Table_Errors_ErrorType_Internal.ToString());
                case ViolationType.AmountCapacity:
                    return loc.GetValue(TemplateKeys.Table_Errors_ErrorType_AmountCapacity.ToString());
                case ViolationType.Overnight:
                    return loc.GetValue(TemplateKeys.Table_Errors_ErrorType_Overnight.ToString());
                case ViolationType.Unplannable:
                    return loc.GetValue(TemplateKeys.Table_Errors_ErrorType_Unplannable.ToString());
            }
            return "";
        }

        /// <summary>
        /// Replaces each assignment's Shipment with the object in output.Input that has the same
        /// ID, so later code works with the input's own shipments. It also sets Tour on each
        /// violation to the first tour with a matching ID. Violations marked NoTour, or with no
        /// matching tour, are left unchanged.
        /// </summary>
        private void CorrectReferences(Output output)
        {
            foreach (var transporterAssignment in output.TransporterAssignments)
            {
                foreach (var tour in transporterAssignment.MutableTours)
                {
                    foreach (var tourAssignment in tour.MutableAssignments)
                    {
                        // output.Input must already be set. The lookup uses the ID of the shipment
                        // that the assignment held before the replacement.
                        tourAssignment.Shipment = output.Input.Shipments.FirstOrDefault(x => x.ID == tourAssignment.Shipment.ID);
                    }
                }
            }

            if (output.Violations != null)
            {
                foreach (var violation in output.Violations)
                {
                    bool found = false;
                    if (violation.TourId != TourViolationInformation.NoTour)
                    {
                        foreach (var transporterAssignment in output.TransporterAssignments)
                        {
                            foreach (var tour in transporterAssignment.MutableTours)
                            {
                                if (tour.ID == violation.TourId)
                                {
                                    violation.Tour = tour;
                                    // Both loops stop at the first tour with the matching ID. The
                                    // outer loop ends through the found flag.
                                    found = true;
                                    break;
                                }
                            }

                            if (found)
                                break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Reads the active workbook into a new InputData and validates it. It returns null at the
        /// first failed check, whose out values name the table, row, column and message of the
        /// error. On success the out values come from CheckDistances. The file is written only when
        /// writeFile is true.
        /// </summary>
        public InputData GenerateInputData(string filename, out string tableName, out int row, out int col, out string errorMessage, bool writeFile = true)
        {
            var data = Globals.ThisAddIn.WorkbookData[Globals.ThisAddIn.Application.ActiveWorkbook];
            DistanceMatrixCtrl distCtrl = data.DistancesCtrl;
            InputData input = new InputData();

            var loc = ProgramGlobals.Instance.GetCurrentLocale();
            // The tables are read in order: configuration, transporters, locations, then
            // shipments.
            ExtractConfig(input, loc);

            //first read in values from excel
            ExtractTransporters(input, loc);
            ExtractLocations(input, loc);
            ExtractShipments(input, loc);

            var addresses = GetUsedAddresses(input);

            // Locations are checked first. The route check and the distance matrix both depend on
            // every address being found.
            if (!AllLocationsValid(distCtrl, addresses, input, out tableName, out row, out col, out errorMessage))
                return null;

            if (!AllRoutesValid(distCtrl, addresses, input, out tableName, out row, out col, out errorMessage))
                return null;

            if (!input.IsValid(loc, out tableName, out row, out col, out errorMessage))
            {
                return null;
            }

            // IDs and distances are set only after IsValid has succeeded, so the distance control
            // is queried only for validated input.
            SetLocationIds(distCtrl, input);
            SetDistanceMatrix(distCtrl, input);

            if (!input.CheckDistances(out tableName, out row, out col, out errorMessage))
                return null;

            // The importance weights are read by position from the first four objective items. The
            // order of the objectives list therefore decides which weight each field receives.
            input.ImportanceUsedTransporters = data.Objectives.Items[0].Importance;
            input.ImportanceTransportationTime = data.Objectives.Items[1].Importance;
            input.ImportanceStandingTime = data.Objectives.Items[2].Importance;
            input.ImportanceDuration = data.Objectives.Items[3].Importance;

            if (writeFile)
                input.SerializeData(filename);

            return input;
        }

        /// <summary>
        /// Stores, for each location, the map ID that the distance control gives for its search
        /// string.
        /// </summary>
        private void SetLocationIds(DistanceMatrixCtrl distCtrl, InputData input)
        {
            foreach (var location in input.Locations)
            {
                location.MapId = distCtrl.GetMapId(location.SearchString);
            }
        }

        /// <summary>
        /// Builds the address list in the same order as the locations. Row and column k of the
        /// matrix then belong to the location whose Index is k. Unlike GetUsedAddresses, this list
        /// also takes locations with an empty search string.
        /// </summary>
        private void SetDistanceMatrix(DistanceMatrixCtrl distCtrl, InputData input)
        {
            List<string> addresses = new List<string>();

            int i = 0;
            foreach (var l in input.Locations)
            {
                // Indexes must be 0, 1, 2 and so on, in list order. A gap or a different order
                // throws, because the matrix positions would no longer match the locations.
                if (l.Index != i)
                    throw new Exception(Resources.Exception_DistanceMatrix_UnexpectedIdx); // shouldnt ever happen
                i++; // same as index!
                addresses.Add(l.SearchString);
            }

            input.DistanceMatrix = distCtrl.GetDistanceMatrix(addresses);
        }

        /// <summary>
        /// Reports the first failing route only. Its first address is matched against the location
        /// search strings to give the error position, and both addresses go into the message.
        /// Column 2 is given as the error column.
        /// </summary>
        private bool AllRoutesValid(DistanceMatrixCtrl ctrl, List<string> addresses, InputData input, out string tableName, out int row, out int col, out string errorMessage)
        {
            var invalidAddresses = ctrl.GetRouteErrors(addresses);
            if (invalidAddresses.Count > 0)
            {
                // just check the first. if there are more, the result will be that second error is shown after first correction
                var errorPair = invalidAddresses.First();
                foreach (var location in input.Locations)
                {
                    if (location.SearchString == errorPair.Item1)
                    {
                        row = location.Row;
                        col = 2;
                        tableName = location.TableName;
                        errorMessage = string.Format(Resources.DataValidation_MsgBox_NoRouteFound, errorPair.Item1, errorPair.Item2);
                        return false;
                    }
                }
            }
            tableName = "";
            row = -1; col = -1;
            errorMessage = "";

            return true;
        }

        /// <summary>
        /// Reports the first address that could not be found. Its key is matched to a location for
        /// the error position, and its value goes into the message. Column 2 is given as the error
        /// column.
        /// </summary>
        private bool AllLocationsValid(DistanceMatrixCtrl ctrl, List<string> addresses, InputData input, out string tableName, out int row, out int col, out string errorMessage)
        {
            var invalidAddresses = ctrl.GetLocationErrors(addresses);
            if (invalidAddresses.Count > 0)
            {
                // get only the first error as all other need a new search
                // after reload this will cause the next error to appear if there is one
                var error = invalidAddresses.First();

                foreach (var location in input.Locations)
                {
                    if (location.SearchString == error.Key)
                    {
                        row = location.Row;
                        col = 2;
                        tableName = location.TableName;
                        errorMessage = string.Format(Resources.DataValidation_MsgBox_LocationNotFound, error.Value);
                        return false;
                    }
                }
            }
            // The out values of the success case are an empty table name, -1 for row and column,
            // and an empty message.
            tableName = "";
            row = -1; col = -1;
            errorMessage = "";

            return true;
        }

        /// <summary>
        /// Collects the non-empty search strings of all locations, in location order. Duplicate
        /// addresses are kept.
        /// </summary>
        private List<string> GetUsedAddresses(InputData input)
        {
            var addresses = new List<string>();
            foreach (var l in input.Locations)
            {
                if (!string.IsNullOrEmpty(l.SearchString))
                {
                    addresses.Add(l.SearchString);
                }
            }
            return addresses;
        }

        /// <summary>
        /// Reads the configuration from the table body, passing columns 1 and 2. A missing table
        /// leaves the configuration values of the new InputData unchanged.
        /// </summary>
        private void ExtractConfig(InputData input, TemplateLocale loc)
        {
            var table = TableUtils.GetVstoTable(Globals.ThisAddIn.Application, Globals.Factory, loc.GetValue(TemplateKeys.Sheet_Configuration.ToString()), TPTable.Configuration.Name());
            if (table != null)
            {
                TPExcelTools.ReadConfiguration(input, loc, table.DataBodyRange, 1, 2);
                return;
            }
        }

        private void ExtractTransporters(InputData input, TemplateLocale loc)
        {
            var table = TableUtils.GetVstoTable(Globals.ThisAddIn.Application, Globals.Factory, loc.GetValue(TemplateKeys.Sheet_Transporters.ToString()), TPTable.Transporters.Name());
            // A table without data rows has a null DataBodyRange, so it adds no transporters.
            if (table != null && table.DataBodyRange != null)
            {
                //read in line by line
                var range = table.DataBodyRange.Cells;
                // Lines are 1-based, like Excel cells, and run up to the table's row count.
                for (int line = 1; line <= table.ListRows.Count; line++)
                {
                    TPExcelTools.ReadTransportersLine(input, loc, range, line, 1);
                }
            }
        }

        private void ExtractLocations(InputData input, TemplateLocale loc)
        {
            var table = TableUtils.GetVstoTable(Globals.ThisAddIn.Application, Globals.Factory, loc.GetValue(TemplateKeys.Sheet_Locations.ToString()), TPTable.Locations.Name());
            if (table != null && table.DataBodyRange != null)
            {
                //read in line by line
                var range = table.DataBodyRange.Cells;
                for (int line = 1; line <= table.ListRows.Count; line++)
                {
                    TPExcelTools.ReadLocationsLine(input, loc, range, line, 1);
                }
            }
        }

        private void ExtractShipments(InputData input, TemplateLocale loc)
        {
            var table = TableUtils.GetVstoTable(Globals.ThisAddIn.Application, Globals.Factory, loc.GetValue(TemplateKeys.Sheet_Shipments.ToString()), TPTable.Shipments.Name());
            if (table != null && table.DataBodyRange != null)
            {
                //read in line by line
                var range = table.DataBodyRange.Cells;
                for (int line = 1; line <= table.ListRows.Count; line++)
                {
                    TPExcelTools.ReadShipmentsLine(input, loc, range, line, 1);
                }
            }
        }

        /// <summary>
        /// Runs the optimizer in the mode selected by the true argument and blocks the calling
        /// thread until it reports finished. licenseOk is false unless the optimizer reports no
        /// license error. The return value is the optimizer's process output.
        /// </summary>
        internal string CheckOptimizerLicense(PlannerSettings settings, out bool licenseOk)
        {
            licenseOk = false;
            var optimizer = new OptimizerWrapper(new DataFiles(), settings);
            using (var finished = new ManualResetEventSlim())
            {
                // The handler is attached before the start, so a run that finishes at once still
                // sets the event.
                optimizer.OnFinished += (sender, args) => finished.Set();
                optimizer.StartOptimizer(true);
                finished.Wait();
                licenseOk = !optimizer.LicenseError;
            }
            return optimizer.ProcessOutput;
        }

        /// <summary>
        /// Centers the cells and sets the General number format, so Excel shows the written values
        /// as they are.
        /// </summary>
        private void ArrangeAsStringColumn(Microsoft.Office.Interop.Excel.Range range)
        {
            range.Font.Color = -16777216;
            range.Font.TintAndShade = 0;
            range.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            range.NumberFormat = "General";
        }

        /// <summary>
        /// The "0" format shows the amounts as whole numbers without decimals.
        /// </summary>
        private void ArrangeAsIntegerColumn(Microsoft.Office.Interop.Excel.Range range)
        {
            range.Font.Color = -16777216;
            range.Font.TintAndShade = 0;
            range.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            range.NumberFormat = "0";
        }

        /// <summary>
        /// The first section of the format shows dates with both day and time. The "@" section
        /// leaves text values as they are.
        /// </summary>
        private void ArrangeAsDateTimeColumn(Microsoft.Office.Interop.Excel.Range range)
        {
            range.Font.Color = -16777216;
            range.Font.TintAndShade = 0;
            range.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            range.NumberFormat = "dd/mm/yyyy hh:mm:ss;@";
        }
    }
}
