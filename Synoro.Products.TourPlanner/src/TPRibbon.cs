/*
 * Connects the Tour Planner ribbon buttons to the add-in: each button's enabled and pressed state
 * lives in a field that the ribbon reads through its get… callbacks, and the Set… methods change a
 * field and invalidate the ribbon so it queries again. A Run click validates the licence, waits
 * for any pending distance calculation, builds the optimizer input from the active workbook and
 * protects the template sheets. It then starts the optimizer with a progress window. Optimizer
 * events are marshalled onto the add-in's dispatcher and end in OnOptimizerFinished, which
 * unprotects the sheets, re-enables the controls and writes the result or reports the failure.
 */
using System;
using System.Resources;
using System.Windows;
using System.Linq;
using System.Text;
using System.Threading;
using System.ComponentModel;
using Microsoft.Office.Core;
using IRibbonControl = Microsoft.Office.Core.IRibbonControl;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Excel.Application;
using MessageBox = System.Windows.MessageBox;
using TableUtils = Synoro.Products.Common.Util.TableUtils;
using Synoro.Products.TourPlanner;
using Synoro.Products.TourPlanner.MapVisualization.UI;
using Synoro.Products.Globalization;
using Synoro.Products.Globalization.UI;
using Synoro.Products.Common.UI;
using Synoro.Products.Common.Util;
using Synoro.Products.Common.Optimizer;
using Synoro.Products.TourPlanner.UI;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model;
using Synoro.Products.Common.Util;
using Synoro.Products.TourPlanner.Properties;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Products.TourPlanner.Optimizer;
using Synoro.Products.TourPlanner.Util;

