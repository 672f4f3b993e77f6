/*
 * Builds a 32-byte message. The constructor sets the accept byte to 2 and leaves 15 MBZ bytes and
 * a 16-byte HMAC at zero, and toBytes copies them in that order.
 */
namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP
{
    public class TWAMPStartSession
    {
        public byte Accept;
        public byte[] MBZ = new byte[15];
        public byte[] HMAC = new byte[16];

        public TWAMPStartSession()
        {
            Accept = 2;
            for (int i = 0; i < MBZ.Length; i++)
            {
                MBZ[i] = 0;
            }
            for (int i = 0; i < HMAC.Length; i++)
            {
                HMAC[i] = 0;
            }
        }

        public byte[] toBytes()
        {
            // The length is 1 + 15 + 16 = 32. For example, at i = 16 the HMAC loop reads HMAC[16 -
            // 1 - 15], which is HMAC[0].
            byte[] res = new byte[1 + MBZ.Length + HMAC.Length];
            res[0] = Accept;
            for (int i = 1; i < 1 + MBZ.Length; i++)
            {
                res[i] = MBZ[i-1];
            }
            for (int i = (1 + MBZ.Length); i < res.Length; i++)
            {
                res[i] = HMAC[i - 1 - MBZ.Length];
            }
            return res;
        }
    }
}
