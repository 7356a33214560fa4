/*
 * Loads tour-planning input (shipments, transporters, locations and configuration) from a
 * read-only Open XML spreadsheet into an InputData model. OpenFromStream must come first: it opens
 * the package and caches the shared string table that every cell read resolves text through.
 * SetRequiredLanguage must then run, because it builds the locale definitions that ProcessData and
 * IsValid dereference. It also checks that the workbook's "Locale" sheet names the requested
 * language. ProcessData then finds each known structured table by its display name, checks its
 * headers against the locale and reads its data rows into the model, recording the first failure
 * in ErrorMessage.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Synoro.Products.Common.Util;
using Synoro.Products.TourPlanner.Model;

namespace Synoro.Products.TourPlanner.Common
{
    public class TourPlannerWebDataFile : AbstractDataFile, IDisposable
    {
        /// <summary>
        /// The open package, kept until Dispose closes it.
        /// </summary>
        private SpreadsheetDocument mDoc;
        /// <summary>
        /// Cell text stored as shared strings is resolved through this table; it is passed to every
        /// read helper below.
        /// </summary>
        private SharedStringTable mStringTable;
        /// <summary>
        /// Rebuilt from scratch by ProcessData and handed to the read helpers, which fill it row by
        /// row.
        /// </summary>
        private Model.Input.InputData mInput;
        /// <summary>
        /// Stays null until SetRequiredLanguage runs, so ProcessData and IsValid must not be called
        /// before it.
        /// </summary>
        private LocaleDefinitions mLocDefs;

        public Model.Input.InputData Data { get { return mInput; } private set { } }

        /// <summary>
        /// Holds the first header or row mismatch found by CheckColumns or CheckRows, because
        /// ProcessData returns nothing to report it.
        /// </summary>
        public string ErrorMessage { get; set; }

        public TourPlannerWebDataFile()
            : base()
        {
        }

        /// <summary>
        /// Closes the package if the object is collected without an explicit Dispose call.
        /// </summary>
        ~TourPlannerWebDataFile()
        {
            Dispose();
        }

        public void Dispose()
        {
            // The null check makes repeated calls harmless: after the first close, later calls do
            // nothing.
            if (mDoc != null)
            {
                mStringTable = null;
                mDoc.Close();
                mDoc = null;
            }
        }

        public override bool OpenFromStream(Stream stream)
        {
            try
            {
                // Opening with isEditable set to false means nothing is ever written back to the
                // stream.
                mDoc = SpreadsheetDocument.Open(stream, isEditable: false);

                //Get class level shared string table
                mStringTable = mDoc.WorkbookPart.SharedStringTablePart.SharedStringTable;
                // Any exception yields false, including a workbook that has no shared string part,
                // whose SharedStringTable access throws.
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        public bool SetRequiredLanguage(string lang, out string errorMessage)
        {
            // Each call replaces any earlier locale definitions, so the last requested language
            // wins.
            mLocDefs = new LocaleDefinitions();
            mLocDefs.CurrentLocale = mLocDefs.GetLocale(lang);

            if (mLocDefs.CurrentLocale == null)
            {
                errorMessage = string.Format(Common.Properties.Resources.Error_LanguageNotFound, lang);
                return false;
            }

            //Seek language tag and check
            string currentLocale = "";
            // The requested language must exist in LocaleDefinitions and also match the language
            // recorded in the workbook itself.
            if (!GetSheetLocale(out currentLocale, out errorMessage))
            {
                return false;
            }

            // The comparison ignores case, so a workbook tagged "ES" passes a request for "es".
            if (currentLocale.ToLower() != lang.ToLower())
            {
                errorMessage = String.Format(Common.Properties.Resources.Error_NoLanguagesMatch, lang, currentLocale);
                return false;
            }

            errorMessage = "";
            return true;
        }

        #region Language & check rows names&cols

        private bool GetSheetLocale(out string locale, out string message)
        {
            // Both outputs start empty so every return path leaves them assigned.
            message = locale = "";
            List<Row> rows;
            if (GetSheet("Locale", out rows))
            {
                // The language tag is read from the first cell of the Locale sheet.
                TPExcelTools.GetLocale(out locale, out message, rows, 0, 0, mStringTable);
            }
            else
            {
                message = Common.Properties.Resources.Error_LocaleSheetMissing;
            }
            // Success depends only on a non-empty locale; message may still hold text from the
            // helper.
            return (locale != "");
        }

        protected bool GetSheet(string sheetName, out List<Row> rows)
        {
            rows = null;
            // Sheet names must match exactly and with the same case; if several match, the first
            // one is used.
            Sheet sheet = mDoc.WorkbookPart.Workbook.Descendants<Sheet>().FirstOrDefault(x => x.Name.Value.Equals(sheetName));
            if (sheet == null)
            {
                //Not found
                return false;
            }

            //Gets the worksheet part
            WorksheetPart wsp = (WorksheetPart)mDoc.WorkbookPart.GetPartById(sheet.Id);
            rows = wsp.Worksheet.GetFirstChild<SheetData>().Descendants<Row>().ToList();


            return true;
        }

        #endregion

        public override void ProcessData()
        {
            // Earlier results are discarded, so a second call re-reads the whole workbook.
            mInput = new Model.Input.InputData();    //Starts from scratch
            // Names of the four expected tables; each is removed once its table has been read
            // successfully.
            List<string> hasTables = new List<string>() { TPTable.Shipments.Name(), TPTable.Transporters.Name(), TPTable.Locations.Name(), TPTable.Configuration.Name() };

            //Recorre hojas del excel
            for (int i = 0; i < mDoc.WorkbookPart.WorksheetParts.Count(); i++)
            {
                // Tables are found in whichever worksheet holds them; sheet order only decides the
                // order in which they are read.
                WorksheetPart worksheetPart = mDoc.WorkbookPart.WorksheetParts.ElementAt(i);
                List<Row> rows = worksheetPart.Worksheet.GetFirstChild<SheetData>().Descendants<Row>().ToList();

                //Procesa tablas estructuradas
                foreach (TableDefinitionPart tableDefinitionPart in worksheetPart.TableDefinitionParts)
                {
                    // Tables are matched by display name; tables with any other name are skipped.
                    string tableName = tableDefinitionPart.Table.DisplayName.Value;

                    if (tableName == TPTable.Shipments.Name())
                    {
                        //Shipments
                        if (!ProcessShipments(tableDefinitionPart, rows))
                        {
                            // A failed header check stops processing at once and leaves mInput
                            // partly filled; ErrorMessage explains why.
                            return;     //Error
                        }

                        hasTables.Remove(TPTable.Shipments.Name());

                        // Copies each shipment's From and To values into FromTime and ToTime once
                        // all shipment rows are read.
                        foreach(var shp in mInput.Shipments)
                        {
                            shp.FromTime = shp.From;
                            shp.ToTime = shp.To;
                        }
                    }
                    else if (tableName == TPTable.Locations.Name())
                    {
                        //Locations
                        if (!ProcessLocations(tableDefinitionPart, rows))
                        {
                            return;     //Error
                        }

                        hasTables.Remove(TPTable.Locations.Name());
                    }
                    else if (tableName == TPTable.Transporters.Name())
                    {
                        //Transporters
                        if (!ProcessTransporters(tableDefinitionPart, rows))
                        {
                            return;     //Error
                        }

                        hasTables.Remove(TPTable.Transporters.Name());
                    }
                    else if (tableName == TPTable.Configuration.Name())
                    {
                        //Configuration
                        if (!ProcessConfiguration(tableDefinitionPart, rows))
                        {
                            return;     //Error
                        }

                        hasTables.Remove(TPTable.Configuration.Name());
                    }
                }
            }
        }

        public override bool IsValid()
        {
            string whatis, message;
            int lineIndex, columnIndex;

            // Only the pass or fail result is returned; the location and text of the first problem
            // are discarded.
            return mInput.IsValid(mLocDefs.CurrentLocale, out whatis, out lineIndex, out columnIndex, out message);
        }

        private bool ProcessConfiguration(TableDefinitionPart tableDefinitionPart, List<Row> rows)
        {
            // Configuration headers come from the locale as plain strings, unlike the other
            // tables, whose headers are mapped to their Text.
            if (!CheckColumns(tableDefinitionPart, TPTable.Configuration.Name(), mLocDefs.GetConfigurationHeaderList().ToArray()))
            {
                return false;
            }

            int r1, r2, c1, c2;
            // The table's AutoFilter reference gives its bounds; incrementing r1 then skips the
            // header row, so r1 to r2 covers only data rows.
            ExcelTools.GetTableRange(tableDefinitionPart.Table.AutoFilter.Reference.Value, out r1, out c1, out r2, out c2);
            r1++;
            // Configuration is laid out as labelled rows, so its row count and first-column labels
            // must also match the locale.
            if (!CheckRows(r1, r2, TPTable.Configuration.Name(), mLocDefs.GetConfigurationRowHeaderList().ToArray(), rows))
            {
                return false;
            }

            // The whole block is read in one call, starting at the first data row and passing c2,
            // the table's last column.
            TPExcelTools.ReadConfiguration(mInput, mLocDefs.CurrentLocale, rows, r1, c2, mStringTable);
            return true;
        }

        private bool ProcessTransporters(TableDefinitionPart tableDefinitionPart, List<Row> rows)
        {
            if (!CheckColumns(tableDefinitionPart, TPTable.Transporters.Name(), mLocDefs.GetTransportersHeaderList().Select(x => x.Text).ToArray()))
            {
                return false;
            }

            //Read normal table
            int r1, r2, c1, c2;
            // Same bounds logic as for Configuration: after the increment, r1 is the first row
            // below the header.
            ExcelTools.GetTableRange(tableDefinitionPart.Table.AutoFilter.Reference.Value, out r1, out c1, out r2, out c2);
            r1++;
            // Each data row is read from column 0 and added to mInput; r2 is inclusive.
            for (int r = r1; r <= r2; r++)
            {
                TPExcelTools.ReadTransportersLine(mInput, mLocDefs.CurrentLocale, rows, r, 0, mStringTable);
            }
            return true;
        }

        private bool ProcessLocations(TableDefinitionPart tableDefinitionPart, List<Row> rows)
        {
            if (!CheckColumns(tableDefinitionPart, TPTable.Locations.Name(), mLocDefs.GetLocationsHeaderList().Select(x => x.Text).ToArray()))
            {
                return false;
            }

            //Read normal table
            int r1, r2, c1, c2;
            // Same bounds logic as for Configuration: after the increment, r1 is the first row
            // below the header.
            ExcelTools.GetTableRange(tableDefinitionPart.Table.AutoFilter.Reference.Value, out r1, out c1, out r2, out c2);
            r1++;
            // Each data row is read from column 0 and added to mInput; r2 is inclusive.
            for (int r = r1; r <= r2; r++)
            {
                TPExcelTools.ReadLocationsLine(mInput, mLocDefs.CurrentLocale, rows, r, 0, mStringTable);
            }

            return true;
        }

        private bool ProcessShipments(TableDefinitionPart tableDefinitionPart, List<Row> rows)
        {
            if (!CheckColumns(tableDefinitionPart, TPTable.Shipments.Name(), mLocDefs.GetShipmentsHeaderList().Select(x => x.Text).ToArray()))
            {
                return false;
            }

            //Read normal table
            int r1, r2, c1, c2;
            // Same bounds logic as for Configuration: after the increment, r1 is the first row
            // below the header.
            ExcelTools.GetTableRange(tableDefinitionPart.Table.AutoFilter.Reference.Value, out r1, out c1, out r2, out c2);
            r1++;
            // Each data row is read from column 0 and added to mInput; r2 is inclusive.
            for (int r = r1; r <= r2; r++)
            {
                TPExcelTools.ReadShipmentsLine(mInput, mLocDefs.CurrentLocale, rows, r, 0, mStringTable);
            }

            return true;
        }

        private bool CheckColumns(TableDefinitionPart tableDefinitionPart, string tableName, string[] columnNames)
        {
            // Extra or missing columns fail before any name is compared, and the message reports
            // the expected count.
            if (tableDefinitionPart.Table.TableColumns.Count != columnNames.Length)
            {
                ErrorMessage = String.Format(Common.Properties.Resources.Error_InvalidNrColumns, tableName, columnNames.Length);
                return false;
            }

            for (int c = 0; c < columnNames.Length; c++)
            {
                // Names are compared position by position with exact, case-sensitive equality; the
                // error reports the column as 1-based (c + 1).
                if (!(tableDefinitionPart.Table.TableColumns.ElementAt(c) as TableColumn).Name.Value.Equals(columnNames[c]))
                {
                    ErrorMessage = String.Format(Common.Properties.Resources.Error_InvalidColumnName, tableName, c + 1, columnNames[c]);
                    return false;
                }
            }
            return true;
        }

        private bool CheckRows(int r1, int r2, string tableName, string[] rowNames, List<Row> rows)
        {
            // The bounds are inclusive, so r1 = 2 and r2 = 6 give five data rows, which need
            // exactly five expected labels.
            if (r2 - r1 + 1 != rowNames.Length)
            {
                ErrorMessage = String.Format(Common.Properties.Resources.Error_InvalidNrRows, tableName, rowNames.Length);
                return false;
            }

            for (int r = 0; r < rowNames.Length; r++)
            {
                // The label is read from column 0 of each data row, with "" returned for a missing
                // cell, which then fails the comparison.
                if (!ExcelTools.GetValue(rows, r1 + r, 0, "", mStringTable).Equals(rowNames[r]))
                {
                    ErrorMessage = String.Format(Common.Properties.Resources.Error_InvalidRowName, tableName, r + 1, rowNames[r]);
                    return false;
                }
            }
            return true;
        }
    }
}
