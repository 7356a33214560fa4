/*
 * Tests TemplateLocale, loaded from a JSON lang file or built from a list of keys, and
 * RangeValidation's rules on cells of a new Excel worksheet. The RangeValidation tests replace the
 * static ShowError callback with one that records each message's title, so messages are counted
 * instead of shown. The previous callback goes back in finally, because the field is shared by
 * every later caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Synoro.Products.Common.Util;
using Synoro.Products.Globalization;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Synoro.Tests
{
    public class CommonTests
    {
        [Fact]
        public void TemplateLocale_ReadsLangFileAndReportsMissingKey()
        {
            // A random name under the temp folder keeps runs apart, and the finally block deletes
            // the file whether or not the asserts pass.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".lang");
            File.WriteAllText(file, "{ \"$id\": \"1\", \"Name\": \"en\", \"Entries\": [" +
                "{ \"$id\": \"2\", \"Parent\": { \"$ref\": \"1\" }, \"Key\": \"R_Sheet_Locations\", \"Value\": \"Locations\" }," +
                "{ \"$id\": \"3\", \"Parent\": { \"$ref\": \"1\" }, \"Key\": \"Fixed\", \"Value\": \"fixed\" } ] }");
            try
            {
                var loc = TemplateLocale.Deserialize(file);

                Assert.Equal("en", loc.Name);
                Assert.Equal("Locations", loc.GetValue("R_Sheet_Locations"));
                // GetKey goes the other way, from a text back to its key.
                Assert.Equal("R_Sheet_Locations", loc.GetKey("Locations"));
                // A key the file does not hold comes back as the text "error" rather than
                // throwing.
                Assert.Equal("error", loc.GetValue("Shipments"));
                Assert.False(loc.IsIncomplete);
                Assert.False(loc.IsDirty);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TemplateLocale_FlagsSameSheetNamesAndReservedLocale()
        {
            // Four keys with A_Sheet_Input twice give three entries, so a repeated key is dropped;
            // the new entries have no texts yet, and the locale counts as incomplete.
            var loc = new TemplateLocale(new List<string> { "Z_Sheet_Output", "A_Sheet_Input", "M_Other", "A_Sheet_Input" });
            Assert.Equal(3, loc.Entries.Count);
            Assert.True(loc.IsIncomplete);

            loc.Entries.Find(e => e.Key == "Z_Sheet_Output").Value = "Orders";
            loc.Entries.Find(e => e.Key == "A_Sheet_Input").Value = "Orders";
            loc.Entries.Find(e => e.Key == "M_Other").Value = "Orders";
            // All three keys now share the text Orders. CheckSheetNames flags only the two _Sheet_
            // keys, which would give two sheets one name; M_Other stays unflagged.
            loc.CheckSheetNames();
            Assert.True(loc.Entries.Find(e => e.Key == "Z_Sheet_Output").InvalidValue);
            Assert.True(loc.Entries.Find(e => e.Key == "A_Sheet_Input").InvalidValue);
            Assert.False(loc.Entries.Find(e => e.Key == "M_Other").InvalidValue);

            // Locale is the name of the sheet that holds the workbook's language, so it is refused
            // as a sheet text. With A_Sheet_Input changed, Z_Sheet_Output no longer shares Orders
            // and loses its flag, so each check recomputes every flag.
            loc.Entries.Find(e => e.Key == "A_Sheet_Input").Value = "Locale";
            loc.CheckSheetNames();
            Assert.True(loc.Entries.Find(e => e.Key == "A_Sheet_Input").InvalidValue);
            Assert.False(loc.Entries.Find(e => e.Key == "Z_Sheet_Output").InvalidValue);
        }

        [Fact]
        public void TemplateLocale_TranslatesChoicesFromANewLanguageWithBlankTexts()
        {
            var keys = new[] { "Table_Configuration_OvernightAllowed_No", "Table_Configuration_OvernightAllowed_Yes" };
            var blank = new TemplateLocale(keys.ToList());
            var en = new TemplateLocale(keys.ToList());
            en.Entries[0].Value = "No";
            en.Entries[1].Value = "Yes";

            // blank holds no texts, so both choices come from the same empty text; the dictionary
            // keeps that one key instead of failing on the duplicate.
            var translation = en.GetTranslationDictionary("Table_Configuration_OvernightAllowed_", blank);

            Assert.Equal(new[] { "" }, translation.Keys);
        }

        private static Excel.Worksheet NewSheet()
        {
            return (Excel.Worksheet)new Excel.Application().Workbooks.Add().Worksheets[1];
        }

        [Fact]
        public void RangeValidation_NumberRulesKeepGoodAndClearBadCells()
        {
            var shown = new List<string>();
            var previous = RangeValidation.ShowError;
            RangeValidation.ShowError = (message, title) => shown.Add(title);
            try
            {
                var sheet = NewSheet();
                var range = sheet.get_Range("A1", "A3");
                range.Value2 = new object[,] { { 5 }, { 12 }, { "x" } };
                // Against the limits 0 and 10 with integers required, 5 stays while 12 and the
                // text x are cleared, one message each.
                RangeValidation.ValidateNumberValue(range, NumberType.Integer, false, 0, false, 10);
                Assert.Equal(5.0, sheet.Cells[1, 1].Value2);
                Assert.Null(sheet.Cells[2, 1].Value2);
                Assert.Null(sheet.Cells[3, 1].Value2);
                Assert.Equal(2, shown.Count);

                // Percent cells hold fractions: 0.25 is 25 %, within 0..100; 0 fails "greater than 0".
                var pct = sheet.get_Range("B1", "B2");
                pct.Value2 = new object[,] { { 0.25 }, { 0 } };
                RangeValidation.ValidateNumberValue(pct, NumberType.Percent, true, 0, false, 100);
                Assert.Equal(0.25, sheet.Cells[1, 2].Value2);
                Assert.Equal("0.00%", sheet.Cells[1, 2].NumberFormat);
                Assert.Null(sheet.Cells[2, 2].Value2);
                // shown keeps counting across both ranges: two messages from before, plus one for
                // the cleared 0.
                Assert.Equal(3, shown.Count);
            }
            finally
            {
                RangeValidation.ShowError = previous;
            }
        }

        [Fact]
        public void RangeValidation_TimeAndChoiceRules()
        {
            var shown = new List<string>();
            var previous = RangeValidation.ShowError;
            RangeValidation.ShowError = (message, title) => shown.Add(title);
            try
            {
                var sheet = NewSheet();
                var time = sheet.get_Range("A1", "A2");
                time.Value2 = new object[,] { { 0.5 }, { 0.25 } };
                // Value2 holds times as fractions of a day, so 0.5 is 12:00 and 0.25 is 06:00;
                // both lie within a day, and nothing is shown.
                RangeValidation.ValidateTimeValue(time, "HH:mm", "hh:mm", false);
                Assert.Empty(shown);
                Assert.Equal(0.5, sheet.Cells[1, 1].Value2);

                // A value past 24 hours clears only its own cell.
                sheet.Cells[2, 1].Value2 = 1.5;
                RangeValidation.ValidateTimeValue(time, "HH:mm", "hh:mm", false);
                // 1.5 days is 36 hours, so there is one message for the one bad cell.
                Assert.Single(shown);
                Assert.Equal(0.5, sheet.Cells[1, 1].Value2);
                Assert.Null(sheet.Cells[2, 1].Value2);

                var choice = sheet.get_Range("B1", "B3");
                choice.Value2 = new object[,] { { "Yes" }, { "yes" }, { "YES" } };
                // Only Yes and No are allowed; the call adds one message to shown and leaves YES
                // in its cell.
                RangeValidation.ValidateStringValues(choice, new[] { "Yes", "No" }, true, false);
                Assert.Equal(2, shown.Count);
                Assert.Equal("YES", sheet.Cells[3, 2].Value2);

                RangeValidation.AddNumberValidation(choice, NumberType.Integer, true, 0);
                // A second AddNumberValidation on the same range replaces the first, so the range
                // ends with a decimal rule whose Formula1 is 1.
                RangeValidation.AddNumberValidation(choice, NumberType.Double, false, 1);
                Assert.Equal((int)Excel.XlDVType.xlValidateDecimal, choice.Validation.Type);
                Assert.Equal("1", choice.Validation.Formula1);
            }
            finally
            {
                RangeValidation.ShowError = previous;
            }
        }
    }
}
