/*
 * Static helpers that run the product executable to test the installed license, and read or write
 * per-product values under the product's registry key.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace Synoro.Products.Common.LicenseTool
{
	public class LicenseChecker
	{
		public static bool CheckLicense(string executablePath, out string message)
		{
			var process = new Process
			{
				StartInfo =
				{
					FileName = executablePath,
					Arguments = "--licStatus",
					UseShellExecute = false,
					RedirectStandardOutput = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					CreateNoWindow = true
				}
			};

			process.Start();
			string result = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			message = result;
			// Validity is a substring test on the whole output; message receives the full text
			// either way.
			return result.Contains("License is valid");
		}

		/// <summary>
		/// 0: ActivateLicense
		/// 1: ImportLicense
		/// 2: LicenseStatus
		/// </summary>
		public static int GetRegistryLicenseState(string productName)
		{
			int result = -1;
			string path = String.Format("Software\\synoro\\{0}", productName);
			try
			{
				// The GetKey lookup with false is tried first and, if it finds nothing, the one
				// with true, with the key created there when it is missing.
				var key = RegistryExtensions.GetKey(false, path, true);

				if (key != null)
				{
					result = key.GetValue<int>("LicenseState", -1);
				}
				else
				{
					key = RegistryExtensions.GetKey(true, path, true);
					if (key == null)
					{
						key = RegistryExtensions.CreateKey(true, path);
					}
					result = key.GetValue<int>("LicenseState", -1);
				}

				// A missing value is stored as 0, so a product seen for the first time starts at
				// the acquire step.
				if (result == -1)
				{
					key.SetValue<int>("LicenseState", 0, RegistryValueKind.DWord);
					result = 0;
				}


			}
			catch
			{

			}
			// Exceptions are swallowed, so the result can be -1, which the main control's switch
			// ignores.
			return result;
		}


		public static void SetRegistryLicenseState(string productName, int state)
		{
			string path = String.Format("Software\\synoro\\{0}", productName);
			try
			{
				var key = RegistryExtensions.GetKey(false, path, true);

				if (key == null)
				{
					key = RegistryExtensions.GetKey(true, path, true);
					if (key == null)
					{
						key = RegistryExtensions.CreateKey(true, path);
					}
				}

				// Written as a DWORD; failures are swallowed, so callers can't tell whether the
				// state was saved.
				key.SetValue<int>("LicenseState", state, RegistryValueKind.DWord);
			}
			catch
			{

			}
		}

		public static string GetInstallationPath(string productName)
		{
			string path = String.Format("Software\\synoro\\{0}", productName);
			try
			{
				var key = RegistryExtensions.GetKey(false, path, true);

				if (key == null)
				{
					key = RegistryExtensions.GetKey(true, path, true);
					if (key == null)
					{
						return "";
					}
				}

				// Returns an empty string when the key or value is missing or on any exception;
				// callers combine it with the executable name, which then stays a relative path.
				return key.GetValue<string>("InstallationPath", "");
			}
			catch
			{
			}
			return "";
		}
	}
}