namespace Synoro.Products.TourPlanner
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TPRibbon : CommonRibbon
	{
		#region Fields
		/// <summary>
		/// Enabled and pressed states of the buttons, read by the ribbon's get… callbacks.
		/// </summary>
		private bool mRunEnabled;
		private bool mSettingsEnabled;
		private bool mVisualizationEnabled;
		private bool mObjectivesEnabled;
		private bool mDistancesEnabled;
		/// <summary>
		/// Set both by the toggle click handlers and by
		/// SetDistancesPressed/SetVisualizationPressed, and returned by
		/// GetTPDistancesChecked/GetTPVisualizeChecked.
		/// </summary>
		private bool mDistancesPressed;
		private bool mVisualizePressed;
		/// <summary>
		/// Result of the one licence check of this ribbon instance.
		/// </summary>
		private bool mLicenseChecked;
		/// <summary>
		/// Only meaningful once mLicenseChecked is true; both stay set for the lifetime of this
		/// ribbon instance.
		/// </summary>
		private bool mLicenseOk;
		#endregion

		#region Constructors

		public TPRibbon()
		{
		}
		#endregion

		#region IRibbonExtensibility Members
		/// <summary>
		/// Returns the label text for the given control.
		/// </summary>
		public string GetLabel(IRibbonControl control)
		{
			// For a control with Id "BtTPRun" this looks up the resource "TPRibbon_Label_BtTPRun".
			return GetResourceString("Label", control.Id);
		}

		/// <summary>
		/// Returns the screentip for the given control.
		/// </summary>
		public string GetScreentip(IRibbonControl control)
		{
			return GetResourceString("Screentip", control.Id);
		}

		private static string GetResourceString(string property, string name)
		{
			return ProgramGlobals.Instance.GetResourceManager().GetString(String.Format("TPRibbon_{0}_{1}", property, name));
		}

		/// <summary>
		/// Setzt den aktuellen Status von Run.
		/// </summary>
		/// <param name="flag">Status von Run.</param>
		public void SetRunEnabled(bool flag)
		{
            // Each setter stores the flag and then invalidates the whole ribbon so every get…
            // callback runs again; before the ribbon is loaded the flag is only stored and is read
            // on the first query.
            mRunEnabled = flag;
			if (this.ribbon != null)
			{
				this.ribbon.Invalidate();
			}
		}

		public void SetSettingsEnabled(bool flag)
		{
            mSettingsEnabled = flag;
			if (this.ribbon != null)
			{
				this.ribbon.Invalidate();
			}
		}

		public void SetVisualizationEnabled(bool flag)
		{
            mVisualizationEnabled = flag;
			if (this.ribbon != null)
			{
				this.ribbon.Invalidate();
			}
		}

		public void SetObjectivesEnabled(bool flag)
		{
			mObjectivesEnabled = flag;
			if (this.ribbon != null)
			{
				this.ribbon.Invalidate();
			}
		}

		public void SetDistancesEnabled(bool flag)
		{
            mDistancesEnabled = flag;
			if (this.ribbon != null)
			{
				this.ribbon.Invalidate();
			}
		}

		/// <summary>
		/// Gibt zurück, ob die Run Schaltfläche Aktiviert ist.
		/// </summary>
		/// <param name="control">Ribbon-Steuerelement.</param>
		/// <returns>ob die Run Schaltfläche Aktiviert ist.</returns>
		public bool GetTPRunEnabled(IRibbonControl control)
		{
			return this.mRunEnabled;
		}

		public bool GetTPObjectivesEnabled(IRibbonControl control)
		{
			return this.mObjectivesEnabled;
		}


		public bool GetTPSettingsEnabled(IRibbonControl control)
		{
			return this.mSettingsEnabled;
		}

		public bool GetTPVisualizeEnabled(IRibbonControl control)
		{
			return this.mVisualizationEnabled;
		}

		public bool GetTPDistancesEnabled(IRibbonControl control)
		{
			return this.mDistancesEnabled;
		}


		private bool IsLicenseValid()
		{
			// The workbook data is looked up for the active workbook, but it is only used on the
			// first call, because the licence result is cached afterwards.
			Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
			ContainerData wbdata = Globals.ThisAddIn.WorkbookData[workbook];

			UIController ctrl = new UIController();
			if (!mLicenseChecked)
			{
				// The check runs once per ribbon instance; later calls reuse mLicenseOk.
				ctrl.CheckOptimizerLicense(wbdata.Settings, out mLicenseOk);
				mLicenseChecked = true;
			}
			if (!mLicenseOk)
			{
				// A failed licence shows the licence dialog on every call, not only the first, and
				// the caller then aborts its action.
				base.RunShowLicense();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Wird ausgeführt, wenn der Run Button geklickt wird.
		/// </summary>
		/// <param name="control">Ribbon-Steuerlement.</param>
		public void OnTPRunClicked(IRibbonControl control)
		{
			// While a cell is still being edited, Enter commits it, so the typed value is in the
			// sheet before the input data is read.
			if (this.IsEditing())
			{
				SendKeys.SendWait("{ENTER}");
			}
			Globals.ThisAddIn.DeleteChangeTextInOutputSheet();

			Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
			ContainerData wbdata = Globals.ThisAddIn.WorkbookData[workbook];

			UIController ctrl = new UIController();

			// Test, ob Lizenz noch valide ist
			if (!IsLicenseValid())
			{
				return;
			}

			DistanceMatrixCtrl distancesCtrl = wbdata.DistancesCtrl;
			
			// Falls die Berechnung der Entfernungen/Dauern noch nicht geladen ist...
			if (distancesCtrl.IsProcessing())
			{
				// ...wird gewartet...
				GeocodingWaitWindow window = new GeocodingWaitWindow(distancesCtrl);
				// The wait dialog returning false cancels the run before any state on the workbook
				// data is replaced.
				if (!(bool)window.ShowDialog())
				{
					// ...und der Vorgang abgebrochen.
					return;
				}
			}
			
			// Each run gets a fresh randomly named path under the temp folder for its input and
			// output files, so runs on different workbooks do not share files.
			wbdata.Files = new DataFiles(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			// The wrapper, run window and workbook are stored on the container so the event
			// handlers can reach them through UserState.
			wbdata.OptWrapper = new OptimizerWrapper(wbdata.Files, wbdata.Settings);
			wbdata.RunWindow = new RunWindow();
			wbdata.Workbook = workbook;

			string exceptionMessage;
			int tableRow, tableCol;
			string ridExtension;
            // On failure input is null and the out values name the message, table position and
            // extension that ViewErrorMessage uses to point at the faulty cell.
            InputData input = ctrl.GenerateInputData(wbdata.Files.InputFileName, out exceptionMessage, out tableRow, out tableCol, out ridExtension, true);
			if (input == null)
			{
                ExcelTools.ViewErrorMessage(Globals.ThisAddIn.Application, Globals.Factory, "synoro Tour Planner", exceptionMessage, ridExtension, tableRow, tableCol);
				return;
			}

			// Only Run, Settings and Objectives are disabled here; the distances and map toggles
			// stay usable during the run.
			ActivateControls(false);

            Application app = Globals.ThisAddIn.Application;
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();

            // The template sheets stay protected while the optimizer runs; OnOptimizerFinished
            // unprotects the same five sheets.
            TableUtils.ProtectSheet(app, locale.GetValue(TemplateKeys.Sheet_Configuration.ToString()));
            TableUtils.ProtectSheet(app, locale.GetValue(TemplateKeys.Sheet_Transporters.ToString()));
            TableUtils.ProtectSheet(app, locale.GetValue(TemplateKeys.Sheet_Shipments.ToString()));
            TableUtils.ProtectSheet(app, locale.GetValue(TemplateKeys.Sheet_Output.ToString()));
            TableUtils.ProtectSheet(app, locale.GetValue(TemplateKeys.Sheet_Errors.ToString()));

            Microsoft.Office.Interop.Excel.Worksheet sheet = TableUtils.GetSheet(app, locale.GetValue(TemplateKeys.Sheet_Errors.ToString()));
            // The workbook protection is lifted just long enough to make a visible errors sheet
            // very hidden, and is then restored with structure protection on and window protection
            // off.
            if (sheet.Visible == XlSheetVisibility.xlSheetVisible)
            {
                // unblock visible errors sheet, as hiding mechanisms via HideObjects don't work
                Globals.ThisAddIn.Application.ActiveWorkbook.Unprotect("WORKBOOK_PASSWORD_PLACEHOLDER");
                new PExcelObject(sheet)["Visible"] = XlSheetVisibility.xlSheetVeryHidden;
                Globals.ThisAddIn.Application.ActiveWorkbook.Protect("WORKBOOK_PASSWORD_PLACEHOLDER", true, false);
            }

			// The handlers get the wrapper as sender and recover this workbook's container from
			// UserState, so several workbooks can each have their own run.
			wbdata.OptWrapper.UserState = wbdata;
			wbdata.OptWrapper.Input = input;
			// The optimizer raises these events off the UI thread, so each handler runs its work
			// through the add-in dispatcher's Invoke before touching Excel or windows.
			wbdata.OptWrapper.OnFinished += new OptimizerFinished((object s, RunWorkerCompletedEventArgs e1) =>
				{
					Globals.ThisAddIn.GetDispatcher().Invoke(new Action(
						delegate { OnOptimizerFinished(s, e1); }
					));
				}
			);

			wbdata.OptWrapper.OnOutputAvailable += new OptimizerOutputAvailable((object s, EventArgs e1) =>
				{
					Globals.ThisAddIn.GetDispatcher().Invoke(new Action(
						delegate { OnOptimizerOutputAvailable(s, e1); }
					));
				}
			);

			// Cancelling the run window stops the optimizer on the dispatcher thread; the false
			// argument is passed through unchanged.
			wbdata.RunWindow.OnCancel += new EventHandler((object s, EventArgs e1) =>
				{
					Globals.ThisAddIn.GetDispatcher().Invoke(new Action(
							delegate { wbdata.OptWrapper.StopOptimizer(false); }
						)
					);
				}
			);

			// All handlers are attached before the optimizer starts, so no output or finish event
			// can arrive unhandled.
			wbdata.RunWindow.StartAndShow(wbdata.OptWrapper.Timeout);
			wbdata.OptWrapper.StartOptimizer();
		}

        public void OnTPObjectivesClicked(IRibbonControl control)
        {
            Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            ContainerData wbdata = Globals.ThisAddIn.WorkbookData[workbook];
            if (wbdata != null)
            {
                TemplateLocale locale = ProgramGlobals.Instance.GetLocaleByUI();

                // The objective names are localized with the UI locale each time the window opens,
                // so a language change shows up on the next open.
                ObservableCollection<ObjectiveItem> items = wbdata.Objectives.Items;
                foreach (ObjectiveItem item in items)
                {
                    item.ObjectiveNameLocalized = locale.GetValue(item.ObjectiveName);
                }

                ObjectiveWindow window = new ObjectiveWindow(wbdata.Objectives);
                window.ShowDialog();
            }
        }

        #region Editors
        /// <summary>
		/// Wird ausgeführt, wenn der Language-editor geklickt wird.
		/// </summary>
		/// <param name="control">Ribbon-Steuerlement.</param>
		public void OnTPLanguageEditorClicked(IRibbonControl control)
		{
			TemplateLocale currentLocale = ProgramGlobals.Instance.GetCurrentLocale();
			// The editor is given all TemplateKeys names as the editable keys and the current Run
			// state; the locale is only switched when the editor reports UpdateLocale.
			TemplateLocaleEditor editor = new TemplateLocaleEditor("synoro Tour Planner", typeof(TemplateKeys).GetEnumNames().ToList(),
                    ProgramGlobals.GetLanguageDirectory(),
                    ProgramGlobals.Instance.GetCurrentCulture(),
					currentLocale,
					this.mRunEnabled);
			editor.ShowDialog();

			if (editor.UpdateLocale)
			{
                ProgramGlobals.Instance.SetCurrentLocale(editor.CurrentLocale, true);
			}
		}

		/// <summary>
		/// Wird ausgeführt, wenn der Settings-Button geklickt wird.
		/// </summary>
		/// <param name="control">Ribbon-Steuerlement.</param>
		public void OnTPSettingsClicked(IRibbonControl control)
		{
			Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            if (Globals.ThisAddIn.WorkbookData.ContainsKey(workbook))
			{
                ContainerData wbdata = Globals.ThisAddIn.WorkbookData[workbook];
				// The window works on a new PlannerSettings built from the current one; the
				// workbook's settings are replaced only when the dialog returns true.
				SettingsWindow window = new SettingsWindow(new PlannerSettings(wbdata.Settings));
                if (window.ShowDialog() == true)
                {
                    wbdata.Settings = window.Settings;
                }
			}
		}
		#endregion

        /// <summary>
        /// Wird ausgeführt, wenn der Berechnungen anzeigen geklickt wird.
        /// </summary>
        /// <param name="control">Ribbon-Steuerlement.</param>
        public void OnTPDistancesClicked(IRibbonControl control, bool pressed)
        {
			// Test, ob Lizenz noch valide ist
			if (!IsLicenseValid())
			{
				return;
			}
            
            // With an invalid licence the method returns before this, so the stored pressed state
            // keeps its previous value.
            Globals.ThisAddIn.ChangeVisibilityDistancesCtrl(pressed);

            // somit wird der Status des Buttons gespeichert und damit bei Workbookwechsel wiederhergestellt
            this.mDistancesPressed = pressed;
        }

        /// <summary>
        /// Wird ausgeführt, wenn der Visualize-Button geklickt wird.
        /// </summary>
        /// <param name="control">Ribbon-Steuerlement.</param>
        public void OnTPVisualizeClicked(IRibbonControl control, bool pressed)
        {
			// Test, ob Lizenz noch valide ist
			if (!IsLicenseValid())
			{
				return;
			}
            Globals.ThisAddIn.ChangeVisibilityVisualizationCtrl(pressed);

            // somit wird der Status des Buttons gespeichert und damit bei Workbookwechsel wiederhergestellt
            this.mVisualizePressed = pressed;
        }


        /// <summary>
        /// Wird ausgeführt, wenn der Info-Button geklickt wird.
        /// </summary>
        /// <param name="control">Ribbon-Steuerelement.</param>
        public void OnTPInstructionsClicked(IRibbonControl control)
        {
            HelpWindow window = new HelpWindow();
            window.ShowDialog();
        }

        public void SetDistancesPressed(bool flag)
        {
            this.mDistancesPressed = flag;
            if (this.ribbon != null)
            {
                this.ribbon.Invalidate();
            }
        }

        public void SetVisualizationPressed(bool flag)
        {
            this.mVisualizePressed = flag;
            if (this.ribbon != null)
            {
                this.ribbon.Invalidate();
            }
        }

        public bool GetTPVisualizeChecked(IRibbonControl control)
        {
            return mVisualizePressed;
        }

        public bool GetTPDistancesChecked(IRibbonControl control)
        {
            return mDistancesPressed;
        }

		void OnOptimizerOutputAvailable(object s, EventArgs e1)
		{
			// ProcessOutput is shown in the run window, with known message codes first replaced by
			// their localized text.
			OptimizerWrapper optWrapper = s as OptimizerWrapper;
			ContainerData wbdata = optWrapper.UserState as ContainerData;

			string output = optWrapper.ProcessOutput;
			string outputLocalized = output;

			ResourceManager resourceManager = ProgramGlobals.Instance.GetResourceManager();
            // Output starting with "ERROR" or "LIC" is itself a resource key; "MSG_…" codes do not
            // start with "LIC", so they reach the branches below.
            if (output.StartsWith("ERROR") || output.StartsWith("LIC"))
            {
                outputLocalized = resourceManager.GetString(output);
            }
            else if (output.StartsWith("MSG_HW_ID"))
            {
                // "MSG_HW_ID" has 9 characters, so Substring(10) keeps what follows the code and
                // the one separator character after it.
                outputLocalized = resourceManager.GetString("MSG_HW_ID") + output.Substring(10);
            }
            else if (output.StartsWith("MSG_LIC_EXPIREDATE"))
            {
                // "MSG_LIC_EXPIREDATE" has 18 characters, so Substring(19) keeps the text after
                // the code and its separator.
                outputLocalized = resourceManager.GetString("MSG_LIC_EXPIREDATE") + output.Substring(19);
            }

			wbdata.RunWindow.SetOutputText(outputLocalized);
		}

		/// <summary>
		/// Wird ausgeführt, wenn der Optimierer fertig ist.
		/// </summary>
		/// <param name="sender">Einstiegsparameter.</param>
		/// <param name="e">Einstiegsparameter.</param>
		void OnOptimizerFinished(object sender, RunWorkerCompletedEventArgs e)
		{
			// Controls are re-enabled and the sheets unprotected before the outcome is checked, so
			// every outcome below leaves the workbook editable again.
			ActivateControls(true);
			OptimizerWrapper optWrapper = sender as OptimizerWrapper;
			ContainerData wbdata = optWrapper.UserState as ContainerData;
			wbdata.IsDirty = false;
			wbdata.RunWindow.Close();

            Application excel = Globals.ThisAddIn.Application;
            TemplateLocale locale = ProgramGlobals.Instance.GetCurrentLocale();

            TableUtils.UnProtectSheet(excel, locale.GetValue(TemplateKeys.Sheet_Configuration.ToString()));
            TableUtils.UnProtectSheet(excel, locale.GetValue(TemplateKeys.Sheet_Transporters.ToString()));
            TableUtils.UnProtectSheet(excel, locale.GetValue(TemplateKeys.Sheet_Shipments.ToString()));
            TableUtils.UnProtectSheet(excel, locale.GetValue(TemplateKeys.Sheet_Errors.ToString()));
            TableUtils.UnProtectSheet(excel, locale.GetValue(TemplateKeys.Sheet_Output.ToString()));


			if (optWrapper.OptimizationSuccess)
			{
				string processOutput = optWrapper.ProcessOutput;
				// A successful run whose output contains "No Solution available" skips writing and
				// only shows the no-result message.
				if (processOutput.IndexOf("No Solution available") < 0)
				{
                    Util.TableUtils.DeleteDataInOutputTable(wbdata.Workbook);
                    Util.TableUtils.DeleteDataInErrorsTable(wbdata.Workbook);

					// Infeasibility is judged only on the output after "Optimization finished": an
					// "Invalidity" there sets the flag passed to DisplayOptimizerOutput.
					bool infeasability = optWrapper.ProcessOutput.Substring(optWrapper.ProcessOutput.IndexOf("Optimization finished")).Contains("Invalidity");

					UIController ctrl = new UIController();
					string displayMessage;
					Output output = ctrl.DisplayOptimizerOutput(wbdata.Workbook, wbdata.Files.OutputFileName, optWrapper.Input, infeasability, out displayMessage);
					// Without the result sheet or its table nothing was written and nothing is shown.
					if (output == null)
						return;
					output.Input = optWrapper.Input;
					// Map in der Visualisierung aktualisieren
					Globals.ThisAddIn.UpdateMapView(output, wbdata.Workbook);
					return;
				}
				MessageBox.Show(Resources.MsgBox_NoResultDelivered_Text, "synoro Tour Planner", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			else if (optWrapper.LicenseError)
			{
				// A licence failure shows the licence dialog instead of an error message.
				base.RunShowLicense();
				return;
			}
			else
			{
				// The message collects the termination text, then the error's message and stack
				// trace, and one level of inner exception if present.
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(Resources.MsgBox_OptimizationTermationResult_Text);
				if (e.Error != null)
				{
					Exception ex = e.Error as Exception;
					sb.AppendLine(ex.Message);
					sb.AppendLine(ex.StackTrace.ToString());
					if (ex.InnerException != null)
					{
						Exception inEx = ex.InnerException as Exception;
						sb.AppendLine(inEx.Message);
						sb.AppendLine(inEx.StackTrace.ToString());
					}
				}
				//do not throw an exception
				MessageBox.Show(string.Format(Resources.MsgBox_OptimizationTerminated_Text, sb), "synoro Tour Planner", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
		}

		/// <summary>
		/// Aktualisiert die Visualisierung am die Daten im Excel-Blatt.
		/// </summary>
		private void UpdateVisualizationFromData()
		{
			Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
			ContainerData data = Globals.ThisAddIn.WorkbookData[workbook];

			UIController ctrl = new UIController();
			string exceptionMessage, ridExtension;
			int tableRow, tableCol;
            if (ctrl.GenerateInputData("", out exceptionMessage, out tableRow, out tableCol, out ridExtension, false) == null)
			{
                ExcelTools.ViewErrorMessage(Globals.ThisAddIn.Application, Globals.Factory, "synoro Tour Planner", exceptionMessage, ridExtension, tableRow, tableCol);
				return;
			}
		}
		#endregion

		#region Helpers
		protected override Bitmap GetCustomizedImage(IRibbonControl control)
		{
			// Ids not listed here return null.
			switch (control.Id)
            {
				case "BtTPRun":
					return new Bitmap(Resources.icon_run);
				case "BtTPSettings":
					return new Bitmap(Resources.icon_settings);
				case "BtTPLanguageEditor":
					return new Bitmap(Resources.icon_lang_editor);
				case "BtTPInstructions":
					return new Bitmap(Resources.icon_help_info);
				case "TBTPDistances":
					return new Bitmap(Resources.icon_tp_distancematrix);
				case "TBTPVisualize":
					return new Bitmap(Resources.icon_tp_map);
				case "BtTPObjectives":
					return new Bitmap(Resources.icon_tp_objective);
			}
			return null;

		}

		/// <summary>
		/// Returns true while a cell is in edit mode: a non-interactive Excel counts as not
		/// editing, and otherwise switching Interactive off throws during cell editing, which the
		/// catch reports as editing.
		/// </summary>
		public bool IsEditing()
		{
			Application app = Globals.ThisAddIn.Application;
			if (!app.Interactive)
				return false;

			try
			{
				app.Interactive = false;
				app.Interactive = true;
				return false;
			}
			catch
			{
				return true;
			}
		}
		#endregion

		#region Ribbon UI
		protected override string GetCustomizedUI()
		{
			// The ribbon XML is read from the embedded resource of that name.
			return GetResourceText("Synoro.Products.TourPlanner.TPRibbon.xml");
		}

		/// <summary>
		/// Setzt den aktuellen Status aller Buttons.
		/// </summary>
		/// <param name="flag">Status aller Buttons.</param>
		public void SetActive(bool flag)
		{
			// Unlike ActivateControls, this also switches the distances and map toggles.
			SetRunEnabled(flag);
			SetSettingsEnabled(flag);
			SetDistancesEnabled(flag);
			SetVisualizationEnabled(flag);
            SetObjectivesEnabled(flag);
		}

		public void ActivateControls(bool flag)
		{
			SetRunEnabled(flag);
			SetSettingsEnabled(flag);
            SetObjectivesEnabled(flag);
			ribbon.Invalidate();
		}
		#endregion
	}
}
