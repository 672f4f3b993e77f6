/*
 * Holds one TWAMP measurement's remote endpoint and settings as public fields, copied unchanged
 * from the constructor's arguments with no checks, so any caller may later overwrite them.
 */
using System;

namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP
{
    public class TWAMPMeasureInfo
    {   
        public String RemoteAddress;
        /// <summary>
        /// The control port is stored as text rather than a number, so nothing here checks its
        /// range or format.
        /// </summary>
        public String RemoteControlPort;
        public UInt64 CounterReflected;
        public UInt32 Mode;
        public UInt32 Padding;

        public TWAMPMeasureInfo(String remoteAddress, String remoteControlPort, UInt64 counterReflected, UInt32 mode, UInt32 padding)
        {
            //From TWAMP Message
            RemoteAddress = remoteAddress;
            RemoteControlPort = remoteControlPort;
            CounterReflected = counterReflected;
            Mode = mode;
            Padding = padding;
        }     
        
    }//TWAMPMeasureInfo
}
