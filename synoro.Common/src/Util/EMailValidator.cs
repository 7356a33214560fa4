using System.Text.RegularExpressions;

namespace Synoro.Products.Common.Util
{
	/// <summary>
	/// Checks the form of an e-mail address: a local part, one @ and a domain with a dot.
	/// </summary>
	public class EMailValidator
	{
		private static readonly Regex mPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

		public bool IsValid(string email)
		{
			return !string.IsNullOrEmpty(email) && mPattern.IsMatch(email.Trim());
		}
	}
}
