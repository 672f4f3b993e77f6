/*
 * Thin helpers over System.Net.Dns. A reverse lookup stores its host entry for later reads, and a
 * forward lookup picks one address of a requested IP version.
 */
using System.Net;
using System.Net.Sockets;

namespace NORBEZA.Networking
{
    public class DomainNameResolution
    {
        public IPHostEntry Host;

        public DomainNameResolution()
        {
            Host = new IPHostEntry();
        }

        public void DoGetHostEntry(IPAddress address)
        {
            Host = Dns.GetHostEntry(address);
        }

        public bool DoCheckIPToHostNameResolution(IPAddress address)
        {
            DoGetHostEntry(address);
            // True when the lookup listed at least one address. A failed lookup throws
            // SocketException from Dns instead of returning false.
            return Host.AddressList.Length > 0;
        }


        /// <summary>
        /// A value of 4 returns the first IPv4 address in DNS order, and 6 the first IPv6 one. Any
        /// other value, or no match, gives null.
        /// </summary>
        public IPAddress ResolveNameToIPAddress(string hostname, ushort ipFamilly)
        {
            if (ipFamilly == 4)
            {
                var address = Dns.GetHostAddresses(hostname);
                foreach (var addr in address)
                    if (addr.AddressFamily == AddressFamily.InterNetwork)
                        return addr;
            }
            else if (ipFamilly == 6)
            {
                var address = Dns.GetHostAddresses(hostname);
                foreach (var addr in address)
                    if (addr.AddressFamily == AddressFamily.InterNetworkV6)
                        return addr;
            }

            return null;
        }
    }
}
