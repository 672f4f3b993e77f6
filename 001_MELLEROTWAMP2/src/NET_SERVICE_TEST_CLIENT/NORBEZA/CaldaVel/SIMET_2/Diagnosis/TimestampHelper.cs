using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceProcess;
using Microsoft.Win32;

namespace NORBEZA
{
    public class TimestampHelper
    {
        public ulong getReceiveTimestamp(ulong rcvTimeInTicks)
        { 
            return rcvTimeInTicks * 100;
        }
    }
}
