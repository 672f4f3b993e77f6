/*
 * Runs the service list diagnosis as soon as it is constructed, passing stage as a 16-bit value.
 * It prints "Service List:" followed by a green OK or a red Erro. The diagnosis object stays in
 * serviceListDiagnosis.
 */
using System;
using NORBEZA.CaldaVel.SIMET_2.Services.ServiceList;

namespace PellaVex.Diagnostic_Tools.NIC.br.Services
{
    public class SIMET2ServiceList
    {
        public ServiceListDiagnosis serviceListDiagnosis;

        public SIMET2ServiceList(int stage)
        {
            serviceListDiagnosis = new ServiceListDiagnosis((Int16)stage);

            Console.Write("Service List: ");
            if (serviceListDiagnosis.CheckServiceList())
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("OK");
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Erro");
            }
        }
    }
}
