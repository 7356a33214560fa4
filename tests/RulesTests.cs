using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Synoro.Products.Common.Util;
using Synoro.Products.Globalization;
using Synoro.Products.TourPlanner;
using Synoro.Products.TourPlanner.Common;
using Synoro.Products.TourPlanner.Model;
using Xunit;
using ListObject = Microsoft.Office.Tools.Excel.ListObject;
using Validation = Synoro.Products.TourPlanner.Util.Validation;

namespace Synoro.Tests
{
    /// <summary>
    /// The add-in's table rules and locale switching on the Excel stand-in. The tables' Change
    /// handlers mark the workbook's data dirty first, and that data holds WPF panels, so they
    /// cannot run under Mono: the rule test runs the calls they make, in their order.
    /// </summary>
    [Collection("AddIn")]
    public class RulesTests
    {
        private static readonly Dictionary<TPTable, object[][]> NoData = new Dictionary<TPTable, object[][]>();

        private static ListObject Table(Workbook wb, TemplateKeys sheet, TPTable table)
        {
            return TableUtils.GetVstoTable(wb, Globals.Factory, ProgramGlobals.Instance.GetCurrentLocale().GetValue(sheet.ToString()), table.Name());
        }

        private static Range Cell(ListObject table, int row, int col)
        {
            return (Range)table.Range.Cells[row, col];
        }

        /// <summary>
        /// What each input table's Change handler does after an edit: its headings are written
        /// again where one was cleared, and each column gets its rule; a value the rule refuses
        /// (a negative capacity, an unknown type) is cleared or reported.
        /// </summary>
        [Fact]
        public void Change_RestoresClearedHeadingsAndSetsEachColumnsRule()
        {
            AddInHost host = AddInHost.Instance;
            Workbook wb = host.OpenPlanningWorkbook(NoData);
            Assert.True(Validation.IsValidWorkbook(wb));
            TemplateLocale loc = ProgramGlobals.Instance.GetCurrentLocale();
            LocaleDefinitions definitions = ProgramGlobals.Instance.Definitions;
            var refused = new List<string>();
            var previous = RangeValidation.ShowError;
            RangeValidation.ShowError = (message, title) => refused.Add(title);
            try
            {
                ListObject transporters = Table(wb, TemplateKeys.Sheet_Transporters, TPTable.Transporters);
                Cell(transporters, 1, 3).Value2 = null;
                Cell(transporters, 2, 3).Value2 = -5;
                transporters.CheckColumns(definitions.GetTransportersHeaderList().Select(x => x.Text).ToList(), transporters.ListColumns.Count);
                Validation.UpdateTransportersValidation(transporters, transporters.ListRows.Count, transporters.ListColumns.Count, loc);
                Assert.Equal(loc.GetValue(TemplateKeys.Table_Transporters_Capacity.ToString()), Cell(transporters, 1, 3).Value2);
                Assert.Equal((int)XlDVType.xlValidateDecimal, Cell(transporters, 2, 3).Validation.Type);
                Assert.Equal((int)XlDVType.xlValidateWholeNumber, Cell(transporters, 2, 4).Validation.Type);
                Assert.Equal("", Convert.ToString(Cell(transporters, 2, 3).Value2));

                ListObject locations = Table(wb, TemplateKeys.Sheet_Locations, TPTable.Locations);
                Cell(locations, 1, 2).Value2 = "";
                locations.CheckColumns(definitions.GetLocationsHeaderList().Select(x => x.Text).ToList(), locations.ListColumns.Count);
                Validation.UpdateLocationsValidation(locations, locations.ListRows.Count, locations.ListColumns.Count, loc);
                Assert.Equal(loc.GetValue(TemplateKeys.Table_Locations_Searchstring.ToString()), Cell(locations, 1, 2).Value2);
                Assert.Equal(-1, Cell(locations, 2, 2).Validation.Type);

                ListObject shipments = Table(wb, TemplateKeys.Sheet_Shipments, TPTable.Shipments);
                Cell(shipments, 1, 4).Value2 = null;
                Cell(shipments, 2, 4).Value2 = "X";
                shipments.CheckColumns(definitions.GetShipmentsHeaderList().Select(x => x.Text).ToList(), shipments.ListColumns.Count);
                Validation.UpdateShipmentsValidation(shipments, shipments.ListRows.Count, shipments.ListColumns.Count, loc);
                Assert.Equal(loc.GetValue(TemplateKeys.Table_Shipments_Type.ToString()), Cell(shipments, 1, 4).Value2);
                Assert.Equal((int)XlDVType.xlValidateList, Cell(shipments, 2, 4).Validation.Type);
                Assert.Equal((int)XlDVType.xlValidateDate, Cell(shipments, 2, 6).Validation.Type);

                ListObject config = Table(wb, TemplateKeys.Sheet_Configuration, TPTable.Configuration);
                Cell(config, 3, 1).Value2 = null;
                config.CheckRows(definitions.GetConfigurationRowHeaderList(), config.ListRows.Count);
                config.CheckColumns(definitions.GetConfigurationHeaderList(), config.ListColumns.Count);
                Validation.UpdateConfigurationValidation(config, config.ListRows.Count, config.ListColumns.Count, loc);
                Assert.Equal(loc.GetValue(TemplateKeys.Table_Configuration_DayStart.ToString()), Cell(config, 3, 1).Value2);
                Assert.Equal((int)XlDVType.xlValidateTime, Cell(config, 3, 2).Validation.Type);
                Assert.Equal((int)XlDVType.xlValidateList, Cell(config, 7, 2).Validation.Type);

                Assert.Equal(2, refused.Count);
            }
            finally
            {
                RangeValidation.ShowError = previous;
            }
        }

