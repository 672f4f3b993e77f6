/*
 * Newtonsoft.Json model of the service list. Each JsonProperty name maps one service kind to its
 * list of endpoints, and each endpoint carries a host name, ports and a base path. A kind absent
 * from the JSON leaves its list null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NORBEZA.CaldaVel.SIMET_2.Service.ServiceList.Model
{
    public class SimetServer
    {
        [JsonProperty("agent_registry")]
        public List<ServiceListItem> AgentRegistry;

        [JsonProperty("tcp_download_measure")]
        public List<ServiceListItem> TcpDownloadMeasure;

        [JsonProperty("tcp_upload_measure")]
        public List<ServiceListItem> TcpUploadMeasure;

        [JsonProperty("server_monitor")]
        public List<ServiceListItem> ServerMonitor;

        [JsonProperty("collector")]
        public List<ServiceListItem> Collector;

        [JsonProperty("measure_token")]
        public List<ServiceListItem> MeasureToken;

        [JsonProperty("tcpbw")]
        public List<ServiceListItem> TCPBW;

        [JsonProperty("twamp")]
        public List<ServiceListItem> TWAMP;
    }

    /// <summary>
    /// One endpoint entry, filled from the host_name, ports and base_path keys.
    /// </summary>
    public class ServiceListItem
    {
        [JsonProperty("host_name")]
        public string HostName;

        [JsonProperty("ports")]
        public List<int> Ports;

        [JsonProperty("base_path")]
        public string BasePath;
    }
}
