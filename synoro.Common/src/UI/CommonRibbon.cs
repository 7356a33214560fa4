/*
 * Supplies the Excel ribbon callbacks shared by the add-ins. GetCustomUI merges the derived
 * add-in's ribbon XML into the common synoro tab, and the other public methods answer the ribbon's
 * label, tip, image, visibility and button callbacks for the shared General buttons. Duplicate
 * loads are detected with atoms in the process's local atom table, one per product name and one
 * shared marker. The first add-in to build its ribbon registers both, a second copy of the same
 * product gets no ribbon, and a later synoro product that finds the shared marker drops the
 * General group so that License and About appear once.
 */
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;
using Synoro.Products.Common.Properties;
using Synoro.Products.Common.UI;
using Microsoft.Win32;

namespace Synoro.Products.Common.UI
{
    /// <summary>
    /// Commonly used ribbon file. This combines all necessary methods used by our Excel add-ins into a single one
    /// </summary>
    [ComVisible(true)]
    public abstract class CommonRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// Set by Ribbon_Load, the ribbon's onLoad callback; ActivateTab needs it to be set first.
        /// </summary>
        protected IRibbonUI ribbon;

        /// <summary>
        /// False until SetVisible(true), so the synoro tab starts hidden; SetVisible only stores
        /// the flag, which the ribbon reads through GetVisible when it queries that callback.
        /// </summary>
        private bool mVisible;
        /// <summary>
        /// Base name of the atoms. AddAtom and FindAtom use the calling process's local atom table,
        /// so every add-in in the same Excel process sees them, and FindAtom returns 0 when the
        /// name is absent.
        /// </summary>
        private const string AtomName = "INOLAEXCELPLUGININSTALLED";
        [DllImport("kernel32.dll", EntryPoint = "AddAtom")]
        private static extern ushort AddAtom(string lpString);
        [DllImport("kernel32.dll", EntryPoint = "FindAtom", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern ushort FindAtom(string lpString);

        public void ActivateTab(string tab)
        {
            ribbon.ActivateTabQ(tab, "synoro Namespace");
        }

        public string GetCustomUI(string ribbonID)
        {
            // An empty string gives Excel no customisation, so a second copy of the same product
            // adds nothing to the ribbon. This check runs first, so it registers the product atom
            // before the shared one.
            if (IsSamePluginAlreadyLoaded())
                return "";

            string customUI = GetCustomizedUI();
            string mainUI = GetResourceText("Synoro.Products.Common.UI.CommonRibbon.xml");
            // Whether the shared marker already exists decides whether the General group is kept
            // in the merge.
            return MergeResources(mainUI, customUI, IsinolaPluginAlreadyLoaded());
        }

        private string MergeResources(string mainRes, string subRes, bool libAlreadyLoaded)
        {
            string tabid = "<tab idQ=\"arln:rxtabinola\" label=\"synoro\" getVisible=\"GetVisible\" keytip=\"Y99\">";
            // Both texts must contain this exact opening tag, attribute order and spacing
            // included; otherwise the add-in's XML is used alone and the common parts are lost.
            if (!mainRes.Contains(tabid) || !subRes.Contains(tabid))
                return subRes;
            int idx = mainRes.IndexOf(tabid) + tabid.Length;
            int subidx = subRes.IndexOf(tabid) + tabid.Length;
            int subidx2 = subRes.IndexOf("</tab>", subidx);
            // The add-in's tab content, up to its first closing tab tag, goes right after the
            // common opening tag, ahead of the common controls. For example, main "<tab …>G</tab>"
            // and sub "<tab …>X</tab>" give "<tab …>XG</tab>".
            string toAdd = subRes.Substring(subidx, subidx2 - subidx);
            string res =  mainRes.Insert(idx, toAdd);
            if (libAlreadyLoaded)
            {
                tabid = "<group idQ=\"arln:groupGeneral\" label=\"synoro\">";
                subidx = res.IndexOf(tabid) + tabid.Length;
                subidx2 = res.IndexOf("</group>", subidx);
                // Only the group's children are removed; the empty General group element stays in
                // the result.
                res =  res.Remove(subidx, subidx2 - subidx);
            }
            return res;
        }

        protected abstract string GetCustomizedUI();

        public void SetVisible(bool flag)
        {
            mVisible = flag;
        }

        public string GetCommonLabel(IRibbonControl Control)
        {
            switch (Control.Id)
            {
                case "BtGeneralLicense":
                    return CommonResources.CommonRibbon_BtGeneralLicense_Label;

                case "BtGeneralAbout":
                    return CommonResources.CommonRibbon_BtGeneralAbout_Label;
            }
            // Unknown control IDs get an empty label, as they do in the other text callbacks
            // below.
            return "";
        }

        public string GetCommonScreentip(IRibbonControl Control)
        {
            switch (Control.Id)
            {
                case "BtGeneralLicense":
                    return CommonResources.CommonRibbon_BtGeneralLicense_Screentip;

                case "BtGeneralAbout":
                    return CommonResources.CommonRibbon_BtGeneralAbout_Screentip;
            }
            return "";
        }

        public string GetCommonSupertip(IRibbonControl Control)
        {
            switch (Control.Id)
            {
                case "BtGeneralAbout":
                    return CommonResources.CommonRibbon_BtGeneralAbout_Supertip;
            }
            return "";
        }

        public bool GetVisible(IRibbonControl control)
        {
            return mVisible;
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            ribbon = ribbonUI;
        }

        public virtual Bitmap GetImage(IRibbonControl control)
        {
            // Each call returns a new Bitmap copied from the resource; IDs other than the two
            // General buttons go to GetCustomizedImage, which returns null unless overridden.
            switch (control.Id)
            {
                case "BtGeneralLicense":
                    return new Bitmap(CommonResources.license_symbol_48x48);
                case "BtGeneralAbout":
                    return new Bitmap(CommonResources.synoro_48x48);
            }
            return GetCustomizedImage(control);
        }

        protected virtual Bitmap GetCustomizedImage(IRibbonControl control)
        {
            return null;
        }

        public void OnLicenseClicked(IRibbonControl control)
        {
            RunShowLicense();
        }

        protected void RunShowLicense()
        {
            // The current-user hive is tried first, and the local-machine hive only when that key
            // is missing.
            string keyName = "Software\\synoro\\Excel Licensing";

            bool error = true;
            RegistryKey licensingInfo = RegistryExtensions.GetKey(true, keyName);
            if (licensingInfo == null)
                licensingInfo = RegistryExtensions.GetKey(false, keyName);
            if (licensingInfo != null)
            {
                string path = RegistryExtensions.GetValue<string>(licensingInfo, "Path", "");
                if (path != "" && File.Exists(path))
                {
                    // Without the shell, Path must name an executable file rather than a document.
                    Process proc = Process.Start(new ProcessStartInfo()
                    {
                        FileName = path,
                        UseShellExecute = false
                    });
                    // Success means the process is still running right after start, so a launcher
                    // that exits at once is reported with the warning.
                    if (!proc.HasExited)
                        error = false;
                }
            }
            if (error)
                MessageBox.Show(CommonResources.CommonRibbon_LicensingStartError_Message, CommonResources.LicenseWindow_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void OnAboutClicked(IRibbonControl control)
        {
            AboutWindow wnd = new AboutWindow();
            wnd.ShowDialog();
        }

        /// <summary>
        /// Returns the text content of an embedded resource
        /// </summary>
        /// <param name="resourceName">Qualified Resource Name</param>
        /// <returns></returns>
        protected string GetResourceText(string resourceName)
        {
            string ribbonText = GetResource(resourceName, GetType().Assembly);
            if (ribbonText == null)
            {
                // it could be located in a different assembly, e. g. this one
                Assembly runningasm = Assembly.GetCallingAssembly();
                ribbonText = GetResource(resourceName, runningasm);
            }
            return ribbonText;
        }

        private string GetResource(string resourceName, Assembly asm)
        {
            string[] resourceNames = asm.GetManifestResourceNames();

            for (int i = 0; i < resourceNames.Length; ++i)
            {
                // Names match case-insensitively and the first match is read to the end; null
                // means no resource of that name exists.
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Compares connected add-ins whose description contains "synoro" with this assembly name
        /// reduced by dropping ".Products." and spaces. For example, "Synoro.Products.Foo"
        /// becomes "synorofoo". Atom names compare case-insensitively, so the mixed-case name on
        /// the fallback paths finds the same atom. If nothing matches, no atom is registered and
        /// the method returns false.
        /// </summary>
        private bool IsSamePluginAlreadyLoaded()
        {
            Excel.Application excelApp = GetExcelApplication();
            string prodName = GetType().Assembly.GetName().Name;
            try
            {
                if (excelApp.COMAddIns == null)
                {
                    var nm = prodName.Replace(".Products.", " ").Replace(" ", "");
                    return CheckSpecificPlugin(prodName, nm);
                }
                foreach (COMAddIn addin in excelApp.COMAddIns)
                {
                    string addInDesc = addin.Description.ToLower();

                    if (addin.Connect && addInDesc.Contains("synoro"))
                    {
                        string addInName = addInDesc.Replace(".products.", " ").Replace(" ", "");
                        string prodName2 = prodName.Replace(".Products.", " ").Replace(" ", "").ToLower();
                        // For example, a connected add-in described as "Synoro Foo" becomes
                        // "synorofoo", which matches the assembly name "Synoro.Products.Foo".
                        if (addInName == prodName2)
                        {
                            return CheckSpecificPlugin(prodName, addInName);
                        }
                    }
                }
            }
            catch
            {
                var nm = prodName.Replace(".Products.", " ").Replace(" ", "");
                return CheckSpecificPlugin(prodName, nm);
            }
            return false;
        }

        /// <summary>
        /// Finds or registers the shared atom only when a connected add-in mentions "synoro" or
        /// the add-in list cannot be read.
        /// </summary>
        private bool IsinolaPluginAlreadyLoaded()
        {
            Excel.Application excelApp = GetExcelApplication();
            string prodName = GetType().Assembly.GetName().Name;
            try
            {
                if (excelApp.COMAddIns == null)
                {
                    return CheckGeneralPlugin();
                }
                foreach (COMAddIn addin in excelApp.COMAddIns)
                {
                    string addInDesc = addin.Description.ToLower();

                    if (addin.Connect && addInDesc.Contains("synoro"))
                    {
                        // Returns at the first connected synoro add-in, so the shared atom is
                        // checked once; if none is connected, the method returns false without
                        // registering it.
                        return CheckGeneralPlugin();
                    }
                }
            }
            catch
            {
                return CheckGeneralPlugin();
            }
            return false;
        }

        private static bool CheckSpecificPlugin(string asmName, string prodName)
        {
            // A found atom means this product already built its ribbon in this process, so the
            // user is warned; otherwise the atom is added and the first load continues.
            if (FindAtom(AtomName + "_" + prodName) != 0)
            {
                MessageBox.Show(string.Format(CommonResources.CommonRibbon_PluginInstalledTwice_Message, asmName), asmName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }
            AddAtom(AtomName + "_" + prodName);
            return false;
        }

        private static bool CheckGeneralPlugin()
        {
            if (FindAtom(AtomName) != 0)
            {
                return true;
            }
            AddAtom(AtomName);
            return false;
        }

        private static Excel.Application GetExcelApplication()
        {
            try
            {
                // Uses the running Excel instance from the running object table; if that fails, a
                // new COM instance is created from the class ID.
                return (Excel.Application)Marshal.GetActiveObject("Excel.Application");
            }
            catch
            {
                return (Excel.Application)Activator.CreateInstance(
                    Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            }
        }
    }
}
