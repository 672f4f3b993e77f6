/*
 * Runs one TWAMP measurement as a client. runClient first performs the TCP control exchange in a
 * fixed order: greeting, connection setup, server start, session request, the server's session
 * reply, start message and start acknowledgement. It then opens a UDP socket to the reflector port
 * taken from the session reply and sends Params.PacketsCount test packets on a fixed schedule.
 * Each send is paired with an asynchronous receive whose static callback stamps the arrival in
 * nanoseconds and appends the datagram to static lists shared by all instances. The constructor
 * must run before runClient, since it resets those lists and fills Params.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;

using NORBEZA.CaldaVel.SIMET_2.Service.ServiceList.Model;
using NORBEZA.CaldaVel.SIMET_2.Service.TWAMP.Model;

namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP
{
    public class TWAMPController
    {
        public List<Socket> socketLists = new List<Socket>();
        public List<byte[]> ReceivePackageList = new List<byte[]>();
        /// <summary>
        /// Collects the reflector UDP port negotiated by each runClient call, in host byte order.
        /// </summary>
        public List<UInt16> PeerUDPPorts = new List<UInt16>();

        protected const UInt32 TST_PKT_SIZE = 128;

        //Inner class used to pass extra info through the async receive callback
        public class StateObject
        {
            // Client socket.
            public Socket WorkSocket = null;
            /// <summary>
            /// Session start as Unix-epoch UTC milliseconds; the callback adds the stopwatch's
            /// elapsed time to it to build absolute receive timestamps.
            /// </summary>
            public UInt64 NowInMilliseconds;
            public Stopwatch MonotonicClockStopwatcher; 
            public List<Byte[]> ReceivePackageList;
            public List<UInt64> ReceiveTimestampsListState;
            public Byte[] ReceiveBuffer;
            /// <summary>
            /// Bundles what ProcessReceiveAsync needs, since the static callback receives this
            /// object only through IAsyncResult.AsyncState.
            /// </summary>
            public StateObject(Socket ws, List<Byte[]> receivePackageList, List<UInt64> receiveTimestampsList, UInt64 nowInMilliseconds, Stopwatch monotonicClockStopwatcher, Byte[] receiveBuffer)
            {
                this.WorkSocket = ws;
                this.NowInMilliseconds = nowInMilliseconds;
                this.ReceivePackageList = receivePackageList;
                this.ReceiveTimestampsListState = receiveTimestampsList;
                this.MonotonicClockStopwatcher = monotonicClockStopwatcher;
                this.ReceiveBuffer = receiveBuffer;
            } //constructor
        } //StateObject

        /// <summary>
        /// These lists are static so the static callback can reach them without an instance. Each
        /// TWAMPController constructor replaces all three with new empty lists, so they hold only
        /// the results of the most recently constructed controller. ReceiveTimestampsList and
        /// TwampPackageList gain one entry per received datagram; TwampReflectedPackageList gains
        /// one per sent packet.
        /// </summary>
        public static List<UInt64> ReceiveTimestampsList = new List<UInt64>();
        public static List<byte[]> TwampPackageList = new List<byte[]>();
        public static List<byte[]> TwampReflectedPackageList = new List<byte[]>();

        public TWAMPParams Params;
        public TWAMPResponse Response;
        public ServiceListItem Context;
        
        /// <summary>
        /// Completion callback for each BeginReceive; it runs on a pool thread, possibly several at
        /// once. It ends the receive and, only if bytes arrived, records the arrival time and the
        /// buffer the datagram was written into.
        /// </summary>
        private static void ProcessReceiveAsync(IAsyncResult result)
        {
            StateObject state = (StateObject)result.AsyncState;
            UInt64 receiveTimestampNs = 0;
            Int32 received = 0;
            try
            {
                received = state.WorkSocket.EndReceive(result);
            }
            //A receive that fails (peer port unreachable) or is cancelled (socket closed) is a lost packet
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            // A zero count, from the caught exceptions or an empty datagram, records nothing, so a
            // lost packet shows up only as a missing entry.
            if (received > 0)
            {
                UInt64 localNow = state.NowInMilliseconds * 1000 * 1000;
                TimeSpan currentReceiveTime = state.MonotonicClockStopwatcher.Elapsed;
                // Builds nanoseconds since the Unix epoch: the start milliseconds times 10^6, plus
                // the elapsed ticks times 100. Example: a start of 5 ms gives 5,000,000 ns, and
                // 2.5 ms elapsed is 25,000 ticks, which adds 2,500,000 ns, for a stamp of
                // 7,500,000 ns.
                receiveTimestampNs = localNow + (UInt64)(currentReceiveTime.Ticks * 100);

                // The locks are needed because callbacks for different packets may run
                // concurrently and List is not thread-safe.
                lock (ReceiveTimestampsList)
                {
                    ReceiveTimestampsList.Add(receiveTimestampNs);
                }

                lock (TwampPackageList)
                {
                    TwampPackageList.Add(state.ReceiveBuffer);
                }
            }
        }

        /// <summary>
        /// Resets the shared static lists and fills Params with fixed defaults: 20 packets, 0.5 s
        /// (500,000 µs) between packets and a 10 s (10,000,000 µs) packet timeout. The host gets
        /// the ipv6. prefix only when ipvn is 6, and the ipv4. prefix for any other value.
        /// </summary>
        public TWAMPController(ServiceListItem context, UInt16 ipvn)
        {
            socketLists = new List<Socket>();
            ReceivePackageList = new List<byte[]>();
            ReceiveTimestampsList = new List<ulong>();
            TwampPackageList = new List<byte[]>();
            TwampReflectedPackageList = new List<byte[]>();

            Params = new TWAMPParams();

            if (ipvn == 6)
            {
                Params.Host = "ipv6." + context.HostName;
            }
            else
            {
                Params.Host = "ipv4." + context.HostName;
            }

            // Only the first advertised port is used. It is stored as text and parsed back with
            // UInt16.Parse in runClient, so it must lie in 0–65535.
            Params.Port = String.Format("{0}", context.Ports[0]);
            Params.ConnectionTimeout = 15;
            Params.PacketsCount = 20;
            Params.ReportMode = TWAMPReportMode.rmGoogle;
            Params.PacketIntervalUs = 500 * 1000;
            Params.PacketTimeoutUs = 10 * 1000 * 1000;
            Params.Familly = ipvn;
          
            Response = new TWAMPResponse();
            Context = context;

        }

        /// <summary>
        /// Blocks until all packets are sent and one more interval has passed after the last one,
        /// and throws if no reply arrived. The control socket is closed when Connect fails and,
        /// through the finally block, after the session.
        /// </summary>
        public void runClient()
        {
            // Buffers for internal use
            Byte[] tmp = new byte[1024];
            Byte[] receiveBuffer = new byte[952];
            Byte[] buffer = new byte[16];

            new Random().NextBytes(buffer);
            Params.PacketsMax++;
            Socket m_Socket = null;
            
            // Resolves Params.Host and picks the first address of the wanted family; if none
            // matches, ip stays IPAddress.Any and Connect fails. Params.Familly must be 4 or 6,
            // because a socket is created only for those values.
            IPAddress[] ips = Dns.GetHostAddresses(Params.Host);

            IPAddress ip = IPAddress.Any;
            if (Params.Familly == 4)
            {
                m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                foreach (IPAddress ipAddress in ips)
                {
                    if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        ip = ipAddress;
                        break;
                    }
                }
            }
            else if (Params.Familly == 6)
            {
                m_Socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);

                foreach (IPAddress ipAddress in ips)
                {
                    if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        ip = ipAddress;
                        break;
                    }
                }
            }

            try
            {
                m_Socket.Connect(new IPEndPoint(ip, UInt16.Parse(Params.Port)));
            }
            catch
            {
                m_Socket.Close();
                throw;
            }

            try
            {
                // A single Receive into the 1024-byte buffer. The greeting parser reads only the
                // first 64 bytes and leaves fields zero if fewer arrive.
                m_Socket.Receive(tmp);

                //Server greeting
                TWAMPServerGreeting serverGreeting = new TWAMPServerGreeting(tmp);

                //Connection setup
                TWAMPConnectionSetup clientSetup = new TWAMPConnectionSetup(serverGreeting);
                // Replaces the constructor's 00 00 00 01 with the exact mode bytes the server
                // offered, so the setup message echoes them back.
                clientSetup.Mode = serverGreeting.Mode;
                m_Socket.Send(clientSetup.ToByteArray());

                //Server start
                Byte[] twampServerStartByteStream = new byte[48];
                // The Server-Start message is read into a raw 48-byte buffer and is not parsed.
                m_Socket.Receive(twampServerStartByteStream);

                //Get measurement local port
                Int32 measurePort = 0;
                IPEndPoint localEndPoint = null;
                // measurePort serves here as a retry counter allowing at most six reads of
                // LocalEndPoint; it is then overwritten with the real local port.
                do
                {
                    localEndPoint = (IPEndPoint)m_Socket.LocalEndPoint;
                    measurePort++;
                } while (localEndPoint == null && measurePort < 6);

                if (localEndPoint == null)
                {
                    throw new System.Exception("Não foi possível determinar o endereço do cliente. Tente novemente mais tarde e caso o problema persista entre em contato!");
                }

                measurePort = localEndPoint.Port;


                //Request-Session
                TWAMPRequestSession twampRequestSession = new TWAMPRequestSession();
                // The control connection's local port goes into the session request, and the same
                // IP and port are bound to the UDP test socket below.
                byte[] twampAcceptSessionByteStream = twampRequestSession.toBytes(4, measurePort);
                m_Socket.Send(twampAcceptSessionByteStream);

                //Start-Session response
                Byte[] twampStartSessionResponse = new byte[96];
                // The 96-byte reply is parsed by TWAMPStartSessionResponse, which supplies
                // ReceiverPort for the UDP leg.
                m_Socket.Receive(twampStartSessionResponse);
                TWAMPStartSessionResponse startSessionResponse = new TWAMPStartSessionResponse(twampStartSessionResponse);

                //Start-Session messsage
                TWAMPStartSession twampStartSession = new TWAMPStartSession();
                byte[] StartSessionByteStream = twampStartSession.toBytes();
                m_Socket.Send(StartSessionByteStream);

                //Start-Ack response
                m_Socket.Receive(receiveBuffer);

                // Resolves the host a second time to choose the UDP target. Lookup errors are
                // swallowed, and with no address of the wanted family the host string is parsed as
                // a literal IP. For a name, that parse throws FormatException and ends the run
                // through the finally block.
                IPAddress targetHostAddr = null;
                String resolveName = Params.Host;


                try
                {
                    IPHostEntry ie = Dns.GetHostEntry(resolveName);
                    foreach (IPAddress ipAddress in ie.AddressList)
                    {
                        if (ipAddress.AddressFamily == AddressFamily.InterNetwork && Params.Familly == 4)
                        {
                            targetHostAddr = ipAddress;
                            break;
                        }
                        else if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6 && Params.Familly == 6)
                        {
                            targetHostAddr = ipAddress;
                            break;
                        }
                    }
                }
                catch { }

                if (targetHostAddr == null)
                {
                    targetHostAddr = IPAddress.Parse(resolveName);
                }
                
                {
                    Socket m_testSocket = null;
                    if (Params.Familly == 6)
                    {
                        m_testSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
                    }
                    else
                    {
                        m_testSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    }

                    //Bind to peer local client's IP and port
                    try
                    {
                        // Binding to the control socket's local endpoint gives the UDP socket the
                        // same address and port number. If the bind fails the error is ignored,
                        // and Connect then binds an ephemeral port.
                        m_testSocket.Bind(localEndPoint);
                    }
                    catch { }

                    //UDP Port from TWAMP negotiation
                    Array.Reverse(startSessionResponse.ReceiverPort);
                    // ReceiverPort is big-endian on the wire, and the line above reverses it in
                    // place so BitConverter reads it correctly on a little-endian host. Example:
                    // bytes 03 E8 become E8 03 and read as 1000.
                    UInt16 testPeerPort = BitConverter.ToUInt16(startSessionResponse.ReceiverPort, 0);
                    PeerUDPPorts.Add(testPeerPort);

                    //UDP Socket conection
                    m_testSocket.Connect(new IPEndPoint(targetHostAddr, testPeerPort));
                    {
                        //Kludges
                        String[] localStringIP = null;
                        String[] remoteStringIP = null;

                        if (Params.Familly == 6)
                        {
                            // Splits the "[address]:port" text form; for example "[::1]:5000"
                            // becomes "::1" and "5000". The IPv4 branch splits "a.b.c.d:port" on
                            // the colon.
                            localStringIP = String.Format("{0}", m_testSocket.LocalEndPoint).Split(']');
                            localStringIP[0] = localStringIP[0].TrimStart('[');
                            localStringIP[1] = localStringIP[1].TrimStart(':').TrimEnd(']');
                            remoteStringIP = String.Format("{0}", m_testSocket.RemoteEndPoint).Split(']');
                            remoteStringIP[0] = remoteStringIP[0].TrimStart('[');
                            remoteStringIP[1] = remoteStringIP[1].TrimStart(':').TrimEnd(']');
                        }
                        else
                        {
                            localStringIP = String.Format("{0}", m_testSocket.LocalEndPoint).Split(':');
                            remoteStringIP = String.Format("{0}", m_testSocket.RemoteEndPoint).Split(':');
                        }

                        //Interval between packets in miliseconds
                        UInt64 intervalMillis = Params.PacketIntervalUs / 1000;

                        //Unauthenticated reflected packet
                        UnauthReflectedPacket reflectedPacket = new UnauthReflectedPacket();

                        {
                            // Mensure with stopwatch
                            Stopwatch clientStopwatcher = new Stopwatch();
                            // One stopwatch both schedules the sends and timestamps sent and
                            // received packets, so both sides of each measurement share the same
                            // monotonic base.
                            clientStopwatcher.Start();

                            if (m_testSocket.Connected)
                            {
                                SocketAsyncEventArgs args = new SocketAsyncEventArgs();
                                List<byte[]> receiveBuffers = new List<byte[]>();


                                //NTP reference to clock start-time (required for Google-originated test)
                                UInt64 startTimestampUtcMS = (UInt64)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                                // Adds the 2,208,988,800-second gap between the Unix and NTP
                                // epochs, in milliseconds, so packets carry NTP-based send times.
                                UInt64 startTimestampNtp = startTimestampUtcMS + 2208988800000;

                                UInt64 NextPacket;
                                {
                                    UInt64 currentMilliseconds = (UInt64)clientStopwatcher.ElapsedMilliseconds;
                                   // The schedule is anchored to the stopwatch, and NextPacket
                                   // grows by whole intervals, so a late wakeup does not push
                                   // later packets back. With 500 ms intervals, 20 packets take
                                   // about 10 s.
                                   NextPacket = currentMilliseconds + intervalMillis;
                              

                                    for (Int32 i = 0; i < Params.PacketsCount; i++)
                                    {
                                        {
                                            // Each packet carries its loop index as its sequence
                                            // number and a send time built from the NTP start plus
                                            // the stopwatch's elapsed ticks.
                                            reflectedPacket.SetSeqNumber((UInt32)i);
                                            reflectedPacket.SetTime(startTimestampNtp, clientStopwatcher.Elapsed.Ticks);
                                            
                                            buffer = reflectedPacket.ToBytes();

                                            // A new 170-byte buffer for each packet, so each
                                            // pending receive writes into its own array and stored
                                            // buffers are not overwritten.
                                            receiveBuffer = new byte[170];
                                            args.SetBuffer(buffer, 0, buffer.Length);
                                            m_testSocket.SendAsync(args);

                                            receiveBuffers.Add(receiveBuffer);

                                            // receiveBuffers[i] is the buffer just added, so the
                                            // state object and BeginReceive refer to the same
                                            // array that the callback later stores.
                                            StateObject state = new StateObject(m_testSocket,
                                                ReceivePackageList,
                                                ReceiveTimestampsList,
                                                startTimestampUtcMS,
                                                clientStopwatcher,
                                                receiveBuffers[i]
                                            );

                                            SocketError err;
                                            // A receive is posted after every send rather than
                                            // once, so up to PacketsCount receives can be
                                            // outstanding at the same time.
                                            m_testSocket.BeginReceive(receiveBuffers[i], 0, receiveBuffers[i].Length, SocketFlags.None, out err, new AsyncCallback(ProcessReceiveAsync), state);

                                            // Records the bytes of each sent packet, one entry per
                                            // loop iteration.
                                            TwampReflectedPackageList.Add(buffer);
                                        }

                                        //This while does 1/16 of the interval sleep,
                                        //so the interval should be a multiple of 16, because
                                        //the clientStopwatcher.ElapsedMilliseconds only update to whole
                                        //value like 1ms, 2ms and 16ms, this way we increase the correctness.
                                        do
                                        {
                                            Thread.Sleep(16);
                                        } while ((UInt64)clientStopwatcher.ElapsedMilliseconds < NextPacket);
                                        NextPacket += intervalMillis;
                                    }
                                }
                            }

                            clientStopwatcher.Reset();
                            clientStopwatcher = null;
                        }
                    }
                    // Closing the UDP socket ends any receives still pending, so replies that
                    // arrive later than about one interval after the last send are not recorded.
                    m_testSocket.Close();
                }
            }
            finally
            {
                m_Socket.Close();
            }

            // The run succeeds if at least one datagram was recorded; partial loss is not treated
            // as an error here.
            if (TwampPackageList.Count < 1)
            {
                throw new System.Exception("No response");
            }
        }
    }
}
