/*
 * Multiplies a receive tick count by 100, turning 100-nanosecond ticks into nanoseconds.
 */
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
