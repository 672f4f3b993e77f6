/*
 * Runs reachability checks against the SIMET service list. The constructor passes stage to the
 * controller as its mode. CheckServiceList downloads the list and reports whether it is non-empty.
 * Each other check takes the first entry of one service type from the first server, passes its
 * HostName to PingHost and returns GetTestResult. CheckServiceList has to run first, because the
 * other checks only read the cached list and throw when no server is loaded.
 */
using System;
using Newtonsoft.Json.Linq;
using NORBEZA.CaldaVel.SIMET_2.Service.ServiceList;
using NORBEZA.Networking;

namespace NORBEZA.CaldaVel.SIMET_2.Services.ServiceList
{
    public class ServiceListDiagnosis
    {
        public ServiceListController ServiceListController;
        public ServiceListDiagnosis(Int16 stage)
        { 
            ServiceListController = new ServiceListController(stage);
        }
        public Boolean CheckServiceList()
        {
            // Downloads the list again on every call, so repeated checks repeat the HTTP request.
            if(ServiceListController.GetServiceList().Count > 0)
            {
                return true;
            }

            return false;    
        }

        public Boolean CheckAgentRegistry()
        {
            // Each check calls its getter twice, once for the count and once for the first item. A
            // service with an empty list returns false without calling PingHost.
            if(ServiceListController.GetAgentRegistry().Count > 0)
            {
                return new PingHost(ServiceListController.GetAgentRegistry()[0].HostName, false).GetTestResult();
            }
            return false;
        }

        public Boolean CheckServerMonitor()
        {
            if (ServiceListController.GetServerMonitor().Count > 0)
            {
                return new PingHost(ServiceListController.GetServerMonitor()[0].HostName, false).GetTestResult();
            }
            return false;
        }

        public Boolean CheckCollector()
        {
            if (ServiceListController.GetCollector().Count > 0)
            {
                return new PingHost(ServiceListController.GetCollector()[0].HostName, false).GetTestResult();
            }
            return false;
        }

        public Boolean CheckTCPBWPeer()
        {
            if (ServiceListController.GetTCPBW().Count > 0)
            {
                return new PingHost(ServiceListController.GetTCPBW()[0].HostName, false).GetTestResult();
            }
            return false;
        }

        public Boolean CheckTCPBWUpload ()
        {
            if (ServiceListController.GetTcpUploadMeasure().Count > 0)
            {
                return new PingHost(ServiceListController.GetTcpUploadMeasure()[0].HostName, false).GetTestResult();
            }
            return false;
        }


        public Boolean CheckTCPBWDownload()
        {
            if (ServiceListController.GetTcpDownloadMeasure().Count > 0)
            {
                return new PingHost(ServiceListController.GetTcpDownloadMeasure()[0].HostName, false).GetTestResult();
            }
            return false;
        }

        public Boolean CheckTWAMPPeer()
        {
            if (ServiceListController.GetTWAMP().Count > 0)
            {
                return new PingHost(ServiceListController.GetTWAMP()[0].HostName, false).GetTestResult();
            }
            return false;
        }
    }
}
