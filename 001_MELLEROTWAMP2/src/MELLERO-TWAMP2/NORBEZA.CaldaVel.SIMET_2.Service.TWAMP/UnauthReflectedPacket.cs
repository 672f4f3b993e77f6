/*
 * Assembles a 128-byte test packet whose own sequence number and timestamp are set by the caller,
 * and serializes it. The constructor zeros every field except Time, which it sets to null, so
 * SetTime must be called before ToBytes or the length sum there throws a NullReferenceException.
 * SetTime encodes a millisecond clock reading plus an elapsed interval as an 8-byte
 * seconds-and-fraction timestamp, and SetSeqNumber stores the sequence number big-endian. ToBytes
 * concatenates the fields but writes zeros for MBZ1, MBZ2, SenderTTL and Padding whatever those
 * arrays hold.
 */
using System;
using System.Linq;
using System.Text;

namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP
{
    //Unauthenticaded Test Packet
    //https://tools.ietf.org/html/rfc5357#section-4.2.1
    public class UnauthReflectedPacket
    {
        /// <summary>
        /// Stays the default four zero bytes until SetSeqNumber replaces it.
        /// </summary>
        public byte[] SeqNumber = new byte[4]; // 4 bytes
        public byte[] Time = new byte[8]; // 8 bytes

        //Flags MUST BE ZERO
        //Field who identifies clocks/source/if are synchronized/sync status/ scale -> 2 bytes 
        public byte[] ErrorEstimate = new byte[2];

        //Must be zero: This field cannot include meaningful data in STAMP-Test packets -> 2 bytes
        public byte[] MBZ1 = new byte[2];

        //Reflector
        public byte[] RecTime = new byte[8]; // timetamp RFC 5905 - Section 6 / 8 bytes

        //Sender
        public byte[] SenderSeqNumber = new byte[4]; //4 bytes
        /// <summary>
        /// RecTime, SenderSeqNumber and SenderTime are set to zero arrays by the constructor, and
        /// no method here changes them, so they serialize as zeros unless a caller assigns them
        /// directly.
        /// </summary>
        public byte[] SenderTime = new byte[8]; //8 bytes

        //Flags MUST BE ZERO
        public byte[] SenderErrorEstimate = new byte[2]; //2 bytes;

        //MBZ2
        public byte[] MBZ2 = new byte[2]; // 2 bytes

        //Time TO Live
        public byte[] SenderTTL = new byte[1]; //1 byte

        // Used to give the test packets desired size
        public byte[] Padding = new byte[87];

        /// <summary>
        /// Each BitConverter.GetBytes of a zero value returns an all-zero array of that type's size
        /// (2, 4 or 8 bytes), matching the declared lengths so the serialized packet stays 128
        /// bytes.
        /// </summary>
        public UnauthReflectedPacket()
        {
            // Left null until SetTime; ToBytes reads Time.Length, so calling it first throws.
            Time = null;

            MBZ1 = BitConverter.GetBytes((ushort)0);

            RecTime = BitConverter.GetBytes((ulong)0);

            /* Sender Sequence Number, Must be clearly identify the feedback packet Sender-Reflector -> Sender */
            SenderSeqNumber = BitConverter.GetBytes((uint)0);

            SenderTime = BitConverter.GetBytes((ulong)0);
            SenderErrorEstimate = BitConverter.GetBytes((ushort)0);
            MBZ2 = BitConverter.GetBytes((ushort)0);
            SenderTTL[0] = 0;

            for (int i = 0; i < Padding.Length; i++)
            {
                Padding[i] = 0;
            }
        }

        /// <summary>
        /// Treats elapsedTicks as 100-nanosecond ticks (10 per microsecond, 10,000 per
        /// millisecond), splits both inputs into seconds, milliseconds and leftover microseconds,
        /// then recombines them. No epoch offset is added to the seconds, so they keep whatever
        /// epoch the caller's clock uses.
        /// </summary>
        public void SetTime(ulong nowInMilliseconds, long elapsedTicks)
        {
            ulong nowInSeconds   = nowInMilliseconds / 1000;

            ulong nowMillis = nowInMilliseconds - (nowInSeconds * 1000);

            ulong elapsedMicrosecs = ((ulong)elapsedTicks / 10);

            ulong elapsedMillisecs   = (ulong)elapsedTicks / 10000;

            ulong elapsedSecs    = elapsedMillisecs / 1000;

            ulong elapsedMillis  = elapsedMillisecs - (elapsedSecs * 1000);

            // Microseconds left over below the whole millisecond, 0 to 999.
            ulong remainderMicroseconds = (elapsedMicrosecs - (elapsedMillisecs * 1000));

            // Sum of the two sub-second millisecond parts, 0 to 1,998, so it can pass one second
            // and is carried below.
            ulong TimestampMillisecondsRecv = (nowMillis + elapsedMillis);

            uint TimestampSecondsRecv = (uint)(nowInSeconds + elapsedSecs);

            // At most 999,000 + 1,998,000,000 ns, which still fits in a uint.
            uint TimestampNanoSecondsRecv = (uint)(remainderMicroseconds * 1000 + TimestampMillisecondsRecv* 1000 * 1000);

            // The carry is 0 or 1. Example: now 1,000,900 ms and 2,503,000 ticks give 900 + 250 ms
            // plus 300 µs, so 1,150,300,000 ns; carry 1 makes the seconds 1,001 and leaves
            // 150,300,000 ns.
            uint remainderNanoToInsert = TimestampNanoSecondsRecv / 1000 / 1000 / 1000; //Nanoseconds to seconds

            TimestampSecondsRecv += remainderNanoToInsert; //Fill second with nanoseconds remainder

            // Continuing the example, 150,300,000 ns times 4.294967296 truncates to a fraction of
            // about 645,533,584.
            byte[] TimestampNanoToBytes = BitConverter.GetBytes((uint)((TimestampNanoSecondsRecv - (remainderNanoToInsert * 1000 * 1000 * 1000)) * 4.294967296));//NanoSeconds remainder to fraction of second (2^32 / 10^9)
            byte[] TimestampSecondsRecvBytes = BitConverter.GetBytes(TimestampSecondsRecv);

            // Reversal puts both values in big-endian order on a little-endian host, seconds going
            // to bytes 0-3 and fraction to bytes 4-7.
            Array.Reverse(TimestampNanoToBytes);
            Array.Reverse(TimestampSecondsRecvBytes);

            byte[] TimestampRecv = new byte[8];

            for (int i = 0; i < TimestampRecv.Length; i++)
            {
                if (i < TimestampSecondsRecvBytes.Length)
                {
                    TimestampRecv[i] = TimestampSecondsRecvBytes[i];
                }
                else
                {
                    TimestampRecv[i] = TimestampNanoToBytes[i - TimestampSecondsRecvBytes.Length];
                }
            }

            this.Time = TimestampRecv;
        }

        public void SetSeqNumber(uint seqNumber)
        {
            // Reversed so the 4 bytes go out big-endian on a little-endian host: 1 becomes 00 00
            // 00 01.
            byte[] res = BitConverter.GetBytes(seqNumber);
            Array.Reverse(res);
            this.SeqNumber = res;
        }

        /// <summary>
        /// Copies SeqNumber, Time, ErrorEstimate, RecTime, SenderSeqNumber, SenderTime and
        /// SenderErrorEstimate from their arrays, but writes zeros at the MBZ1, MBZ2, SenderTTL and
        /// Padding offsets; those arrays' lengths still set the offsets.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] res = new byte[SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length + SenderTTL.Length + Padding.Length];
            for (int i = 0; i < res.Length; i++)
            {
                if (i < (SeqNumber.Length))
                {
                    res[i] = SeqNumber[i];
                }
                else if (i < (SeqNumber.Length + Time.Length))
                {
                    res[i] = Time[i - (SeqNumber.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length))
                {
                    res[i] = ErrorEstimate[i - SeqNumber.Length - Time.Length];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length))
                {
                    // MBZ1 span, offsets 14-15 with the default lengths.
                    res[i] = 0;
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecTime.Length))
                {
                    res[i] = RecTime[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecTime.Length + SenderSeqNumber.Length))
                {
                    res[i] = SenderSeqNumber[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecTime.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecTime.Length + SenderSeqNumber.Length + SenderTime.Length))
                {
                    res[i] = SenderTime[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecTime.Length + SenderSeqNumber.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length))
                {
                    res[i] = SenderErrorEstimate[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecTime.Length + SenderSeqNumber.Length + SenderTime.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length))
                {
                    res[i] = 0;
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length + SenderTTL.Length))
                {
                    res[i] = 0;
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length + SenderTTL.Length + Padding.Length))
                {
                    // Padding span, offsets 41 to 127 with the default lengths.
                    res[i] = 0;
                }
            }
            return res;
        }
    }
}
