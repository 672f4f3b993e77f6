/*
 * Defines fixed-size byte layouts for the TWAMP control handshake. TWAMPServerGreeting splits a
 * received buffer into its 64-byte field layout. TWAMPConnectionSetup builds the client's reply
 * and serializes it with ToByteArray. TWAMPServerStart models the 48-byte server start message and
 * is zero-filled by its constructor. Each class keeps one public byte array per field, sized to
 * that field's width, and copies between those arrays and a flat buffer by fixed index ranges, so
 * changing a field width means changing both the array size and every index range after it.
 */
using System;
using System.Net.Sockets;

namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP
{
    /// <summary>
    /// Groups the data of one control connection: its socket, an identifier, a timeout value, the
    /// server port and the measurement info.
    /// </summary>
    public class TWAMPContext
    {
        public Socket conn;
        public String ID;
        public Int64 timeout;
        public UInt64 ServerPort;
        public TWAMPMeasureInfo MeasureInfo;
    }

    //Server-Greeting Message described in RFC 4656 : Page 22
    public class TWAMPServerGreeting
    {
        public Byte[] Unused = new Byte[12];

        public Byte[] Mode = new Byte[4];
        
        public Byte[] Challenge = new Byte[16];

        public Byte[] Salt = new Byte[16];
         
        public Byte[] Count = new Byte[4];

        public Byte[] MBZ = new Byte[12];

        /// <summary>
        /// Copies the input byte by byte into the six fields by offset: 0–11, 12–15, 16–31, 32–47,
        /// 48–51 and 52–63. Bytes from 64 on are ignored, and a shorter input leaves the later
        /// fields zero, so passing a larger receive buffer (such as 1024 bytes) is fine.
        /// </summary>
        public TWAMPServerGreeting(Byte[] greetings)
        {
            for (Int32 i = 0; i < greetings.Length; ++i)
            {
                if (i >= 0 && i < 12)
                {
                    this.Unused[i] = greetings[i];
                }
                else if (i >= 12 && i < 16)
                {
                    this.Mode[i - 12] = greetings[i];
                }
                else if (i >= 16 && i < 32)
                {
                    this.Challenge[i - 16] = greetings[i];
                }
                else if (i >= 32 && i < 48)
                {
                    this.Salt[i - 32] = greetings[i];
                }
                else if (i >= 48 && i < 52)
                {
                    this.Count[i - 48] = greetings[i];
                }
                else if (i >= 52 && i < 64)
                {
                    this.MBZ[i - 52] = greetings[i];
                }    
            }      
        }
    }

    //Connection Setup Message described in RFC 4656 : Page 22
    public class TWAMPConnectionSetup
    {
        public Byte[] Mode = new Byte[4];

        public Byte[] Key = new Byte[80];

        public Byte[] Token = new Byte[64];

        public Byte[] ClientIV = new Byte[16];

        /// <summary>
        /// Fills Key with 80 pseudo-random bytes from System.Random and sets Mode to 00 00 00 01.
        /// Token and ClientIV end up all zero.
        /// </summary>
        public TWAMPConnectionSetup(TWAMPServerGreeting greetings)
        {
            Random r = new Random();
            r.NextBytes(Key);

            //No Authentication, Encrypt key, Encrypt TWAMP-Test (not used) 
            for (Int32 i = 0; i < Mode.Length; ++i)
            {
                Mode[i] = 0x00;
            }

            // Only the last byte is set, so the 4-byte Mode reads as 1 in big-endian (network)
            // order.
            Mode[Mode.Length - 1] = 0x01;

            for (Int32 i = 0; i < Token.Length; ++i)
            {
                Token[i] = 0x00;
            }

            for (Int32 i = 0; i < ClientIV.Length; ++i)
            {
                ClientIV[i] = 0x00;
            }
        }

        /// <summary>
        /// Allocates a buffer sized to all four fields (4 + 80 + 64 + 16 = 164 bytes) and fills it
        /// by index ranges: Mode at 0, Key at 4, Token from 84 and ClientIV from 128. Any index
        /// outside these ranges stays zero.
        /// </summary>
        public Byte[] ToByteArray()
        {
            Byte[] ret = new Byte[Mode.Length
                + Key.Length
                + Token.Length
                + ClientIV.Length];

            for (Int32 i = 0; i < ret.Length; ++i)
            {
                if (i >= 0 && i < 4)
                {
                    ret[i] = Mode[i];
                }
                else if (i >= 4 && i < 84)
                {
                    ret[i] = Key[i - 4];
                }
                else if (i >= 84 && i < 128)
                {
                    ret[i] = Token[i - 84];
                }
                else if (i >= 128 && i < 142)
                {
                    ret[i] = ClientIV[i - 128];
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Server-Start layout of 48 bytes: 15 MBZ bytes, 1 Accept byte, 16 ServerIV bytes, 8 StartTime
    /// bytes and 8 trailing MBZ bytes.
    /// </summary>
    public class TWAMPServerStart
    {
        public Byte[] MBZBegin = new Byte[15];
        public Byte[] Accept = new Byte[1];
        public Byte[] ServerIV = new Byte[16];
        public Byte[] StartTime = new Byte[8];
        public Byte[] MBZEnd = new Byte[8];

        /// <summary>
        /// Walks the full 48-byte span and zeroes each field through its offset, so a new instance
        /// serializes to 48 zero bytes.
        /// </summary>
        public TWAMPServerStart()
        {
            Int32 serverStartSize = MBZBegin.Length
                + Accept.Length
                + ServerIV.Length
                + StartTime.Length
                + MBZEnd.Length;

            for (Int32 i = 0; i < serverStartSize; ++i)
            {
                if (i >= 0 && i < 15)
                {
                    MBZBegin[i] = 0x00;
                }
                else if (i == 15)
                {
                    Accept[0] = 0x00;
                }
                else if (i >= 16 && i < 32)
                {
                    ServerIV[i - 16] = 0x00;
                }
                else if (i >= 32 && i < 40)
                {
                    StartTime[i - 32] = 0x00;
                }
                else if (i >= 40 && i < 48)
                {
                    MBZEnd[i - 40] = 0x00;
                }
            }
        }

        /// <summary>
        /// Concatenates the five fields in wire order at offsets 0, 15, 16, 32 and 40 into a new
        /// 48-byte array.
        /// </summary>
        public Byte[] ToByteArray()
        {
            Byte[] ret = new Byte[MBZBegin.Length
                + Accept.Length
                + ServerIV.Length
                + StartTime.Length
                + MBZEnd.Length];

            for (Int32 i=0; i< ret.Length; ++i)
            {
                if (i >= 0 && i < 15)
                {
                    ret[i] = MBZBegin[i];
                }
                else if ( i >= 15 && i < 16)
                {
                    ret[i] = Accept[i - 15];
                }
                else if (i >= 16 && i < 32)
                {
                    ret[i] = ServerIV[i - 16];
                }
                else if (i >= 32 && i < 40)
                {
                    ret[i] = StartTime[i - 32];
                }
                else if (i >= 40 && i < 48)
                {
                    ret[i] = MBZEnd[i - 40];
                }
            }

            return ret;
        }
    }
}
