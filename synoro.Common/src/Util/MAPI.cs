using System;
using System.Diagnostics;

namespace Synoro.Products.Common.Util
{
    /// <summary>
    /// Hands mail requests (mailto: links) to the system's mail program.
    /// </summary>
    public class MAPI
    {
        /// <summary>
        /// Whether the request is a mail request.
        /// </summary>
        public static bool IsMailRequest(string request)
        {
            return request != null && request.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the mail program's window with the request's address, subject and body filled in.
        /// </summary>
        public void SendMailPopup(string request)
        {
            Process.Start(new ProcessStartInfo(request) { UseShellExecute = true });
        }
    }
}
