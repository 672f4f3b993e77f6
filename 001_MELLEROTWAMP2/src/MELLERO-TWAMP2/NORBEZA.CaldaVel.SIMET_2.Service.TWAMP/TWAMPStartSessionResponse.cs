namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP
{
    public class TWAMPStartSessionResponse
    {
        public byte Accept;
        public byte MBZ1;
        public byte[] ReceiverPort = new byte[2]; /* Identifies the UDP port on which all STAMP test
                                                   * packets for this session MUST be sent to the 
                                                   * Session-Reflector */
        public byte[] SessionID = new byte[16]; /* Identifies this STAMP-Test session.
                                                 * SSID unsigned, at least [between] 96 [+] 32 = 128 bits. */
        public byte[] MBZ2 = new byte[12];
        public byte[] HMAC = new byte[16];


        public TWAMPStartSessionResponse(byte[] message)
        {
            Accept = message[0];
            MBZ1 = 0;
            for (int i = 0; i < ReceiverPort.Length; i++)
            {
                ReceiverPort[i] = message[i + 2];
            }
            for (int i = 0; i < SessionID.Length; i++)
            {
                SessionID[i] = message[i + 2 + ReceiverPort.Length];
            }
            for (int i = 0; i < MBZ2.Length; i++)
            {
                MBZ2[i] = 0;
            }
            for (int i = 0; i < HMAC.Length; i++)
            {
                HMAC[i] = message[i + 2 + ReceiverPort.Length + SessionID.Length + MBZ2.Length];
            }
        }
    }
}
