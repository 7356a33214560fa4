/*
 * Holds add-in-wide state behind a lazily created singleton: the active template locale kept in
 * LocaleDefinitions, a cached UI culture and resource manager, and a per-application locale code
 * kept in the registry. SetCurrentLocale does most of the work. It changes the locale and, if
 * asked, rewrites the active workbook. For each of the six tables it detaches the change handler,
 * checks headers and validation, renames the sheet from its old-locale name to the new one,
 * translates fixed cells and then reattaches the handler. The workbook is unprotected for these
 * steps and protected again before objectives are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using Synoro.Products.Common;
using Synoro.Products.Common.Util;
using Synoro.Products.Globalization;
using Synoro.Products.TourPlanner.Common;
using Synoro.Products.TourPlanner.Model;
using Synoro.Products.TourPlanner.Util;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Application = Microsoft.Office.Interop.Excel.Application;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Validation = Synoro.Products.TourPlanner.Util.Validation;
using TableUtils = Synoro.Products.Common.Util.TableUtils;

namespace Synoro.Products.TourPlanner
{
	public class ProgramGlobals
	{
		/// <summary>
		/// Lazy&lt;T&gt; with the default mode is thread-safe, so concurrent first reads of
		/// Instance still build exactly one ProgramGlobals.
		/// </summary>
		private static readonly Lazy<ProgramGlobals> _instance = new Lazy<ProgramGlobals>(() => new ProgramGlobals());

		/// <summary>
		/// Stays null until GetCurrentCulture or SetCurrentCulture runs. Once filled, later changes
		/// to the thread's UI culture are not seen here.
		/// </summary>
		private CultureInfo mCurrentCulture;
		private ResourceManager mResourceManager;

		public readonly LocaleDefinitions Definitions;

		private ProgramGlobals()
		{
			Definitions = new LocaleDefinitions();
		}

		public static ProgramGlobals Instance
		{
			get { return _instance.Value; }
		}

		public TemplateLocale GetCurrentLocale()
		{
			return Definitions.CurrentLocale;
		}

		public CultureInfo GetCurrentCulture()
		{
			// The first call captures the calling thread's UI culture, and every later call
			// returns that same object.
			if (mCurrentCulture == null)
			{
				mCurrentCulture = Thread.CurrentThread.CurrentUICulture;
			}
			return mCurrentCulture;
		}

		public void SetLocaleToRegistry(string applicationName, int lcid)
		{
			// Writes the code as a DWORD named "Locale" under Software\synoro\<applicationName>.
			// It tries GetKey with false first and falls back to GetKey with true only when that
			// returns null. Any exception is swallowed, so a failed write leaves no trace.
			var basePath = String.Format("Software\\synoro\\{0}", applicationName);
			try
			{
				var key = RegistryExtensions.GetKey(false, basePath, true);
				if (key != null)
					key.SetValue<int>("Locale", lcid, RegistryValueKind.DWord);
				else
				{
					key = RegistryExtensions.GetKey(true, basePath, true);
					if (key != null)
						key.SetValue<int>("Locale", lcid, RegistryValueKind.DWord);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reads the same "Locale" value in the same key order as SetLocaleToRegistry. It returns 0
		/// when neither key is found, the value is absent or an exception occurs, so 0 cannot be
		/// told apart from a missing setting.
		/// </summary>
		public int GetLocaleFromRegistry(string applicationName)
		{
			var basePath = String.Format("Software\\synoro\\{0}", applicationName);
			var ret = 0;
			try
			{
				var key = RegistryExtensions.GetKey(false, basePath, true);
				if (key != null)
					ret = key.GetValue<int>("Locale", 0);
				else
				{
					key = RegistryExtensions.GetKey(true, basePath, true);
					if (key != null)
						ret = key.GetValue<int>("Locale", 0);
				}
			}
			catch
			{
			}
			return ret;
		}

		public ResourceManager GetResourceManager()
		{
			if (mResourceManager == null)
			{
				// The base name must match the embedded Properties.Resources of this assembly, or
				// string lookups fail when they are first used.
				mResourceManager = new ResourceManager("Synoro.Products.TourPlanner.Properties.Resources", Assembly.GetExecutingAssembly());
			}
			return mResourceManager;
		}

		/// <summary>
		/// Passing null clears the cache, so the next GetCurrentCulture call reads the thread's UI
		/// culture again.
		/// </summary>
		public void SetCurrentCulture(CultureInfo culture)
		{
			mCurrentCulture = culture;
		}

		public void SetCurrentLocale(TemplateLocale loc, bool update = true)
		{
			// The old locale must be captured before it is overwritten. Every table and sheet
			// below is found by its old-locale name, because the sheets still carry those names
			// until each one is renamed.
			var oldLocale = Definitions.CurrentLocale;

			Definitions.CurrentLocale = loc;
			// With update false only the in-memory locale changes and the workbook is left as it
			// is.
			if (update)
			{
				var wb = Globals.ThisAddIn.Application.ActiveWorkbook;

				var app = Globals.ThisAddIn.Application;
				var factory = Globals.Factory;

				// Built from loc and oldLocale for keys with this prefix, and applied later to
				// column 3 of the errors table.
				var cellTranslation = loc.GetTranslationDictionary("x_x_x_", oldLocale);
				// Protection is lifted so sheets can be renamed and headers rewritten; it is
				// restored near the end of this block.
				wb.Unprotect("WORKBOOK_PASSWORD_PLACEHOLDER");

				#region header transporters
				var tbTransporters = TableUtils.GetVstoTable(app, factory, oldLocale.GetValue(TemplateKeys.Sheet_Transporters.ToString()), TPTable.Transporters.Name());
				// Detaching first keeps the header and validation writes below from firing
				// ChangeTransportersTable; the handler is attached again at the end of the region.
				tbTransporters.Change -= Globals.ThisAddIn.ChangeTransportersTable;
				{
					var header = Definitions.GetTransportersHeaderList(loc);
					tbTransporters.CheckColumns(header.Select(x => x.Text).ToList(), header.Count);
					var dr = tbTransporters.DataBodyRange;
					// DataBodyRange is null when the table has no data rows, so validation is
					// refreshed only when rows exist, sized by their count and the header width.
					if (dr != null)
					{
						Util.Validation.UpdateTransportersValidation(tbTransporters, dr.Rows.Count, header.Count, loc);
					}
				}
				// Looked up by the old name because the rename happens on the next line; the
				// merged title cell at B1 is then translated.
				var transportersSheet = TableUtils.GetSheet(app, oldLocale.GetValue(TemplateKeys.Sheet_Transporters.ToString()));
				transportersSheet.Name = loc.GetValue(TemplateKeys.Sheet_Transporters.ToString());
				(transportersSheet.Cells[1, 2] as Range).MergeArea.Value2 = loc.GetValue(TemplateKeys.Sheet_Transporters_Header.ToString());
				tbTransporters.Change += Globals.ThisAddIn.ChangeTransportersTable;
				#endregion

				#region header locations
				var tbLocations = TableUtils.GetVstoTable(app, factory, oldLocale.GetValue(TemplateKeys.Sheet_Locations.ToString()), TPTable.Locations.Name());
				tbLocations.Change -= Globals.ThisAddIn.ChangeLocationsTable;
				{
					var header = Definitions.GetLocationsHeaderList(loc);
					tbLocations.CheckColumns(header.Select(x => x.Text).ToList(),header.Count);
					var dr = tbLocations.DataBodyRange;
					if (dr != null)
					{
						Util.Validation.UpdateLocationsValidation(tbLocations, dr.Rows.Count, header.Count, loc);
					}
				}
				var locationsSheet = TableUtils.GetSheet(app, oldLocale.GetValue(TemplateKeys.Sheet_Locations.ToString()));
				locationsSheet.Name = loc.GetValue(TemplateKeys.Sheet_Locations.ToString());
				(locationsSheet.Cells[1, 2] as Range).MergeArea.Value2 = loc.GetValue(TemplateKeys.Sheet_Locations_Header.ToString());
				tbLocations.Change += Globals.ThisAddIn.ChangeLocationsTable;
				#endregion

				#region header shipments
				var tbShipments = TableUtils.GetVstoTable(app, factory, oldLocale.GetValue(TemplateKeys.Sheet_Shipments.ToString()), TPTable.Shipments.Name());
				tbShipments.Change -= Globals.ThisAddIn.ChangeShipmentsTable;
				{
					var header = Definitions.GetShipmentsHeaderList(loc, false);
					tbShipments.CheckColumns(header.Select(x => x.Text).ToList(), header.Count);
					var dr = tbShipments.DataBodyRange;
					if (dr != null)
					{
						Util.Validation.UpdateShipmentsValidation(tbShipments, dr.Rows.Count, header.Count, loc);
					}
				}
				// After the rename, both the title at B1 and the time-window caption in the merged
				// area at F4 are translated.
				var shipmentsSheet = TableUtils.GetSheet(app, oldLocale.GetValue(TemplateKeys.Sheet_Shipments.ToString()));
				shipmentsSheet.Name = loc.GetValue(TemplateKeys.Sheet_Shipments.ToString());
				(shipmentsSheet.Cells[1, 2] as Range).MergeArea.Value2 = loc.GetValue(TemplateKeys.Sheet_Shipments_Header.ToString());
				(shipmentsSheet.Cells[4, 6] as Range).MergeArea.Value2 = loc.GetValue(TemplateKeys.Table_Shipments_TimeWindow.ToString());
				tbShipments.Change += Globals.ThisAddIn.ChangeShipmentsTable;
				#endregion

				#region output
				var tbOutput = TableUtils.GetVstoTable(app, factory, oldLocale.GetValue(TemplateKeys.Sheet_Output.ToString()), TPTable.Output.Name());
				tbOutput.Change -= Globals.ThisAddIn.ChangeOutputTable;
				var header1 = Definitions.GetOutputHeaderList(loc);
				tbOutput.CheckColumns(header1, header1.Count);
				var outputSheet = TableUtils.GetSheet(app, oldLocale.GetValue(TemplateKeys.Sheet_Output.ToString()));
				outputSheet.Name = loc.GetValue(TemplateKeys.Sheet_Output.ToString());
				(outputSheet.Cells[1, 2] as Range).MergeArea.Value2 = loc.GetValue(TemplateKeys.Sheet_Output_Header.ToString());
				// The merged area at E3 holds the invalid-output notice. It is rewritten only when
				// it already has non-blank text, so an empty notice stays empty.
				var dr1 = (outputSheet.Cells[3, 5] as Range).MergeArea;
				if (dr1.Value2 != null && !String.IsNullOrWhiteSpace(dr1.Value2.ToString()))
				{
					dr1.Value2 = loc.GetValue(TemplateKeys.Table_Output_TextInvalidOutput.ToString());
				}
				tbOutput.Change += Globals.ThisAddIn.ChangeOutputTable;
				#endregion

				#region header configuration
				var tbConfig = TableUtils.GetVstoTable(app, factory, oldLocale.GetValue(TemplateKeys.Sheet_Configuration.ToString()), TPTable.Configuration.Name());
				tbConfig.Change -= Globals.ThisAddIn.ChangeConfigurationTable;
				// The configuration table always has exactly two columns, name and value.
				tbConfig.CheckColumns(new List<string>
				{
					loc.GetValue(TemplateKeys.Table_Configuration_Name.ToString()),
					loc.GetValue(TemplateKeys.Table_Configuration_Value.ToString())
				}, 2);
				{
					var header = Definitions.GetConfigurationRowHeaderList(loc);
					// Configuration settings are laid out as rows, so the header list is checked
					// against rows rather than columns.
					tbConfig.CheckRows(header, header.Count, false);
					var dr = tbConfig.DataBodyRange;

					if (dr != null)
					{
						// rows changed: overnight allowed
						dr.UpdateCell(loc.GetTranslationDictionary("Table_Configuration_OvernightAllowed_", oldLocale), 6, 2);
						// Validation covers header.Count rows across the two columns.
						Util.Validation.UpdateConfigurationValidation(tbConfig, header.Count, 2, loc);
					}
				}
				var configSheet = TableUtils.GetSheet(app, oldLocale.GetValue(TemplateKeys.Sheet_Configuration.ToString()));
				configSheet.Name = loc.GetValue(TemplateKeys.Sheet_Configuration.ToString());
				(configSheet.Cells[1, 2] as Range).MergeArea.Value2 = loc.GetValue(TemplateKeys.Sheet_Configuration_Header.ToString());
				tbConfig.Change += Globals.ThisAddIn.ChangeConfigurationTable;
				#endregion

				#region header errors
				var tbErrors = TableUtils.GetVstoTable(app, factory, oldLocale.GetValue(TemplateKeys.Sheet_Errors.ToString()), TPTable.Errors.Name());
				tbErrors.Change -= Globals.ThisAddIn.ChangeErrorsTable;
				var header2 = Definitions.GetOutputErrorsHeaderList(loc);
				tbErrors.CheckColumns(header2, header2.Count);
				var dr2 = tbErrors.DataBodyRange;
				// Column 2 holds error types, translated with their own dictionary, and column 3
				// uses the cell translation built at the start.
				dr2.UpdateColumns(loc.GetTranslationDictionary("Table_Errors_ErrorType_", oldLocale), 2);
				dr2.UpdateColumns(cellTranslation, 3);
				var errorsSheet = TableUtils.GetSheet(app, oldLocale.GetValue(TemplateKeys.Sheet_Errors.ToString()));
				errorsSheet.Name = loc.GetValue(TemplateKeys.Sheet_Errors.ToString());
				(errorsSheet.Cells[1, 2] as Range).MergeArea.Value2 = loc.GetValue(TemplateKeys.Sheet_Errors_Header.ToString());
				tbErrors.Change += Globals.ThisAddIn.ChangeErrorsTable;
				#endregion

				// The sheet named "Locale" keeps a fixed name in every language, and its cell A1
				// records the new locale name so the choice is saved with the workbook.
				var tbLocale = TableUtils.GetSheet(app, "Locale");
				(tbLocale.Cells[1, 1] as Range).Value2 = loc.Name;

				// Protection is restored before objectives are refreshed, so a failure there
				// leaves the renamed workbook already protected.
				wb.Protect("WORKBOOK_PASSWORD_PLACEHOLDER");
				UpdateObjectives(wb);
			}
		}

		/// <summary>
		/// Kept apart from SetCurrentLocale and called last: the workbook's data holds WPF panels,
		/// so only this method needs WPF, and where there is none the workbook is renamed and
		/// translated before it fails; SetCurrentLocale(loc, false) runs without it.
		/// </summary>
		private static void UpdateObjectives(Workbook wb)
		{
			Globals.ThisAddIn.WorkbookData[wb].UpdateObjectives();
		}

		public TemplateLocale GetLocaleByUI()
		{
			return Definitions.GetLocaleByUI();
		}

		/// <summary>
		/// Static so the language directory can be resolved without creating the singleton.
		/// </summary>
		public static String GetLanguageDirectory()
		{
			return LocaleDefinitions.GetLanguageDirectory();
		}
	}
}
