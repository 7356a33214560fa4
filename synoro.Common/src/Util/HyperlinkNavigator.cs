using System.Diagnostics;

namespace Synoro.Products.Common.Util
{
    /// <summary>
    /// Opens hyperlinks, mail requests through MAPI if possible.
    /// </summary>
    public static class HyperlinkNavigator
    {
        /// <summary>
        /// Opens the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        public static void Open(string request)
        {
            // Mail requests try MAPI first; any failure there falls through to starting the
            // request as a process.
            if (MAPI.IsMailRequest(request))
            {
                try
                {
                    MAPI mapi = new MAPI();
                    mapi.SendMailPopup(request);
                    return;
                }
                catch
                {
                }
            }
          
                // the regular way
                Process.Start(new ProcessStartInfo(request));
            
        }
    }
}
