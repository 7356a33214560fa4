/*
 * Reports whether a host answers an ICMP echo within the timeout.
 */
using System;
using System.Text;
 
using System.Net.NetworkInformation;

namespace Synoro.Security
{
    public static  class WebHelper
    {
        
        public static bool PingNetwork(string hostNameOrAddress)
        {
            bool pingable = false;

            using (Ping pinger = new Ping())
            {
                byte[] buffer = Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
                // The timeout is in milliseconds.
                int timeout = 4444;
                try
                {
                    var reply = pinger.Send(hostNameOrAddress, timeout, buffer);
                    // Only Success counts as reachable; a timeout or unreachable status gives
                    // false.
                    pingable = reply.Status == IPStatus.Success;
                }
                catch (Exception)
                {
                    // A failed send, such as an unresolvable name, also yields false.
                    pingable = false;
                    // Discard PingExceptions and return false;
                 }

            }

            return pingable;
        }

        

    }
}
