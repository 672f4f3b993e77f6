/*
 * Plain data classes for an agent registration request and its reply, shaped for Newtonsoft.Json,
 * which uses each public field name as its JSON key unless an attribute says otherwise.
 * AgentRegistry bundles one Params object with one Response object. The constructors create the
 * nested objects up front, so a caller can fill or read them without null checks.
 */
using Newtonsoft.Json;

namespace NORBEZA.CaldaVel.SIMET_2.Service.AgentRegistry.Model
{
    public class AgentRegistry
    {
        public AgentRegistryParams Params;
        public AgentRegistryResponse Response;

        public AgentRegistry()
        {
            Params = new AgentRegistryParams();
            Response = new AgentRegistryResponse();
        }
    }

    public class AgentRegistryAttributes
    {
        /// <summary>
        /// This wrapper makes the value serialize as an object of the form {"id": {"id": ...}}
        /// rather than as a bare string.
        /// </summary>
        public ID id;
    }

    public class AgentRegistryParams
    {
        public string secret;
        public bool waiting_for_pairing;
        public string surrogate_key;
        public string engine_name;
        public string engine_version;
        public string agent_family;
        public string agent_environment_name;
        public string agent_environment_version;
        public string agent_id;
        public string agent_token;

        public AgentRegistryParamsAttributes attributes;

        public AgentRegistryParams()
        {
            attributes = new AgentRegistryParamsAttributes();
        }
    }

    public class AgentRegistryParamsAttributes
    {
        public string windows_v1_surrogate_key;
        public string host_name;
        public string short_description;
        public string description;
        public string annotations;
    }

    public class AgentRegistryResponse
    {
        public string id;
        public string agent_id;
        public string agent_token;
        public bool has_pairing;
        public string participant_id;
        public string surrogate_key;
        public string engine_name;
        public string engine_version;
        public string agent_family;
        /// <summary>
        /// Binds this field to the JSON key agent_environment_name, which is spelled differently
        /// from the field. Without the attribute, the key would be looked up under the field's own
        /// spelling, and the field would stay unset.
        /// </summary>
        [JsonProperty("agent_environment_name")]
        public string agent_enviroment_name;
        /// <summary>
        /// Same mapping for the environment version key.
        /// </summary>
        [JsonProperty("agent_environment_version")]
        public string agent_enviroment_version;
        public bool waiting_for_pairing;

        public AgentRegistryResponseAttributes attributes;
        public AgentRegistryResponseAccessToken access_token;
        public bool direct_pairing_with_agent;

        public AgentRegistryResponse()
        {
            attributes = new AgentRegistryResponseAttributes();
            access_token = new AgentRegistryResponseAccessToken();
        }
    }

    public class AgentRegistryResponseAccessToken
    {
        /// <summary>
        /// Together with the class below, this reproduces the nested JSON path
        /// access_token.access_tokens.view_results.
        /// </summary>
        public AgentRegistryResponseAccessTokenViewResults access_tokens;
    }

    public class AgentRegistryResponseAccessTokenViewResults
    {
        public string view_results;
    }

    public class AgentRegistryResponseAttributes
    {
        public string windows_v1_surrogate_key;
        public string host_name;
        public string short_description;
        public string description;
        public string annotations;
    }

    public class ID
    {
        public string id;
    }
}
