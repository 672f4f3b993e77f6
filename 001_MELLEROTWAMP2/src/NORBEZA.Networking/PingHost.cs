/*
 * Sends one ICMP echo request to the given address as soon as an instance is constructed and
 * stores whether it succeeded. GetTestResult reads that stored outcome, and calling PingHostGo
 * again replaces it with a fresh attempt.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;

namespace NORBEZA.Networking
{
    public class PingHost
    {
        /// <summary>
        /// Every path through PingHostGo assigns this, so after construction it always holds the
        /// outcome of the latest attempt.
        /// </summary>
        private Boolean _Result = true;

        public PingHost(string ip_address, bool verbose)
        {
            PingHostGo(ip_address, verbose);
        }

        public void PingHostGo(string ip_address, bool verbose)
        {
            Ping pingSender = null;
            try
            {
                pingSender = new Ping();

                var options = new PingOptions
                {
                    DontFragment = true
                };

                // Create a buffer of 32 bytes of data to be transmitted.
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                var buffer = Encoding.ASCII.GetBytes(data);
                // Timeout is in milliseconds; a reply slower than 120 ms comes back as a
                // non-success status rather than an exception.
                var timeout = 120;

                // Send the ping.
                var reply = pingSender.Send(ip_address, timeout, buffer, options);

                if (reply.Status == IPStatus.Success)
                {
         
                    if (verbose)
                    {
                        Console.WriteLine("Address: {0}", reply.Address);
                        Console.WriteLine("RoundTrip time: {0}", reply.RoundtripTime);
                        Console.WriteLine("Time to live: {0}", reply.Options.Ttl);
                        Console.WriteLine("Don't fragment: {0}", reply.Options.DontFragment);
                        Console.WriteLine("Buffer size: {0}", reply.Buffer.Length);
                    }
                    _Result = true;
                }
                else
                {
                    _Result = false;
                }
            }
            catch
            {
                // Any exception, such as a host name that cannot be resolved, is swallowed and
                // counted as a failure.
                _Result = false;
            }
            finally
            {
                // pingSender is still null if the Ping constructor threw, hence the
                // null-conditional call.
                pingSender?.Dispose();
            }
        }

        public Boolean GetTestResult()
        {
            return _Result;
        }

    }
}
