using Newtonsoft.Json;
using System;

namespace NORBEZA.CaldaVel.SIMET_2.Service.TWAMP.Model
{
    public class TWAMPResponse
    {
        [JsonProperty("measurementPeerAddr")]
        public string MeasurementPeerAddr;

        [JsonProperty("measurementPeerPort")]
        public string MeasurementPeerPort;

        [JsonProperty("concurrentStreamsAllowed")]
        public string ConcurrentStreamsAllowed;

        [JsonProperty("sessionId")]
        public string SessionId;

        [JsonProperty("measureSeconds")]
        public string MeasureSeconds;

        [JsonProperty("samplePeriodMiliSeconds")]
        public string SamplePeriodMiliSeconds;
    }

    public class TWAMPTestResponse
    {
        public byte[] SeqNumber = new byte[4]; // 4 bytes
        public byte[] Timestamp = new byte[8]; // 8 bytes
        
        //Flags MUST BE ZERO
        //Field who identifies clocks/source/if are synchronized/sync status/ scale -> 2 bytes 
        public byte[] ErrorEstimate = new byte[2];

        //Must be zero: This field cannot include meaningful data in STAMP-Test packets -> 2 bytes
        public byte[] MBZ1 = new byte[2];

        //Reflector
        public byte[] ReceiveTimestamp = new byte[8]; // timetamp RFC 5905 - Section 6 / 8 bytes

        //Sender
        public byte[] SenderSeqNumber = new byte[4]; // 4 bytes 
        public byte[] SenderTimestamp = new byte[8]; // 8 bytes

        ////Flags MUST BE ZERO
        public byte[] SenderErrorEstimate = new byte[2]; //2 bytes;

        //MBZ2
        public byte[] MBZ2 = new byte[2]; // 2 bytes

        //Time TO Live
        public byte[] SenderTTL = new byte[1]; //1 byte

        // Used to give the test packets desired size
        public byte[] Padding = new byte[71];

        public TWAMPTestResponse()
        {

        }
    }
}
