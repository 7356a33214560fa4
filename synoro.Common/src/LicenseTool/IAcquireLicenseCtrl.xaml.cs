/*
 * Lets a user request a trial license from a web service and, when one is issued, moves the
 * license flow on to the import step. The acquire click gathers a timestamp, an encrypted
 * password, the entered e-mail and a hardware id read from the product executable into fields. A
 * BackgroundWorker then calls the service off the UI thread and hands the reply back through
 * ProgressChanged, which shows either the success view or an error view with a prefilled error
 * mail. Subclasses supply the product name, executable, key and id, and the parent control swaps
 * this control in and out of its StatusGrid.
 */
using Synoro.Products.Common.Properties;
using Synoro.Products.Common.Util;
using Synoro.Products.Common.Xaml;
using Synoro.Security;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Synoro.Products.Common.LicenseTool
{
	public abstract partial class IAcquireLicenseCtrl : UserControl
	{
		/// <summary>
		/// Created anew on each acquire click; its DoWork reads the four fields below, which the
		/// click handler fills before RunWorkerAsync is called.
		/// </summary>
		private BackgroundWorker mWorker = null;
		/// <summary>
		/// Timestamp in yyyy-MM-ddTHH:mm:ss form; the same DateTime value is also passed to
		/// Encrypt, so the date and pwd sent together come from one instant.
		/// </summary>
		private string mDateString;
		private string mEmail;
		private string mPwd;
		private string mHwid;
		protected IMainLicenseCtrl mParent;
		private Hyperlink mHLErrorLink;
		private Hyperlink mHLMailTo;
		private Run mRTrialDays;
		private Run mRnAppName1;
		public IAcquireLicenseCtrl(IMainLicenseCtrl parent)
		{
			mParent = parent;
			InitializeComponent();
			TMailAddress.Text = CommonResources.IAcquireLicenseCtrl_TBEMailAddress;
			BtnAcquireLicense.Content = CommonResources.IAcquireLicenseCtrl_BtnAcquireLicense;
			TBWaitingAreaTitle.Text = CommonResources.IAcquireLicenseCtrl_WaitingArea_Title;
			TBWaitingArea.Text = CommonResources.IAcquireLicenseCtrl_WaitingArea_Title;
			LEMail.Text = CommonResources.IAcquireLicenseCtrl_LEMail;
			TryAgainButton.Content = CommonResources.IAcquireLicenseCtrl_TryAgainButton;
			LicenseAlreadyAvailableButton.Content = CommonResources.IAcquireLicenseCtrl_LicenseAlreadyAvailableButton;
			// One converter turns each resource string into inlines; named elements inside them
			// are then found with FindChild and kept in fields so their text and links can be set
			// below.
			var c0 = new StringToInlineConverter() { Container = this };
			Inline error = c0.Transform(CommonResources.IAcquireLicenseCtrl_Error_Block);
			TBError.Inlines.Add(error);
			mHLErrorLink = error.FindChild<Hyperlink>("ErrorLink");
			Inline intro = c0.Transform(CommonResources.IAcquireLicenseCtrl_Intro_Block);
			TBIntro.Inlines.Add(intro);
			mHLMailTo = intro.FindChild<Hyperlink>("HLMailto");
			mRTrialDays = intro.FindChild<Run>("RTrialDays");
			mRnAppName1 = intro.FindChild<Run>("RnAppName1");
			Inline contact = c0.Transform(CommonResources.IAcquireLicenseCtrl_Alternative_Block);
			TBAlternative.Inlines.Add(contact);
			TBIssued_Block_1.Inlines.Add(c0.Transform(CommonResources.IAcquireLicenseCtrl_Issued_Block_1));
			TBIssued_Block_2.Inlines.Add(c0.Transform(CommonResources.IAcquireLicenseCtrl_Issued_Block_2));
			// GetTrialDays and GetApplicationName are overridable and run here during base
			// construction, before any subclass constructor body, so overrides must not depend on
			// subclass fields set there.
			mRTrialDays.Text = GetTrialDays();
			mRnAppName1.Text = GetApplicationName();
			// The header resource is a format string whose {0} receives the application name,
			// giving the URI of the intro's mail link.
			mHLMailTo.NavigateUri = new Uri(String.Format(CommonResources.IAcquireLicenseCtrl_LicenseEmail_Header, GetApplicationName()));
		}

		/// <summary>
		/// Subclasses supply the product specifics; GetApplicationName also selects the registry
		/// key under Software\synoro.
		/// </summary>
		protected abstract string GetApplicationName();
		protected abstract string GetOptimizerExecutable();
		protected abstract string GetEncryptionKey();
		protected abstract string GetProductLicenseId();
		protected abstract IImportLicenseCtrl GetImportLicenseCtrl();

		protected void BtnAcquireLicense_Click(object sender, RoutedEventArgs e)
		{
			// An empty installation path from the registry leaves only the executable name, which
			// File.Exists then resolves against the current directory.
			string executablePath = Path.Combine(LicenseChecker.GetInstallationPath(GetApplicationName()), GetOptimizerExecutable());

			if (!File.Exists(executablePath))
			{
				MessageBox.Show(CommonResources.IAcquireLicenseCtrl_ApplicationProblem_Message, CommonResources.LicenseWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			DateTime date = DateTime.Now;
			mDateString = date.ToString("yyyy-MM-ddTHH:mm:ss");
			BaseEncryption enc = new BaseEncryption();
			mPwd = enc.Encrypt(GetEncryptionKey(), date);
			mEmail = TBEmailAddress.Text;

			EMailValidator validator = new EMailValidator();
			if (!validator.IsValid(mEmail))
			{
				MessageBox.Show(CommonResources.IAcquireLicenseCtrl_InvalidEMail_Message, CommonResources.LicenseWindow_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				TBEmailAddress.Focus();
				return;
			}

			// Runs the executable synchronously on the UI thread and waits for it to exit before
			// the worker is started.
			mHwid = GetHWID(executablePath);

			mWorker = new BackgroundWorker();
			mWorker.DoWork += mWorker_DoWork;
			mWorker.WorkerReportsProgress = true;
			mWorker.ProgressChanged += new ProgressChangedEventHandler(mWorker_ProgressChanged);

			// The start, wait and close panels form a small state machine: the wait panel shows
			// until ProgressChanged swaps it for the close panel.
			StartPanel.Visibility = Visibility.Collapsed;
			WaitPanel.Visibility = Visibility.Visible;
			ClosePanel.Visibility = Visibility.Collapsed;
			mWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Runs on the UI thread because the worker was created there; UserState carries the
		/// service reply passed on by DoWork.
		/// </summary>
		protected void mWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			string message = e.UserState.ToString();

			WaitPanel.Visibility = Visibility.Collapsed;
			ClosePanel.Visibility = Visibility.Visible;
			// An empty reply means the license was issued, and state 1 makes later starts open the
			// import control.
			if (string.IsNullOrEmpty(message))
			{
				LEMail.Text = mEmail;
				OKMessage.Visibility = Visibility.Visible;
				LicenseChecker.SetRegistryLicenseState(GetApplicationName(), 1);
				return;
			}

			// Any other text, including the EX: message from a failed request, goes into an error
			// mail body together with the e-mail, and the error link is pointed at that mail.
			string ErrorBody = String.Format(CommonResources.IAcquireLicenseCtrl_ErrorMail_Body, message, mEmail);

			mHLErrorLink.NavigateUri = new Uri(String.Format(CommonResources.IAcquireLicenseCtrl_ErrorMail_Header, GetApplicationName(), ErrorBody));
			ErrorMessage.Visibility = Visibility.Visible;
			TryAgainButton.Visibility = Visibility.Visible;
		}

		protected void mWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Reports once at 100 percent, so ProgressChanged fires a single time and acts as the
			// completion handler.
			string license = AcquireLicense(mDateString, mPwd, mEmail, mHwid);
			mWorker.ReportProgress(100, license);
		}

		private string GetHWID(string executablePath)
		{
			var process = new Process
			{
				StartInfo =
				{
					FileName = executablePath,
					Arguments = "--hwId",
					UseShellExecute = false,
					RedirectStandardOutput = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					CreateNoWindow = true
				}
			};
			process.Start();
			string result = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			// Drops the first 13 characters of the output and every line break; output shorter
			// than 13 characters makes Substring throw.
			return result.Substring(13).Replace("\r", "").Replace("\n", "");
		}

		private string AcquireLicense(string dateString, string pwd, string email, string hwid)
		{
			try
			{
				WebClient client = new WebClient();
				client.Headers["Content-type"] = "application/json";

				// pwd and email are percent-escaped, with null becoming empty; productId, hwid and
				// date are inserted as they are.
				string uri = String.Format("https://licensing.synoro.example/LicensingService.svc/rest/CreateDemoLicense?pwd={0}&email={1}&productId={2}&hardwareId={3}&date={4}",
					Uri.EscapeDataString(pwd ?? string.Empty), Uri.EscapeDataString(email ?? string.Empty), GetProductLicenseId(), hwid, dateString);

				// The response body is read as a JSON-serialized string; a body that is not one
				// makes ReadObject throw and ends in the catch.
				MemoryStream inputStream = new MemoryStream(client.DownloadData(uri));
				var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(string));
				var result = serializer.ReadObject(inputStream) as string;
				return result;
			}
			catch (Exception ex)
			{
                MessageBox.Show("EX:"+ex.Message);
				// A non-empty EX: text makes ProgressChanged show the error view instead of the
				// success view.
				return "EX:" + ex.Message;
			}
		}

		protected void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			HyperlinkNavigator.Open(e.Uri.AbsoluteUri);
			e.Handled = true;
		}

		protected void ErrorLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			HyperlinkNavigator.Open(e.Uri.AbsoluteUri);
			e.Handled = true;
		}

		protected void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// ContextIdle defers the focus call until higher-priority layout and rendering
				// work is done, when the text box can take focus.
				Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
				{
					TBEmailAddress.Focus();
				}));
			}
		}

		/// <summary>
		/// Shows the start panel again; the fields are refilled on the next acquire click.
		/// </summary>
		protected void TryAgainButton_Click(object sender, RoutedEventArgs e)
		{
			StartPanel.Visibility = Visibility.Visible;
			ErrorMessage.Visibility = Visibility.Collapsed;
			TryAgainButton.Visibility = Visibility.Collapsed;
		}

		protected void LicenseAlreadyAvailableButton_Click(object sender, RoutedEventArgs e)
		{
			// State 1 is stored first so the import step is also chosen on later starts, then the
			// parent's grid is given the import control.
			LicenseChecker.SetRegistryLicenseState(GetApplicationName(), 1);
			mParent.StatusGrid.Children.Clear();
			mParent.StatusGrid.Children.Add(GetImportLicenseCtrl());
		}

		protected void HLRequestByMail_Click(object sender, RoutedEventArgs e)
		{
			string executablePath = Path.Combine(LicenseChecker.GetInstallationPath(GetApplicationName()), GetOptimizerExecutable());

			if (!File.Exists(executablePath))
			{
				MessageBox.Show(CommonResources.IAcquireLicenseCtrl_InternalError, CommonResources.LicenseWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// Here the hardware id goes into a request mail instead of the web service; the body
			// format takes the application name as {0} and the id as {1}.
			string hwId = GetHWID(executablePath);
			string body = String.Format(CommonResources.IAcquireLicenseCtrl_RequestMail_Body, GetApplicationName(), hwId);

			HyperlinkNavigator.Open(String.Format(CommonResources.IAcquireLicenseCtrl_RequestMail_Header, GetApplicationName(), body));
			MessageBox.Show(CommonResources.IAcquireLicenseCtrl_RequestMail_AfterMessage, string.Format("synoro {0}", GetApplicationName()), MessageBoxButton.OK, MessageBoxImage.Information);

			// Runs after the modal notice is dismissed and raises the parent's CloseApplication
			// event.
			mParent.Close();
		}

		/// <summary>
		/// Default trial length shown in the intro's RTrialDays run; subclasses may override it.
		/// </summary>
		protected virtual string GetTrialDays()
		{
			return "30";
		}
	}
}
