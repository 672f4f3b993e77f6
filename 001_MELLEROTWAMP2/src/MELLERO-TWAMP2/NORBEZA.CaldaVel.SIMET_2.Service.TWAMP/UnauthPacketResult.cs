/*
 * Decodes a received 128-byte unauthenticated test packet into numeric fields. The constructor
 * only stores the raw bytes; FromBytes must be called afterwards to slice them with the same
 * offsets UnauthPacket uses, convert the big-endian integers to host values, and turn each 8-byte
 * timestamp into nanoseconds since 1970 through TimestampToNanoseconds. Until FromBytes runs, the
 * numeric fields stay zero.
 */
using System;
using System.Linq;

namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP
{
    public class UnauthPacketResult
    {
        public uint SeqNumber; // 4 bytes
        /// <summary>
        /// After FromBytes this holds nanoseconds since 1970, not the raw 64-bit timestamp;
        /// RecvTime and SenderTime are filled the same way.
        /// </summary>
        public ulong Time; // 8 bytes
        public ushort ErrorEstimate; // 2 bytes
        public ushort MBZ1; //Must be zero: This field cannot include meaningful data in STAMP-Test packets -> 2 bytes
        public ulong RecvTime; // 8 bytes

        /// <summary>
        /// Declared ulong though filled from a 4-byte field, so its value never exceeds
        /// uint.MaxValue.
        /// </summary>
        public ulong SenderSeqNumber; // 4 bytes
        public ulong SenderTime; // 8 bytes
        public ushort SenderErrorEstimate; //2 bytes;
        public ushort MBZ2; //MBZ2 2 bytes
        /// <summary>
        /// FromBytes replaces both array fields with its own local arrays, so these initial arrays
        /// are seen only before it runs.
        /// </summary>
        public byte[] SenderTTL = new byte[1]; //Time TO Live 1 byte
        public byte[] Padding = new byte[87]; // Used to give the test packets desired size

        public UnauthPacket UnauthPacket;
        /// <summary>
        /// Raw buffer kept by reference from the constructor; FromBytes reads it again each time it
        /// is called.
        /// </summary>
        public byte[] UnauthPacketBytes;
        public UnauthPacketResult(byte[] unauthPacketBytes)
        {
            this.UnauthPacketBytes = unauthPacketBytes;
        }

        /// <summary>
        /// Input shorter than 128 bytes leaves the trailing locals zero, so the matching fields
        /// come out as 0; bytes past offset 127 fall through every branch and are ignored.
        /// </summary>
        public void FromBytes()
        {
            //sequence number
            byte[] seqNumber = new byte[4];
            byte[] timestamp = new byte[8];
            byte[] errorEstimate = new byte[2];
            byte[] mbz1 = new byte[2];
            byte[] receiveTimestamp = new byte[8];
            byte[] senderSequenceNumber = new byte[4];
            byte[] senderTimestamp = new byte[8];
            byte[] senderErrorEstimate = new byte[2];
            byte[] mbz2 = new byte[2];
            byte[] senderTtl = new byte[1];
            byte[] padding = new byte[87];

            // Same offset scheme as UnauthPacket: each branch subtracts the lengths of all earlier
            // fields, so i = 41 lands at padding[0].
            for (int i = 0; i < UnauthPacketBytes.Length; i++)
            {
                if (i < seqNumber.Length)
                {
                    seqNumber[i] = UnauthPacketBytes[i];
                }
                else if (i < (seqNumber.Length + timestamp.Length))
                {
                    timestamp[i - seqNumber.Length] = UnauthPacketBytes[i];
                }
                else if (i < (seqNumber.Length + timestamp.Length + errorEstimate.Length))
                {
                    errorEstimate[i - seqNumber.Length - timestamp.Length] = UnauthPacketBytes[i];
                }
                else if (i < (seqNumber.Length + timestamp.Length + errorEstimate.Length + mbz1.Length))
                {
                    mbz1[i - seqNumber.Length - timestamp.Length - errorEstimate.Length] = UnauthPacketBytes[i];
                }
                else if (i < (seqNumber.Length + timestamp.Length + errorEstimate.Length + mbz1.Length + receiveTimestamp.Length))
                {
                    receiveTimestamp[i - seqNumber.Length - timestamp.Length - errorEstimate.Length - mbz1.Length] = UnauthPacketBytes[i];
                }
                else if (i < (seqNumber.Length + timestamp.Length + errorEstimate.Length + mbz1.Length + receiveTimestamp.Length + senderSequenceNumber.Length)) 
                {
                    senderSequenceNumber[i - seqNumber.Length - timestamp.Length - errorEstimate.Length - mbz1.Length - receiveTimestamp.Length] = UnauthPacketBytes[i];
                }
                else if (i < (seqNumber.Length + timestamp.Length + errorEstimate.Length + mbz1.Length + receiveTimestamp.Length + senderSequenceNumber.Length + senderTimestamp.Length))
                {
                    senderTimestamp[i - seqNumber.Length - timestamp.Length - errorEstimate.Length - mbz1.Length - receiveTimestamp.Length - senderSequenceNumber.Length] = UnauthPacketBytes[i];
                }
                else if (i < (seqNumber.Length + timestamp.Length + errorEstimate.Length + mbz1.Length + receiveTimestamp.Length + senderSequenceNumber.Length + senderTimestamp.Length + senderErrorEstimate.Length))
                {
                    senderErrorEstimate[i - seqNumber.Length - timestamp.Length - errorEstimate.Length - mbz1.Length - receiveTimestamp.Length - senderSequenceNumber.Length - senderTimestamp.Length] = UnauthPacketBytes[i];
                }
                else if (i < (seqNumber.Length + timestamp.Length + errorEstimate.Length + mbz1.Length + receiveTimestamp.Length + senderSequenceNumber.Length + senderTimestamp.Length + senderErrorEstimate.Length + mbz2.Length))
                {
                    mbz2[i - seqNumber.Length - timestamp.Length - errorEstimate.Length - mbz1.Length - receiveTimestamp.Length - senderSequenceNumber.Length - senderTimestamp.Length - senderErrorEstimate.Length] = UnauthPacketBytes[i];
                }
                else if (i < (seqNumber.Length + timestamp.Length + errorEstimate.Length + mbz1.Length + receiveTimestamp.Length + senderSequenceNumber.Length + senderTimestamp.Length + senderErrorEstimate.Length + mbz2.Length + senderTtl.Length))
                {
                    senderTtl[i - seqNumber.Length - timestamp.Length - errorEstimate.Length - mbz1.Length - receiveTimestamp.Length - senderSequenceNumber.Length - senderTimestamp.Length - senderErrorEstimate.Length - mbz2.Length] = UnauthPacketBytes[i];
                }
                else if (i < (seqNumber.Length + timestamp.Length + errorEstimate.Length + mbz1.Length + receiveTimestamp.Length + senderSequenceNumber.Length + senderTimestamp.Length + senderErrorEstimate.Length + mbz2.Length + senderTtl.Length + padding.Length))
                {
                    padding[i - seqNumber.Length - timestamp.Length - errorEstimate.Length - mbz1.Length - receiveTimestamp.Length - senderSequenceNumber.Length - senderTimestamp.Length - senderErrorEstimate.Length - mbz2.Length - senderTtl.Length] = UnauthPacketBytes[i];
                }
            }

            // Multi-byte integers arrive big-endian and are reversed so BitConverter reads them
            // correctly in host order on a little-endian machine. mbz1 and mbz2 are read without
            // reversal, and the three timestamps are reversed inside TimestampToNanoseconds
            // instead.
            Array.Reverse(seqNumber);
            Array.Reverse(errorEstimate);
            Array.Reverse(senderSequenceNumber);
            Array.Reverse(senderErrorEstimate);

            this.SeqNumber = BitConverter.ToUInt32(seqNumber, 0);
            this.Time = TimestampToNanoseconds(timestamp);
            this.ErrorEstimate = BitConverter.ToUInt16(errorEstimate, 0);
            this.MBZ1 = BitConverter.ToUInt16(mbz1, 0);
            this.RecvTime = TimestampToNanoseconds(receiveTimestamp);
            this.SenderSeqNumber = BitConverter.ToUInt32(senderSequenceNumber, 0);
            this.SenderTime = TimestampToNanoseconds(senderTimestamp);
            this.SenderErrorEstimate = BitConverter.ToUInt16(senderErrorEstimate, 0);
            this.MBZ2 = BitConverter.ToUInt16(mbz2, 0);
            // SenderTTL and Padding take the local arrays themselves, replacing the arrays set up
            // at construction.
            this.SenderTTL = senderTtl;
            this.Padding = padding;
        }

        /// <summary>
        /// Converts an 8-byte timestamp (big-endian seconds since 1900, then a big-endian 32-bit
        /// fraction) to nanoseconds since 1970. For example, seconds 2,208,988,801 and fraction
        /// 0x40000000 give 1 s and 250,000,000 ns, so 1,250,000,000. The array should be exactly 8
        /// bytes: a shorter one leaves the missing bytes zero, and a longer one indexes past
        /// secondIntPart and throws.
        /// </summary>
        public UInt64 TimestampToNanoseconds(byte[] timestamp)
        {
            byte[] firstIntPart = new byte[4];
            byte[] secondIntPart = new byte[4];
            uint firstToInt, secondToInt;

            //first 4 bytes (seconds) and the other 4 (fractions of sec) to ints of 32 bits
            for (int i = 0; i < timestamp.Length; i++)
            {
                if (i < 4)
                {
                    firstIntPart[i] = timestamp[i];
                }
                else
                {
                    secondIntPart[i - firstIntPart.Length] = timestamp[i];
                }
            }

            Array.Reverse(firstIntPart);
            Array.Reverse(secondIntPart);
            firstToInt = BitConverter.ToUInt32(firstIntPart, 0) - 2208988800;//For MTS, this must have the NTP EPOCH CONVERTED TO THE REAL EPOCH(1st of Jan, 1970) 1900 to 1970
            secondToInt = BitConverter.ToUInt32(secondIntPart, 0);
            secondToInt = (uint)(secondToInt * (1.0e+9 / 4.2949672960000000e+9)); //fraction of second to nanoseconds (10^9 / 2^32)

            // firstToInt is uint, but multiplying by 1000ul promotes the product to ulong, so
            // seconds times 10^9 does not overflow 32 bits.
            ulong elapsedTime = (firstToInt * 1000ul * 1000ul * 1000ul + secondToInt); //ns convert
            return elapsedTime;
        }


    }
}
