/*
 * Holds one unauthenticated test packet as eleven fixed-size byte arrays in wire order and copies
 * it to or from one flat buffer. ToBytes concatenates the arrays in declaration order, FromBytes
 * slices an incoming buffer back into them, and getTimestamp turns the 8-byte Time field into a
 * DateTime. Both copy methods derive every offset from the arrays' current lengths, so the layout
 * follows whatever arrays the public fields hold at call time. With the default arrays the fields
 * sum to 4+8+2+2+8+4+8+2+2+1+87 = 128 bytes.
 */
using System;
using System.Linq;
using System.Text;

namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP
{
    public class UnauthPacket
    {
        /// <summary>
        /// Sequence number as 4 raw bytes at offsets 0-3; this class does no byte-order conversion
        /// on it, so callers supply the bytes in wire order.
        /// </summary>
        public byte[] SeqNumber = new byte[4];
        /// <summary>
        /// Timestamp at offsets 4-11, read by getTimestamp as a big-endian 32-bit seconds count
        /// followed by a big-endian 32-bit binary fraction of a second.
        /// </summary>
        public byte[] Time = new byte[8];
        public byte[] ErrorEstimate = new byte[2];
        public byte[] MBZ1 = new byte[2];
        /// <summary>
        /// Receive timestamp at offsets 16-23, after ErrorEstimate (12-13) and MBZ1 (14-15).
        /// </summary>
        public byte[] RecvTime = new byte[8];

        /// <summary>
        /// The sender group starts at offset 24 and runs through SenderTTL at offset 40.
        /// </summary>
        public byte[] SenderSeqNumber = new byte[4];
        public byte[] SenderTime = new byte[8];
        public byte[] SenderErrorEstimate = new byte[2];
        public byte[] MBZ2 = new byte[2];
        public byte[] SenderTTL = new byte[1];
        /// <summary>
        /// 87 padding bytes fill offsets 41 to 127; changing this length changes the size of every
        /// buffer ToBytes produces.
        /// </summary>
        public byte[] Padding = new byte[87];

        public UnauthPacket()
        {
            // Replaces the array with a fresh 2-byte zero array, so the length, and with it every
            // later offset, stays the same.
            ErrorEstimate = BitConverter.GetBytes((ushort)0);

            for (int i = 0; i < Padding.Length; i++)
            {
                Padding[i] = 0;
            }
        }


        public byte[] ToBytes()
        {
            // Sized as the sum of all field lengths, 128 with the defaults.
            byte[] res = new byte[SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length + SenderTTL.Length + Padding.Length];
            // Each index falls into exactly one field range, and the subtracted sum is that
            // field's start offset: i = 20 is past 16 (SeqNumber+Time+ErrorEstimate+MBZ1) but
            // below 24, so it takes RecvTime[4].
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
                    res[i] = ErrorEstimate[i - (SeqNumber.Length + Time.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length))
                {
                    res[i] = MBZ1[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length))
                {
                    res[i] = RecvTime[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length))
                {
                    res[i] = SenderSeqNumber[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length))
                {
                    res[i] = SenderTime[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length+ SenderErrorEstimate.Length))
                {
                    res[i] = SenderErrorEstimate[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length))
                {
                    res[i] = MBZ2[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length + SenderTTL.Length))
                {
                    res[i] = SenderTTL[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length)];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length + SenderTTL.Length + Padding.Length))
                {
                    // Last range is the padding; because res is sized from the same sums, every
                    // index matches some branch.
                    res[i] = Padding[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length + SenderTTL.Length)];
                }
            }
            return res;
        }

        /// <summary>
        /// Copies an incoming buffer into the existing field arrays in place. An input shorter than
        /// 128 bytes fills only the leading fields and leaves the rest with their previous
        /// contents; bytes past the end of Padding match no branch and are ignored. Field lengths
        /// never change.
        /// </summary>
        public byte[] FromBytes(byte[] UnauthPacketToBytes)
        {
            for (int i = 0; i < UnauthPacketToBytes.Length; i++)
            {
                if (i < (SeqNumber.Length))
                {
                    SeqNumber[i] = UnauthPacketToBytes[i];
                }
                else if (i < (SeqNumber.Length + Time.Length))
                {
                    Time[i - (SeqNumber.Length)] = UnauthPacketToBytes[i];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length))
                {
                    ErrorEstimate[i - (SeqNumber.Length + Time.Length)] = UnauthPacketToBytes[i];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length))
                {
                    MBZ1[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length)] = UnauthPacketToBytes[i];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length ))
                {
                    RecvTime[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length)] = UnauthPacketToBytes[i];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length))
                {
                    SenderSeqNumber[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length)] = UnauthPacketToBytes[i];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length))
                {
                    SenderTime[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length)] = UnauthPacketToBytes[i];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length))
                {
                    SenderErrorEstimate[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length)] = UnauthPacketToBytes[i];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length))
                {
                    MBZ2[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length)] = UnauthPacketToBytes[i];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length + SenderTTL.Length))
                {
                    SenderTTL[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length)] = UnauthPacketToBytes[i];
                }
                else if (i < (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length + SenderTTL.Length + Padding.Length))
                {
                    Padding[i - (SeqNumber.Length + Time.Length + ErrorEstimate.Length + MBZ1.Length + RecvTime.Length + SenderSeqNumber.Length + SenderTime.Length + SenderErrorEstimate.Length + MBZ2.Length + SenderTTL.Length)] = UnauthPacketToBytes[i];
                }
            }
            // Returns the very array it was given; the parsed values are only in this object's
            // fields.
            return UnauthPacketToBytes;
        }

        //particular for MTS
        public DateTime getTimestamp()
        {
            // Time is split into its seconds half (bytes 0-3) and its fraction half (bytes 4-7).
            byte[] firstIntPart = new byte[4];
            byte[] secondIntPart = new byte[4];
            uint firstToInt, secondToInt;
            TimeSpan elapsedTime;

            for (int i = 0; i < Time.Length; i++)
            {
                if (i < firstIntPart.Length)
                {
                    firstIntPart[i] = Time[i];
                }
                else
                {
                    secondIntPart[i - firstIntPart.Length] = Time[i];
                }
            }

            // Each half is stored big-endian; reversing lets BitConverter, which reads in host
            // order, decode it correctly on a little-endian machine.
            Array.Reverse(firstIntPart);
            Array.Reverse(secondIntPart);
            firstToInt = BitConverter.ToUInt32(firstIntPart, 0);
            secondToInt = BitConverter.ToUInt32(secondIntPart, 0);
            // Scales the 32-bit fraction to nanoseconds by 10^9 / 2^32 in double arithmetic, then
            // truncates: 0x80000000 (2,147,483,648) becomes 500,000,000.
            secondToInt = (uint)(secondToInt * 1e+09 / 4.294967296e+09);

            //secondTime convert do timespan -> timespan to datetime.
            elapsedTime = TimeSpan.FromMilliseconds(
                ((firstToInt - 2208988800ul) * 1000ul * 1000ul * 1000ul + secondToInt) / (1000ul * 1000ul)
            );

            // The span added here is (seconds minus 2,208,988,800) times 10^9 plus the
            // nanoseconds, integer-divided by 10^6 into whole milliseconds. For seconds
            // 2,208,988,801 and fraction 0x80000000 that is 1,500 ms, giving 1970-01-01
            // 00:00:01.5; anything below a millisecond is dropped, and the DateTime has
            // unspecified Kind.
            return new DateTime(1970, 1, 1) + elapsedTime;

        }

    }
}
