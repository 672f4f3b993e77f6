/*
 * Exercises the client library end to end against the services that stubs/start runs: each test
 * fetches the service list, takes the first agent registry or TWAMP entry from it, and drives the
 * library's controllers against that entry. The registry tests build a fresh anonymous agent
 * through NewAgent and walk it through update, read, pairing and unpairing, checking both the
 * returned values and the Params fields the controller rewrites. The remaining tests cover an
 * unreachable service list, agent settings kept in the Windows registry under a throwaway key, and
 * the decoding of the packets a TWAMP run leaves in TWAMPController's static lists.
 */
using System;
using System.Linq;
using System.Net;
using Microsoft.Win32;
using NORBEZA;
using NORBEZA.CaldaVel.SIMET_2.Service.AgentRegistry;
using NORBEZA.CaldaVel.SIMET_2.Service.ServiceList.Model;
using NORBEZA.CaldaVel.SIMET_2.Service.TWAMP;
using NORBEZA.CaldaVel.SIMET_2.Services.ServiceList;
using Xunit;

namespace SIMET2.Tests
{
    //The library as its example joins it, against the stand-ins that stubs/start runs
    public class LibraryTests
    {
        /// <summary>
        /// Loads the list before returning, so callers can look up the agent registry or TWAMP
        /// entries straight away.
        /// </summary>
        static ServiceListController ServiceList()
        {
            ServiceListController serviceList = new ServiceListController(0);
            serviceList.GetServiceList();
            return serviceList;
        }

        /// <summary>
        /// The secret set here is the one pairing later has to repeat; the second test pairs with a
        /// different secret and gets 403 Forbidden.
        /// </summary>
        static AgentRegistryController NewAgent(ServiceListItem registry, string secret)
        {
            AgentRegistryController agent = new AgentRegistryController();
            agent.AgentRegistry.Params.secret = secret;
            agent.AgentRegistry.Params.engine_name = "simet2-agent-windows";
            agent.AgentRegistry.Params.agent_environment_name = "Windows";
            agent.AgentRegistry.Params.attributes.host_name = "tests";
            agent.CreateNewAnonymmousAgent(registry);
            return agent;
        }

        [Fact]
        public void AgentIsRegisteredUpdatedPairedAndUnpaired()
        {
            ServiceListItem registry = ServiceList().GetAgentRegistry()[0];
            AgentRegistryController agent = NewAgent(registry, "segredo");
            string id = agent.AgentRegistry.Params.agent_id;
            // Guid.Parse throws on any text that is not a GUID, so this line alone fails the test
            // if registration left agent_id empty or malformed.
            Guid.Parse(id);

            agent.AgentRegistry.Params.attributes.description = "atualizado";
            // UpdateAgent and GetAgent both return the agent id, which must not change; the
            // description still holds the new value after GetAgent, so the update reached the
            // server.
            Assert.Equal(id, agent.UpdateAgent(registry));
            Assert.Equal(id, agent.GetAgent(registry));
            Assert.Equal("atualizado", agent.AgentRegistry.Params.attributes.description);
            Assert.Equal("Windows", agent.AgentRegistry.Params.agent_environment_name);
            // An unpaired agent has no participant: GetParticipant returns a warning text starting
            // with status 204 rather than throwing.
            Assert.StartsWith("Warning: StatusCode = 204", agent.GetParticipant(registry));

            // Pairing with the registration secret makes the participant visible, keeps the same
            // agent id and lets an access token be obtained.
            Assert.True(agent.SetPairingAgent(registry, "participante-1", "segredo"));
            Assert.Equal("participante-1", agent.GetParticipant(registry));
            Assert.Equal(id, agent.AgentRegistry.Params.agent_id);
            Assert.False(string.IsNullOrEmpty(agent.GetAccessToken(registry)));
            // The call is expected to return false, and the next line confirms that the
            // participant is gone again.
            Assert.False(agent.DeletePairingAgent(registry, "participante-1", "segredo", true));
            Assert.StartsWith("Warning: StatusCode = 204", agent.GetParticipant(registry));
        }

