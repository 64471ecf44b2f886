/*
 * Checks three things without any open serial port: the bytes the ComProtocol builders place in
 * TxData, the Crc checksum, and the limits ComDataSet puts on repetitions and answer time.
 */
using System.Linq;
using AdapterCheck.SerialComPort;
using Xunit;

// The program keeps its link, buffers and parser state in static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdapterCheck.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// Only the first Laenge bytes of TxData are the frame that would be sent.
        /// </summary>
        private static byte[] Sent(ComDataSet CDts)
        {
            return CDts.TxData.Take(CDts.Laenge).ToArray();
        }

        [Fact]
        public void BuildersPlaceLengthPayloadAndChecksum()
        {
            ComProtocol protocol = new ComProtocol();
            ComDataSet CDts = new ComDataSet();
            CDts.TxD_STB = 0x11;
            CDts.ModulType = 0x05;
            CDts.TxD_NtzD = new byte[] { 0x02, 0x33, 0x44 };

            CDts.TxD_len = 7;
            protocol.TxBleDnglPrtcl(CDts);
            // Here the length byte 7 counts from itself through the last payload byte, leaving out
            // STX and the checksum.
            Assert.Equal(new byte[] { 0x02, 0x07, 0x11, 0x05, 0x00, 0x02, 0x33, 0x44, 0x18 }, Sent(CDts));

            // The checksum sits at length-1, over the payload byte written there.
            Assert.Equal(2, protocol.TxCCDnglPrtcl(CDts));
            // The CC frame carries module type 0x03 although ModulType is 0x05, and the builder
            // returned 2, the closed-port status, since no port is open.
            Assert.Equal(new byte[] { 0x02, 0x07, 0x11, 0x03, 0x00, 0x02, 0xB8 }, Sent(CDts));

            CDts.TxD_len = 5;
            protocol.TxEntrollPrtcl(CDts);
            // This frame has no module type or 0x00, so the payload follows STB.
            Assert.Equal(new byte[] { 0x02, 0x05, 0x11, 0x02, 0x33, 0x44, 0x34 }, Sent(CDts));
        }

        [Fact]
        public void ChecksumFoldsAndNeverEqualsStx()
        {
            Crc crc = new Crc();
            Assert.Equal(0xFB, crc.CrC16(new byte[] { 0x01, 0x02 }, 2));
            Assert.Equal(0xFD, crc.CrC16(new byte[] { 0x80, 0x01 }, 2));
            // Over the single byte 0xFD the result is 8, not STX.
            Assert.Equal(8, crc.CrC16(new byte[] { 0xFD, 0x77 }, 1));
        }

        [Fact]
        public void DataSetClampsRepetitionsAndAnswerTime()
        {
            ComDataSet CDts = new ComDataSet();
            CDts.AnzWiedhlng = 0;
            // The setters clamp repetitions to 3 through 10 and answer time to 120 through 60000
            // ms.
            Assert.Equal(3, CDts.AnzWiedhlng);
            CDts.AnzWiedhlng = 15;
            Assert.Equal(10, CDts.AnzWiedhlng);
            CDts.AntwZeit = 50;
            Assert.Equal(120, CDts.AntwZeit);
            CDts.AntwZeit = 65000;
            Assert.Equal(60000, CDts.AntwZeit);

            // With its flag true the constructor keeps 0 repetitions and 65000 ms as given; with
            // it false it clamps like the setters.
            ComDataSet kept = new ComDataSet(0, true, 65000);
            Assert.Equal(0, kept.AnzWiedhlng);
            Assert.Equal(65000, kept.AntwZeit);
            ComDataSet raised = new ComDataSet(12, false, 2);
            Assert.Equal(10, raised.AnzWiedhlng);
            Assert.Equal(120, raised.AntwZeit);
        }
    }
}
