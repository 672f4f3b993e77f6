/*
 * Downloads the server list from an HTTP endpoint chosen by mode, deserializes the JSON body into
 * SimetServer objects and keeps them in SimetServerList, which every getter reads. GetServiceList
 * must run first: until then the list is empty, so GetAgentRegistry throws its own exception and
 * the other getters throw ArgumentOutOfRangeException. A WebException during the download is
 * printed and the previous list is returned unchanged. Other failures, such as malformed JSON,
 * propagate to the caller. Getters without an index read the first server; the overloads take a
 * zero-based index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using NORBEZA.CaldaVel.SIMET_2.Service.ServiceList.Model;


namespace NORBEZA.CaldaVel.SIMET_2.Services.ServiceList
{
    public class ServiceListController
    {
        public string uri;
        //Production URL
        private const string PROD_URI = "https://api.measurement.example/service-list/services";
        //Lab URL
        private const string LAB_URI = "https://api.lab.measurement.example/service-list/services";

        //Get SIMET Server from the Service List
        public List<SimetServer> SimetServerList;

        /// <summary>
        /// Only mode 0 selects the production URI; -1, 1 and any other value select the lab URI.
        /// </summary>
        public ServiceListController(Int16 mode)
        {
            SimetServerList = new List<SimetServer>();

            switch(mode)
            {
                //0 = Production
                //1 = Laboratory
                case -1:
                    {
                        uri = LAB_URI;
                        break;
                    }
                case 0:
                    {
                        uri = PROD_URI;
                        break;
                    }
                default:
                    {
                        uri = LAB_URI;
                        break;
                    }
            }
        }

        /// <summary>
        /// Performs a blocking GET on every call and replaces SimetServerList with the newly parsed
        /// list.
        /// </summary>
        public List<SimetServer> GetServiceList()
        {
            var webRequest = WebRequest.Create(uri) as HttpWebRequest;

            try
            { 
                // Binds the outgoing connection to the wildcard address of the remote endpoint's
                // address family with port 0, so the OS picks the local address and port. Any
                // family other than IPv4 or IPv6 throws.
                webRequest.ServicePoint.BindIPEndPointDelegate = delegate (ServicePoint servicePoint, IPEndPoint remoteEndPoint, int retryCount)
                {
                    if (remoteEndPoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        return new IPEndPoint(IPAddress.IPv6Any, 0);
                    }
                    else if (remoteEndPoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        return new IPEndPoint(IPAddress.Any, 0);
                    }
                    else
                    {
                        throw new InvalidOperationException("No IPv4 or IPv6 address was found.");
                    }
                };
            }
            catch
            {

            }

            try
            {
                var SimetServerStream = ((HttpWebResponse)webRequest.GetResponse()).GetResponseStream();
                // Reads the whole response body as UTF-8 text, then closes the reader and then the
                // stream.
                var SimetServerReader = new StreamReader(SimetServerStream, Encoding.UTF8);
                var SimetServerData = SimetServerReader.ReadToEnd();
                SimetServerReader.Close();
                SimetServerStream.Close();

                SimetServerList = JsonConvert.DeserializeObject<List<SimetServer>>(SimetServerData);
            }
            catch (WebException ex)
            {
                // Prints the failure in red and falls through, so the caller gets the previous
                // list, which is empty on the first call.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(ex.Message);
            }

            return SimetServerList;
        }

        public List<ServiceListItem> GetAgentRegistry()
        {
            // The only getter that checks for an empty list; it throws a descriptive exception
            // instead of an index error.
            if(SimetServerList.Count > 0)
            {
                return SimetServerList[0].AgentRegistry;
            }

            throw new System.Exception("Agent Registry Service not found or unreachable.");
        }


        /// <summary>
        /// Like the other parameterless getters, this reads the first server. The indexed overloads
        /// throw ArgumentOutOfRangeException for an index outside the list.
        /// </summary>
        public List<ServiceListItem> GetTcpDownloadMeasure()
        {
            return SimetServerList[0].TcpDownloadMeasure;
        }

        public List<ServiceListItem> GetTcpDownloadMeasure(int index)
        {
            return SimetServerList[index].TcpDownloadMeasure;
        }

        public List<ServiceListItem> GetTcpUploadMeasure()
        {
            return SimetServerList[0].TcpUploadMeasure;
        }

        public List<ServiceListItem> GetTcpUploadMeasure(int index)
        {
            return SimetServerList[index].TcpUploadMeasure;
        }

        public List<ServiceListItem> GetServerMonitor()
        {
            return SimetServerList[0].ServerMonitor;
        }

        public List<ServiceListItem> GetServerMonitor(int index)
        {
            return SimetServerList[index].ServerMonitor;
        }

        public List<ServiceListItem> GetCollector()
        {
            return SimetServerList[0].Collector;
        }

        public List<ServiceListItem> GetCollector(int index)
        {
            return SimetServerList[index].Collector;
        }

        public List<ServiceListItem> GetMeasureToken()
        {
            return SimetServerList[0].MeasureToken;
        }

        public List<ServiceListItem> GetMeasureToken(int index)
        {
            return SimetServerList[index].MeasureToken;
        }

        /// <summary>
        /// Returns IList, while its indexed overload returns List.
        /// </summary>
        public IList<ServiceListItem> GetTCPBW()
        {
            return SimetServerList[0].TCPBW;
        }

        public List<ServiceListItem> GetTCPBW(int index)
        {
            return SimetServerList[index].TCPBW;
        }

        public List<ServiceListItem> GetTWAMP()
        {
            return SimetServerList[0].TWAMP;
        }

        public List<ServiceListItem> GetTWAMP(int index)
        {
            return SimetServerList[index].TWAMP;
        }

    }
}
