/*
 * Hosts the license flow: on construction it reads the product's stored license state and puts the
 * matching child control into StatusGrid, which the children later replace. Close lets a child end
 * the flow by raising CloseApplication.
 */
using System;
using System.Windows.Controls;

namespace Synoro.Products.Common.LicenseTool
{
	public abstract partial class IMainLicenseCtrl : UserControl
	{
		public event EventHandler CloseApplication;
		public IMainLicenseCtrl()
		{
			InitializeComponent();
			int lState = LicenseChecker.GetRegistryLicenseState(GetApplicationName());
			// Any other value, such as the -1 returned when the registry can't be read, leaves
			// StatusGrid empty.
			switch (lState)
			{
				case 0:
					{
						StatusGrid.Children.Add(GetAcquireLicenseCtrl());
					}
					break;
				case 1:
					{
						StatusGrid.Children.Add(GetImportLicenseCtrl());
					}
					break;
				case 2:
					{
						StatusGrid.Children.Add(GetLicenseStatusCtrl());
					}
					break;
			}
		}

		public void Close()
		{
			// With no subscriber, Close does nothing.
			if (CloseApplication != null)
			{
				CloseApplication(this, EventArgs.Empty);
			}
		}

		protected abstract IAcquireLicenseCtrl GetAcquireLicenseCtrl();
		protected abstract IImportLicenseCtrl GetImportLicenseCtrl();
		protected abstract ILicenseStatusCtrl GetLicenseStatusCtrl();
		protected abstract string GetApplicationName();
	}
}
