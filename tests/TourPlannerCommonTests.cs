/*
 * Tests that build a planning workbook in memory, feed it to TourPlannerWebDataFile and check
 * either the parsed InputData or the error message reported. Tables produces the four planning
 * tables in a given locale, Workbook writes them out as .xlsx next to a Locale sheet, and
 * AssertPlan checks the values those tables should yield. Each web test calls OpenFromStream, then
 * SetRequiredLanguage, then ProcessData, and only then reads Data, ErrorMessage or IsValid. One
 * test drives Excel through COM interop instead, to check how the locale lookup treats an empty
 * cell.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Synoro.Products.Globalization;
using Synoro.Products.TourPlanner.Common;
using Synoro.Products.TourPlanner.Model;
using Synoro.Products.TourPlanner.Model.Input;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Synoro.Tests
{
    public class TourPlannerCommonTests
    {
        /// <summary>
        /// Fixed planning day; every time in the tables is an offset from it, written as an OLE
        /// Automation date (a double), which is how Excel stores dates.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 14);

        private static TemplateLocale English()
        {
            // The English locale supplies the row and column labels for Tables and the expected
            // label texts in the error assertions.
            return new LocaleDefinitions("en").CurrentLocale;
        }

        /// <summary>The four planning tables: header row first, then the body.</summary>
        private static Dictionary<TPTable, object[][]> Tables(TemplateLocale loc)
        {
            // Wrapping the locale in definitions makes the header and row-label lists come out in
            // that locale's language.
            var defs = new LocaleDefinitions { CurrentLocale = loc };
            // Looks up a template text by the enum member's name, e.g. the label of the "Limited"
            // overnight option.
            Func<TemplateKeys, string> t = k => loc.GetValue(k.ToString());
            // Configuration is a vertical table: each body row is a label from this list followed
            // by its value, so rows[3] sits at array index 4 because the header takes index 0.
            var rows = defs.GetConfigurationRowHeaderList();
            return new Dictionary<TPTable, object[][]>
            {
                { TPTable.Configuration, new[] {
                    defs.GetConfigurationHeaderList().ToArray<object>(),
                    new object[] { rows[0], "Depot Nord" },
                    new object[] { rows[1], Day.AddHours(6).ToOADate() },
                    new object[] { rows[2], Day.AddHours(18).ToOADate() },
                    new object[] { rows[3], 15 },
                    new object[] { rows[4], 30 },
                    new object[] { rows[5], t(TemplateKeys.Table_Configuration_OvernightAllowed_Limited) },
                    new object[] { rows[6], 600 } } },
                { TPTable.Transporters, new[] {
                    defs.GetTransportersHeaderList().Select(c => c.Text).ToArray<object>(),
                    new object[] { "Truck 1", "big", 33, 80 },
                    new object[] { "Van 2", "small", 8, 95.5 } } },
                { TPTable.Locations, new[] {
                    defs.GetLocationsHeaderList().Select(c => c.Text).ToArray<object>(),
                    new object[] { "Depot Nord", "52.52,13.40" },
                    new object[] { "Kunde A", "52.40,13.05" },
                    new object[] { "Kunde B", "Hauptstr. 1, Potsdam" } } },
                { TPTable.Shipments, new[] {
                    defs.GetShipmentsHeaderList().Select(c => c.Text).ToArray<object>(),
                    new object[] { "S1", "Kunde A", 10, "P", "x", Day.AddHours(8).ToOADate(), Day.AddHours(12).ToOADate() },
                    new object[] { "S2", "Kunde B", 5, "D", "", Day.AddHours(9).ToOADate(), Day.AddHours(17).ToOADate() },
                    new object[] { "S3", "Kunde A", 2, "d", null, Day.AddHours(10).ToOADate(), Day.AddHours(16).ToOADate() } } },
            };
        }

        /// <summary>
        /// Checks the values that Tables yields, so it holds only for unmodified tables.
        /// </summary>
        private static void AssertPlan(InputData input)
        {
            Assert.Equal("Depot Nord", input.DepotName);
            Assert.Equal(Day.AddHours(6), input.DayStart);
            Assert.Equal(Day.AddHours(18), input.DayEnd);
            // The sheet gives times in minutes and the input holds seconds: 15 becomes 900, 30
            // becomes 1800 and 600 becomes 36000.
            Assert.Equal(900, input.HandlingTime);
            Assert.Equal(1800, input.DepotTime);
            Assert.Equal(36000, input.MaxTourDuration);
            // The localized "Limited" text in the sheet maps to the enum value, and overnight
            // drawing is expected to be on as well.
            Assert.Equal(OvernightConfiguration.Limited, input.IsOvernightAllowed);
            Assert.True(input.DrawOvernights);

            Assert.Equal(new[] { "Truck 1", "Van 2" }, input.Transporters.Select(x => x.Name));
            Assert.Equal(95.5, input.Transporters[1].AvgSpeed);
            Assert.Equal(8, input.Transporters[1].Capacity);
            // Coordinates and a street address are both kept verbatim as search strings.
            Assert.Equal(new[] { "52.52,13.40", "52.40,13.05", "Hauptstr. 1, Potsdam" }, input.Locations.Select(x => x.SearchString));
            Assert.Equal(new[] { "S1", "S2", "S3" }, input.Shipments.Select(x => x.ID));
            Assert.Equal(ShipmentType.Pickup, input.Shipments[0].Type);
            // S3 is written as lowercase "d", so the type letter is expected to be read regardless
            // of case.
            Assert.Equal(ShipmentType.Delivery, input.Shipments[2].Type);
            // "x" marks a shipment splittable; S2's empty string and S3's missing cell both count
            // as not splittable.
            Assert.True(input.Shipments[0].IsSplittable);
            Assert.False(input.Shipments[1].IsSplittable);
            Assert.Equal(5, input.Shipments[1].Amount);
            Assert.Equal(Day.AddHours(17), input.Shipments[1].To);
        }

        /// <summary>An .xlsx with a Locale sheet and one sheet a table, each table from A1.</summary>
        private static MemoryStream Workbook(string language, Dictionary<TPTable, object[][]> tables)
        {
            // The package is written into this stream when the document is disposed at the end of
            // the using block.
            var stream = new MemoryStream();
            using (var doc = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                var wbPart = doc.AddWorkbookPart();
                wbPart.Workbook = new Workbook(new Sheets());
                var strings = wbPart.AddNewPart<SharedStringTablePart>();
                strings.SharedStringTable = new SharedStringTable();
                // The Locale sheet comes first and holds only the language code in A1, with no
                // table definition.
                var sheets = new List<KeyValuePair<string, object[][]>> { new KeyValuePair<string, object[][]>("Locale", new[] { new object[] { language } }) };
                sheets.AddRange(tables.Select(kv => new KeyValuePair<string, object[][]>(kv.Key.ToString(), kv.Value)));
                // One counter serves as the sheet id and the table id, so every table id is
                // unique; Locale takes 1 and the tables start at 2.
                uint id = 1;
                foreach (var sheet in sheets)
                {
                    var wsPart = wbPart.AddNewPart<WorksheetPart>();
                    var data = new SheetData();
                    for (int r = 0; r < sheet.Value.Length; r++)
                    {
                        var row = new Row { RowIndex = (uint)r + 1 };
                        for (int c = 0; c < sheet.Value[r].Length; c++)
                        {
                            object v = sheet.Value[r][c];
                            // A null value leaves no cell at all, which is how the tests model an
                            // empty field.
                            if (v == null)
                                continue;
                            // Single-letter column names only reach to Z, enough for the seven
                            // shipment columns.
                            var cell = new Cell { CellReference = (char)('A' + c) + (r + 1).ToString() };
                            if (v is string)
                            {
                                strings.SharedStringTable.AppendChild(new SharedStringItem(new Text((string)v)));
                                cell.DataType = CellValues.SharedString;
                                // The cell stores the zero-based index of the string just appended
                                // to the shared table.
                                cell.CellValue = new CellValue((strings.SharedStringTable.Count() - 1).ToString());
                            }
                            else
                                cell.CellValue = new CellValue(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                            row.AppendChild(cell);
                        }
                        data.AppendChild(row);
                    }
                    wsPart.Worksheet = new Worksheet(data);
                    TPTable table;
                    // Only sheets named after a TPTable member get a table definition, which the
                    // reader finds by the table name.
                    if (Enum.TryParse(sheet.Key, out table))
                    {
                        var header = sheet.Value[0];
                        // The range spans the header width and every row, e.g. "A1:G4" for
                        // Shipments: seven columns, header plus three shipments.
                        string reference = "A1:" + (char)('A' + header.Length - 1) + sheet.Value.Length;
                        var tablePart = wsPart.AddNewPart<TableDefinitionPart>();
                        tablePart.Table = new Table(new AutoFilter { Reference = reference },
                            new TableColumns(header.Select((h, i) => new TableColumn { Id = (uint)i + 1, Name = (string)h })) { Count = (uint)header.Length })
                        { Id = id, Name = table.Name(), DisplayName = table.Name(), Reference = reference };
                        wsPart.Worksheet.AppendChild(new TableParts(new TablePart { Id = wsPart.GetIdOfPart(tablePart) }) { Count = 1 });
                    }
                    wbPart.Workbook.Sheets.AppendChild(new Sheet { Id = wbPart.GetIdOfPart(wsPart), SheetId = id++, Name = sheet.Key });
                }
            }
            // Rewound so that OpenFromStream reads from the start.
            stream.Position = 0;
            return stream;
        }

        [Fact]
        public void WebDataFile_ReadsPlanningWorkbook()
        {
            using (var file = new TourPlannerWebDataFile())
            {
                string message;
                // The Locale cell holds "EN" while "en" is required, so the language match is
                // expected to ignore case.
                Assert.True(file.OpenFromStream(Workbook("EN", Tables(English()))));
                Assert.True(file.SetRequiredLanguage("en", out message), message);
                file.ProcessData();
                // A null error message is the success signal after ProcessData.
                Assert.Null(file.ErrorMessage);
                AssertPlan(file.Data);
            }
        }

        [Fact]
        public void WebDataFile_RefusesAnEmptyHandlingTimeAndTakesAShortNightForNoPause()
        {
            // A working day from 00:00 to 23:30 leaves a night of 30 minutes, less than a pause.
            var tables = Tables(English());
            tables[TPTable.Configuration][2][1] = Day.ToOADate();
            tables[TPTable.Configuration][3][1] = Day.AddHours(23.5).ToOADate();
            // The same workbook is built twice, once with a handling time and once with that cell
            // left out.
            foreach (object handlingTime in new object[] { 15, null })
            {
                // Array index 4 is the handling-time row in minutes, per the assertions in
                // AssertPlan.
                tables[TPTable.Configuration][4][1] = handlingTime;
                using (var file = new TourPlannerWebDataFile())
                {
                    string message;
                    file.OpenFromStream(Workbook("en", tables));
                    Assert.True(file.SetRequiredLanguage("en", out message), message);
                    file.ProcessData();
                    // The short night must not count as a pause in either run; only validity
                    // depends on the handling time.
                    Assert.False(file.Data.NightIsPause);
                    Assert.Equal(handlingTime != null, file.IsValid());
                }
            }
        }

        [Fact]
        public void ExcelTools_GetLocaleReportsAnEmptyLocaleCell()
        {
            // Worksheets is 1-based in Excel interop, so this is the first sheet of a new, empty
            // workbook.
            var sheet = (Excel.Worksheet)new Excel.Application().Workbooks.Add().Worksheets[1];

            string locale, message;
            // Reads the locale from cell (1,1), which is empty here.
            TPExcelTools.GetLocale(out locale, out message, sheet.Cells, 1, 1);
            Assert.Equal(Synoro.Products.TourPlanner.Common.Properties.Resources.Error_LocaleStringMissing, message);
        }

        [Fact]
        public void WebDataFile_ReportsWrongWorkbooks()
        {
            var loc = English();
            string message;
            using (var file = new TourPlannerWebDataFile())
            {
                file.OpenFromStream(Workbook("en", Tables(loc)));
                // The workbook itself is English; "xx" is rejected as a language that is not known
                // at all.
                Assert.False(file.SetRequiredLanguage("xx", out message));
                Assert.Equal(string.Format(Synoro.Products.TourPlanner.Common.Properties.Resources.Error_LanguageNotFound, "xx"), message);
            }

            var tables = Tables(loc);
            // Cutting both the header and the body rows to six columns leaves one short of the
            // seven that Shipments needs.
            tables[TPTable.Shipments] = tables[TPTable.Shipments].Select(r => r.Take(6).ToArray()).ToArray();
            using (var file = new TourPlannerWebDataFile())
            {
                file.OpenFromStream(Workbook("en", tables));
                Assert.True(file.SetRequiredLanguage("en", out message));
                file.ProcessData();
                // The message names the table and the expected column count.
                Assert.Equal(string.Format(Synoro.Products.TourPlanner.Common.Properties.Resources.Error_InvalidNrColumns, TPTable.Shipments.Name(), 7), file.ErrorMessage);
            }

            tables = Tables(loc);
            // Replaces the label of the third body row, the day-end row.
            tables[TPTable.Configuration][3][0] = "Night";
            using (var file = new TourPlannerWebDataFile())
            {
                // The workbook is declared German while English is required, so
                // SetRequiredLanguage fails, naming both codes.
                file.OpenFromStream(Workbook("de", tables));
                Assert.False(file.SetRequiredLanguage("en", out message));
                Assert.Equal(string.Format(Synoro.Products.TourPlanner.Common.Properties.Resources.Error_NoLanguagesMatch, "en", "de"), message);
                // Processing still runs after the failed match and stops at the first wrong label.
                file.ProcessData();
                // The expected label is the English day-end text, reported with table name and row
                // 3.
                Assert.Equal(string.Format(Synoro.Products.TourPlanner.Common.Properties.Resources.Error_InvalidRowName, TPTable.Configuration.Name(), 3, loc.GetValue(TemplateKeys.Table_Configuration_DayEnd.ToString())), file.ErrorMessage);
            }
        }
    }
}
