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
            if(ServiceListController.GetServiceList().Count > 0)
            {
                return true;
            }

            return false;    
        }

        public Boolean CheckAgentRegistry()
        {
            if(ServiceListController.GetAgentRegistry().Count > 0)
            {
                bool responseAgentRegistry;

                PingHost Config = new PingHost(ServiceListController.GetAgentRegistry()[0].HostName, false);
                responseAgentRegistry = Config.GetTestResult();

                return responseAgentRegistry;
            }
            return false;
        }

        public Boolean CheckServerMonitor()
        {
            if (ServiceListController.GetServerMonitor().Count > 0)
            {
                bool responseServerMonitor;

                PingHost Config = new PingHost(ServiceListController.GetServerMonitor()[0].HostName, false);
                responseServerMonitor = Config.GetTestResult();

                return responseServerMonitor;
            }
            return false;
        }

        public Boolean CheckCollector()
        {
            if (ServiceListController.GetCollector().Count > 0)
            {
                bool responseCollector;

                PingHost Config = new PingHost(ServiceListController.GetCollector()[0].HostName, false);
                responseCollector = Config.GetTestResult();

                return responseCollector;
            }
            return false;
        }

        public Boolean CheckTCPBWPeer()
        {
            if (ServiceListController.GetTCPBW().Count > 0)
            {
                bool responseTCPBW;

                PingHost Config = new PingHost(ServiceListController.GetTCPBW()[0].HostName, false);
                responseTCPBW = Config.GetTestResult();

                return responseTCPBW;
            }
            return false;
        }

        public Boolean CheckTCPBWUpload ()
        {
            if (ServiceListController.GetTcpUploadMeasure().Count > 0)
            {
                bool responseTcpUploadMeasure;

                PingHost Config = new PingHost(ServiceListController.GetTcpUploadMeasure()[0].HostName, false);
                responseTcpUploadMeasure = Config.GetTestResult();

                return responseTcpUploadMeasure;
            }
            return false;
        }


        public Boolean CheckTCPBWDownload()
        {
            if (ServiceListController.GetTcpDownloadMeasure().Count > 0)
            {
                bool responseTcpDownloadMeasure;

                PingHost Config = new PingHost(ServiceListController.GetTcpDownloadMeasure()[0].HostName, false);
                responseTcpDownloadMeasure = Config.GetTestResult();

                return responseTcpDownloadMeasure;
            }
            return false;
        }

        public Boolean CheckTWAMPPeer()
        {
            if (ServiceListController.GetTWAMP().Count > 0)
            {
                bool responseTWAMP;

                PingHost Config = new PingHost(ServiceListController.GetTWAMP()[0].HostName, false);
                responseTWAMP = Config.GetTestResult();

                return responseTWAMP;
            }
            return false;
        }
    }
}
