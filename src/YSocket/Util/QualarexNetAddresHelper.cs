/*
 * Resolves this machine's host name through DNS and returns the first IPv4 address in the result,
 * either as text or as an IPAddress. Both methods throw when the list holds no IPv4 entry, and the
 * factory's end points rest on this choice.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace YSocket.Util
{
    public class QualarexNetAddresHelper
    {

        public static string GetLocalIPAddressString()
        {
            IPHostEntry hostEntry =
                Dns.GetHostEntry(Dns.GetHostName());
            // IPv6 entries are skipped, and on a host with several adapters the address chosen
            // depends on the order DNS returns.
            foreach (IPAddress ipAddress in hostEntry.AddressList)
            {
                if (ipAddress.AddressFamily ==
                    AddressFamily.InterNetwork)
                {
                    return ipAddress.ToString();
                }
            }
            throw new Exception(
                "No network adapters with an IPv4 address in the system!");
        }

        public static IPAddress GetLocalIPAddress()
        {
            IPHostEntry hostEntry =
                Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ipAddress in hostEntry.AddressList)
            {
                if (ipAddress.AddressFamily ==
                    AddressFamily.InterNetwork)
                {
                    return ipAddress;
                }
            }
            throw new Exception(
                "No network adapters with an IPv4 address in the system!");
        }
    }
}
