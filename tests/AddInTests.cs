using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Synoro.Products.TourPlanner;
using Synoro.Products.TourPlanner.Common;
using Synoro.Products.TourPlanner.Model;
using Xunit;
using ApplicationFactory = Microsoft.Office.Tools.Excel.ApplicationFactory;
using Validation = Synoro.Products.TourPlanner.Util.Validation;

namespace Synoro.Tests
{
    /// <summary>
    /// What Excel and VSTO do at start, on the stand-ins: Excel's application, and the add-in made
    /// through its Designer part with the host's services and loaded. Under Mono the Designer's
    /// Initialize stops at Windows Forms, which needs an X display here: StartError keeps that
    /// failure. The add-in's Globals take one add-in per process, so all tests share this one.
    /// </summary>
    public class AddInHost : IServiceProvider
    {
        public static readonly AddInHost Instance = new AddInHost();

        public readonly Application Excel = new Application();
        public readonly ThisAddIn AddIn;
        public readonly Exception StartError;

        private AddInHost()
        {
            AddIn = new ThisAddIn(new ApplicationFactory(), this);
            StartError = Record.Exception(() => AddIn.Load());
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Application) ? Excel : null;
        }

        /// <summary>
        /// A new workbook laid out as the add-in checks it: the Locale sheet naming the language,
        /// and each table on its sheet, its header in row 5 from column A. Tables in leaveOut are
        /// missing.
        /// </summary>
        public Workbook OpenPlanningWorkbook(params TPTable[] leaveOut)
        {
            var definitions = new LocaleDefinitions("en");
            var loc = definitions.CurrentLocale;
            var config = definitions.GetConfigurationHeaderList();
            var tables = new List<Tuple<TemplateKeys, TPTable, List<string>, int>>
            {
                Tuple.Create(TemplateKeys.Sheet_Configuration, TPTable.Configuration, config, definitions.GetConfigurationRowHeaderList().Count),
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
                for (int i = 0; i < t.Item3.Count; i++)
                {
                    sheet.Cells[5, i + 1].Value2 = t.Item3[i];
                }
                var range = sheet.Range[sheet.Cells[5, 1], sheet.Cells[5 + t.Item4, t.Item3.Count]];
                sheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, range).Name = t.Item2.Name();
            }
            return wb;
        }
    }

    public class AddInTests
    {
        /// <summary>
        /// The host's part: Excel has loaded the add-in and opens a planning workbook. Here the
        /// start stops in the Designer's Initialize at Windows Forms, after the add-in and the
        /// application are registered and before the ribbon and Startup, so the workbook events
        /// are not attached and the opened workbook is not taken on.
        /// </summary>
        [Fact]
        public void Start_StopsAtWindowsFormsAfterRegisteringTheAddIn()
        {
            AddInHost host = AddInHost.Instance;
            Assert.Same(host.AddIn, Globals.ThisAddIn);
            Assert.Same(host.Excel, host.AddIn.Application);
            Assert.Equal("System.Windows.Forms.XplatUI", Assert.IsType<TypeInitializationException>(host.StartError).TypeName);

            Workbook wb = host.OpenPlanningWorkbook();
            host.Excel.OnWorkbookOpen(wb);
            Assert.Empty(host.AddIn.WorkbookData);
        }

        /// <summary>
        /// The add-in's workbook check, run when a workbook is activated: the active workbook
        /// passes with the Locale sheet and the six tables, and fails when a table is missing.
        /// </summary>
        [Fact]
        public void WorkbookCheck_PassesThePlanningLayoutAndFailsOneWithoutATable()
        {
            AddInHost host = AddInHost.Instance;
            Workbook complete = host.OpenPlanningWorkbook();
            Assert.True(Validation.IsValidWorkbook(complete));

            Workbook incomplete = host.OpenPlanningWorkbook(TPTable.Errors);
            Assert.False(Validation.IsValidWorkbook(incomplete));
        }
    }
}
