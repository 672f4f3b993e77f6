/*
 * Newtonsoft.Json fills these fields by the JSON keys in their JsonProperty attributes. The first
 * group says where to connect: host, port, family and connection timeout. The second group sets
 * how test packets are sent.
 */
using Newtonsoft.Json;

namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP.Model
{
    public class TWAMPParams
    {

        //SOURCE
        [JsonProperty("host")]
        public string Host;

        [JsonProperty("port")]
        public string Port;

        [JsonProperty("family")]
        public int Familly;

        [JsonProperty("connection_timeout")]
        public int ConnectionTimeout;

        //SOURCE

        //OPTIONS
        [JsonProperty("report_mode")]
        public int ReportMode;

        [JsonProperty("packets_count")]
        public uint PacketsCount;

        [JsonProperty("packets_max")]
        public uint PacketsMax;

        /// <summary>
        /// The interval is a ulong and the packet timeout is a uint, and both are microseconds
        /// according to their JSON keys.
        /// </summary>
        [JsonProperty("packet_interval_us")]
        public ulong PacketIntervalUs;

        [JsonProperty("packet_timeout_us")]
        public uint PacketTimeoutUs;
        //OPTIONS

    }
}
