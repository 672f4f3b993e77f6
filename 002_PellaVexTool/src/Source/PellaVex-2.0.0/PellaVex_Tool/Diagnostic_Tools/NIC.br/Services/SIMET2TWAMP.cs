using System;
using NORBEZA.CaldaVel.SIMET_2.Service.ServiceList.Model;
using NORBEZA.CaldaVel.SIMET_2.Service.TWAMP;

namespace PellaVex.Diagnostic_Tools.NIC.br.Services
{
    public class SIMET2TWAMP
    {
        public TWAMPController TWAMPController;

        //Runs one TWAMP session; throws when the peer does not answer
        public SIMET2TWAMP(ServiceListItem twampService, int ipvn)
        {
            TWAMPController = new TWAMPController(twampService, (UInt16)ipvn);
            TWAMPController.runClient();
        }
    }
}
