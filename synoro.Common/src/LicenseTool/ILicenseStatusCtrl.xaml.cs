using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using Synoro.Products.Common.LicenseTool;
using Synoro.Products.Common.Properties;
using Synoro.Products.Common.Util;
using Synoro.Products.Common.Xaml;

namespace Synoro.Products.Common.LicenseTool
{
    /// <summary>
    /// Interaction logic for ILicenseStatusCtrl.xaml
    /// </summary>
    public abstract partial class ILicenseStatusCtrl : UserControl
    {
        /// <summary>
        /// The parent
        /// </summary>
        protected IMainLicenseCtrl mParent;

        /// <summary>
        /// Points at the mailto hyperlink built from the invalid-license resource block, so its
        /// target can be set after the inlines are created.
        /// </summary>
        private Hyperlink mHLMailTo;

        /// <summary>
        /// Initializes a new instance of the <see cref="ILicenseStatusCtrl" /> class.
        /// </summary>
        /// <param name="wnd">The WND.</param>
        public ILicenseStatusCtrl(IMainLicenseCtrl wnd)
        {
            this.mParent = wnd;
            InitializeComponent();

            // The converter turns the resource string into inline content; the hyperlink named
            // HLMailTo is then looked up inside that content, so the resource must contain an
            // element with that name or the next lines fail.
            Inline b = new StringToInlineConverter() { Container = this }.Transform(CommonResources.ILicenseStatusCtrl_InvalidLicense_Block);
            this.TBInvalidLicense.Inlines.Add(b);
            this.mHLMailTo = XamlHelper.FindChild<Hyperlink>(b, "HLMailTo");

            this.TBAppName.Text = GetApplicationName();
            // The subject names the application and the productive license, so a sales mail
            // identifies which product is asked about.
            this.mHLMailTo.NavigateUri = new Uri(String.Format("mailto:sales@vendor.example?subject=synoro {0} - {1}", GetApplicationName(), CommonResources.ProductiveLicense));                   

            string validmsg;
            // The license is checked against the optimizer executable in the product's
            // installation folder, not against this add-in.
            if (LicenseChecker.CheckLicense(System.IO.Path.Combine(LicenseChecker.GetInstallationPath(GetApplicationName()), GetOptimizerExecutable()), out validmsg))
            {
                this.ValidPanel.Visibility = System.Windows.Visibility.Visible;

                // Carriage returns are stripped so that both "\r\n" and "\n" line endings split
                // into the same parts.
                validmsg = validmsg.Replace("\r", "");                
                // The first line is shown as the validity message and the second as the time; a
                // message with fewer than two lines throws here.
                var split = validmsg.Split(new char[] { '\n' });
                this.TBValidMessage.Text = split[0];
                this.TBValidTime.Text = split[1];
            }          
            else
            {
                // Only an invalid license offers the import button.
                this.InvalidPanel.Visibility = System.Windows.Visibility.Visible;
                this.BtImportLicense.Visibility = System.Windows.Visibility.Visible;
            }
        }


        /// <summary>Gets the name of the application.</summary>
        /// <returns></returns>
        protected abstract string GetApplicationName();

        /// <summary>Gets the name of the optimizer executable.</summary>
        /// <returns></returns>
        protected abstract string GetOptimizerExecutable();

        /// <summary>
        /// Gets the import license control.
        /// </summary>
        /// <returns>the instance of IImportLicenseCtrl to use</returns>
        protected abstract IImportLicenseCtrl GetImportLicenseCtrl();

        #region Event Handlers

        /// <summary>
        /// Handles the RequestNavigate event of the hyperlink Control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.RequestNavigateEventArgs"/> instance containing the event data.</param>
        protected void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The navigation is handled here so that mail links can go through MAPI instead of the
            // default handler.
            HyperlinkNavigator.Open(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// Handles the Click event of the BtImportLicense control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        protected void BtImportLicense_Click(object sender, RoutedEventArgs e)
        {
            // The status view is replaced by the import control; the registry state is recorded
            // between removing one and adding the other.
            this.mParent.StatusGrid.Children.Clear();
            LicenseChecker.SetRegistryLicenseState(this.GetApplicationName(), AccessReason.IMPORT_LICENSE);
            this.mParent.StatusGrid.Children.Add(this.GetImportLicenseCtrl());
        }


        #endregion
    }
}