        [Fact]
        public void AgentRegistryRefusesAWrongTokenAndAWrongPairingSecret()
        {
            ServiceListItem registry = ServiceList().GetAgentRegistry()[0];
            AgentRegistryController agent = NewAgent(registry, "segredo");

            // A wrong pairing secret surfaces as a WebException whose response carries 403
            // Forbidden, not as a false return value.
            WebException refused = Assert.Throws<WebException>(() => agent.SetPairingAgent(registry, "participante-1", "outro"));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

            // Copies in the token of a second, freshly registered agent, so the token is valid but
            // belongs to another agent; reading this agent with it fails with 401 Unauthorized.
            agent.AgentRegistry.Params.agent_token = NewAgent(registry, "outro").AgentRegistry.Params.agent_token;
            refused = Assert.Throws<WebException>(() => agent.GetAgent(registry));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
        }

        [Fact]
        public void UnreachableServiceListIsEmptyAndHasNoAgentRegistry()
        {
            // The initializer sets uri after the constructor has run, so the fetch goes to port 9
            // on the loopback address.
            ServiceListController serviceList = new ServiceListController(0) { uri = "https://127.0.0.1:9/service-list/services" };
            // A failed fetch yields an empty list instead of an exception, while looking up the
            // agent registry in that empty list throws exactly System.Exception, since
            // Assert.Throws does not accept subclasses.
            Assert.Empty(serviceList.GetServiceList());
            Assert.Throws<Exception>(() => serviceList.GetAgentRegistry());
        }

        [Fact]
        public void AgentSettingsAreSavedToAndLoadedFromTheRegistry()
        {
            const string path = @"SOFTWARE\SIMET2.Tests\Agent";
            // With no key at the path, both saving and loading only print a not-found message,
            // which Output captures from the console.
            WinRegistryHelper noKey = new WinRegistryHelper(path) { AgentID = "sem-chave" };
            Assert.Contains("Não encontrado", TestHelpers.Output(noKey.SaveWinRegistry));
            Assert.Contains("Não encontrado", TestHelpers.Output(noKey.LoadWinRegistry));

            // CreateKey fails the test if the key already exists; restore runs in finally, so the
            // registry is left as it was even when an assertion fails.
            Action restore = TestHelpers.CreateKey(path, out RegistryKey key);
            try
            {
                WinRegistryHelper saved = new WinRegistryHelper(path) { AgentID = "id-1", AgentToken = "token-1", Description = "descrição" };
                TestHelpers.Output(saved.SaveWinRegistry);
                // A second helper on the same path proves the values came back from the registry
                // and not from the saving object; ShortDescription was never set, so it loads as
                // null.
                WinRegistryHelper loaded = new WinRegistryHelper(path);
                loaded.LoadWinRegistry();
                Assert.Equal("id-1", loaded.AgentID);
                Assert.Equal("token-1", loaded.AgentToken);
                Assert.Equal("descrição", loaded.Description);
                Assert.Null(loaded.ShortDescription);
            }
            finally
            {
                restore();
            }
        }

        [Fact]
        public void TWAMPResultsDecodeToTodaysTimesAndShortRoundTrips()
        {
            DateTime before = DateTime.UtcNow;
            new TWAMPController(ServiceList().GetTWAMP()[0], 4).runClient();
            // Ticks are 100 ns, so multiplying by 100 puts the moments before and after the run in
            // nanoseconds since 1970, the unit the decoded times use.
            ulong beforeNs = (ulong)(before - new DateTime(1970, 1, 1)).Ticks * 100;
            ulong afterNs = (ulong)(DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks * 100;

            // The run leaves twenty packets, with sequence numbers 0 to 19 in list order.
            Assert.Equal(20, TWAMPController.TwampPackageList.Count);
            for (int i = 0; i < TWAMPController.TwampPackageList.Count; i++)
            {
                UnauthPacketResult result = new UnauthPacketResult(TWAMPController.TwampPackageList[i]);
                result.FromBytes();
                ulong received = TWAMPController.ReceiveTimestampsList[i];
                Assert.Equal((ulong)i, result.SenderSeqNumber);
                // The send time must fall within the run, the reflector's receive time between the
                // send time and 5,000,000 ns (5 ms) after the local receive timestamp, and the
                // round trip must stay under 100,000,000 ns (100 ms).
                Assert.InRange(result.SenderTime, beforeNs, afterNs);
                Assert.InRange(result.RecvTime, result.SenderTime, received + 5000000);
                Assert.InRange(received - result.SenderTime, 0ul, 100000000ul);
            }
        }
    }
}
