/*
 * Holds the helpers the test classes share: one captures console output, one creates an HKLM
 * registry key together with a way to remove it, and one plays the server end of a TWAMP-Control
 * exchange that never reflects any packets. The control helper answers each client message in turn
 * and then waits until the client has finished with the connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

//Tests share the console, the registry and TWAMPController's static lists: run them one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SIMET2.Tests
{
    static class TestHelpers
    {
        public static string Output(Action action)
        {
            // Console.Out is restored in finally, so an exception thrown by action still leaves
            // the console writing where it did before; the captured text is returned only when
            // action completes.
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return writer.ToString();
        }

        //Creates an HKLM key; the returned action deletes what was created
        public static Action CreateKey(string path, out RegistryKey key)
        {
            string[] parts = path.Split('\\');
            // Finds the longest leading part of the path that already exists, n = 0 always
            // counting; with only SOFTWARE present, existing is 1 for SOFTWARE\SIMET2.Tests\Agent,
            // so SOFTWARE\SIMET2.Tests is created and later deleted, and nothing that was already
            // there is removed.
            int existing = Enumerable.Range(0, parts.Length + 1).Last(n => n == 0 || Registry.LocalMachine.OpenSubKey(string.Join("\\", parts.Take(n))) != null);
            Assert.True(existing < parts.Length, "key already exists: " + path);
            key = Registry.LocalMachine.CreateSubKey(path);
            string created = string.Join("\\", parts.Take(existing + 1));
            return () => Registry.LocalMachine.DeleteSubKeyTree(created);
        }

        //TWAMP-Control of one session whose Accept-Session names a UDP port that nothing listens on
        public static void AcceptTWAMPSessionWithoutReflector(TcpListener peer)
        {
            // Binds a UDP socket to a free port and closes it again, leaving a port number on
            // which nothing listens.
            UdpClient closed = new UdpClient(0);
            int port = ((System.Net.IPEndPoint)closed.Client.LocalEndPoint).Port;
            closed.Close();
            using (Socket control = peer.AcceptSocket())
            {
                // A 64-byte greeting with byte 15 set to 1; the client's 164 bytes are read, a
                // zeroed 48-byte Server-Start is sent, and then the 112-byte Request-Session is
                // read.
                byte[] greeting = new byte[64];
                greeting[15] = 1;
                control.Send(greeting);
                Read(control, 164);
                control.Send(new byte[48]);
                Read(control, 112);
                // The Accept-Session carries 0 in its first two bytes and the closed port,
                // big-endian, in bytes 2 and 3.
                control.Send(new byte[] { 0, 0, (byte)(port >> 8), (byte)port }.Concat(new byte[44]).ToArray());
                Read(control, 32);
                control.Send(new byte[32]);
                // Waits for one more byte or for the connection to close, so the helper returns
                // only after the client is done with it.
                Read(control, 1);
            }
        }

        /// <summary>
        /// Loops until size bytes have arrived or Receive returns 0 because the peer closed; the
        /// bytes read are thrown away, only the waiting matters.
        /// </summary>
        static void Read(Socket socket, int size)
        {
            byte[] buffer = new byte[size];
            for (int read = 0, n = 1; read < size && n > 0; read += n)
            {
                n = socket.Receive(buffer, read, size - read, SocketFlags.None);
            }
        }
    }
}
