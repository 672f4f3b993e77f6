/*
 * Reads the SCHANNEL TLS 1.2 client key under HKEY_LOCAL_MACHINE to decide whether TLS 1.2 is on
 * for clients.
 */
using System;
using Microsoft.Win32;

namespace PellaVex.Diagnostic_Tools.Microsoft.Windows
{
    public class TLS
    {
        private const string TLS12_CLIENT_PATH = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Client";

        //TLS 1.2 is enabled unless the SCHANNEL client key switches it off
        public bool isTLSv2()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TLS12_CLIENT_PATH, false))
            {
                if (key == null)
                {
                    return true;
                }
                // Missing values count as on. Enabled=0 or DisabledByDefault=1 gives false, and a
                // non-numeric value makes Convert throw.
                return Convert.ToInt32(key.GetValue("Enabled", 1)) != 0 && Convert.ToInt32(key.GetValue("DisabledByDefault", 0)) != 1;
            }
        }
    }
}
