/*
 * Runs the library from the command line: it loads the service list, registers and pairs an agent
 * with the first agent registry, saves the agent's identity to the Windows registry and reads it
 * back, then runs one IPv4 TWAMP session and prints each packet's timings. The registry
 * controller's Params object is shared state: fields are set on it before the registry calls, and
 * agent_id and agent_token are read from it afterwards to be saved. An exception outside the
 * pairing block ends the program.
 */
using System;
using System.Net;
using Microsoft.Win32;
using NORBEZA;
using NORBEZA.CaldaVel.SIMET_2.Service.AgentRegistry;
using NORBEZA.CaldaVel.SIMET_2.Service.TWAMP;
using NORBEZA.CaldaVel.SIMET_2.Services.ServiceList;

namespace Example
{
    //Usage: Example.exe <agent secret> <participant id> <pairing secret>
    class Program
    {
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE used by both the save and the reload; writing there needs
        /// administrator rights.
        /// </summary>
        const string REGISTRY_PATH = @"SOFTWARE\NIC.br\SIMET2";

        static void Main(string[] args)
        {
            //1. Service list and its agent registry
            ServiceListController serviceList = new ServiceListController(0);
            serviceList.GetServiceList();
            // Takes the first agent registry endpoint; an empty list makes this index throw before
            // any agent work starts.
            var agentRegistryService = serviceList.GetAgentRegistry()[0];

            //2. Agent registry
            AgentRegistryController agentRegistry = new AgentRegistryController();
            // args[0] is read outside the try block, so running with no arguments throws here.
            agentRegistry.AgentRegistry.Params.secret = args[0];
            agentRegistry.AgentRegistry.Params.engine_name = "simet2-agent-windows";
            agentRegistry.AgentRegistry.Params.engine_version = "2.0.0";
            agentRegistry.AgentRegistry.Params.attributes.host_name = Environment.MachineName;
            agentRegistry.AgentRegistry.Params.attributes.short_description = "Exemplo";
            agentRegistry.AgentRegistry.Params.attributes.description = "Agente de exemplo da biblioteca";
            Console.WriteLine("Agente criado: " + agentRegistry.CreateNewAnonymmousAgent(agentRegistryService));
            Console.WriteLine("Agente atualizado: " + agentRegistry.UpdateAgent(agentRegistryService));
            Console.WriteLine("Agente: " + agentRegistry.GetAgent(agentRegistryService));
            Console.WriteLine("Participante: " + agentRegistry.GetParticipant(agentRegistryService));
            // Only WebException is caught, so a refused pairing is reported and the program goes
            // on to the registry and TWAMP steps.
            try
            {
                Console.WriteLine("Pareamento: " + agentRegistry.SetPairingAgent(agentRegistryService, args[1], args[2]));
                Console.WriteLine("Participante: " + agentRegistry.GetParticipant(agentRegistryService));
                Console.WriteLine("Token de visualização: " + agentRegistry.GetAccessToken(agentRegistryService));
                Console.WriteLine("Pareamento removido: " + agentRegistry.DeletePairingAgent(agentRegistryService, args[1], args[2], true));
            }
            catch (WebException ex)
            {
                Console.WriteLine("Pareamento recusado pelo registro: " + ex.Message);
            }

            //3. Agent settings in the Windows registry (an installer creates the key)
            Registry.LocalMachine.CreateSubKey(REGISTRY_PATH).Close();
            WinRegistryHelper settings = new WinRegistryHelper(REGISTRY_PATH);
            settings.AgentID = agentRegistry.AgentRegistry.Params.agent_id;
            settings.AgentToken = agentRegistry.AgentRegistry.Params.agent_token;
            settings.ShortDescription = agentRegistry.AgentRegistry.Params.attributes.short_description;
            settings.Description = agentRegistry.AgentRegistry.Params.attributes.description;
            settings.SaveWinRegistry();
            // A separate instance does the loading, so the printed values are not the ones
            // assigned to settings in memory.
            WinRegistryHelper loaded = new WinRegistryHelper(REGISTRY_PATH);
            loaded.LoadWinRegistry();
            Console.WriteLine("Registro: AGENT_ID = {0}; AGENT_TOKEN = {1}; SHORT_DESCRIPTION = {2}; DESCRIPTION = {3}", loaded.AgentID, loaded.AgentToken, loaded.ShortDescription, loaded.Description);

            //4. One IPv4 TWAMP session and its results
            TWAMPController twamp = new TWAMPController(serviceList.GetTWAMP()[0], 4);
            twamp.runClient();
            // The loop pairs the packet and the receive timestamp at the same index of the two
            // static lists.
            for (int i = 0; i < TWAMPController.TwampPackageList.Count; i++)
            {
                UnauthPacketResult result = new UnauthPacketResult(TWAMPController.TwampPackageList[i]);
                result.FromBytes();
                ulong received = TWAMPController.ReceiveTimestampsList[i];
                // Times are nanoseconds since 1970: sent at 1,000,000,000 and received at
                // 1,025,500,000 gives 25,500,000 ns, printed as RTT 25.500 ms.
                Console.WriteLine("#{0} enviado {1:HH:mm:ss.fff} refletido {2:HH:mm:ss.fff} recebido {3:HH:mm:ss.fff} ({3:dd/MM/yyyy}) RTT {4:0.000} ms",
                    result.SenderSeqNumber, ToDate(result.SenderTime), ToDate(result.RecvTime), ToDate(received),
                    (received - result.SenderTime) / 1e6);
            }
        }

        //Nanoseconds since 1970 to a date
        static DateTime ToDate(ulong nanoseconds)
        {
            // A tick is 100 ns: 1,500,000,000 ns gives 15,000,000 ticks, 1970-01-01 00:00:01.500
            // UTC.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks((long)(nanoseconds / 100));
        }
    }
}