        /// <summary>
        /// The Delete-key guard maps the active sheet's name back to its table: a Delete inside
        /// the transporters' body is let through.
        /// </summary>
        [Fact]
        public void DeleteKey_FindsTheTableOfTheActiveSheet()
        {
            AddInHost host = AddInHost.Instance;
            Workbook wb = host.OpenPlanningWorkbook(NoData);
            Assert.True(Validation.IsValidWorkbook(wb));
            ListObject transporters = Table(wb, TemplateKeys.Sheet_Transporters, TPTable.Transporters);
            transporters.Range.Worksheet.Activate();
            Cell(transporters, 2, 1).Select();

            var e = new KeyEventArgs(Keys.Delete);
            typeof(ThisAddIn).GetMethod("mKeyListener_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host.AddIn, new object[] { null, e });
            Assert.False(e.Handled);
        }

        /// <summary>
        /// The configuration sheet's selection rule: a setting's name is locked, so selecting one
        /// moves the selection to the first value; a value stays selected.
        /// </summary>
        [Fact]
        public void ConfigurationSelection_MovesOffTheLockedNamesIntoTheValues()
        {
            AddInHost host = AddInHost.Instance;
            Workbook wb = host.OpenPlanningWorkbook(NoData);
            Assert.True(Validation.IsValidWorkbook(wb));
            ListObject config = Table(wb, TemplateKeys.Sheet_Configuration, TPTable.Configuration);
            MethodInfo selectionChange = typeof(ThisAddIn).GetMethod("ConfigurationSheet_SelectionChange", BindingFlags.Instance | BindingFlags.NonPublic);

            selectionChange.Invoke(host.AddIn, new object[] { Cell(config, 4, 1) });
            Range selection = (Range)(object)host.Excel.Selection;
            Assert.Equal(new[] { 6, 2 }, new[] { selection.Row, selection.Column });

            Cell(config, 4, 2).Select();
            selectionChange.Invoke(host.AddIn, new object[] { Cell(config, 4, 2) });
            selection = (Range)(object)host.Excel.Selection;
            Assert.Equal(new[] { 8, 2 }, new[] { selection.Row, selection.Column });
        }

        /// <summary>
        /// A rejected input points at its cell: the table named "sheet|table" by the input's
        /// checks is found and the cell selected before the message (a WPF box) is shown.
        /// </summary>
        [Fact]
        public void ViewErrorMessage_SelectsTheBadCell()
        {
            AddInHost host = AddInHost.Instance;
            Workbook wb = host.OpenPlanningWorkbook(NoData);
            Assert.True(Validation.IsValidWorkbook(wb));
            TemplateLocale loc = ProgramGlobals.Instance.GetCurrentLocale();
            string table = loc.GetValue(TemplateKeys.Sheet_Configuration.ToString()) + "|" + TPTable.Configuration.Name();

            Record.Exception(() => ExcelTools.ViewErrorMessage(host.Excel, Globals.Factory, "synoro Tour Planner", table, "bad", 3, 2));
            Range selection = (Range)(object)host.Excel.Selection;
            Assert.Equal(loc.GetValue(TemplateKeys.Sheet_Configuration.ToString()), selection.Worksheet.Name);
            Assert.Equal(new[] { 8, 2 }, new[] { selection.Row, selection.Column });
        }

        /// <summary>
        /// Switching the workbook to a second language file and back: sheets, headings, the
        /// configuration's row names and choices and Locale!A1 follow. The objectives are reset
        /// last, on the workbook's data with its WPF panels, which Mono cannot load; the test
        /// checks what comes before.
        /// </summary>
        [Fact]
        public void SetCurrentLocale_RenamesSheetsAndHeadingsAndBack()
        {
            AddInHost host = AddInHost.Instance;
            var definitions = new LocaleDefinitions("en");
            var rows = definitions.GetConfigurationRowHeaderList();
            var no = definitions.CurrentLocale.GetValue(TemplateKeys.Table_Configuration_OvernightAllowed_No.ToString());
            var config = rows.Select(r => new object[] { r, null }).ToArray();
            config[5][1] = no;
            Workbook wb = host.OpenPlanningWorkbook(new Dictionary<TPTable, object[][]> { { TPTable.Configuration, config } });
            Assert.True(Validation.IsValidWorkbook(wb));
            TemplateLocale en = ProgramGlobals.Instance.GetCurrentLocale();

            string file = ProgramGlobals.GetLanguageDirectory() + "\\tt.lang";
            TemplateLocale tt = TemplateLocale.Deserialize(ProgramGlobals.GetLanguageDirectory() + "\\en.lang");
            tt.Name = "tt";
            tt.Entries.ForEach(x => x.Value = "T " + x.Value);
            tt.SerializeData(file);
            tt = TemplateLocale.Deserialize(file);
            try
            {
                Record.Exception(() => ProgramGlobals.Instance.SetCurrentLocale(tt, true));
                Assert.Equal("tt", ((Worksheet)wb.Worksheets["Locale"]).Cells[1, 1].Value2);
                Assert.True(Validation.IsValidWorkbook(wb));
                ListObject transporters = Table(wb, TemplateKeys.Sheet_Transporters, TPTable.Transporters);
                Assert.Equal("T Transporters", transporters.Range.Worksheet.Name);
                Assert.Equal("T " + en.GetValue(TemplateKeys.Table_Transporters_Capacity.ToString()), Cell(transporters, 1, 3).Value2);
                ListObject configuration = Table(wb, TemplateKeys.Sheet_Configuration, TPTable.Configuration);
                Assert.Equal("T " + rows[0], Cell(configuration, 2, 1).Value2);
                Assert.Equal("T " + no, Cell(configuration, 7, 2).Value2);

                Record.Exception(() => ProgramGlobals.Instance.SetCurrentLocale(en, true));
                Assert.Equal("en", ((Worksheet)wb.Worksheets["Locale"]).Cells[1, 1].Value2);
                Assert.Equal("Transporters", transporters.Range.Worksheet.Name);
            }
            finally
            {
                ProgramGlobals.Instance.SetCurrentLocale(en, false);
                File.Delete(file);
            }
        }
    }
}
