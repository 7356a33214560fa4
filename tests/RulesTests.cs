using System;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Office.Interop.Excel;
using Synoro.Products.TourPlanner;
using Synoro.Products.TourPlanner.Model;
using Synoro.Products.TourPlanner.UI;
using Xunit;

namespace Synoro.Tests
{
    public class RulesTests
    {
        [Fact]
        public void Probe()
        {
            AddInHost host = AddInHost.Instance;
            Workbook wb = host.OpenPlanningWorkbook();
            var data = (ContainerData)FormatterServices.GetUninitializedObject(typeof(ContainerData));
            host.AddIn.WorkbookData[wb] = data;
            wb.Activate();
            Assert.True(Synoro.Products.TourPlanner.Util.Validation.IsValidWorkbook(wb));
            var loc = ProgramGlobals.Instance.GetCurrentLocale();
            var sheet = (Worksheet)wb.Worksheets[loc.GetValue(TemplateKeys.Sheet_Transporters.ToString())];
            var t = sheet.ListObjects[1];
            Console.WriteLine("table " + t.Name);
            host.AddIn.ChangeTransportersTable(sheet.Cells[6,1], Microsoft.Office.Tools.Excel.ListRanges.DataBodyRange);
        }
    }
}
