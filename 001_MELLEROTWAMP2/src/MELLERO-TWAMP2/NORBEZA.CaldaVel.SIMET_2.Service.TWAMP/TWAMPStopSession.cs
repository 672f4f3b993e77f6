/*
 * Builds a 32-byte message: type byte 3, accept byte 0, two zero bytes, a four-byte count, eight
 * zero bytes and a zero 16-byte HMAC. The constructor fixes these values. toBytes writes them in
 * that order, placing Type before Accept even though Accept is declared first.
 */
using System;

namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP
{
    public class TWAMPStopSession
    {
        public byte Accept;
        public byte Type = 3;
        public byte[] MBZ1 = new byte[2];
        public byte[] SessionsNo = new byte[4];
        public byte[] MBZ2 = new byte[8];
        public byte[] HMAC = new byte[16];

        

        public TWAMPStopSession()
        {
            Type = 3;
            Accept = 0;
            // Only the last byte is set, so the four bytes read as 1 when taken big-endian.
            SessionsNo[3] = 1;
            for (int i = 0; i < MBZ1.Length; i++)
            {
                MBZ1[i] = 0;
            }
            for (int i = 0; i < MBZ2.Length; i++)
            {
                MBZ2[i] = 0;
            }
            for (int i = 0; i < HMAC.Length; i++)
            {
                HMAC[i] = 0;
            }
        }

        public byte[] toBytes()
        {
            // The length is 2 + 2 + 4 + 8 + 16 = 32. Each loop subtracts the start offset of its
            // block, so MBZ1 fills res[2..3], SessionsNo res[4..7], MBZ2 res[8..15] and HMAC
            // res[16..31].
            byte[] res = new byte[2 + MBZ1.Length + SessionsNo.Length + MBZ2.Length + HMAC.Length];
            res[0] = Type;
            res[1] = Accept;
            for (int i = 2; i < 2 + MBZ1.Length; i++)
            {
                res[i] = MBZ1[i-2];
            }
            for (int i = 2 + MBZ1.Length; i < 2 + MBZ1.Length + SessionsNo.Length; i++)
            {
                res[i] = SessionsNo[i - 2 - MBZ1.Length];
            }
            for (int i = 2 + MBZ1.Length + SessionsNo.Length; i < 2 + MBZ1.Length + SessionsNo.Length + MBZ2.Length; i++)
            {
                res[i] = MBZ2[i - 2 - MBZ1.Length - SessionsNo.Length];
            }
            for (int i = 2 + MBZ1.Length + SessionsNo.Length + MBZ2.Length; i < res.Length; i++)
            {
                res[i] = HMAC[i - 2 - MBZ1.Length - SessionsNo.Length - MBZ2.Length];
            }
            return res;
        }

    }
}
