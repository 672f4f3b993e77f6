/*
 * Runs the PellaVex diagnostics against the services that stubs/start provides on this machine,
 * first as single checks inside the test process and then as the whole tool in a separate mono
 * process. The single checks are judged by their return values and the console text that Output
 * captures. Full runs go through RunTool, which passes the Windows Update list, and optionally a
 * replacement service list, through files, and are judged by exit code, printed lines and the
 * troubleshooting section. Registry changes go through TestHelpers.CreateKey and are undone in
 * finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using NORBEZA.CaldaVel.SIMET_2.Service.ServiceList.Model;
using NORBEZA.Networking;
using PellaVex.Diagnostic_Tools.Internetworking;
using PellaVex.Diagnostic_Tools.Microsoft.Windows;
using PellaVex.Diagnostic_Tools.NIC.br.Services;
using Xunit;

namespace SIMET2.Tests
{
    //The PellaVex tool against the stand-ins that stubs/start runs
    public class ToolTests
    {
        /// <summary>
        /// Four levels above the directory of the test binaries, where the stubs folder with
        /// services.json and its run folder is expected.
        /// </summary>
        static readonly string STUBS = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs");
        const string TLS12_CLIENT_PATH = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Client";

        [Fact]
        public void AdminCheckAnswersForRoot()
        {
            // IsAdmin must be true exactly when the tests run as the root user.
            Assert.Equal(Environment.UserName == "root", new WindowsUserPermission().IsAdmin());
        }

        [Fact]
        public void TLSv12IsOffWhileTheSchannelKeyDisablesIt()
        {
            // Without the Schannel key TLS 1.2 counts as on; Enabled=1 alone keeps it on, and
            // adding DisabledByDefault=1 turns it off.
            Assert.True(new TLS().isTLSv2());
            Action restore = TestHelpers.CreateKey(TLS12_CLIENT_PATH, out RegistryKey key);
            try
            {
                key.SetValue("Enabled", 1, RegistryValueKind.DWord);
                Assert.True(new TLS().isTLSv2());
                key.SetValue("DisabledByDefault", 1, RegistryValueKind.DWord);
                Assert.False(new TLS().isTLSv2());
            }
            finally
            {
                restore();
            }
        }

        [Fact]
        public void ReverseNameResolutionOfThisMachine()
        {
            DomainNameResolution resolution = new DomainNameResolution();
            // Both the IPv4 and the IPv6 loopback addresses must resolve back to a host name.
            Assert.True(resolution.DoCheckIPToHostNameResolution(IPAddress.Parse("127.0.0.1")));
            Assert.True(resolution.DoCheckIPToHostNameResolution(IPAddress.Parse("::1")));
        }

        [Fact]
        public void PingOfTheSimetApiHost()
        {
            Assert.True(new PingHost("api.simet.nic.br", false).GetTestResult());
        }

        [Fact]
        public void ServiceListIsFetchedAndEveryServiceReached()
        {
            SIMET2ServiceList serviceList = null;
            // Constructing the class runs the whole diagnosis; the captured console must hold
            // exactly one line.
            string output = TestHelpers.Output(() => serviceList = new SIMET2ServiceList(0));

            Assert.Equal("Service List: OK", output.Trim());
            var diagnosis = serviceList.serviceListDiagnosis;
            Assert.True(diagnosis.CheckAgentRegistry());
            Assert.True(diagnosis.CheckServerMonitor());
            Assert.True(diagnosis.CheckCollector());
            Assert.True(diagnosis.CheckTCPBWPeer());
            Assert.True(diagnosis.CheckTCPBWUpload());
            Assert.True(diagnosis.CheckTCPBWDownload());
            Assert.True(diagnosis.CheckTWAMPPeer());
            // The first TWAMP entry in the list names port 862 first.
            Assert.Equal(862, diagnosis.ServiceListController.GetTWAMP()[0].Ports[0]);
        }

        [Fact]
        public void PortScannerSaysOkForOpenPortsAndErroForAClosedOne()
        {
            IList errors = new List<string>();
            PortScanner scanner = new PortScanner(IPAddress.Loopback, new List<ushort> { 80, 443 }, false, errors);
            // Each port prints one line ending in a newline; the open ports 80 and 443 both print
            // OK.
            Assert.Equal(" 80 | [IPv4] | [TCP] :OK\n 443 | [IPv4] | [TCP] :OK\n", TestHelpers.Output(scanner.PortScan));
            Assert.True(scanner.GetSucceed());

            // SetPortScanner points the same scanner at new targets; the closed port 9 prints
            // Erro, which makes GetSucceed false.
            scanner.SetPortScanner(IPAddress.IPv6Loopback, new List<ushort> { 862, 9 }, true, errors);
            Assert.Equal(" 862 | [IPv6] | [TCP] :OK\n 9 | [IPv6] | [TCP] :Erro\n", TestHelpers.Output(scanner.PortScan));
            Assert.False(scanner.GetSucceed());
        }

        [Fact]
        public void TWAMPSessionOverIPv6OrAnExceptionWithNoServer()
        {
            ServiceListItem twamp = new ServiceListItem { HostName = "api.measurement.example", Ports = new List<int> { 862 } };
            // Over IPv6 the session completes, and the controller ends up with exactly one peer
            // UDP port, which is not 0.
            SIMET2TWAMP session = new SIMET2TWAMP(twamp, 6);
            Assert.Single(session.TWAMPController.PeerUDPPorts);
            Assert.NotEqual(0, session.TWAMPController.PeerUDPPorts[0]);

            twamp.Ports[0] = 9;
            // Nothing answers TWAMP-Control on port 9, so constructing the session throws.
            Assert.ThrowsAny<Exception>(() => new SIMET2TWAMP(twamp, 4));

            //A peer that accepts the session on a UDP port that nothing listens on: no packet comes back,
            //and the session leaves no socket open
            int open = Directory.GetFiles("/proc/self/fd").Length;
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            // The helper plays the control side on a background task, and the session is then
            // pointed at the listener's port.
            Task control = Task.Run(() => TestHelpers.AcceptTWAMPSessionWithoutReflector(peer));
            twamp.Ports[0] = ((IPEndPoint)peer.LocalEndpoint).Port;
            // With no reflector the session fails with the message No response, and the control
            // task ends within 5 s only if the client has closed its connection.
            Assert.Equal("No response", Assert.ThrowsAny<Exception>(() => new SIMET2TWAMP(twamp, 4)).Message);
            Assert.True(control.Wait(TimeSpan.FromSeconds(5)), "the control connection was left open");
            peer.Server.Close();
            // The number of entries in /proc/self/fd must not exceed the count taken before; the
            // listener is closed first so that its own socket is not counted.
            Assert.InRange(Directory.GetFiles("/proc/self/fd").Length, 0, open);
        }

        [Fact]
        public void WindowsUpdatePrintsHistoryAndCountsPendingUpdates()
        {
            string file = Path.GetTempFileName();
            try
            {
                // One installed and one pending update, in the line format that WUApiLib reads
                // from the file named by WINDOWS_UPDATE_FILE.
                File.WriteAllText(file, "installed;2026-11-12;Atualização KB5046617\npending;;Atualização KB5048685\n");
                Environment.SetEnvironmentVariable("WINDOWS_UPDATE_FILE", file);
                WindowsUpdate windowsUpdate = new WindowsUpdate(120);
                // UpToDate is -1 until a check runs, and the history prints the installed date as
                // day/month/year.
                Assert.Equal(-1, windowsUpdate.UpToDate);
                Assert.Equal("12/11/2026 | Atualização KB5046617\n", TestHelpers.Output(() => windowsUpdate.UpdateHistory(false)));
                // With a pending update the check gives 1; once the file is rewritten without one,
                // the next check reads it again and gives 0.
                windowsUpdate.CheckIsOSUpdated();
                Assert.Equal(1, windowsUpdate.UpToDate);

                File.WriteAllText(file, "installed;2026-11-12;Atualização KB5046617\n");
                windowsUpdate.CheckIsOSUpdated();
                Assert.Equal(0, windowsUpdate.UpToDate);
            }
            finally
            {
                // Clearing the variable and deleting the file in finally keeps later tests from
                // reading this list.
                Environment.SetEnvironmentVariable("WINDOWS_UPDATE_FILE", null);
                File.Delete(file);
            }
        }

        static int RunTool(string updates, out string output, string services = null)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, updates);
            //The SIMET stand-in serves this list in place of its own while the file is there
            string listed = Path.Combine(STUBS, "run", "services.json");
            if (services != null)
            {
                File.WriteAllText(listed, services);
            }
            // Standard input is redirected and closed at once, so the tool meets end of input if
            // it reads from it.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PellaVex_Tool.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // NICIPv4 and NICIPv6 point the tool at the loopback addresses, and the update list
            // reaches it through the temp file.
            start.EnvironmentVariables["NICIPv4"] = "127.0.0.1";
            start.EnvironmentVariables["NICIPv6"] = "::1";
            start.EnvironmentVariables["WINDOWS_UPDATE_FILE"] = file;
            using (Process tool = Process.Start(start))
            {
                tool.StandardInput.Close();
                // Output is read to the end before WaitForExit, because waiting first could block
                // once the tool fills the pipe.
                output = tool.StandardOutput.ReadToEnd();
                tool.WaitForExit();
                File.Delete(file);
                // File.Delete does not fail on a missing file, so this is safe to call even when
                // no services list was written.
                File.Delete(listed);
                return tool.ExitCode;
            }
        }

        [Fact]
        public void ToolRunsEveryCheckAndEndsWithTheSuccessBanner()
        {
            string output;
            // With one installed update and nothing pending, every check passes and the exit code
            // is 0.
            Assert.Equal(0, RunTool("installed;2026-11-12;Atualização KB5046617\n", out output));

            foreach (string line in new[] { "Admin: OK", "TLS v1.2: OK", "DNS IPv4: OK", "DNS IPv6: OK", "Ping: OK", "Service List: OK",
                "Agent Register: OK", "Peer TWAMP: OK", " 862 | [IPv4] | [TCP] :OK", " 862 | [IPv6] | [TCP] :OK",
                "| [IPv6] | [UDP] :OK", "12/11/2026 | Atualização KB5046617", "Atualizações do Windows: OK", "Parabéns, o teste foi bem sucedido." })
            {
                Assert.Contains(line, output);
            }
            Assert.DoesNotContain("Erro", output);
        }

        [Fact]
        public void ToolWithoutTLSv12AndWithPendingUpdatesEndsWithTheTroubleshooter()
        {
            Action restore = TestHelpers.CreateKey(TLS12_CLIENT_PATH, out RegistryKey key);
            string output;
            int exitCode;
            try
            {
                // Enabled=0 switches TLS 1.2 off for the tool; Flush writes the value out before
                // the other process starts.
                key.SetValue("Enabled", 0, RegistryValueKind.DWord);
                key.Flush();
                exitCode = RunTool("pending;;Atualização KB5048685\n", out output);
            }
            finally
            {
                restore();
            }

            // The run ends with exit code 255 and prints no Ping line, and the troubleshooting
            // section, found by its heading, names both the TLS and the update failure.
            Assert.Equal(255, exitCode);
            Assert.Contains("TLS v1.2: Erro", output);
            Assert.DoesNotContain("Ping:", output);
            Assert.Contains("Atualizações do Windows: Erro", output);
            string troubleshooter = output.Substring(output.IndexOf("Solulções de problemas"));
            Assert.Contains("TLS precisa estar utilizando versão 1.2", troubleshooter);
            Assert.Contains("para que atualize o Windows", troubleshooter);
            Assert.DoesNotContain("Parabéns", output);
        }

        [Fact]
        public void ToolWithAnEmptyServiceListNoAgentRegistryOrNoReflectorEndsWithTheTroubleshooter()
        {
            string output;
            // An empty JSON array as the service list fails the list check, and the troubleshooter
            // reports that the services could not be tested.
            Assert.Equal(255, RunTool("", out output, "[]"));
            Assert.Contains("Service List: Erro", output);
            Assert.Contains("Não foi possível concluir os testes dos serviços do SIMET 2.", output.Substring(output.IndexOf("Solulções de problemas")));

            //The agent registry disabled in the service list, and a TWAMP peer whose reflector port is closed:
            //the other services are still tested, and the lost test packets end in an error, not in a crash
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            Task.Run(() => TestHelpers.AcceptTWAMPSessionWithoutReflector(peer));
            int port = ((IPEndPoint)peer.LocalEndpoint).Port;
            // Starts from the regular list, empties agent_registry and sets the first TWAMP
            // entry's ports to the listener's port alone.
            JArray services = JArray.Parse(File.ReadAllText(Path.Combine(STUBS, "services.json")));
            services[0]["agent_registry"] = new JArray();
            services[0]["twamp"][0]["ports"] = new JArray(port);
            Assert.Equal(255, RunTool("", out output, services.ToString()));
            peer.Server.Close();
            // The agent registry fails, port 80 is still scanned and prints OK, and the listener's
            // port prints Erro.
            Assert.Contains("Agent Register: Erro", output);
            Assert.Contains("Porta(s) TCP do TWAMP: \n 80 | [IPv4] | [TCP] :OK", output);
            Assert.Contains(" " + port + " | [IPv4] | [TCP] :Erro", output);
            // The troubleshooter explains both the missing agent registry and the TWAMP failure,
            // and the success banner never appears.
            string troubleshooter = output.Substring(output.IndexOf("Solulções de problemas"));
            Assert.Contains("O serviço Agent Register não consta no Service List.", troubleshooter);
            Assert.Contains("para acessar o Agent Register.", troubleshooter);
            Assert.Contains("para acessar o TWAMP.", troubleshooter);
            Assert.DoesNotContain("Parabéns", output);
        }
    }
}
