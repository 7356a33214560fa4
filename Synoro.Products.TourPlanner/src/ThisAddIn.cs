/*
 * Ties the add-in's workbooks to its planning tables. A workbook passing IsValidWorkbook gets a
 * WorkbookData entry and handlers on six sheet tables. Table edits restore headings, validation
 * and formatting, and mark the Output results as outdated in red. Selection events go through
 * ExcelTools checks. Activation and ribbon toggles keep each workbook's visualization and
 * distances panes in step with the ribbon buttons. Handlers share WorkbookData, the last-row and
 * last-column fields reloaded on activation, and flags that stop nested events from running twice.
 * A workbook is registered on open before activation reads its entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Synoro.Products.Common.Util;
using Synoro.Products.Globalization;
using Synoro.Products.TourPlanner;
using Synoro.Products.TourPlanner.Common;
using Synoro.Products.TourPlanner.MapVisualization;
using Synoro.Products.TourPlanner.MapVisualization.Data;
using Synoro.Products.TourPlanner.Model;
using Synoro.Products.TourPlanner.Util;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Excel;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using MouseKeyboardActivityMonitor.WinApi;
using Application = Microsoft.Office.Interop.Excel.Application;
using Tools = Microsoft.Office.Tools;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel.Extensions;
using MouseKeyboardActivityMonitor;
using TransporterAssignment = Synoro.Products.TourPlanner.Model.Output.TransporterAssignment;
using System.Data;
using System.Windows.Forms.VisualStyles;
using Synoro.Products.TourPlanner.UI;
using ListObject = Microsoft.Office.Tools.Excel.ListObject;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using CustomTaskPane = Microsoft.Office.Tools.CustomTaskPane;
using Validation = Synoro.Products.TourPlanner.Util.Validation;
using TableUtils = Synoro.Products.Common.Util.TableUtils;

namespace Synoro.Products.TourPlanner
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// Set by OnTableSelectionChange. The next sheet-level selection handler that runs clears
        /// it and skips its own CheckIntersection call, so one selection is not handled by both the
        /// table pass and the sheet pass.
        /// </summary>
        private bool mTableSelectionChanged;
        /// <summary>
        /// Last sheet row and column of each table in the active workbook. SetTableDimension fills
        /// them in CheckWorkbookChanged, and each Change pass rewrites them. They are single
        /// fields, not per workbook, so they hold whichever valid workbook was last activated. The
        /// old values go to UpdateTableFormat as the first irrelevant row and column.
        /// </summary>
        private int mLastTransportersRow;
        private int mLastLocationsRow;
        private int mLastShipmentsRow;
        private int mLastErrorsRow;
        private int mLastOutputRow;
        private int mLastTransportersColumn;
        private int mLastLocationsColumn;
        private int mLastShipmentsColumn;
        private int mLastOutputColumn;
        private int mLastErrorsColumn;
        /// <summary>
        /// Set while ChangeTextColorInOutputSheet writes the outdated text into the cost cell and
        /// reset at its end, so a re-entrant call during that write leaves the cost cell alone.
        /// </summary>
        private bool mUpdate;
        /// <summary>
        /// True only while ChangeVisibilityVisualizationCtrl or ChangeVisibilityDistancesCtrl shows
        /// a pane. The matching VisibleChanged handler then keeps the ribbon button pressed; any
        /// other visibility change unpresses it.
        /// </summary>
        private bool mVisualizationCtrlUpdatesFromButton;
        private bool mDistancesCtrlUpdatesFromButton;
        /// <summary>
        /// One entry per workbook registered by CheckWorkbookOpened, keyed by the interop Workbook
        /// object. The Change handlers index it with the active workbook, and the indexer throws
        /// KeyNotFoundException if that workbook was never registered.
        /// </summary>
        public Dictionary<Workbook, ContainerData> WorkbookData = new Dictionary<Workbook, ContainerData>();
        /// <summary>
        /// Keyboard hook created in OnRibbonLoaded; its KeyDown handler only reacts to Delete.
        /// </summary>
        private MouseKeyboardActivityMonitor.KeyboardHookListener mKeyListener;
        /// <summary>
        /// Created when VSTO asks for the ribbon, before Startup.
        /// </summary>
        private TPRibbon mTPRibbon;
        /// <summary>
        /// Captured when the add-in object is constructed, so it is the dispatcher of the
        /// constructing thread. GetDispatcher hands it out, while Shutdown shuts down whichever
        /// dispatcher is current at that time.
        /// </summary>
        private Dispatcher mDispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Runs the selection check of the newly active sheet against the current selection, as if
        /// the user had just selected it. Only the Transporters, Locations, Shipments and Output
        /// sheets are matched, each by comparing the active sheet with the sheet of its localized
        /// name.
        /// </summary>
        private void Workbook_SheetActivate(object theSheet)
        {
            Application excel = Globals.ThisAddIn.Application;
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();

            if (Application.ActiveSheet == TableUtils.GetSheet(excel, locale.GetValue(TemplateKeys.Sheet_Transporters.ToString())))
            {
                // If a table pass has set mTableSelectionChanged, this call only clears the flag.
                TransportersSheet_SelectionChange(Globals.ThisAddIn.Application.Selection);
            }
            else if (Application.ActiveSheet == TableUtils.GetSheet(excel, locale.GetValue(TemplateKeys.Sheet_Locations.ToString())))
            {
                LocationsSheet_SelectionChange(Globals.ThisAddIn.Application.Selection);
            }
            else if (Application.ActiveSheet == TableUtils.GetSheet(excel, locale.GetValue(TemplateKeys.Sheet_Shipments.ToString())))
            {
                ShipmentsSheet_SelectionChange(Globals.ThisAddIn.Application.Selection);
            }
            else if (Application.ActiveSheet == TableUtils.GetSheet(excel, locale.GetValue(TemplateKeys.Sheet_Output.ToString())))
            {
                OutputSheet_SelectionChange(Globals.ThisAddIn.Application.Selection);
            }
        }

        /// <summary>
        /// Change handler of the Transporters table. Every edit first marks the active workbook
        /// dirty and paints the Output body and cost cell red. Then, if the table is found, it
        /// repairs the edited table's headings, validation and formatting and stores its new
        /// extents.
        /// </summary>
        public void ChangeTransportersTable(Range targetRange, ListRanges changedRanges)
        {
            Application excel = Globals.ThisAddIn.Application;
            ApplicationFactory factory = Globals.Factory;
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
            // The Output table is fetched first, so an edit outdates the results even when the
            // Transporters table is not found below.
            ListObject outputTable = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());

            WorkbookData[Application.ActiveWorkbook].IsDirty = true;
            ChangeTextColorInOutputSheet(outputTable);

            ListObject table = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Transporters.ToString()), TPTable.Transporters.Name());

            if (table == null)
            {
                return;
            }

            // Detached while repairing, because CheckColumns, validation and formatting write into
            // this table and could raise this handler again; it is reattached at the end.
            table.Change -= ChangeTransportersTable;
            int lastRow = table.ListRows.Count;
            int lastCol = table.ListColumns.Count;
            // CheckColumns compares the headings with the defined Transporters headings and
            // returns a count of changed columns, which widens the first irrelevant column below.
            // The column count is read again afterwards, so validation sees the table as it stands
            // after the check.
            int changedColumns = ExcelTools.CheckColumns(table, ProgramGlobals.Instance.Definitions.GetTransportersHeaderList().Select(x => x.Text).ToList(), lastCol);
            lastCol = table.ListColumns.Count;
            Util.Validation.UpdateTransportersValidation(table, lastRow, lastCol, locale);

            // Body and header start in the same column, so this comes out as the table's last sheet
            // column, as SetTableDimension stores it. Example: start column 2 with 5 header columns
            // gives 2 + 5 − 1 = 6.
            int lastColumn = (table.DataBodyRange == null ? table.HeaderRowRange.Column : table.DataBodyRange.Column) + table.HeaderRowRange.Columns.Count - 1;
            // Last sheet row of the table. Body rows starting at row 5, three of them, give 5 + (3
            // − 1) = 7. An empty body under a header in row 4 gives 4 + 1 = 5.
            int lastRow2 = table.DataBodyRange == null ? table.HeaderRowRange.Row + 1 : table.DataBodyRange.Row + (table.DataBodyRange.Rows.Count - 1);
            Worksheet worksheet = TableUtils.GetSheet(excel, locale.GetValue(TemplateKeys.Sheet_Transporters.ToString()));

            // The extents stored by the previous pass or by CheckWorkbookChanged tell
            // UpdateTableFormat where the formatted area ended before this edit. Example: old last
            // row 7, old last column 6 and two changed columns pass 7 and 8.
            int firstIrrelevantRow = mLastTransportersRow;
            int firstIrrelevantCol = mLastTransportersColumn + changedColumns;
            ExcelTools.UpdateTableFormat(Application, worksheet, table, lastRow2, lastColumn, firstIrrelevantRow, firstIrrelevantCol, lastCol, false);

            // Kept for the next edit of this table.
            mLastTransportersRow = lastRow2;
            mLastTransportersColumn = lastColumn;

            table.Change += ChangeTransportersTable;
        }

        /// <summary>
        /// Same pass as ChangeTransportersTable for the Locations table, with true as
        /// UpdateTableFormat's last argument. Afterwards the distances pane of the active workbook
        /// receives the current address list.
        /// </summary>
        public void ChangeLocationsTable(Range targetRange, ListRanges changedRanges)
        {
            Application excel = Globals.ThisAddIn.Application;
            ApplicationFactory factory = Globals.Factory;
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();


            ListObject outputTable = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());

            WorkbookData[Application.ActiveWorkbook].IsDirty = true;
            ChangeTextColorInOutputSheet(outputTable);

            ListObject table = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Locations.ToString()), TPTable.Locations.Name());

            if (table == null)
            {
                return;
            }

            table.Change -= ChangeLocationsTable;
            int lastRow = table.ListRows.Count;
            int lastCol = table.ListColumns.Count;
            int changedColumns = ExcelTools.CheckColumns(table, ProgramGlobals.Instance.Definitions.GetLocationsHeaderList().Select(x => x.Text).ToList(), lastCol);
            lastCol = table.ListColumns.Count;
            Util.Validation.UpdateLocationsValidation(table, lastRow, lastCol, locale);

            int lastColumn = (table.DataBodyRange == null ? table.HeaderRowRange.Column : table.DataBodyRange.Column) + table.HeaderRowRange.Columns.Count - 1;
            int lastRow2 = table.DataBodyRange == null ? table.HeaderRowRange.Row + 1 : table.DataBodyRange.Row + (table.DataBodyRange.Rows.Count - 1);
            Worksheet worksheet = TableUtils.GetSheet(excel, locale.GetValue(TemplateKeys.Sheet_Locations.ToString()));

            int firstIrrelevantRow = mLastLocationsRow;
            int firstIrrelevantCol = mLastLocationsColumn + changedColumns;
            ExcelTools.UpdateTableFormat(Application, worksheet, table, lastRow2, lastColumn, firstIrrelevantRow, firstIrrelevantCol, lastCol, true);

            mLastLocationsRow = lastRow2;
            mLastLocationsColumn = lastColumn;
            // Sends the whole Locations list again after each edit; CheckUpdatedLocations decides
            // which rows are kept.
            CheckUpdatedLocations();

            table.Change += ChangeLocationsTable;
        }

        /// <summary>
        /// Same pass for the Shipments table. It also restores the merged heading above the time
        /// window columns.
        /// </summary>
        public void ChangeShipmentsTable(Range targetRange, ListRanges changedRanges)
        {
            Application excel = Globals.ThisAddIn.Application;
            ApplicationFactory factory = Globals.Factory;
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();

            ListObject outputTable = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());

            WorkbookData[Application.ActiveWorkbook].IsDirty = true;
            ChangeTextColorInOutputSheet(outputTable);

            ListObject table = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Shipments.ToString()), TPTable.Shipments.Name());

            if (table == null)
            {
                return;
            }

            table.Change -= ChangeShipmentsTable;
            int lastRow = table.ListRows.Count;
            int lastCol = table.ListColumns.Count;
            int changedColumns = ExcelTools.CheckColumns(table, ProgramGlobals.Instance.Definitions.GetShipmentsHeaderList().Select(x => x.Text).ToList(), lastCol);
            lastCol = table.ListColumns.Count;
            Util.Validation.UpdateShipmentsValidation(table, lastRow, lastCol, locale);

            int lastColumn = (table.DataBodyRange == null ? table.HeaderRowRange.Column : table.DataBodyRange.Column) + table.HeaderRowRange.Columns.Count - 1;
            int lastRow2 = table.DataBodyRange == null ? table.HeaderRowRange.Row + 1 : table.DataBodyRange.Row + (table.DataBodyRange.Rows.Count - 1);
            Worksheet worksheet = TableUtils.GetSheet(excel, locale.GetValue(TemplateKeys.Sheet_Shipments.ToString()));

            int firstIrrelevantRow = mLastShipmentsRow;
            int firstIrrelevantCol = mLastShipmentsColumn + changedColumns;
            ExcelTools.UpdateTableFormat(Application, worksheet, table, lastRow2, lastColumn, firstIrrelevantRow, firstIrrelevantCol, lastCol, true);

            mLastShipmentsRow = lastRow2;
            mLastShipmentsColumn = lastColumn;

            // Cells[4, 6] is F4. When it is no longer merged, F4:G4 is merged again and gets the
            // localized time window heading in the Normal style. ShipmentsSheet_SelectionChange
            // passes this cell to CheckIntersection.
            Range mergeCheck = worksheet.Cells[4, 6] as Range;
            if (mergeCheck.MergeCells == false)
            {
                Range merge = worksheet.Range[worksheet.Cells[4, 6], worksheet.Cells[4,7]] as Range;
                merge.Merge();
                merge.Value2 = locale.GetValue(TemplateKeys.Table_Shipments_TimeWindow.ToString());
                merge.Style = "Normal";
            }


            table.Change += ChangeShipmentsTable;
        }

        /// <summary>
        /// Configuration variant. Both the row headings and the two column headings, Name and
        /// Value, are checked, and no extents are stored for this table.
        /// </summary>
        public void ChangeConfigurationTable(Range targetRange, ListRanges changedRanges)
        {
            Application excel = Globals.ThisAddIn.Application;
            ApplicationFactory factory = Globals.Factory;
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();

            ListObject outputTable = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());

            WorkbookData[Application.ActiveWorkbook].IsDirty = true;
            ChangeTextColorInOutputSheet(outputTable);

            ListObject table = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Configuration.ToString()), TPTable.Configuration.Name());

            if (table == null)
            {
                return;
            }

            table.Change -= ChangeConfigurationTable;
            int lastRow = table.ListRows.Count;
            int lastCol = table.ListColumns.Count;
            // CheckRows runs before CheckColumns, and both counts are read again afterwards so
            // validation sees the repaired size. The changed-column count is not kept, as the
            // format bounds below are fixed.
            ExcelTools.CheckRows(table, ProgramGlobals.Instance.Definitions.GetConfigurationRowHeaderList(), lastRow);
            ExcelTools.CheckColumns(table, new List<string>() { locale.GetValue(TemplateKeys.Table_Configuration_Name.ToString()), locale.GetValue(TemplateKeys.Table_Configuration_Value.ToString()) }, lastCol);
            lastRow = table.ListRows.Count;
            lastCol = table.ListColumns.Count;
            Util.Validation.UpdateConfigurationValidation(table, lastRow, lastCol, locale);

            // Unlike the other tables, DataBodyRange is read here without a null test, so this
            // pass expects the Configuration table to have body rows.
            int lastColumn = table.DataBodyRange.Column + table.DataBodyRange.Columns.Count - 1;
            int lastRow2 = table.DataBodyRange.Row + (table.DataBodyRange.Rows.Count - 1);
            Worksheet worksheet = TableUtils.GetSheet(excel, locale.GetValue(TemplateKeys.Sheet_Configuration.ToString()));

            int firstIrrelevantRow = 100; // Large enough to stop it from formatting.
            int firstIrrelevantCol = 10;
            ExcelTools.UpdateTableFormat(Application, worksheet, table, lastRow2, lastColumn, firstIrrelevantRow, firstIrrelevantCol, lastCol, false);

            table.Change += ChangeConfigurationTable;
        }

        /// <summary>
        /// Change handler of the Output table. Three tests decide whether the edit outdates the
        /// results; a hit marks the workbook dirty and paints the body and cost cell red. If no
        /// test hits, the cost cell is cleared instead. Headings, validation and format are then
        /// repaired as for the input tables.
        /// </summary>
        public void ChangeOutputTable(Range targetRange, ListRanges changedRanges)
        {
            Application excel = Globals.ThisAddIn.Application;
            ApplicationFactory factory = Globals.Factory;
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
            ListObject table = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());
            Worksheet worksheet = TableUtils.GetSheet(excel, locale.GetValue(TemplateKeys.Sheet_Output.ToString()));
            if (table == null)
            {
                return;
            }

            table.Change -= ChangeOutputTable;
            int lastRow = table.ListRows.Count;
            int lastCol = table.ListColumns.Count;


            // Stays false when no test below counts the edit as outdating the output.
            bool actionDone = false;
            if (table.DataBodyRange != null)
            {
                // Counts when the table no longer has 6 columns, or when the edited range covers
                // fewer rows than the table. Example: a 10-row table with an edit of 2 rows gives
                // 2 < 10.
                if (lastCol != 6 || targetRange.Rows.Count < lastRow)
                {
                    WorkbookData[Application.ActiveWorkbook].IsDirty = true;
                    ChangeTextColorInOutputSheet(table);
                    actionDone = true;
                }
            }

            // When the stored last row is not 5 and the stored last column is not 6, every edit
            // counts, whatever its size.
            if (mLastOutputRow != 5 && mLastOutputColumn != 6)
            {
                WorkbookData[Application.ActiveWorkbook].IsDirty = true;
                ChangeTextColorInOutputSheet(table);
                actionDone = true;
            }


            // Example: stored row 12 and column 6, table now 8 rows, edit of 8 rows. The first two
            // tests fail, this one marks the output red, but actionDone stays false because 8
            // equals lastRow. The cost cell written by the marking is then cleared below.
            if (lastRow != mLastOutputRow && mLastOutputRow != 5 && mLastOutputColumn == 6)
            {
                if(table.DataBodyRange != null)
                {
                    if(lastRow != 0)
                    {
                        WorkbookData[Application.ActiveWorkbook].IsDirty = true;
                        ChangeTextColorInOutputSheet(table);
                        if(targetRange.Rows.Count != lastRow)
                        {
                            actionDone = true;
                        }
                    }
                }
            }
            if (!actionDone)
            {
                // E3's merge area holds the outdated-results text written by
                // ChangeTextColorInOutputSheet. Clearing it removes that message, while the body
                // keeps whatever font color it has.
                Range costCell = worksheet.Cells[3, 5] as Range;
                costCell.MergeArea.ClearContents();
            }

            // changedColumns widens the first irrelevant column passed to UpdateTableFormat, as in
            // the input handlers.
            int changedColumns = ExcelTools.CheckColumns(table, ProgramGlobals.Instance.Definitions.GetOutputHeaderList(), lastCol);
            lastCol = table.ListColumns.Count;
            Util.Validation.UpdateOutputValidation(table, lastRow, lastCol, locale);

            int lastColumn = (table.DataBodyRange == null ? table.HeaderRowRange.Column : table.DataBodyRange.Column) + table.HeaderRowRange.Columns.Count - 1;
            int lastRow2 = table.DataBodyRange == null ? table.HeaderRowRange.Row + 1 : table.DataBodyRange.Row + (table.DataBodyRange.Rows.Count - 1);
            lastCol = table.ListColumns.Count;
            int firstIrrelevantRow = mLastOutputRow;
            int firstIrrelevantCol = mLastOutputColumn + changedColumns;
            ExcelTools.UpdateTableFormat(Application, worksheet, table, lastRow2, lastColumn, firstIrrelevantRow, firstIrrelevantCol, lastCol, false);

            // UpdateOutputRowCount also writes mLastOutputRow, and the tests above read it on the
            // next edit.
            mLastOutputRow = lastRow2;
            mLastOutputColumn = lastColumn;


            table.Change += ChangeOutputTable;
        }

        /// <summary>
        /// Like ChangeOutputTable, without the outdated marking: headings, validation and format of
        /// the errors table are repaired after an edit.
        /// </summary>
        public void ChangeErrorsTable(Range targetRange, ListRanges changedRanges)
        {
            Application excel = Globals.ThisAddIn.Application;
            ApplicationFactory factory = Globals.Factory;
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
            // The sheet is resolved before the null test. If the table is not found, nothing
            // changes and the handler was never detached.
            ListObject table = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Errors.ToString()), TPTable.Errors.Name());
            Worksheet worksheet = TableUtils.GetSheet(excel, locale.GetValue(TemplateKeys.Sheet_Errors.ToString()));
            if (table == null)
            {
                return;
            }

            table.Change -= ChangeErrorsTable;
            int lastRow = table.ListRows.Count;
            int lastCol = table.ListColumns.Count;
            int changedColumns = ExcelTools.CheckColumns(table, ProgramGlobals.Instance.Definitions.GetOutputErrorsHeaderList(), lastCol);
            lastCol = table.ListColumns.Count;
            Util.Validation.UpdateErrorsValidation(table, lastRow, lastCol, locale);

            int lastColumn = (table.DataBodyRange == null ? table.HeaderRowRange.Column : table.DataBodyRange.Column) + table.HeaderRowRange.Columns.Count - 1;
            int lastRow2 = table.DataBodyRange == null ? table.HeaderRowRange.Row + 1 : table.DataBodyRange.Row + (table.DataBodyRange.Rows.Count - 1);
            int firstIrrelevantRow = mLastErrorsRow;
            int firstIrrelevantCol = mLastErrorsColumn + changedColumns;
            ExcelTools.UpdateTableFormat(Application, worksheet, table, lastRow2, lastColumn, firstIrrelevantRow, firstIrrelevantCol, lastCol, false);

            mLastErrorsRow = lastRow2;
            mLastErrorsColumn = lastColumn;

            table.Change += ChangeErrorsTable;
        }

        /// <summary>
        /// Shared pass for a table's SelectionChange. The table's and the sheet's selection
        /// handlers are both detached while the selection is adapted, so the changes made by
        /// AdaptSelectionVertically and KeepCellFormat do not re-enter them. Screen updating is off
        /// for the same span.
        /// </summary>
        private void OnTableSelectionChange(Range rng, string sheetName, string tableName, DocEvents_SelectionChangeEventHandler tableChangeHandler, DocEvents_SelectionChangeEventHandler sheetChangeHandler)
        {
            Application excel = Globals.ThisAddIn.Application;
            ApplicationFactory factory = Globals.Factory;
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();

            ListObject table = TableUtils.GetVstoTable(excel, factory, sheetName, tableName);
            Worksheet sheet = TableUtils.GetSheet(excel, sheetName);

            excel.ScreenUpdating = false;
            table.SelectionChange -= tableChangeHandler;

            // The interop Worksheet exposes SelectionChange through DocEvents_Event, so
            // ComAwareEventInfo removes and adds the COM event handler by name.
            var ev = new System.Runtime.InteropServices.ComAwareEventInfo(typeof(DocEvents_Event), "SelectionChange");
            ev.RemoveEventHandler(sheet, sheetChangeHandler);


            // Set before the selection is moved. Once reattached, the sheet handler clears it on
            // its next call instead of running CheckIntersection.
            mTableSelectionChanged = true;
            // rng is passed by reference, so KeepCellFormat gets the adapted range.
            ExcelTools.AdaptSelectionVertically(ref rng, table, sheet);
            ExcelTools.KeepCellFormat(excel, factory, table, rng, WorkbookData[Application.ActiveWorkbook].IsDirty, locale.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());

            table.SelectionChange += tableChangeHandler;
            ev.AddEventHandler(sheet, sheetChangeHandler);
            excel.ScreenUpdating = true;
        }

        /// <summary>
        /// Sheet-level selection handler for Transporters. With no table pass pending, it hands the
        /// selection to CheckIntersection with no extra ranges and 1 as the last argument.
        /// </summary>
        private void TransportersSheet_SelectionChange(Range rng)
        {
            if (!mTableSelectionChanged)
            {
                Application excel = Globals.ThisAddIn.Application;
                ApplicationFactory factory = Globals.Factory;
                TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
                String sheetName = locale.GetValue(TemplateKeys.Sheet_Transporters.ToString());
                Worksheet sheet = TableUtils.GetSheet(excel, sheetName);
                ListObject table = TableUtils.GetVstoTable(excel, factory, sheetName, TPTable.Transporters.Name());

                ExcelTools.CheckIntersection(Application, sheet, table, null, rng, new List<Range>(), null, 1);
            }
            else
            {
                mTableSelectionChanged = false;
            }
        }

        private void LocationsSheet_SelectionChange(Range rng)
        {
            if (!mTableSelectionChanged)
            {

                Application excel = Globals.ThisAddIn.Application;
                ApplicationFactory factory = Globals.Factory;

                TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
                String sheetName = locale.GetValue(TemplateKeys.Sheet_Locations.ToString());
                Worksheet sheet = TableUtils.GetSheet(excel, sheetName);
                ListObject table = TableUtils.GetVstoTable(excel, factory, sheetName, TPTable.Locations.Name());

                ExcelTools.CheckIntersection(Application, sheet, table, null, rng, new List<Range>(), null, 1);
            }
            else
            {
                mTableSelectionChanged = false;
            }
        }

        private void ShipmentsSheet_SelectionChange(Range rng)
        {
            if (!mTableSelectionChanged)
            {
                Application excel = Globals.ThisAddIn.Application;
                ApplicationFactory factory = Globals.Factory;
                TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
                String sheetName = locale.GetValue(TemplateKeys.Sheet_Shipments.ToString());
                Worksheet sheet = TableUtils.GetSheet(excel, sheetName);
                ListObject table = TableUtils.GetVstoTable(excel, factory, sheetName, TPTable.Shipments.Name());

                // F4, the merged time window heading that ChangeShipmentsTable restores, is passed
                // as an extra range.
                var list = new List<Range>
                {
                    sheet.Cells[4, 6]
                };

                ExcelTools.CheckIntersection(Application, sheet, table, null, rng, list, null, 1);
            }
            else
            {
                mTableSelectionChanged = false;
            }
        }

        private void ConfigurationSheet_SelectionChange(Range rng)
        {
            if (!mTableSelectionChanged)
            {
                Application excel = Globals.ThisAddIn.Application;
                ApplicationFactory factory = Globals.Factory;
                TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
                String sheetName = locale.GetValue(TemplateKeys.Sheet_Configuration.ToString());
                Worksheet sheet = TableUtils.GetSheet(excel, sheetName);
                ListObject table = TableUtils.GetVstoTable(excel, factory, sheetName, TPTable.Configuration.Name());

                // Column 1 of the body, the Name column, goes into the locked ranges. Column 2,
                // the Value column, is passed as the table range, with 2 as the last argument.
                // DataBodyRange is read without a null test here.
                List<Range> lockedRanges = new List<Range>();
                lockedRanges.Add(table.DataBodyRange.Columns[1]);

                ExcelTools.CheckIntersection(Application, sheet, table, table.DataBodyRange.Columns[2] as Range, rng, lockedRanges, null, 2);
            }
            else
            {
                mTableSelectionChanged = false;
            }
        }

        private void ErrorsSheet_SelectionChange(Range rng)
        {
            if (!mTableSelectionChanged)
            {
                Application excel = Globals.ThisAddIn.Application;
                ApplicationFactory factory = Globals.Factory;
                TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
                String sheetName = locale.GetValue(TemplateKeys.Sheet_Errors.ToString());
                Worksheet sheet = TableUtils.GetSheet(excel, sheetName);
                ListObject table = TableUtils.GetVstoTable(excel, factory, sheetName, TPTable.Errors.Name());

                List<Range> lockedRanges = new List<Range>();

                // B3 is locked on the Errors sheet.
                lockedRanges.Add(sheet.Cells[3, 2]);

                // With no body rows, null is passed instead of the body columns.
                if (table.DataBodyRange == null)
                {
                    ExcelTools.CheckIntersection(Application, sheet, table, null, rng, lockedRanges, null, 1);
                }
                else
                {
                    ExcelTools.CheckIntersection(Application, sheet, table, table.DataBodyRange.Columns, rng, lockedRanges, null, 1);
                }
            }
            else
            {
                mTableSelectionChanged = false;
            }
        }

        private void OutputSheet_SelectionChange(Range rng)
        {
            if (!mTableSelectionChanged)
            {
                Application excel = Globals.ThisAddIn.Application;
                ApplicationFactory factory = Globals.Factory;
                TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
                String sheetName = locale.GetValue(TemplateKeys.Sheet_Output.ToString());
                Worksheet sheet = TableUtils.GetSheet(excel, sheetName);
                ListObject table = TableUtils.GetVstoTable(excel, factory, sheetName, TPTable.Output.Name());

                List<Range> lockedRanges = new List<Range>();
                // B3 and the whole merge area of E3, the cost cell used for the outdated-results
                // text, are locked, so selecting any part of the merged cell is covered.
                lockedRanges.Add(sheet.Cells[3, 2]);
                lockedRanges.Add((sheet.Cells[3, 5] as Range).MergeArea);

                if (table.DataBodyRange == null)
                {
                    ExcelTools.CheckIntersection(Application, sheet, table, null, rng, lockedRanges, null, 1);
                }
                else
                {
                    ExcelTools.CheckIntersection(Application, sheet, table, table.DataBodyRange.Columns, rng, lockedRanges, null, 1);
                }
            }
            else
            {
                mTableSelectionChanged = false;
            }
        }

        /// <summary>
        /// Marks the results as outdated, and returns at once unless the active workbook is dirty.
        /// Otherwise it writes the localized invalid-output text in red to the merged cost cell E3
        /// and colors the Output body red. DeleteChangeTextInOutputSheet undoes both.
        /// </summary>
        private void ChangeTextColorInOutputSheet(ListObject table)
        {
            if (!WorkbookData[Application.ActiveWorkbook].IsDirty)
            {
                return;
            }
            int red = -16776961;
            // TintAndShade 0 keeps the plain color, with no lightening or darkening.
            int tintAndShade = 0;

            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
            Worksheet worksheet = TableUtils.GetSheet(Globals.ThisAddIn.Application, locale.GetValue(TemplateKeys.Sheet_Output.ToString()));
            Range costCell = worksheet.Cells[3, 5] as Range;

            // The sheet and cost cell are resolved before this test, so only the table has to be
            // found for the marking to go ahead.
            if(table == null)
            {
                return;
            }

            if (!mUpdate)
            {
                mUpdate = true;
                costCell.MergeArea.Value2 = locale.GetValue(TemplateKeys.Table_Output_TextInvalidOutput.ToString());
                costCell.MergeArea.Font.Color = red;
                costCell.MergeArea.Font.TintAndShade = tintAndShade;
            }
            if (table.DataBodyRange != null)
            {
                table.DataBodyRange.Font.Color = red;
                table.DataBodyRange.Font.TintAndShade = tintAndShade;
            }
            mUpdate = false;
        }

        /// <summary>
        /// Collects (address, map ID) pairs from the active workbook's Locations table and hands
        /// them to that workbook's distances control. Column 2 is the address and column 1 the map
        /// ID, each turned into text with ToString. A row is kept only when both are non-blank;
        /// whitespace-only counts as blank. Example: 17 in column 1 and "Main St" in column 2 give
        /// ("Main St", "17").
        /// </summary>
        private void CheckUpdatedLocations()
        {
            Application excel = Globals.ThisAddIn.Application;
            ApplicationFactory factory = Globals.Factory;
            ContainerData data = WorkbookData[Globals.ThisAddIn.Application.ActiveWorkbook];
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
            ListObject table = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Locations.ToString()), TPTable.Locations.Name());

            List<Tuple<string, string>> locationsList = new List<Tuple<string, string>>();
            if (table.DataBodyRange != null)
            {
                // Any exception while reading rows ends the loop, and the pairs already collected
                // are still sent.
                try
                {
                    foreach (Range row in table.DataBodyRange.Rows)
                    {
                        string address;
                        string mapID;
                        object temp = (row.Columns[2] as Range).Value2;
                        if (temp != null && !string.IsNullOrWhiteSpace(temp.ToString()))
                        {
                            address = temp.ToString();
                        }
                        else
                        {
                            address = "";
                        }

                        temp = (row.Columns[1] as Range).Value2;
                        if (temp != null && !string.IsNullOrWhiteSpace(temp.ToString()))
                        {
                            mapID = temp.ToString();
                        }
                        else
                        {
                            mapID = "";
                        }

                        if (address != "" && mapID != "")
                        {
                            locationsList.Add(Tuple.Create(address, mapID));
                        }
                    }
                }
                catch (Exception e) { }
            }
            
            // Also called when the body is empty, in which case the control receives an empty
            // list.
            data.DistancesCtrl.SetCurrentAddresses(locationsList);
        }

        /// <summary>
        /// Reverses ChangeTextColorInOutputSheet. The Output sheet is unprotected, its body font
        /// set back to black and the cost cell cleared. ChangeOutputTable is detached meanwhile, so
        /// these writes are not treated as edits of the results. The sheet is protected again at
        /// the end.
        /// </summary>
        internal void DeleteChangeTextInOutputSheet()
        {
            Application excel = Globals.ThisAddIn.Application;
            ApplicationFactory factory = Globals.Factory;
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
            TableUtils.UnProtectSheet(excel, locale.GetValue(TemplateKeys.Sheet_Output.ToString()));

            int black = -16777216;
            int tintAndShade = 0;

            Worksheet worksheet = TableUtils.GetSheet(excel, locale.GetValue(TemplateKeys.Sheet_Output.ToString()));
            ListObject table = TableUtils.GetVstoTable(excel, factory, locale.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());
            table.Change -= ChangeOutputTable;
            

            if (table.DataBodyRange != null)
            {
                table.DataBodyRange.Font.Color = black;
                table.DataBodyRange.Font.TintAndShade = tintAndShade;
            }
            Range costCell = worksheet.Cells[3, 5] as Range;
            costCell.MergeArea.ClearContents();

            table.Change += ChangeOutputTable;
            TableUtils.ProtectSheet(excel, locale.GetValue(TemplateKeys.Sheet_Output.ToString()));
        }

        /// <summary>
        /// Subscribes ChangeOutputTable for a given workbook rather than the active one. Each call
        /// adds one more subscription and each DetachOutputTableChange call removes one, so the two
        /// are used in pairs.
        /// </summary>
        internal void AttachOutputTableChange(Workbook wb)
        {
            ListObject table = TableUtils.GetVstoTable(wb, Globals.Factory, ProgramGlobals.Instance.GetCurrentLocale().GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());
            table.Change += ChangeOutputTable;
        }

        internal void DetachOutputTableChange(Workbook wb)
        {
            ListObject table = TableUtils.GetVstoTable(wb, Globals.Factory, ProgramGlobals.Instance.GetCurrentLocale().GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());
            table.Change -= ChangeOutputTable;
        }

        /// <summary>
        /// Runs after CreateRibbonExtensibilityObject has built the ribbon. Only when the ribbon
        /// exists are the workbook events and key hook attached and pending migrations run. The
        /// feature buttons start disabled and the ribbon is shown; CheckWorkbookChanged later
        /// enables Settings and Objectives for a valid workbook.
        /// </summary>
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            PExcelObject.SetUpCulture(this.Application);
            TPRibbon ribbon = GetTPRibbon();

            if (ribbon != null)
            {
                OnRibbonLoaded();
                MigrationExecutor.RunPendingMigrations();
                ribbon.SetRunEnabled(false);

                ribbon.SetObjectivesEnabled(false);
                ribbon.SetSettingsEnabled(false);
                ribbon.SetVisualizationEnabled(false);
                ribbon.SetDistancesEnabled(false);
                ribbon.SetVisible(true);
            }
        }

        /// <summary>
        /// Stops each workbook's optimizer that is still running, then shuts down the dispatcher of
        /// the current thread.
        /// </summary>
        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            foreach (ContainerData data in Globals.ThisAddIn.WorkbookData.Values)
            {
                if (data.OptWrapper != null && data.OptWrapper.IsOptimizerRunning)
                {
                    data.OptWrapper.StopOptimizer(true);
                }
            }
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Subscribed in OnRibbonLoaded but takes no action, so Cancel is left as Excel passed it.
        /// </summary>
        private void Application_WorkbookBeforeClose(global::Microsoft.Office.Interop.Excel.Workbook Wb, ref bool Cancel)
        {
        }

        /// <summary>
        /// Stores whether the visualization and distances panels were open, so the panels can be
        /// restored when this workbook is activated again.
        /// </summary>
        private void Application_WorkbookDeactivate(global::Microsoft.Office.Interop.Excel.Workbook Wb)
        {
            // The & operator evaluates both sides, so IsValidWorkbook runs even when no workbook
            // is registered.
            if (WorkbookData.Count > 0 & Util.Validation.IsValidWorkbook(Wb))
            {
                if (WorkbookData.ContainsKey(Wb))
                {
                    WorkbookData[Wb].TBVisualizationVisibility = WorkbookData[Wb].VisualizationPanel.Visible;
                    WorkbookData[Wb].TBDistancesVisibility = WorkbookData[Wb].DistancesPanel.Visible;
                }
            }
        }

        /// <summary>
        /// Handles Delete whenever the hook reports it. When the active workbook is one of the
        /// add-in's, the localized sheet name is mapped back to its internal key, and from there to
        /// a table name, before ShowErrorMessage checks the selection.
        /// </summary>
        private void mKeyListener_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                if (Util.Validation.IsValidWorkbook(Application.ActiveWorkbook))
                {
                    string sheetName = (Application.ActiveSheet as Worksheet).Name;
                    String internalSheetName;
                    // GetKey looks the localized name up in the "Sheet" group; the internal name
                    // comes back through the out parameter.
                    var t = ProgramGlobals.Instance.GetCurrentLocale().GetKey("Sheet", sheetName, out internalSheetName);
                    ShowErrorMessage(sheetName, TPExcelTools.GetTableName(internalSheetName), e);
                }
            }
        }

        /// <summary>
        /// When TableUtils.IsSubPartOf finds the selection is not part of the table body, an
        /// information box naming the sheet is shown and the key event is marked handled for the
        /// hook. Selections inside the body go through untouched.
        /// </summary>
        private void ShowErrorMessage(string sheetName, string tableName, KeyEventArgs e)
        {
            Range sel = (Application.ActiveSheet as Worksheet).Cells.Application.Selection as Range;
            ListObject table = TableUtils.GetVstoTable(Globals.ThisAddIn.Application, Globals.Factory, sheetName, tableName);
            if (TableUtils.IsSubPartOf(sel, table.DataBodyRange, true) == false)
            {
                System.Windows.Forms.MessageBox.Show(string.Format(Properties.Resources.MsgBox_DontRemoveDataDefinitionTable_Text, sheetName), "synoro Tour Planner", MessageBoxButtons.OK, MessageBoxIcon.Information);
                e.Handled = true;
                return;
            }
        }

        public Dispatcher GetDispatcher()
        {
            return mDispatcher;
        }

        /// <summary>
        /// Each activation reruns the ribbon, pane and extent setup for the workbook.
        /// </summary>
        private void Application_WorkbookActivate(global::Microsoft.Office.Interop.Excel.Workbook Wb)
        {
            CheckWorkbookChanged(Wb);
        }

        /// <summary>
        /// Registration happens on open; workbooks already known are skipped there.
        /// </summary>
        private void Application_WorkbookOpen(global::Microsoft.Office.Interop.Excel.Workbook Wb)
        {
            CheckWorkbookOpened(Wb);
        }

        /// <summary>
        /// A workbook laid out for the add-in gets its panels, settings and objectives in
        /// WorkbookData, and the handlers of its sheets, tables and panels; then it is checked as
        /// the active workbook, and its distances panel gets the Locations table's addresses, as
        /// an edit of that table hands them. Other workbooks, and workbooks already known, are
        /// left alone.
        /// </summary>
        private void CheckWorkbookOpened(Workbook workbook)
        {
            if (WorkbookData.ContainsKey(workbook) || !Util.Validation.IsValidWorkbook(workbook))
            {
                return;
            }
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();

            ContainerData data = new ContainerData(new PlannerSettings());
            data.Workbook = workbook;
            // Registered before any handlers are attached, because the Change handlers and
            // CheckWorkbookChanged index WorkbookData with this workbook.
            WorkbookData.Add(workbook, data);
            // Visibility changes of the panes go to handlers that unpress the ribbon buttons
            // unless a ribbon toggle caused them.
            data.VisualizationPanel.VisibleChanged += VisualizationPanel_VisibleChanged;
            data.DistancesPanel.VisibleChanged += DistancesPanel_VisibleChanged;

            workbook.SheetActivate += Workbook_SheetActivate;
            AttachTableHandlers(workbook, locale.GetValue(TemplateKeys.Sheet_Transporters.ToString()), TPTable.Transporters, ChangeTransportersTable, TransportersSheet_SelectionChange);
            AttachTableHandlers(workbook, locale.GetValue(TemplateKeys.Sheet_Locations.ToString()), TPTable.Locations, ChangeLocationsTable, LocationsSheet_SelectionChange);
            AttachTableHandlers(workbook, locale.GetValue(TemplateKeys.Sheet_Shipments.ToString()), TPTable.Shipments, ChangeShipmentsTable, ShipmentsSheet_SelectionChange);
            AttachTableHandlers(workbook, locale.GetValue(TemplateKeys.Sheet_Configuration.ToString()), TPTable.Configuration, ChangeConfigurationTable, ConfigurationSheet_SelectionChange);
            AttachTableHandlers(workbook, locale.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output, ChangeOutputTable, OutputSheet_SelectionChange);
            AttachTableHandlers(workbook, locale.GetValue(TemplateKeys.Sheet_Errors.ToString()), TPTable.Errors, ChangeErrorsTable, ErrorsSheet_SelectionChange);

            // Needs the entry added above. It enables the ribbon and reads the table extents into
            // the shared fields.
            CheckWorkbookChanged(workbook);
            // CheckUpdatedLocations reads the active workbook's entry and Locations table, not the
            // workbook argument.
            CheckUpdatedLocations();
        }

        /// <summary>
        /// Attaches a table's Change handler, its sheet's SelectionChange handler and a table
        /// SelectionChange handler that runs the shared pass OnTableSelectionChange with both.
        /// </summary>
        private void AttachTableHandlers(Workbook workbook, string sheetName, TPTable tableKey, ListObjectChangeHandler changeHandler, DocEvents_SelectionChangeEventHandler sheetHandler)
        {
            Worksheet sheet = TableUtils.GetSheet(workbook, sheetName);
            ListObject table = TableUtils.GetVstoTable(workbook, Globals.Factory, sheetName, tableKey.Name());

            table.Change += changeHandler;
            new ComAwareEventInfo(typeof(DocEvents_Event), "SelectionChange").AddEventHandler(sheet, sheetHandler);
            // Declared before it is assigned so the lambda can pass itself to
            // OnTableSelectionChange, which detaches and reattaches exactly this delegate.
            DocEvents_SelectionChangeEventHandler tableHandler = null;
            // The sheet's current name is read on each event, as a locale change renames it.
            tableHandler = rng => OnTableSelectionChange(rng, sheet.Name, tableKey.Name(), tableHandler, sheetHandler);
            table.SelectionChange += tableHandler;
        }

        /// <summary>
        /// Runs once from Startup, when the ribbon exists: attaches the application's workbook
        /// events and the Delete-key listener.
        /// </summary>
        private void OnRibbonLoaded()
        {
            Application.WorkbookOpen += Application_WorkbookOpen;
            Application.WorkbookActivate += Application_WorkbookActivate;
            Application.WorkbookDeactivate += Application_WorkbookDeactivate;
            Application.WorkbookBeforeClose += Application_WorkbookBeforeClose;

            // GlobalHooker gives a hook not bound to Excel's own windows, so the KeyDown handler
            // checks the active workbook itself.
            mKeyListener = new KeyboardHookListener(new GlobalHooker());
            mKeyListener.KeyDown += mKeyListener_KeyDown;
            mKeyListener.Enabled = true;
        }

        /// <summary>
        /// Brings the add-in's ribbon tab forward. Hosts with product major version 12 get a key
        /// sequence through SendKeys followed by two Escape presses; other hosts use ActivateTab
        /// with the tab ID.
        /// </summary>
        private static void ActivateinolaTab(TPRibbon ribbon)
        {
            if (System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName).ProductMajorPart == 12)
            {
                System.Windows.Forms.SendKeys.SendWait("%(Y99)");

                System.Windows.Forms.SendKeys.SendWait("{ESC}");
                System.Windows.Forms.SendKeys.SendWait("{ESC}");
            }
            else
            {
                //Changes synoro Tour Planner ribbon tab to active one
                ribbon.ActivateTab("rxtabinola");
            }

        }
        private TPRibbon GetTPRibbon()
        {
            return mTPRibbon;
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            // The thread's UI culture and the program culture are set before the ribbon is built,
            // so the ribbon is created under the user's language. ThisAddIn_Startup uses the
            // instance stored here.
            CultureInfo culture = new CultureInfo(GetLcid());
            Thread.CurrentThread.CurrentUICulture = culture;

            ProgramGlobals.Instance.SetCurrentCulture(culture);
            mTPRibbon = new TPRibbon();
            return mTPRibbon;
        }

        /// <summary>
        /// Returns the language ID of the current User.
        /// </summary>
        public int GetLcid()
        {
            // A registry value of 0 falls back to Excel's UI language ID. GetHostItem fetches the
            // Application here instead of reading the Application field.
            int loc = ProgramGlobals.Instance.GetLocaleFromRegistry("Tour Planner");
            if (loc == 0)
            {
                loc = this.GetHostItem<Application>(typeof(Application), "Application").LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI);
            }

            return loc;
        }

        /// <summary>
        /// Sets up the ribbon and panes for the activated workbook. For an add-in workbook it hides
        /// the panes of other workbooks, restores this workbook's two panes from its stored flags,
        /// presses the ribbon buttons to match and reloads the table extents. For any other
        /// workbook all panes are hidden and the ribbon is set inactive.
        /// </summary>
        private void CheckWorkbookChanged(Workbook workbook)
        {
            Application excel = Globals.ThisAddIn.Application;
            ApplicationFactory factory = Globals.Factory;

            // Everything runs inside a catch-all. A failure midway leaves the panes and ribbon as
            // the earlier steps set them.
            try
            {
                TPRibbon ribbon = GetTPRibbon();

                if (Util.Validation.IsValidWorkbook(workbook))
                {
                    ribbon.SetSettingsEnabled(true);
                    ribbon.SetObjectivesEnabled(true);
                    // Throws KeyNotFoundException when a valid workbook is activated before it is
                    // registered, and the catch ends the pass quietly.
                    ContainerData workbookData = WorkbookData[workbook];

                    // CustomTaskPanes is the add-in's single collection of panes across workbooks,
                    // so those not owned by this workbook are hidden.
                    foreach (CustomTaskPane p in Globals.ThisAddIn.CustomTaskPanes)
                    {
                        if (p != workbookData.VisualizationPanel && p != workbookData.DistancesPanel)
                        {
                            p.Visible = false;
                        }
                    }

                    // Setting Visible raises VisibleChanged, which unpresses the ribbon buttons.
                    // The pressed states are set right after from the same flags, so this order
                    // leaves the buttons matching the panes.
                    workbookData.VisualizationPanel.Visible = workbookData.TBVisualizationVisibility;
                    workbookData.DistancesPanel.Visible = workbookData.TBDistancesVisibility;

                    if (ribbon != null)
                    {
                        ribbon.SetVisualizationPressed(workbookData.TBVisualizationVisibility);
                        ribbon.SetDistancesPressed(workbookData.TBDistancesVisibility);
                        ribbon.SetActive(true);
                        TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();
                        // Re-read on each activation, as the shared fields otherwise still hold
                        // the previous workbook's tables.
                        TableUtils.SetTableDimension(excel, factory, locale.GetValue(TemplateKeys.Sheet_Transporters.ToString()), TPTable.Transporters.Name(), out mLastTransportersRow, out mLastTransportersColumn);
                        TableUtils.SetTableDimension(excel, factory, locale.GetValue(TemplateKeys.Sheet_Locations.ToString()), TPTable.Locations.Name(), out mLastLocationsRow, out mLastLocationsColumn);
                        TableUtils.SetTableDimension(excel, factory, locale.GetValue(TemplateKeys.Sheet_Shipments.ToString()), TPTable.Shipments.Name(), out mLastShipmentsRow, out mLastShipmentsColumn);
                        TableUtils.SetTableDimension(excel, factory, locale.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name(), out mLastOutputRow, out mLastOutputColumn);
                        TableUtils.SetTableDimension(excel, factory, locale.GetValue(TemplateKeys.Sheet_Errors.ToString()), TPTable.Errors.Name(), out mLastErrorsRow, out mLastErrorsColumn);
                    }
                }
                else
                {
                    foreach (CustomTaskPane p in Globals.ThisAddIn.CustomTaskPanes)
                    {
                        
                        if (p.Visible)
                        {
                            p.Visible = false;
                        }
                    }
                    if (ribbon != null)
                    {
                        ribbon.SetActive(false);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Ribbon toggle for the active workbook's visualization pane. A hidden pane is set to flag
        /// while the button flag is raised, so its VisibleChanged handler leaves the button
        /// pressed. A shown pane is hidden and the button unpressed, whatever flag says. Example:
        /// hidden pane and flag true give a shown pane and a pressed button.
        /// </summary>
        internal void ChangeVisibilityVisualizationCtrl(bool flag)
        {
            TPRibbon ribbon = GetTPRibbon();
            if (WorkbookData.ContainsKey(Globals.ThisAddIn.Application.ActiveWorkbook))
            {
                ContainerData data = WorkbookData[Globals.ThisAddIn.Application.ActiveWorkbook];

                if (data.VisualizationPanel.Visible == false)
                {
                    mVisualizationCtrlUpdatesFromButton = true;
                    data.VisualizationPanel.Visible = flag;
                }
                else
                {
                    flag = false;
                    ribbon.SetVisualizationPressed(false);
                    data.VisualizationPanel.Visible = flag;
                }
            }
            // Cleared on every path, so later visibility changes unpress the button again.
            mVisualizationCtrlUpdatesFromButton = false;
        }

        /// <summary>
        /// Same toggle for the distances pane, guarded by mDistancesCtrlUpdatesFromButton.
        /// </summary>
        internal void ChangeVisibilityDistancesCtrl(bool flag)
        {
            TPRibbon ribbon = GetTPRibbon();
            if (WorkbookData.ContainsKey(Globals.ThisAddIn.Application.ActiveWorkbook))
            {
                ContainerData data = WorkbookData[Globals.ThisAddIn.Application.ActiveWorkbook];

                if (data.DistancesPanel.Visible == false)
                {
                    mDistancesCtrlUpdatesFromButton = true;
                    data.DistancesPanel.Visible = flag;
                }
                else
                {
                    flag = false;
                    ribbon.SetDistancesPressed(false);
                    data.DistancesPanel.Visible = flag;
                }
            }
            mDistancesCtrlUpdatesFromButton = false;
        }

        /// <summary>
        /// Fires both on showing and on hiding. Outside a ribbon toggle the button is unpressed
        /// either way, for example when CheckWorkbookChanged sets the pane's visibility.
        /// </summary>
        private void VisualizationPanel_VisibleChanged(object sender, EventArgs e)
        {
            TPRibbon ribbon = GetTPRibbon();
            if (!mVisualizationCtrlUpdatesFromButton)
            {
                ribbon.SetVisualizationPressed(false);
            }
        }

        private void DistancesPanel_VisibleChanged(object sender, EventArgs e)
        {
            TPRibbon ribbon = GetTPRibbon();
            if (!mDistancesCtrlUpdatesFromButton)
            {
                ribbon.SetDistancesPressed(false);
            }
        }

        internal void UpdateMapView(Model.Output.Output output, Workbook workbook)
        {
            // Output for an unregistered workbook is dropped; otherwise the map view's data is
            // replaced by the converted output.
            if (WorkbookData.ContainsKey(workbook))
            {
                WorkbookData[workbook].MapView.Data = ConvertData(output);
            }
        }

        /// <summary>
        /// Builds the map data: one Transporter per assignment, one Tour per tour starting and
        /// ending at the depot, and one Shipment per assigned shipment. All times are seconds
        /// relative to ReferenceDate.
        /// </summary>
        private ResultData ConvertData(Model.Output.Output output)
        {
            ResultData data = new ResultData();

            // Earliest TourStartDate among transporters that have tours; example: tours starting
            // 08:00 and 06:30 give 06:30. With no tours at all, Min gets no elements and throws
            // InvalidOperationException.
            data.ReferenceDate = output.TransporterAssignments.Where(x => x.Tours.Count > 0).Min(x => x.Tours.Min(y => y.TourStartDate));
            foreach (TransporterAssignment a in output.TransporterAssignments)
            {
                Transporter trans = new Transporter()
                {
                    Id = a.Transporter.Name,
                    Weight = a.Transporter.Capacity,
                    Pauses = a.Pauses
                };

                foreach (Model.Output.ReadOnlyTour tour in a.Tours)
                {
                    // Relative dates are seconds after ReferenceDate: with ReferenceDate 06:30, a
                    // tour starting 08:00 gets 5400. GetDistance results are divided by 1000 for
                    // the KM fields, e.g. 12500 gives 12.5. The return leg runs from the last
                    // assignment's location to the depot, so each tour needs at least one
                    // assignment.
                    Tour t = new Tour(data.ReferenceDate)
                    {
                        Id = tour.ID,
                        Transporter = trans,
                        StartLocationId = output.Input.Depot.MapId,
                        StartLocation = output.Input.Depot.SearchString,
                        StartLocationName = output.Input.Depot.Name,
                        EndLocationId = output.Input.Depot.MapId,
                        EndLocation = output.Input.Depot.SearchString,
                        EndLocationName = output.Input.Depot.Name,
                        HandlingTimeInSec = output.Input.HandlingTime,
                        DepotTimeInSec = output.Input.DepotTime,
                        OvernightAllowed = output.Input.DrawOvernights,
                        DayStart = output.Input.DayStart,
                        DayEnd = output.Input.DayEnd,
                        RelativeStartingDate = (tour.TourStartDate - data.ReferenceDate).TotalSeconds,
                        ReturnDistanceKM = (decimal)output.Input.GetDistance(tour.Assignments.Last().Shipment.Location, output.Input.Depot) / 1000m,
                        RelativeCompletionDate = (tour.TourEndDate - data.ReferenceDate).TotalSeconds,
                        RelativeRetourStartingDate = (tour.RetourStart - data.ReferenceDate).TotalSeconds,
                        RelativeArrivalDate = (tour.TourArrivalDate - data.ReferenceDate).TotalSeconds
                    };

                    for (int i = 0; i < tour.Assignments.Count; i++)
                    {
                        Model.Output.ReadOnlyAssignedShipment assignment = tour.Assignments[i];
                        Shipment s = new Shipment()
                        {
                            Id = assignment.Shipment.ID,
                            Type = assignment.Shipment.Type == Model.Input.ShipmentType.Pickup ? MapVisualization.Data.ShipmentType.Pickup : MapVisualization.Data.ShipmentType.Delivery,
                            RelativeStartingDate = (assignment.DeliveryStartDate - data.ReferenceDate).TotalSeconds,
                            RelativeArrivalDate = (assignment.DeliveryArrivalDate - data.ReferenceDate).TotalSeconds,
                            RelativeCompletionDate = (assignment.DeliveryEndDate - data.ReferenceDate).TotalSeconds,
                            Amount = assignment.Amount,
                            Location = assignment.Shipment.Location.SearchString,
                            LocationId = assignment.Shipment.Location.MapId,
                            LocationName = assignment.Shipment.LocationName,
                        };
                        // The first leg starts at the depot and each later leg at the previous
                        // shipment's location. Example: depot to A at 3200 gives 3.2, and A to B
                        // at 1500 gives 1.5.
                        if (i == 0)
                        {
                            s.DistanceKM = (decimal)output.Input.GetDistance(output.Input.Depot, assignment.Shipment.Location) / 1000m;
                        }
                        else
                        {
                            s.DistanceKM = (decimal)output.Input.GetDistance(tour.Assignments[i - 1].Shipment.Location, assignment.Shipment.Location) / 1000m;
                        }

                        t.Shipments.Add(s);
                    }

                    trans.Tours.Add(t);
                }

                data.Transporters.Add(trans);
            }

            return data;
        }

        internal void UpdateOutputRowCount(Workbook wb, TemplateLocale loc)
        {
            ListObject outputTable = TableUtils.GetVstoTable(wb, Globals.Factory, loc.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());
            var redundantRanged = outputTable.DataBodyRange;
            // Only the stored Output last row is reset, with the same formula as the Change
            // handlers, and the last column is kept. ChangeOutputTable's tests compare against
            // this value on the next edit.
            mLastOutputRow = redundantRanged == null ? outputTable.HeaderRowRange.Row + 1 : redundantRanged.Row + redundantRanged.Rows.Count -1;
        }



        #region VSTO Generated Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
