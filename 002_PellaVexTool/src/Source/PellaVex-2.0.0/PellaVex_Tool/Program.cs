/*
 * Runs a fixed series of console checks before a measurement agent is installed: administrator
 * rights, TLS 1.2 support, DNS for two configured addresses, reachability and TCP/UDP port checks
 * for services taken from a service list, and the Windows Update state. Each check prints a
 * colored verdict after a label and, on failure, appends a string key to one shared error list,
 * which TestTCPPorts also adds to and hands back. The service checks run only when TLS 1.2 was
 * detected, and their host names are kept in a dictionary keyed 0 to 6 for later messages. After
 * the user presses Enter, an empty list shows a success banner; otherwise TroubleShooter turns
 * each key into advice and ends the process with exit code -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using PellaVex.Diagnostic_Tools.Microsoft.Windows;
using PellaVex.Diagnostic_Tools.NIC.br.Services;
using System.Net.Sockets;
using System.Net;
using PellaVex.Diagnostic_Tools.Internetworking;
using NORBEZA.Networking;

namespace PellaVex
{
    /// <summary>
    /// Holds the whole diagnostic flow in static members, so Main, TroubleShooter and TestTCPPorts
    /// share state only through the static fields and the lists passed between them.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Set once at the start of Main and read again by TroubleShooter when it builds the advice
        /// for a failed API ping.
        /// </summary>
        public static String NICIPv4 ;
        public static String NICIPv6 ;
        /// <summary>
        /// Total attempts per retried check: one first try plus RETRIES-1 repeats, so with 3 a DNS,
        /// Agent Register or Server Monitor check is called at most three times.
        /// </summary>
        public const ushort RETRIES = 3;
      
        /// <summary>
        /// Runs every check in a fixed order, then pauses for Enter and branches on whether any
        /// error key was recorded; the order matters because the service-list lookups fill
        /// testedHosts before TroubleShooter reads it.
        /// </summary>
        static void Main(string[] args)
        {
            // Non-generic IList holding string keys; the key spelling is the contract with the
            // case labels in TroubleShooter, and keys are kept in insertion order, so advice
            // appears in the order the checks failed.
            IList ErrosList = new List<string>();
            // Set only when the TLS check passes, and gates the whole block of service checks
            // further down.
            Boolean IsTLSv12 = false;
            // Maps fixed slots to service host names: 0 agent registry (optional), 1 server
            // monitor, 2 collector, 3 TCPBW, 4 upload, 5 download, 6 TWAMP; TroubleShooter reads
            // slots 0 to 6 by these numbers.
            var testedHosts = new Dictionary<int, string>();
            
            // An environment variable overrides each default address; a value that is not a valid
            // address makes IPAddress.Parse throw inside the DNS checks, which records DNS4 or
            // DNS6.
            NICIPv4 = Environment.GetEnvironmentVariable("NICIPv4") ?? "200.160.4.53";
            NICIPv6 = Environment.GetEnvironmentVariable("NICIPv6") ?? "2001:12ff:0:4::53";

            Console.Title = "NORBEZA para SIMET 2";
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine();
            Console.WriteLine("/***************************************************************************************************/");
            Console.WriteLine(" |*   Bem vindo à ferramenta de diagnóstico para instalação do Agente de Medição SIMET 2 do NIC.br! *|");
            Console.WriteLine("/****************************************************************************************************/");
            Console.WriteLine();

            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("Iniciando diagnóstico ...");
            Console.WriteLine("+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
            Console.WriteLine();

            //OS Version
            var winOSMajor = WindowsOS.WinMajorVersion;
            var winOSminor = WindowsOS.WinMinorVersion;

            //User Permission
            WindowsUserPermission windowsAdministrator = new WindowsUserPermission();
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("-----------------------------");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("Permissões: ");
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.Write("Admin: ");
            // Each check writes its label with Console.Write and then its verdict with WriteLine,
            // so the verdict lands on the same console line as the label.
            if (windowsAdministrator.IsAdmin())
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("OK");
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Erro");
                ErrosList.Add("Admin");
            }


            //SEC v1.2
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("-----------------------------");
            Console.WriteLine("Protocolo de Segurança de Transporte: ");
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.Write("TLS v1.2: ");
            TLS Tls = new TLS();
            // The outcome here decides both the TLS error key and whether the service section
            // below runs at all.
            if (Tls.isTLSv2())
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("OK");
                IsTLSv12 = true;
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Erro");
                ErrosList.Add("TLS");
            }

            //DNS
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("-----------------------------");
            Console.WriteLine("Resolução de Nomes: ");
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.Write("DNS IPv4: ");
            
            // One resolver instance serves both the IPv4 and the IPv6 check.
            DomainNameResolution domainNameResolutionController  = new DomainNameResolution();

            // Parse and the resolver both run inside this try, so a malformed address and a
            // resolver exception end up in the same catch as a failed lookup.
            try
            {
                if (domainNameResolutionController.DoCheckIPToHostNameResolution(IPAddress.Parse(NICIPv4)))
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("OK");
                }
                else
                {
                    // Tracks whether any repeat succeeded, so that "Erro" and the key are written
                    // only once, after every attempt has failed.
                    bool resolved = false;
                    // Starts at 1 because the first attempt already happened above; with RETRIES =
                    // 3 this runs i = 1 and 2, two more tries, and breaks at the first success.
                    for (ushort i = 1; i < RETRIES; i++)
                    {
                        if (domainNameResolutionController.DoCheckIPToHostNameResolution(IPAddress.Parse(NICIPv4)))
                        {
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.WriteLine("OK");
                            resolved = true;
                            break;
                        }
                    }

                    if (!resolved)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("Erro");
                        ErrosList.Add("DNS4");
                    }
                }

            }
            catch
            {
                // Any exception counts as a failed lookup: it prints the verdict after the "DNS
                // IPv4: " label and records DNS4, the same as exhausting the retries.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Erro");
                ErrosList.Add("DNS4");
            }

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("-----------------------------");
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.Write("DNS IPv6: ");

            // Same try-then-retry pattern as the IPv4 check, recording DNS6 instead.
            try
            {
                if (domainNameResolutionController.DoCheckIPToHostNameResolution(IPAddress.Parse(NICIPv6)))
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("OK");
                }
                else
                {
                    bool resolved = false;
                    for (ushort i = 1; i < RETRIES; i++)
                    {
                        if (domainNameResolutionController.DoCheckIPToHostNameResolution(IPAddress.Parse(NICIPv6)))
                        {
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.WriteLine("OK");
                            resolved = true;
                            break;
                        }
                    }

                    if (!resolved)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("Erro");
                        ErrosList.Add("DNS6");
                    }
                }

            }
            catch
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Erro");
                ErrosList.Add("DNS6");
            }


            // Without TLS 1.2 every service check is skipped, so testedHosts stays empty and no
            // ping or port key can appear in the error list.
            if (IsTLSv12)
            {
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine("-----------------------------");
                Console.WriteLine("Acessibilidade aos serviços do SIMET 2: ");

                //Tests to API SIMET2
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.Write("Ping: ");
                // One try covers every service check; the first uncaught exception skips all
                // remaining service checks and records SIMET2SERVICES, while keys already added
                // stay in the list.
                try
                {
                    // The constructor gets the same host as the calls below, and the verdict comes
                    // only from GetTestResult after the loop.
                    PingHost pingHost = new PingHost("api.simet.nic.br", false);
                    // Runs i = 0 and 1, so at most two PingHostGo calls, leaving the loop as soon
                    // as GetTestResult reports success.
                    for (ushort i = 0; i < RETRIES-1; i++)
                    {
                        pingHost.PingHostGo("api.simet.nic.br", false);
                        if (pingHost.GetTestResult())
                            break;
                    }

                    // Reads the result of the last attempt made, which is the first success or the
                    // second failure.
                    if (pingHost.GetTestResult())
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("OK");
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("Erro");
                        ErrosList.Add("PINGSIMETAPI");
                    }

                    Console.ForegroundColor = ConsoleColor.White;

                    Console.ForegroundColor = ConsoleColor.Yellow;
                    // This single instance supplies both the host names stored below and every
                    // Check method used in the rest of the block.
                    SIMET2ServiceList serviceList = new SIMET2ServiceList(0);
                    try
                    {
                        //NOTE: If the registration in ServiceList still DISABLED, there will be not a "AgentRegistry" role in reponse array..
                        //This IF blocks the exception with the disabled agent service (Client and Server), in order that the node still registered in ServiceList and disabled for any other purpose.
                        testedHosts.Add(0, serviceList.serviceListDiagnosis.ServiceListController.GetAgentRegistry()[0].HostName);
                    }
                    catch { }

                    // Unlike slot 0, these lookups are not guarded: if any of them throws, control
                    // jumps to the outer catch, and later slots and every reachability and port
                    // check are skipped.
                    testedHosts.Add(1, serviceList.serviceListDiagnosis.ServiceListController.GetServerMonitor()[0].HostName);
                    testedHosts.Add(2, serviceList.serviceListDiagnosis.ServiceListController.GetCollector()[0].HostName);
                    testedHosts.Add(3, serviceList.serviceListDiagnosis.ServiceListController.GetTCPBW()[0].HostName);
                    testedHosts.Add(4, serviceList.serviceListDiagnosis.ServiceListController.GetTcpUploadMeasure()[0].HostName);
                    testedHosts.Add(5, serviceList.serviceListDiagnosis.ServiceListController.GetTcpDownloadMeasure()[0].HostName);
                    testedHosts.Add(6, serviceList.serviceListDiagnosis.ServiceListController.GetTWAMP()[0].HostName);


                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.Write("Agent Register: ");
                    // Agent Register and Server Monitor use the first-try-plus-retries pattern;
                    // the Collector, TCPBW and TWAMP checks below get one attempt each.
                    if(serviceList.serviceListDiagnosis.CheckAgentRegistry())
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("OK");
                    }
                    else
                    {
                        bool reached = false;
                        for (ushort i = 1; i < RETRIES; i++)
                        {
                            if (serviceList.serviceListDiagnosis.CheckAgentRegistry())
                            {
                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.WriteLine("OK");
                                reached = true;
                                break;
                            }
                        }
                        if (!reached)
                        {
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine("Erro");
                            ErrosList.Add("PINGAGENTREGISTER");
                        }
                    }

                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.Write("Server Monitor: ");
                    if (serviceList.serviceListDiagnosis.CheckServerMonitor())
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("OK");
                    }
                    else
                    {
                        bool reached = false;
                        for(ushort i=1; i< RETRIES; i++)
                        {
                            if (serviceList.serviceListDiagnosis.CheckServerMonitor())
                            {
                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.WriteLine("OK");
                                reached = true;
                                break;
                            }
                        }
                        if (!reached)
                        {
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine("Erro");
                            ErrosList.Add("PINGSERVERMONITOR");
                        }
                    }

                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.Write("Collector: ");
                    // Single attempt: a false result at once records PINGCOLLECTOR, whose advice
                    // uses testedHosts slot 2.
                    if (serviceList.serviceListDiagnosis.CheckCollector())
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("OK");
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("Erro");
                        ErrosList.Add("PINGCOLLECTOR");
                    }

                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.Write("Peer TCPBW: ");
                    // Peer, upload and download TCPBW checks map to slots 3, 4 and 5 in
                    // TroubleShooter, in that order.
                    if (serviceList.serviceListDiagnosis.CheckTCPBWPeer())
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("OK");
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("Erro");
                        ErrosList.Add("PINGTCPBWPEER");
                    }

                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.Write("Upstream TCPBW: ");
                    if (serviceList.serviceListDiagnosis.CheckTCPBWUpload())
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("OK");
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("Erro");
                        ErrosList.Add("PINGTCPBWUPSTREAM");
                    }

                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.Write("Downstream TCPBW: ");
                    if (serviceList.serviceListDiagnosis.CheckTCPBWDownload())
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("OK");
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("Erro");
                        ErrosList.Add("PINGTCPBWDOWNSTREAM");
                    }

                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.Write("Peer TWAMP: ");
                    // Recorded as PINGTWAMPPEER, which TroubleShooter pairs with host slot 6.
                    if (serviceList.serviceListDiagnosis.CheckTWAMPPeer())
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("OK");
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("Erro");
                        ErrosList.Add("PINGTWAMPPEER");
                    }

                    // Each service name is passed as text and becomes part of the failure key; for
                    // example "Service List" with IPv4 gives "Service ListIP4TCPTestFailed", which
                    // must match a case label in TroubleShooter exactly, space included.
                    ErrosList = TestTCPPorts(serviceList, "Service List", ErrosList);
                    ErrosList = TestTCPPorts(serviceList, "Agent Register", ErrosList);
                    ErrosList = TestTCPPorts(serviceList, "Server Monitor", ErrosList);
                    ErrosList = TestTCPPorts(serviceList, "Collector", ErrosList);
                    ErrosList = TestTCPPorts(serviceList, "TCPBW", ErrosList);
                    ErrosList = TestTCPPorts(serviceList, "TWAMP", ErrosList);

                    Console.ForegroundColor = ConsoleColor.White;
                    Console.WriteLine("-----------------------------");
                    // Only the first TWAMP entry is used, both for building clients and for the
                    // list of TCP ports printed below.
                    var twampService = serviceList.serviceListDiagnosis.ServiceListController.GetTWAMP()[0];
                    // These flags record only whether constructing a client for that IP version
                    // threw; they are reused for every TCP and UDP line printed below.
                    bool IP4_TCP_Port = false;
                    bool IP6_TCP_Port = false;
                    // Kept from the IPv4 attempt because its controller provides the UDP port
                    // list; it stays null if the IPv4 constructor throws.
                    SIMET2TWAMP twampClient = null;
                    // Construction counts as the test: it passes if it returns and fails if it
                    // throws, whatever the exception is.
                    try
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine("Porta(s) TCP e UDP do TWAMP: ");
                        // Test TCPv4 Control by NIC
                        twampClient = new SIMET2TWAMP(twampService, 4);
                        
                        IP4_TCP_Port = true;
                    }
                    catch
                    {
                        IP4_TCP_Port = false;
                    }
                    // The IPv6 client is only built to see whether it throws and is not kept.
                    try
                    {
                        // Test TCPv6 Control by NIC
                        new SIMET2TWAMP(twampService, 6);
                        IP6_TCP_Port = true;
                    }
                    catch
                    {
                        IP6_TCP_Port = false;
                    }
                    // Prints one line per port and IP version from the two flags, so a failed IPv4
                    // construction adds TWAMPIP4TCPTestFailed once per port, and TroubleShooter
                    // prints one advice block for each copy.
                    foreach (int port in twampService.Ports)
                    {
                        if (IP4_TCP_Port)
                        {
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.Write(string.Format(" {0} | [IPv4] | [TCP] :", port));
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.WriteLine("OK");
                        }
                        else
                        {
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.Write(string.Format(" {0} | [IPv4] | [TCP] :", port));
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine("Erro");
                            ErrosList.Add("TWAMPIP4TCPTestFailed");
                        }

                        if (IP6_TCP_Port)
                        {
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.Write(string.Format(" {0} | [IPv6] | [TCP] :", port));
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.WriteLine("OK");
                        }
                        else
                        {
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.Write(string.Format(" {0} | [IPv6] | [TCP] :", port));
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine("Erro");
                            ErrosList.Add("TWAMPIP6TCPTestFailed");
                        }
                    }
                    // The UDP ports come from the IPv4 client's controller; when twampClient is
                    // null an empty list is used, so no UDP lines or UDP keys appear.
                    foreach (ushort porta in (twampClient != null) ? twampClient.TWAMPController.PeerUDPPorts : new List<ushort>())
                    {
                        // The UDP verdicts reuse the TCP construction flags, so each UDP line
                        // shows the same outcome as the matching TCP line for its IP version.
                        if (IP4_TCP_Port)
                        {
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.Write(string.Format(" {0} | [IPv4] | [UDP] :", porta));
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.WriteLine("OK");
                        }
                        else
                        {
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.Write(string.Format(" {0} | [IPv4] | [UDP] :", porta));
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine("Erro");
                            ErrosList.Add("TWAMPIP4UDPTestFailed");
                        }

                        if (IP6_TCP_Port)
                        {
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.Write(string.Format(" {0} | [IPv6] | [UDP] :", porta));
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.WriteLine("OK");
                        }
                        else
                        {
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.Write(string.Format(" {0} | [IPv6] | [UDP] :", porta));
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine("Erro");
                            ErrosList.Add("TWAMPIP6UDPTestFailed");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Shows the exception message after whatever label was last written, then
                    // records the general service key.
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Erro: " + ex.Message);
                    ErrosList.Add("SIMET2SERVICES");
                }
            }


            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("-----------------------------");
            Console.WriteLine("Atualizações do Windows Instaladas:");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("-----------------------------");
            Console.WriteLine("");
            // The wait below takes its limit from WindowsUpdateTimeOut, read in seconds.
            WindowsUpdate windowsUpdate = new WindowsUpdate(120);

            Console.ForegroundColor = ConsoleColor.White;

            // Runs on the main thread and outside the try below, so an exception here is not
            // turned into the undetermined state.
            windowsUpdate.UpdateHistory(false);
            try
            {
                // Task.Wait with a TimeSpan returns false on timeout without throwing, and the
                // task keeps running; UpToDate is then read as it stands, and only a faulted task,
                // thrown as AggregateException, reaches the catch.
                var windowsOSTask = Task.Run(() => {
                    windowsUpdate.CheckIsOSUpdated();
                });
                windowsOSTask.Wait(TimeSpan.FromSeconds(windowsUpdate.WindowsUpdateTimeOut));
            }
            catch
            {
                windowsUpdate.UpToDate = -1;
            }
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("-----------------------------");
            Console.Write("Atualizações do Windows: ");

            Console.ForegroundColor = ConsoleColor.White;

            // Three-way verdict on UpToDate: 0 passes, a positive value records OutDated, and any
            // negative value, including the -1 set in the catch, records UndeterminedUpdateState.
            if (windowsUpdate.UpToDate == 0)
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("OK");
            }
            else if(windowsUpdate.UpToDate > 0)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Erro");
                ErrosList.Add("OutDated");
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Cyan;
                Console.WriteLine("Indeterminado");
                ErrosList.Add("UndeterminedUpdateState");
            }

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("###############################################################");
            Console.WriteLine("#                                FIM                          #");
            Console.WriteLine("###############################################################");
            Console.WriteLine("Pressione a tecla \"Enter\" para continuar");
            // Blocks until Enter so the results can be read before Console.Clear wipes them.
            Console.ReadLine();
            Console.Clear();
            
            // Any recorded key, even from a check that printed only a warning, sends the flow to
            // TroubleShooter instead of the success banner.
            if (ErrosList.Count > 0)
                TroubleShooter(ErrosList, testedHosts);
            else
            {
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine("/**************************************************************/");
                Console.WriteLine(" |*          Parabéns, o teste foi bem sucedido.              *| ");
                Console.WriteLine(" |*          Prossiga com a instalação do Medidor Simet 2!    *| ");
                Console.WriteLine("/**************************************************************/");
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine("Pressione a tecla \"Enter\" para encerrar o programa");
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Prints advice for each error key in list order, then waits for Enter and ends the
        /// process with exit code -1, so a run with errors never returns to Main; a key with no
        /// matching case prints nothing.
        /// </summary>
        private static void TroubleShooter(IList errors, Dictionary<int, String> hosts)
        {
            Console.WriteLine("###############################################################");
            Console.WriteLine("#                       Solulções de problemas                #");
            Console.WriteLine("###############################################################");

            // The foreach casts each element of the non-generic list to String, so the list must
            // hold only strings, as every caller here adds.
            foreach (String item in errors)
            {
                switch (item)
                {
                    case "Admin":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Execute a aplicação com privilégios administrativos.");
                        break;

                    case "TLS":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("TLS precisa estar utilizando versão 1.2");
                        break;

                    case "DNS4":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Contacte o administrador do sistemas ou responsável para que corrija a resolução de nomes em IPv4.");
                        break;

                    case "DNS6":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Contacte o administrador do sistemas ou responsável para que corrija a resolução de nomes em IPv6.");
                        break;

                    case "PINGSIMETAPI":
                        Console.WriteLine("-----------------------------");
                        // The advice names the two configured DNS test addresses, not the host
                        // name that was pinged.
                        Console.WriteLine("Certifique-se que tem rota para os hosts '" + NICIPv4 + "' e '" + NICIPv6 + "'.");
                        break;

                    case "SIMET2SERVICES":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Não foi possível concluir os testes dos serviços do SIMET 2. Certifique-se que o Service List está acessível e completo.");
                        break;

                    case "PINGAGENTREGISTER":
                        Console.WriteLine("-----------------------------");
                        // Slot 0 is the only host looked up with ContainsKey first, because Main
                        // stores it inside its own empty catch and it can be absent.
                        if (hosts.ContainsKey(0))
                            Console.WriteLine("Certifique-se que tem rota para os hosts '" + hosts[0] + "'.");
                        else
                            Console.WriteLine("O serviço Agent Register não consta no Service List.");
                        break;

                    case "PINGCOLLECTOR":
                        Console.WriteLine("-----------------------------");
                        // Slots 1 to 6 are read directly by index; they are filled in Main before
                        // any of the checks that can record these keys.
                        Console.WriteLine("Certifique-se que tem rota para os hosts '" + hosts[2] + "'.");
                        break;

                    case "PINGSERVERMONITOR":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que tem rota para os hosts '" + hosts[1] + "'.");
                        break;

                    case "PINGTCPBWPEER":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que tem rota para os hosts '" + hosts[3] + "'.");
                        break;

                    case "PINGTCPBWUPSTREAM":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que tem rota para os hosts '" + hosts[4] + "'.");
                        break;

                    case "PINGTCPBWDOWNSTREAM":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que tem rota para os hosts '" + hosts[5] + "'.");
                        break;

                    case "PINGTWAMPPEER":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que tem rota para os hosts '" + hosts[6] + "'.");
                        break;

                    // The TCP port labels are built in TestTCPPorts as service name + "IP" + 4 or
                    // 6 + "TCPTestFailed", and the TWAMP labels further down come from the TWAMP
                    // loops in Main.
                    case "Service ListIP4TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv4 e IPv6 para acessar o Service List. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5 ");
                        break;

                    case "Service ListIP6TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv6 e IPv4 para acessar o Service List. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "Agent RegisterIP4TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv4 e IPv6 para acessar o Agent Register. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "Agent RegisterIP6TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv6 e IPv4 para acessar o Agent Register. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "Server MonitorIP4TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv4 e IPv6 para acessar o Server Monitor. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "Server MonitorIP6TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv6 e IPv4 para acessar o Server Monitor. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "CollectorIP4TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv4 e IPv6 para acessar o Collector. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "CollectorIP6TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv6 e IPv4 para acessar o Collector. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "TCPBWIP4TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv4 e IPv6 para acessar o TCPBW. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "TCPBWIP6TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv6 e IPv4 para acessar o TCPBW. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "TWAMPIP4TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv4 e IPv6 para acessar o TWAMP. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "TWAMPIP6TCPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas TCP estejam liberadas para a família de protocolocs IPv6 e IPv4 para acessar o TWAMP. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    // UDP labels are added only by the UDP port loop in Main, which runs only when
                    // the IPv4 TWAMP client was created.
                    case "TWAMPIP4UDPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas UDP estejam liberadas para a família de protocolocs IPv4 e IPv6 para acessar o TWAMP. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "TWAMPIP6UDPTestFailed":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Certifique-se que as portas UDP estejam liberadas para a família de protocolocs IPv6 e IPv4 para acessar o TWAMP. Para mais informações visite o site https://medicoes.nic.br/faq-saude#tecnica5");
                        break;

                    case "OutDated":
                        Console.WriteLine("-----------------------------");
                        Console.WriteLine("Contacte o administrador do sistemas ou responsável para que atualize o Windows");
                        break;

                    // Unlike the other cases, no separator line is printed before this advice.
                    case "UndeterminedUpdateState":
                        Console.WriteLine("Contacte o administrador do sistemas ou responsável para que corrija possíveis problemas de comunicação com o servidor de atualização do Windows Update");
                        break;
                }
            }
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("Pressione a tecla \"Enter\" para encerrar o programa");
            Console.ReadLine();
            // Exits with code -1 to signal failure; the success path instead returns from Main,
            // which ends with exit code 0.
            Environment.Exit(-1);
        }


        /// <summary>
        /// Resolves the service's host, scans its TCP ports on the first resolved address, and on
        /// success scans once on the first address of the other IP family; each failure adds a
        /// service-and-version key to errors, which is also passed to PortScanner, and the same
        /// list object is returned.
        /// </summary>
        private static IList TestTCPPorts(SIMET2ServiceList serviceList, string serviceToTest, IList errors)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("Porta(s) TCP do " + serviceToTest + ": ");

            // Initialized before the try so the catch can still read AddressList when GetHostEntry
            // throws before assigning a result.
            IPHostEntry iPHostEntry = new IPHostEntry();
            // Filled by the switch below: every service gets ports 80 and 443, and only TCPBW adds
            // 862.
            IList<ushort> tcpPorts = new List<ushort>();
            try
            {
                switch (serviceToTest)
                {
                    // The service-list case always resolves the fixed API host; every other case
                    // takes the first entry the service list gives for that role.
                    case "Service List":
                        tcpPorts.Add(80);
                        tcpPorts.Add(443);
                        iPHostEntry = Dns.GetHostEntry("api.simet.nic.br");
                        break;

                    case "Agent Register":
                        tcpPorts.Add(80);
                        tcpPorts.Add(443);
                        iPHostEntry = Dns.GetHostEntry(serviceList.serviceListDiagnosis.ServiceListController.GetAgentRegistry()[0].HostName);
                        break;

                    case "Server Monitor":
                        tcpPorts.Add(80);
                        tcpPorts.Add(443);
                        iPHostEntry = Dns.GetHostEntry(serviceList.serviceListDiagnosis.ServiceListController.GetServerMonitor()[0].HostName);
                        break;

                    case "Collector":
                        tcpPorts.Add(80);
                        tcpPorts.Add(443);
                        iPHostEntry = Dns.GetHostEntry(serviceList.serviceListDiagnosis.ServiceListController.GetCollector()[0].HostName);
                        break;

                    case "TCPBW":
                        tcpPorts.Add(80);
                        tcpPorts.Add(443);
                        tcpPorts.Add(862);
                        iPHostEntry = Dns.GetHostEntry(serviceList.serviceListDiagnosis.ServiceListController.GetTCPBW()[0].HostName);
                        break;

                    case "TWAMP":
                        tcpPorts.Add(80);
                        tcpPorts.Add(443);
                        iPHostEntry = Dns.GetHostEntry(serviceList.serviceListDiagnosis.ServiceListController.GetTWAMP()[0].HostName);
                        break;

                    // An unknown service name throws into the catch, which still records a key
                    // built from that name; TroubleShooter has no case for such a key and prints
                    // nothing for it.
                    default:
                        throw new Exception("Erro: Serviço inválido");
                }

                // The family of the first resolved address picks both the scan mode and the
                // version in a failure key; for example, if DNS lists an IPv6 address first,
                // ipVersionTested is 6 and a failure adds "...IP6TCPTestFailed".
                var ipVersionTested = (iPHostEntry.AddressList[0].AddressFamily == AddressFamily.InterNetworkV6) ? 6 : 4;
                PortScanner ps = new PortScanner(iPHostEntry.AddressList[0], tcpPorts, ipVersionTested == 6, errors);
                ps.PortScan();
                // The other family is tried only after the first address passes; on failure the
                // method records that one key and does not test the other family.
                if (ps.GetSucceed())
                {
                    // Walks the addresses until the first one whose family differs from the first
                    // address, scans it, and leaves the loop either way, so at most one address
                    // per family is scanned and further addresses of the same family are never
                    // tested.
                    foreach (IPAddress ipAddress in iPHostEntry.AddressList)
                    {
                        if(ipAddress.AddressFamily != iPHostEntry.AddressList[0].AddressFamily)
                        {
                            // Reuses the same scanner, pointed at the new address with the same
                            // port list and error list.
                            ps.SetPortScanner(ipAddress, tcpPorts, ipAddress.AddressFamily == AddressFamily.InterNetworkV6, errors);
                            ps.PortScan();
                            if (ps.GetSucceed())
                            {
                                break;
                            }
                            else
                            {
                                // The version in this key comes from the second address, so it
                                // names the family that failed; for example 4 when the first
                                // address was IPv6.
                                errors.Add(String.Format("{0}IP{1}TCPTestFailed", serviceToTest, (ipAddress.AddressFamily == AddressFamily.InterNetworkV6) ? 6 : 4));
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Uses the version of the first address, which is the one that was scanned and
                    // failed.
                    errors.Add(String.Format("{0}IP{1}TCPTestFailed", serviceToTest, ipVersionTested));
                }
            }
            catch(Exception ex)
            {
                // Falls back to 4 when AddressList is null, so a resolution failure is reported as
                // an IPv4 failure; otherwise it uses the family of the first address.
                errors.Add(String.Format("{0}IP{1}TCPTestFailed", serviceToTest, ((iPHostEntry.AddressList != null && iPHostEntry.AddressList[0].AddressFamily == AddressFamily.InterNetworkV6) ? 6 : 4)));
                Console.WriteLine(ex.Message);
            }

            // The same list object that came in is returned, now with any keys added by this call
            // or by PortScanner, so the reassignment in Main keeps the same contents.
            return errors;
        }

    }
}
