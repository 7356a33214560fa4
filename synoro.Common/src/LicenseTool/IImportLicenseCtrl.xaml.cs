/*
 * Lets the user pick a license file, copies it into the product's folder under common application
 * data and asks the product executable whether it is valid. An invalid file is rolled back to the
 * previous copy. A valid file, or the already-imported button, records state 2 and puts the status
 * control into the parent's StatusGrid, while reacquire records state 0 and returns to the acquire
 * control.
 */
using Synoro.Products.Common.Properties;
using Synoro.Products.Common.Util;
using Synoro.Products.Common.Xaml;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Synoro.Products.Common.LicenseTool
{
	public abstract partial class IImportLicenseCtrl : UserControl
	{
		protected IMainLicenseCtrl mParent;
		private Run mRnAppName1;
		public IImportLicenseCtrl(IMainLicenseCtrl wnd)
		{
			mParent = wnd;
			InitializeComponent();
			Inline intro = new StringToInlineConverter() { Container = this }.Transform(CommonResources.IImportLicenseCtrl_TBIntro_Block);
			TBIntro.Inlines.Add(intro);
			mRnAppName1 = intro.FindChild<Run>("RnAppName1");
			mRnAppName1.Text = GetApplicationName();
		}

		protected abstract string GetApplicationName();
		protected abstract string GetOptimizerExecutable();
		protected abstract string GetLicenseFileName();
		protected abstract string GetLicensePathExtension();
		protected abstract ILicenseStatusCtrl GetLicenseStatusCtrl();
		protected abstract IAcquireLicenseCtrl GetAcquireLicenseCtrl();

		protected void BtnSelectLicensePath_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new OpenFileDialog
			{
				DefaultExt = ".dat",
				Filter = string.Format("{0} (.dat) |*.dat", CommonResources.LicenseFile),
				CheckFileExists = true,
				CheckPathExists = true,
				RestoreDirectory = true,
				Multiselect = false,
				Title = CommonResources.Dlg_SelectLicenseFile
			};

			var result = dlg.ShowDialog();
			// ShowDialog returns a nullable bool; only an explicit true fills the path, so
			// cancelling keeps the previous text.
			if (result.HasValue && result.Value)
			{
				TBLicensePath.Text = dlg.FileName;
			}
		}

		protected void BtImportLicense_Click(object sender, RoutedEventArgs e)
		{
			string currentFile = TBLicensePath.Text;
			if (!File.Exists(currentFile))
			{
				MessageBox.Show(CommonResources.IImportLicenseCtrl_LicensePathError_Message, CommonResources.LicenseWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
				TBLicensePath.Focus();
				return;
			}

			string executablePath = Path.Combine(LicenseChecker.GetInstallationPath(GetApplicationName()), GetOptimizerExecutable());

			// GetLicensePathExtension names a subfolder of common application data, which is
			// created if absent.
			string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GetLicensePathExtension());
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
			string target = Path.Combine(dir, GetLicenseFileName());
			// An existing license is copied to the target name plus _before_ and today's
			// yyyy-MM-dd date, so license.dat becomes license.dat_before_ followed by the date; a
			// second import on the same day overwrites that backup.
			if (File.Exists(target))
			{
				File.Copy(target, target + "_before_" + DateTime.Now.ToString("yyyy-MM-dd"), true);
			}

			File.Copy(currentFile, target, true);

			string message;
			// The new file must already be in place, since validity comes from the executable's
			// --licStatus output.
			bool IsValid = LicenseChecker.CheckLicense(executablePath, out message);

			if (!IsValid)
			{
				// Restores the backup and deletes it, or deletes the copied file if there is no
				// backup; a successful import keeps the backup.
				if (File.Exists(target + "_before_" + DateTime.Now.ToString("yyyy-MM-dd")))
				{
					File.Copy(target + "_before_" + DateTime.Now.ToString("yyyy-MM-dd"), target, true);
					File.Delete(target + "_before_" + DateTime.Now.ToString("yyyy-MM-dd"));
				}
				else
				{
					File.Delete(target);
				}
				MessageBox.Show(CommonResources.IImportLicenseCtrl_InvalidLicense_Message, CommonResources.LicenseWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			mParent.StatusGrid.Children.Clear();
			// State 2 makes later starts open the status control.
			LicenseChecker.SetRegistryLicenseState(GetApplicationName(), 2);
			mParent.StatusGrid.Children.Add(GetLicenseStatusCtrl());
		}

		protected void BtLicenseAlreadyImported_Click(object sender, RoutedEventArgs e)
		{
			mParent.StatusGrid.Children.Clear();
			LicenseChecker.SetRegistryLicenseState(GetApplicationName(), 2);
			mParent.StatusGrid.Children.Add(GetLicenseStatusCtrl());
		}

		protected void BtReacquireLicense_Click(object sender, RoutedEventArgs e)
		{
			mParent.StatusGrid.Children.Clear();
			// State 0 makes later starts open the acquire control.
			LicenseChecker.SetRegistryLicenseState(GetApplicationName(), 0);
			mParent.StatusGrid.Children.Add(GetAcquireLicenseCtrl());
		}
	}
}
