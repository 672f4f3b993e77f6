/*
 * Builds the 112-byte Request-TW-Session message. The constructor fixes the command, padding
 * length and timeout. toBytes writes the start time, sender port and IP version into the fields,
 * then lays every field out in wire order. toBytes changes the fields, so each call stamps a new
 * start time.
 */
using System;

namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP
{
    //Request-TW-Session message described in RFC 5357 : Section 3.5
    public class TWAMPRequestSession
    {
        public byte Command;
        public byte IPVN;
        public byte[] MBZ1 = new byte[10];
        public byte[] SenderPort = new byte[2];
        public byte[] MBZ2 = new byte[50];
        public byte[] PaddingLength = new byte[4];
        public byte[] StartTime = new byte[8];
        public byte[] Timeout = new byte[8];
        public byte[] MBZ3 = new byte[12];
        public byte[] HMAC = new byte[16];

        public TWAMPRequestSession()
        {
            Command = 5;
            //Padding of the 128 bytes test packet after its 14 bytes header
            PaddingLength[3] = 128 - 14;
            //Seconds the Session-Reflector waits after Stop-Sessions
            Timeout[3] = 10;
        }

        public byte[] toBytes(int ipvn, int senderPort)
        {
            //Start now: seconds since the NTP epoch (1900)
            byte[] now = BitConverter.GetBytes((uint)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 2208988800));
            // 2208988800 is the number of seconds from 1900 to 1970. The reverse turns
            // BitConverter's little-endian bytes into network order. The copy fills only the first
            // 4 bytes, so the fractional seconds stay zero.
            Array.Reverse(now);
            Array.Copy(now, StartTime, now.Length);
            // Big-endian port: 862 becomes 0x03, 0x5E.
            SenderPort[0] = (byte)(senderPort >> 8);
            SenderPort[1] = (byte)senderPort;
            IPVN = (byte)ipvn;

            // 2+10+2+50+4+8+8+12+16 = 112 bytes; HMAC and the MBZ fields are never written and
            // stay zero.
            byte[] res = new byte[2 + MBZ1.Length + SenderPort.Length + MBZ2.Length + PaddingLength.Length + StartTime.Length + Timeout.Length + MBZ3.Length + HMAC.Length];
            res[0] = Command;
            res[1] = IPVN;
            int offset = 2;
            foreach (byte[] field in new byte[][] { MBZ1, SenderPort, MBZ2, PaddingLength, StartTime, Timeout, MBZ3, HMAC })
            {
                Array.Copy(field, 0, res, offset, field.Length);
                offset += field.Length;
            }
            return res;
        }
    }
}
