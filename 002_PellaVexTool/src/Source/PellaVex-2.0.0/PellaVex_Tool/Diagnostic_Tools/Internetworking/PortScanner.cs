/*
 * Checks whether a TCP connection can be made to each port in Ports on one address, in list order,
 * printing a coloured OK or Erro line for each. PortScan sets _Succeed and clears it on any
 * failure. GetSucceed reads _Succeed, so its result only means something after a scan; before the
 * first scan it returns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace PellaVex.Diagnostic_Tools.Internetworking
{
    public class PortScanner
    {
        private const int TIMEOUT_MS = 3000;

        public IPAddress Address;
        public IList<ushort> Ports;
        public bool IPv6;
        public IList Errors;
        private bool _Succeed;

        public PortScanner(IPAddress address, IList<ushort> ports, bool ipv6, IList errors)
        {
            SetPortScanner(address, ports, ipv6, errors);
        }

        public void SetPortScanner(IPAddress address, IList<ushort> ports, bool ipv6, IList errors)
        {
            Address = address;
            Ports = ports;
            IPv6 = ipv6;
            Errors = errors;
        }

        public void PortScan()
        {
            // Reset on each scan so an earlier failure does not carry over; with an empty Ports
            // list it stays true.
            _Succeed = true;
            foreach (ushort port in Ports)
            {
                Console.ForegroundColor = ConsoleColor.White;
                Console.Write(string.Format(" {0} | [{1}] | [TCP] :", port, IPv6 ? "IPv6" : "IPv4"));
                if (Connect(port))
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("OK");
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Erro");
                    _Succeed = false;
                }
            }
        }

        private bool Connect(ushort port)
        {
            try
            {
                using (TcpClient client = new TcpClient(IPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                {
                    // Wait returns false after 3 s with no connection, so each unanswered port
                    // costs up to 3 s. A refused connect throws, and the catch turns it into
                    // false.
                    return client.ConnectAsync(Address, port).Wait(TIMEOUT_MS) && client.Connected;
                }
            }
            catch
            {
                return false;
            }
        }

        public bool GetSucceed()
        {
            return _Succeed;
        }
    }
}
