/*
 * Checks the byte layouts that the TWAMP classes build and parse against fixed offsets, with no
 * server involved. Requests are serialized and read back field by field through BigEndian, while
 * responses and reflected packets are assembled by hand and fed to the parsers. Timestamps are
 * compared with the current clock, shifting by the 2208988800-second gap between the 1900 and 1970
 * epochs.
 */
using System;
using System.Linq;
using NORBEZA.CaldaVel.SIMET_2.Service.TWAMP;
using Xunit;

namespace SIMET2.Tests
{
    //Byte layouts of RFC 4656 / RFC 5357 that the TWAMP session rests on
    public class ProtocolTests
    {
        /// <summary>
        /// Reads four bytes starting at offset as a big-endian unsigned integer; for example, bytes
        /// 00 00 00 72 give 114.
        /// </summary>
        static uint BigEndian(byte[] bytes, int offset)
        {
            return (uint)(bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3]);
        }

        [Fact]
        public void RequestSessionIsThe112BytesOfRfc5357Section35()
        {
            // Given 6 and 0x1234, the request carries 6 in byte 1 and 0x12 0x34 in bytes 12 and
            // 13, in that order.
            byte[] request = new TWAMPRequestSession().toBytes(6, 0x1234);
            // The current time in NTP seconds; the field at offset 68 must lie no more than two
            // seconds before it.
            uint ntpNow = (uint)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 2208988800);

            Assert.Equal(112, request.Length);
            Assert.Equal(5, request[0]);
            Assert.Equal(6, request[1]);
            Assert.Equal(new byte[] { 0x12, 0x34 }, request.Skip(12).Take(2));
            Assert.Equal(114u, BigEndian(request, 64));
            Assert.InRange(BigEndian(request, 68), ntpNow - 2, ntpNow);
            Assert.Equal(10u, BigEndian(request, 76));
            // Bytes 14 to 63 and every byte from 84 to the end must be zero.
            Assert.All(request.Skip(14).Take(50).Concat(request.Skip(84)), b => Assert.Equal(0, b));
        }

        [Fact]
        public void AcceptSessionGivesThePortAndSessionId()
        {
            // A 48-byte Accept-Session whose byte 1 stays 0 for Accept, with the port in bytes 2
            // and 3 and bytes 4 to 19 filled with 1 to 16, so each field can be told apart.
            byte[] message = new byte[48];
            message[2] = 0xEE;
            message[3] = 0x48;
            for (int i = 0; i < 16; i++)
            {
                message[4 + i] = (byte)(i + 1);
            }
            TWAMPStartSessionResponse response = new TWAMPStartSessionResponse(message);
            Assert.Equal(0, response.Accept);
            Assert.Equal(new byte[] { 0xEE, 0x48 }, response.ReceiverPort);
            Assert.Equal(Enumerable.Range(1, 16).Select(i => (byte)i), response.SessionID);
        }

        [Fact]
        public void TestPacketTimestampIsDecodedBack()
        {
            ulong nowMs = (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            UnauthReflectedPacket packet = new UnauthReflectedPacket();
            packet.SetSeqNumber(7);
            //1.5 ms after the start, 2208988800000 ms from 1900 to 1970
            packet.SetTime(nowMs + 2208988800000, 15000);

            // SetTime takes milliseconds since 1900 plus an offset in 100 ns units, so 15000 is
            // 1,500,000 ns.
            byte[] bytes = packet.ToBytes();
            Assert.Equal(128, bytes.Length);
            UnauthPacketResult result = new UnauthPacketResult(bytes);
            result.FromBytes();
            Assert.Equal(7u, result.SeqNumber);
            // Time is nanoseconds since 1970, so it must equal nowMs × 1,000,000 + 1,500,000,
            // allowing 1 ns either way for rounding.
            Assert.InRange((long)result.Time - (long)(nowMs * 1000000 + 1500000), -1, 1);
        }

        [Fact]
        public void ReflectedPacketIs128BytesWithTheSenderFieldsAtOffset24AndTodaysTimestamp()
        {
            UnauthReflectedPacket sent = new UnauthReflectedPacket();
            sent.SetSeqNumber(7);
            sent.SetTime((ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 2208988800000, 0);
            // Places the sent timestamp at offset 4 and the first 14 bytes of the sent packet at
            // offset 24, where the parser finds the sender sequence number and time.
            byte[] reflected = new byte[128];
            Array.Copy(sent.Time, 0, reflected, 4, 8);
            Array.Copy(sent.ToBytes(), 0, reflected, 24, 14);

            UnauthPacket packet = new UnauthPacket();
            packet.FromBytes(reflected);
            Assert.Equal(sent.SeqNumber, packet.SenderSeqNumber);
            Assert.Equal(sent.Time, packet.SenderTime);
            // ToBytes must return the same 128 bytes, and getTimestamp must turn the copied time
            // into a UTC moment within the last two seconds.
            Assert.Equal(reflected, packet.ToBytes());
            Assert.InRange(packet.getTimestamp(), DateTime.UtcNow.AddSeconds(-2), DateTime.UtcNow);
        }

        [Fact]
        public void ServerStartIsThe48BytesOfRfc4656()
        {
            TWAMPServerStart serverStart = new TWAMPServerStart();
            // Accept[0] is written to byte 15, and StartTime to bytes 32 to 39 of the 48-byte
            // message.
            serverStart.Accept[0] = 1;
            serverStart.StartTime = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] bytes = serverStart.ToByteArray();
            Assert.Equal(48, bytes.Length);
            Assert.Equal(1, bytes[15]);
            Assert.Equal(serverStart.StartTime, bytes.Skip(32).Take(8));
        }
    }
}
