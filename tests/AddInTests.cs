using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Synoro.Products.TourPlanner;
using Synoro.Products.TourPlanner.Common;
using ResultData = Synoro.Products.TourPlanner.MapVisualization.Data.ResultData;
using Synoro.Products.TourPlanner.Model;
using System.Threading;
using Synoro.Products.Common.Optimizer;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Products.TourPlanner.Optimizer;
using Xunit;
using TableUtils = Synoro.Products.Common.Util.TableUtils;
using Validation = Synoro.Products.TourPlanner.Util.Validation;

namespace Synoro.Tests
{
    /// <summary>
    /// The add-in started by Excel's stand-in program (stubs/ExcelHost), with the planning
    /// workbooks the tests open. The add-in's Globals take one add-in per process, so all tests
    /// share this one.
    /// </summary>
    public class AddInHost : ExcelHost.Host
    {
        public static readonly AddInHost Instance = new AddInHost();

        private AddInHost()
        {
        }

        /// <summary>
        /// A new workbook laid out as the add-in checks it: the Locale sheet naming the language,
        /// and each table on its sheet, its header in row 5 from column A, with the body rows
        /// given (else one empty row for input tables, none for results). Tables in leaveOut are
        /// missing.
        /// </summary>
        public Workbook OpenPlanningWorkbook(Dictionary<TPTable, object[][]> bodies, params TPTable[] leaveOut)
        {
            var definitions = new LocaleDefinitions("en");
            var loc = definitions.CurrentLocale;
            var tables = new List<Tuple<TemplateKeys, TPTable, List<string>, int>>
            {
                Tuple.Create(TemplateKeys.Sheet_Configuration, TPTable.Configuration, definitions.GetConfigurationHeaderList(), definitions.GetConfigurationRowHeaderList().Count),
                Tuple.Create(TemplateKeys.Sheet_Transporters, TPTable.Transporters, definitions.GetTransportersHeaderList().Select(c => c.Text).ToList(), 1),
                Tuple.Create(TemplateKeys.Sheet_Locations, TPTable.Locations, definitions.GetLocationsHeaderList().Select(c => c.Text).ToList(), 1),
                Tuple.Create(TemplateKeys.Sheet_Shipments, TPTable.Shipments, definitions.GetShipmentsHeaderList().Select(c => c.Text).ToList(), 1),
                Tuple.Create(TemplateKeys.Sheet_Output, TPTable.Output, definitions.GetOutputHeaderList(), 0),
                Tuple.Create(TemplateKeys.Sheet_Errors, TPTable.Errors, definitions.GetOutputErrorsHeaderList(), 0),
            };

            Workbook wb = Excel.Workbooks.Add();
            var localeSheet = (Worksheet)wb.Worksheets[1];
            localeSheet.Name = "Locale";
            localeSheet.Cells[1, 1].Value2 = "en";
            foreach (var t in tables)
            {
                var sheet = (Worksheet)wb.Worksheets.Add(After: localeSheet);
                sheet.Name = loc.GetValue(t.Item1.ToString());
                if (leaveOut.Contains(t.Item2))
                {
                    continue;
                }
                object[][] body;
                bodies.TryGetValue(t.Item2, out body);
                for (int i = 0; i < t.Item3.Count; i++)
                {
                    sheet.Cells[5, i + 1].Value2 = t.Item3[i];
                }
                for (int r = 0; body != null && r < body.Length; r++)
                {
                    for (int c = 0; c < body[r].Length; c++)
                    {
                        sheet.Cells[6 + r, c + 1].Value2 = body[r][c];
                    }
                }
                int rows = body == null ? t.Item4 : body.Length;
                var range = sheet.Range[sheet.Cells[5, 1], sheet.Cells[5 + rows, t.Item3.Count]];
                sheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, range).Name = t.Item2.Name();
            }
            return wb;
        }
    }

    [Collection("AddIn")]
    public class AddInTests
    {
        private static readonly Dictionary<TPTable, object[][]> NoData = new Dictionary<TPTable, object[][]>();

        /// <summary>
        /// The host's start: the add-in and the application are registered, the add-in has
        /// attached its handlers to the application's workbook events, and Startup has shown the
        /// ribbon's tab with every button disabled, as they stay until a planning workbook is
        /// active. (Under Mono the handlers cannot run: they reach the workbook's WPF panes.)
        /// </summary>
        [Fact]
        public void Start_AttachesTheWorkbookEventsAndShowsTheRibbonDisabled()
        {
            AddInHost host = AddInHost.Instance;
            Assert.Same(host.AddIn, Globals.ThisAddIn);
            Assert.Same(host.Excel, host.AddIn.Application);
            foreach (string name in new[] { "WorkbookOpen", "WorkbookActivate", "WorkbookDeactivate", "WorkbookBeforeClose" })
            {
                var handlers = (Delegate)typeof(Application).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Excel);
                Assert.Contains(host.AddIn, handlers.GetInvocationList().Select(d => d.Target));
            }
            var states = host.RibbonStates();
            Assert.True(states["rxtabinola"]);
            Assert.Equal(new[] { "BtTPObjectives", "BtTPRun", "BtTPSettings", "TBTPDistances", "TBTPVisualize" },
                states.Where(s => !s.Value).Select(s => s.Key).OrderBy(k => k));
        }

        /// <summary>
        /// The add-in's workbook check, run when a workbook is activated: the active workbook
        /// passes with the Locale sheet and the six tables, and fails when a table is missing.
        /// </summary>
        [Fact]
        public void WorkbookCheck_PassesThePlanningLayoutAndFailsOneWithoutATable()
        {
            AddInHost host = AddInHost.Instance;
            Workbook complete = host.OpenPlanningWorkbook(NoData);
            Assert.True(Validation.IsValidWorkbook(complete));

            Workbook incomplete = host.OpenPlanningWorkbook(NoData, TPTable.Errors);
            Assert.False(Validation.IsValidWorkbook(incomplete));
        }

        private static readonly DateTime Day = new DateTime(2026, 12, 14);

        /// <summary>
        /// Two transporters, a depot and three customers, each with one delivery.
        /// </summary>
        private static Dictionary<TPTable, object[][]> Plan()
        {
            var definitions = new LocaleDefinitions("en");
            var rows = definitions.GetConfigurationRowHeaderList();
            return new Dictionary<TPTable, object[][]>
            {
                { TPTable.Configuration, new[] {
                    new object[] { rows[0], "Depot" },
                    new object[] { rows[1], Day.AddHours(6).ToOADate() },
                    new object[] { rows[2], Day.AddHours(18).ToOADate() },
                    new object[] { rows[3], 10 },
                    new object[] { rows[4], 20 },
                    new object[] { rows[5], definitions.CurrentLocale.GetValue(TemplateKeys.Table_Configuration_OvernightAllowed_No.ToString()) },
                    new object[] { rows[6], 600 } } },
                { TPTable.Transporters, new[] {
                    new object[] { "Truck 1", "big", 30, 60 },
                    new object[] { "Van 2", "small", 10, 60 } } },
                { TPTable.Locations, new[] {
                    new object[] { "Depot", "Depot street 1" },
                    new object[] { "Customer A", "A street 1" },
                    new object[] { "Customer B", "B street 1" },
                    new object[] { "Customer C", "C street 1" } } },
                { TPTable.Shipments, new[] {
                    new object[] { "S1", "Customer A", 8, "D", "", Day.AddHours(7).ToOADate(), Day.AddHours(17).ToOADate() },
                    new object[] { "S2", "Customer B", 6, "D", "", Day.AddHours(7).ToOADate(), Day.AddHours(17).ToOADate() },
                    new object[] { "S3", "Customer C", 4, "D", "", Day.AddHours(7).ToOADate(), Day.AddHours(17).ToOADate() } } },
            };
        }

        /// <summary>
        /// What Run does between the licence check and the optimiser, with the distances given
        /// instead of the distances pane: the tables read by the calls GenerateInputData makes,
        /// checked, given map ids, matrix and objectives, and written to the input file.
        /// </summary>
        private static InputData ReadInput(Workbook wb, DataFiles files, int[][] distances)
        {
            var loc = ProgramGlobals.Instance.GetCurrentLocale();
            var input = new InputData();
            var factory = Globals.Factory;
            var config = TableUtils.GetVstoTable(wb, factory, loc.GetValue(TemplateKeys.Sheet_Configuration.ToString()), TPTable.Configuration.Name());
            TPExcelTools.ReadConfiguration(input, loc, config.DataBodyRange, 1, 2);
            var tables = new[] { Tuple.Create(TemplateKeys.Sheet_Transporters, TPTable.Transporters), Tuple.Create(TemplateKeys.Sheet_Locations, TPTable.Locations), Tuple.Create(TemplateKeys.Sheet_Shipments, TPTable.Shipments) };
            foreach (var t in tables)
            {
                var table = TableUtils.GetVstoTable(wb, factory, loc.GetValue(t.Item1.ToString()), t.Item2.Name());
                for (int line = 1; line <= table.ListRows.Count; line++)
                {
                    if (t.Item2 == TPTable.Transporters)
                        TPExcelTools.ReadTransportersLine(input, loc, table.DataBodyRange.Cells, line, 1);
                    else if (t.Item2 == TPTable.Locations)
                        TPExcelTools.ReadLocationsLine(input, loc, table.DataBodyRange.Cells, line, 1);
                    else
                        TPExcelTools.ReadShipmentsLine(input, loc, table.DataBodyRange.Cells, line, 1);
                }
            }
            string tableName, message;
            int row, col;
            Assert.True(input.IsValid(loc, out tableName, out row, out col, out message), message);
            foreach (var location in input.Locations)
            {
                location.MapId = location.Index;
            }
            input.DistanceMatrix = distances;
            Assert.True(input.CheckDistances(out tableName, out row, out col, out message), message);
            input.ImportanceUsedTransporters = input.ImportanceTransportationTime = input.ImportanceStandingTime = input.ImportanceDuration = 1.0;
            input.SerializeData(files.InputFileName);
            return input;
        }

        private static OptimizerWrapper RunOptimizer(DataFiles files, InputData input)
        {
            var wrapper = new OptimizerWrapper(files, new PlannerSettings { Runtime = 2 }) { Input = input };
            using (var finished = new ManualResetEventSlim())
            {
                wrapper.OnFinished += (s, e) => finished.Set();
                wrapper.StartOptimizer(false);
                Assert.True(finished.Wait(TimeSpan.FromMinutes(2)), "the optimiser did not finish");
            }
            return wrapper;
        }

        /// <summary>
        /// Run's path behind the licence check: the plan goes through the real optimiser program,
        /// and its tours come back into the Output table, one row per stop and one per return,
        /// none for an empty tour.
        /// </summary>
        [Fact]
        public void Run_PlansTheWorkbooksToursIntoTheOutputTable()
        {
            AddInHost host = AddInHost.Instance;
            Workbook wb = host.OpenPlanningWorkbook(Plan());
            Assert.True(Validation.IsValidWorkbook(wb));
            var files = new DataFiles();
            var distances = new[] { new[] { 0, 10000, 15000, 20000 }, new[] { 10000, 0, 8000, 12000 }, new[] { 15000, 8000, 0, 6000 }, new[] { 20000, 12000, 6000, 0 } };
            InputData input = ReadInput(wb, files, distances);

            // Run protects these sheets while the optimiser runs and unprotects them after it.
            var loc = ProgramGlobals.Instance.GetCurrentLocale();
            var sheets = new[] { TemplateKeys.Sheet_Configuration, TemplateKeys.Sheet_Transporters, TemplateKeys.Sheet_Shipments, TemplateKeys.Sheet_Output, TemplateKeys.Sheet_Errors }
                .Select(k => loc.GetValue(k.ToString())).ToList();
            sheets.ForEach(name => TableUtils.ProtectSheet(host.Excel, name));
            OptimizerWrapper wrapper = RunOptimizer(files, input);
            sheets.ForEach(name => TableUtils.UnProtectSheet(host.Excel, name));
            Assert.True(wrapper.OptimizationSuccess, wrapper.ProcessOutput);
            Assert.False(wrapper.LicenseError);
            Assert.Equal(false, TableUtils.GetSheet(host.Excel, sheets[3]).Cells[6, 3].Locked);

            // A tour left without stops, as a transporter's plan may hold, takes no rows.
            Output planned = Output.Deserialize(files.OutputFileName);
            planned.TransporterAssignments[0].MutableTours.Add(new Tour(planned.Input, planned.TransporterAssignments[0].Transporter));
            planned.SerializeData(files.OutputFileName);

            string message;
            Output output = new UIController().DisplayOptimizerOutput(wb, files.OutputFileName, input, false, out message);
            var tours = output.TransporterAssignments.SelectMany(a => a.Tours).Where(t => t.NrAssignments > 0).ToList();
            Assert.Equal(3, tours.Sum(t => t.NrAssignments));
            var table = TableUtils.GetVstoTable(wb, Globals.Factory, loc.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());
            Assert.Equal(3 + tours.Count, table.ListRows.Count);
            var stops = Enumerable.Range(1, table.ListRows.Count).Select(r => Convert.ToString(table.DataBodyRange.Cells[r, 3].Value2)).ToList();
            Assert.Equal(new[] { "S1", "S2", "S3" }, stops.Where(x => x.StartsWith("S")).OrderBy(x => x));

            // The result handed to the map, of the planned tours: each tour's first leg runs from
            // the depot, and its return leg back to it.
            output.TransporterAssignments[0].MutableTours.RemoveAll(t => t.NrAssignments == 0);
            var map = (ResultData)typeof(ThisAddIn).GetMethod("ConvertData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.AddIn, new object[] { output });
            var mapTours = map.Transporters.SelectMany(t => t.Tours).ToList();
            Assert.Equal(tours.Select(t => t.ID), mapTours.Select(t => t.Id));
            Assert.Equal(tours.Select(t => distances[0][t.Assignments[0].Shipment.Location.Index] / 1000m), mapTours.Select(t => t.Shipments[0].DistanceKM));
            Assert.Equal(tours.Select(t => distances[t.Assignments.Last().Shipment.Location.Index][0] / 1000m), mapTours.Select(t => t.ReturnDistanceKM));
        }

        /// <summary>
        /// Run, Distances and Visualize ask the optimiser for its licence first; it never reports
        /// a valid one, and the check comes back rather than waiting for ever.
        /// </summary>
        [Fact]
        public void LicenceCheck_ReportsNoValidLicenceAndReturns()
        {
            bool licenseOk = true;
            string output = null;
            var check = System.Threading.Tasks.Task.Run(() => output = new UIController().CheckOptimizerLicense(new PlannerSettings(), out licenseOk));
            Assert.True(check.Wait(TimeSpan.FromMinutes(1)), "the licence check did not return");
            Assert.False(licenseOk);
            Assert.DoesNotContain("License is valid", output);
        }

        /// <summary>
        /// An input the optimiser cannot read ends the run as failed, with its message in the
        /// output, instead of hanging.
        /// </summary>
        [Fact]
        public void Run_EndsAsFailedWhenTheOptimiserRejectsTheInput()
        {
            var files = new DataFiles();
            System.IO.File.WriteAllText(files.InputFileName, "not an input");

            OptimizerWrapper wrapper = RunOptimizer(files, null);
            Assert.False(wrapper.OptimizationSuccess);
            Assert.False(wrapper.IsOptimizerRunning);
            Assert.Contains("No Solution available", wrapper.ProcessOutput);
        }
    }
}
