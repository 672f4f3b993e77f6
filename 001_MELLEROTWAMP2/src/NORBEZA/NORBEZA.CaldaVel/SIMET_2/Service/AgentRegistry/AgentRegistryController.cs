/*
 * Drives an agent registry REST service over HTTPS through one shared AgentRegistry object: its
 * Params hold the state that is sent and used to identify the agent, and Response holds the last
 * parsed reply. CreateNewAnonymmousAgent posts Params and stores the returned agent_id and
 * agent_token, which every later call needs, since each builds its URL from agent_id and sends
 * agent_token as a Bearer header. UpdateAgent, GetAgent and GetParticipant copy the reply back
 * into Params so the next request carries the server's values. The pairing calls overwrite only
 * Response, and GetAccessToken leaves the shared object untouched.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using NORBEZA.CaldaVel.SIMET_2.Service.AgentRegistry.Model;
using NORBEZA.CaldaVel.SIMET_2.Service.ServiceList.Model;

namespace NORBEZA.CaldaVel.SIMET_2.Service.AgentRegistry
{
    public class AgentRegistryController
    {
        /// <summary>
        /// Shared by all calls. Because it is public, callers can fill Params before registering,
        /// or set agent_id and agent_token to address an existing agent.
        /// </summary>
        public Model.AgentRegistry AgentRegistry;

        /// <summary>
        /// Both halves start as fresh objects, so the first serialization and field copies don't
        /// meet a null at the top level. Nested members such as attributes depend on the model
        /// classes.
        /// </summary>
        public AgentRegistryController()
        {
            AgentRegistry = new Model.AgentRegistry
            {
                Params = new AgentRegistryParams(),
                Response = new AgentRegistryResponse()
            };
        }


        /// <summary>
        /// Registers a new agent by POSTing the serialized Params and returns its id as a Guid. No
        /// exception is caught here: an HTTP error status surfaces as a WebException from
        /// GetResponse, and an agent_id that isn't a GUID makes Guid.Parse throw.
        /// </summary>
        public Guid CreateNewAnonymmousAgent(ServiceListItem AgentRegistryService)
        {
            // Only the first entry of Ports is used, and BasePath is joined straight onto "v2/",
            // so it needs its own trailing slash. BasePath "reg/" gives ".../reg/v2/agents", while
            // "reg" would give ".../regv2/agents".
            var httpWebRequest =
                (HttpWebRequest)
                WebRequest.Create("https://" + AgentRegistryService.HostName + ":" +
                                  AgentRegistryService.Ports[0] + "/" + AgentRegistryService.BasePath +
                                  "v2/agents");

            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";


            // The body must be fully written and the stream closed before GetResponse, which sends
            // the request and waits for the reply.
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                var json = JsonConvert.SerializeObject(AgentRegistry.Params);
                streamWriter.Write(json);
                streamWriter.Close();
            }


            using (var httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse())
            {
                using (var streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    AgentRegistry.Response = JsonConvert.DeserializeObject<AgentRegistryResponse>(result);
                    // Copying the id and token into Params is what lets the other methods address
                    // and authenticate as this agent.
                    AgentRegistry.Params.agent_id = AgentRegistry.Response.agent_id;
                    AgentRegistry.Params.agent_token = AgentRegistry.Response.agent_token;
                    streamReader.Dispose();
                }
            }

            return Guid.Parse(AgentRegistry.Response.agent_id);
        }


        /// <summary>
        /// Sends the whole current Params as a PUT to the agent's own URL, then mirrors the reply
        /// back into Params.
        /// </summary>
        public string UpdateAgent(ServiceListItem AgentRegistryService)
        {
            var uri = "https://" + AgentRegistryService.HostName + ":" + AgentRegistryService.Ports[0] + "/" +
                      AgentRegistryService.BasePath + "v2/agents/" + AgentRegistry.Params.agent_id;
            Console.WriteLine("URI: " + uri);
            var httpWebRequest = (HttpWebRequest) WebRequest.Create(uri);
            httpWebRequest.PreAuthenticate = true;
            // The token is added by hand as a header; PreAuthenticate concerns credentials and
            // doesn't supply this value.
            httpWebRequest.Headers.Add("Authorization", "Bearer " + AgentRegistry.Params.agent_token);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "PUT";
            try
            {
                HttpWebResponse httpResponse;
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    var json = JsonConvert.SerializeObject(AgentRegistry.Params);
                    streamWriter.Write(json);
                    streamWriter.Close();
                    streamWriter.Dispose();
                }

                httpResponse = (HttpWebResponse) httpWebRequest.GetResponse();


                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    AgentRegistry.Response = JsonConvert.DeserializeObject<AgentRegistryResponse>(result);
                    Console.WriteLine(@"AgentID após UPDATE: " + AgentRegistry.Response.agent_id);

                    // Response spells the environment fields agent_enviroment_* while Params uses
                    // agent_environment_*, so those lines map between the names. Both attributes
                    // objects must be non-null here; otherwise a NullReferenceException escapes,
                    // because only WebException is caught.
                    AgentRegistry.Params.agent_id = AgentRegistry.Response.agent_id;
                    AgentRegistry.Params.agent_token = AgentRegistry.Response.agent_token;
                    AgentRegistry.Params.surrogate_key = AgentRegistry.Response.surrogate_key;
                    AgentRegistry.Params.engine_name =
                        AgentRegistry.Response.engine_name;
                    AgentRegistry.Params.engine_version = AgentRegistry.Response.engine_version;
                    AgentRegistry.Params.agent_family = AgentRegistry.Response.agent_family;
                    AgentRegistry.Params.agent_environment_name = AgentRegistry.Response.agent_enviroment_name;
                    AgentRegistry.Params.agent_environment_version = AgentRegistry.Response.agent_enviroment_version;
                    AgentRegistry.Params.waiting_for_pairing = AgentRegistry.Response.waiting_for_pairing;
                    AgentRegistry.Params.attributes.host_name = AgentRegistry.Response.attributes.host_name;
                    AgentRegistry.Params.attributes.short_description =
                        AgentRegistry.Response.attributes.short_description;
                    AgentRegistry.Params.attributes.description = AgentRegistry.Response.attributes.description;
                    AgentRegistry.Params.attributes.annotations = AgentRegistry.Response.attributes.annotations;

                    streamReader.Dispose();
                }

                httpResponse.Close();
            }
            catch (WebException webEx)
            {
                // On an HTTP error, the message and any server error body are printed and the
                // process ends with exit code -111. The return below is therefore reached only
                // after a successful update.
                Console.WriteLine(webEx.Message);
                if (webEx.Response != null)
                    Console.WriteLine(new StreamReader(webEx.Response.GetResponseStream()).ReadToEnd());
                Environment.Exit(-111);
            }


            return AgentRegistry.Response.agent_id;
        }

        /// <summary>
        /// Fetches the agent's record with a GET, refreshes Params from it and returns agent_id on
        /// a 200 reply.
        /// </summary>
        public string GetAgent(ServiceListItem AgentRegistryService)
        {
            var httpWebRequest =
                (HttpWebRequest)
                WebRequest.Create("https://" + AgentRegistryService.HostName + ":" +
                                  AgentRegistryService.Ports[0] + "/" + AgentRegistryService.BasePath +
                                  "v2/agents/" + AgentRegistry.Params.agent_id);
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.Headers.Add("Authorization", "Bearer " + AgentRegistry.Params.agent_token);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";


            var httpResponse = (HttpWebResponse) httpWebRequest.GetResponse();


            // Error statuses make GetResponse throw a WebException before this check, so the
            // fallback string is returned only for other non-200 replies. A 204 with the
            // description "No Content", for example, yields "Error:  StatusCode = 204;
            // StatusDescription: No Content;". The return value therefore mixes ids and messages.
            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    AgentRegistry.Response = JsonConvert.DeserializeObject<AgentRegistryResponse>(result);

                    AgentRegistry.Params.agent_id = AgentRegistry.Response.agent_id;
                    AgentRegistry.Params.agent_token = AgentRegistry.Response.agent_token;
                    AgentRegistry.Params.surrogate_key = AgentRegistry.Response.surrogate_key;
                    AgentRegistry.Params.engine_name =
                        AgentRegistry.Response.engine_name;
                    AgentRegistry.Params.engine_version = AgentRegistry.Response.engine_version;
                    AgentRegistry.Params.agent_family = AgentRegistry.Response.agent_family;
                    AgentRegistry.Params.agent_environment_name = AgentRegistry.Response.agent_enviroment_name;
                    AgentRegistry.Params.agent_environment_version = AgentRegistry.Response.agent_enviroment_version;
                    AgentRegistry.Params.waiting_for_pairing = AgentRegistry.Response.waiting_for_pairing;
                    AgentRegistry.Params.attributes.host_name = AgentRegistry.Response.attributes.host_name;
                    AgentRegistry.Params.attributes.short_description =
                        AgentRegistry.Response.attributes.short_description;
                    AgentRegistry.Params.attributes.description = AgentRegistry.Response.attributes.description;
                    AgentRegistry.Params.attributes.annotations = AgentRegistry.Response.attributes.annotations;
                }

                return AgentRegistry.Response.agent_id;
            }

            return
                "Error:  StatusCode = " +
                ((int) httpResponse.StatusCode).ToString() + "; StatusDescription: " +
                httpResponse.StatusDescription + ";";
        }

        /// <summary>
        /// Uses the same request pattern against the agent's participant sub-resource. The reply is
        /// parsed into the same AgentRegistryResponse type and again overwrites Params, but the
        /// method returns the reply's id field rather than agent_id.
        /// </summary>
        public string GetParticipant(ServiceListItem AgentRegistryService)
        {
            var httpWebRequest =
                (HttpWebRequest)
                WebRequest.Create("https://" + AgentRegistryService.HostName + ":" +
                                  AgentRegistryService.Ports[0] + "/" + AgentRegistryService.BasePath +
                                  "v2/agents/" + AgentRegistry.Params.agent_id + "/participant");
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.Headers.Add("Authorization", "Bearer " + AgentRegistry.Params.agent_token);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";


            var httpResponse = (HttpWebResponse) httpWebRequest.GetResponse();


            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    AgentRegistry.Response = JsonConvert.DeserializeObject<AgentRegistryResponse>(result);

                    AgentRegistry.Params.agent_id = AgentRegistry.Response.agent_id;
                    AgentRegistry.Params.agent_token = AgentRegistry.Response.agent_token;
                    AgentRegistry.Params.surrogate_key = AgentRegistry.Response.surrogate_key;
                    AgentRegistry.Params.engine_name =
                        AgentRegistry.Response.engine_name;
                    AgentRegistry.Params.engine_version = AgentRegistry.Response.engine_version;
                    AgentRegistry.Params.agent_family = AgentRegistry.Response.agent_family;
                    AgentRegistry.Params.agent_environment_name = AgentRegistry.Response.agent_enviroment_name;
                    AgentRegistry.Params.agent_environment_version = AgentRegistry.Response.agent_enviroment_version;
                    AgentRegistry.Params.waiting_for_pairing = AgentRegistry.Response.waiting_for_pairing;
                    AgentRegistry.Params.attributes.host_name = AgentRegistry.Response.attributes.host_name;
                    AgentRegistry.Params.attributes.short_description =
                        AgentRegistry.Response.attributes.short_description;
                    AgentRegistry.Params.attributes.description = AgentRegistry.Response.attributes.description;
                    AgentRegistry.Params.attributes.annotations = AgentRegistry.Response.attributes.annotations;
                }

                return AgentRegistry.Response.id;
            }

            // A 204 reply is reported with a "Warning:" prefix and the response is disposed; any
            // other non-200 status gets the "Error:" prefix used by GetAgent.
            if (httpResponse.StatusCode == HttpStatusCode.NoContent)
                using (httpResponse)
                    return
                        "Warning: StatusCode = " +
                        ((int) httpResponse.StatusCode).ToString() + "; StatusDescription: " +
                        httpResponse.StatusDescription + ";";

            return
                "Error:  StatusCode = " +
                ((int) httpResponse.StatusCode).ToString() + "; StatusDescription: " +
                httpResponse.StatusDescription + ";";
        }

        /// <summary>
        /// Fetches the agent's access tokens and returns only the view_results entry. The reply
        /// goes into a separate AgentRegistryResponseAccessToken, so AgentRegistry is not modified.
        /// </summary>
        public string GetAccessToken(ServiceListItem AgentRegistryService)
        {
            var httpWebRequest =
                (HttpWebRequest)
                WebRequest.Create("https://" + AgentRegistryService.HostName + ":" +
                                  AgentRegistryService.Ports[0] + "/" + AgentRegistryService.BasePath +
                                  "v2/agents/" + AgentRegistry.Params.agent_id + "/access_tokens");
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.Headers.Add("Authorization", "Bearer " + AgentRegistry.Params.agent_token);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";


            var httpResponse = (HttpWebResponse) httpWebRequest.GetResponse();

            string view_results;
            if (httpResponse.StatusCode == HttpStatusCode.OK)
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result_token = streamReader.ReadToEnd();
                    var result = JsonConvert.DeserializeObject<AgentRegistryResponseAccessToken>(result_token);
                    view_results = result.access_tokens.view_results;
                }
            else
            {
                // A non-200 reply is printed as a warning and turned into a plain Exception, so
                // there is no sentinel return value for callers to check.
                Console.WriteLine("Warning: Can´t get a valid view token");
                throw new Exception("Error");
            }

            return view_results;
        }

        /// <summary>
        /// Asks the registry to pair this agent with a participant using a pairing secret and
        /// returns the reply's direct_pairing_with_agent flag. The parsed reply replaces Response,
        /// but Params is left as it was.
        /// </summary>
        public bool SetPairingAgent(ServiceListItem AgentRegistryService, string participant_id, string agent_pairing_secret)
        {
            // Parameters after '?' are joined with ';' and inserted as given, so values must
            // already be URL-safe: participant "p1", engine "e" and secret "s" give
            // "?participant-id=p1;engine-name=e;agent-secret=s". engine-name comes from Params, so
            // it must already be set, for example by GetAgent.
            var reqParams =
                "?participant-id=" + participant_id + ";" +
                "engine-name=" + AgentRegistry.Params.engine_name + ";" +
                "agent-secret=" + agent_pairing_secret;
            var baseUri = "https://" + AgentRegistryService.HostName + ":" + AgentRegistryService.Ports[0] + "/" +
                          AgentRegistryService.BasePath + "v2/agent-pairing";
            var uri = baseUri + reqParams;
            // Only baseUri is printed, so the secret in the query string stays off the console.
            Console.WriteLine("URI PAIRING: " + baseUri);
            var httpWebRequest = (HttpWebRequest) WebRequest.Create(uri);
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.Headers.Add("Authorization", "Bearer " + AgentRegistry.Params.agent_token);
            httpWebRequest.ContentType = "application/json";
            // The PUT carries everything in the query string; no request body is written.
            httpWebRequest.Method = "PUT";


            var httpResponse = (HttpWebResponse) httpWebRequest.GetResponse();

            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    AgentRegistry.Response = JsonConvert.DeserializeObject<AgentRegistryResponse>(result);
                }

                return AgentRegistry.Response.direct_pairing_with_agent;
            }

            // Any non-200 reply that reaches this point becomes a plain Exception that does not
            // include the status code.
            throw new Exception("Error");
        }

        /// <summary>
        /// Reverses a pairing with a DELETE built the same way as SetPairingAgent, plus the
        /// set-waiting-for-pairing flag; the reply's direct_pairing_with_agent value is returned.
        /// </summary>
        public bool DeletePairingAgent(ServiceListItem AgentRegistryService, string participant_id, string agent_pairing_secret,
            bool set_waiting_for_pairing)
        {
            // A bool is concatenated through ToString, so the flag is sent capitalized: true gives
            // ";set-waiting-for-pairing=True".
            var reqParams =
                "?participant-id=" + participant_id + ";" +
                "engine-name=" + AgentRegistry.Params.engine_name + ";agent-secret=" + agent_pairing_secret +
                ";set-waiting-for-pairing=" + set_waiting_for_pairing;
            var httpWebRequest =
                (HttpWebRequest)
                WebRequest.Create("https://" + AgentRegistryService.HostName + ":" +
                                  AgentRegistryService.Ports[0] + "/" + AgentRegistryService.BasePath +
                                  "v2/agent-pairing" + reqParams);
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.Headers.Add("Authorization", "Bearer " + AgentRegistry.Params.agent_token);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "DELETE";


            var httpResponse = (HttpWebResponse) httpWebRequest.GetResponse();

            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    AgentRegistry.Response = JsonConvert.DeserializeObject<AgentRegistryResponse>(result);
                }

                return AgentRegistry.Response.direct_pairing_with_agent;
            }

            throw new Exception("Error");
        }
    }
}
