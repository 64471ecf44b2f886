/*
 * Runs the serial link RS232HdwCore, its reply parser and ComPortScanner against adapters started
 * through StandInAdapters, and against a FIFO the test writes itself. Identify and AwaitReply
 * follow ComPortScanner.Probe's order: set PortName, reset Com_State, open, send the identify
 * frame, poll Com_State, then close. Com_State stays 0 until the parser has a whole reply, then
 * becomes 1 for a good checksum and 2 for a failed one. The last stored reply is read from a new
 * ComDataSet's RxData, because the program keeps that buffer in a static field.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AdapterCheck.HdwCore;
using AdapterCheck.SerialComPort;
using Xunit;

namespace AdapterCheck.Tests
{
    public class SerialTests
    {
        /// <summary>
        /// Sends the identify request through the program's link and waits for Com_State.
        /// </summary>
        private static byte Identify(string port, byte STB)
        {
            RS232HdwCore link = Fmain.RS232;
            link.PortName = port;
            // Reset so the wait ends only on this reply's state, not on one left from an earlier
            // test.
            link.Com_State = 0;
            Assert.True(link.OpenComPort());
            ComDataSet CDts = new ComDataSet();
            CDts.TxD_len = 6;
            CDts.TxD_STB = STB;
            // 1 is Transmit_Data's written status, so the port is open and the frame went out.
            Assert.Equal(1, new ComProtocol().TxCCDnglPrtcl(CDts));
            byte state = AwaitReply(link);
            link.CloseComport();
            return state;
        }

        /// <summary>
        /// Waits up to two seconds for the parser to set Com_State, and returns it.
        /// </summary>
        private static byte AwaitReply(RS232HdwCore link)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (link.Com_State == 0 && watch.ElapsedMilliseconds < 2000)
            {
                Thread.Sleep(1);
            }
            return link.Com_State;
        }

        [Fact]
        public void LinkOpensWithDefaultsAndRefusesBadSettings()
        {
            using (StandInAdapters adapters = new StandInAdapters())
            {
                // The two arguments are the serial number and description the adapter reports.
                adapters.Start("ttyUSB0", "S", "D");
                string port = Path.Combine(adapters.Dir, "ttyUSB0");
                RS232HdwCore link = new RS232HdwCore();
                Assert.True(link.ComportExist(port));
                // With a 9 appended the path names no port, so both this check and the later
                // OpenComPort fail.
                Assert.False(link.ComportExist(port + "9"));

                link.PortName = port;
                Assert.True(link.OpenComPort());
                Assert.True(link.CloseComport());
                link.PortName = port + "9";
                Assert.False(link.OpenComPort());
                link.PortName = port;
                // An unknown parity name makes OpenComPort return false instead of throwing,
                // although the port itself exists.
                link.Parity = "sometimes";
                Assert.False(link.OpenComPort());
            }
        }

        [Fact]
        public void RequestGoesOutEscapedAndReplyIsUnescaped()
        {
            using (StandInAdapters adapters = new StandInAdapters())
            {
                // The type and version arguments set the reply's module type byte to 7 and its
                // version byte to 2.
                System.Diagnostics.Process adapter = adapters.Start("ttyUSB0", "AB", "C", "--type", "7", "--version", "2");
                // STB 0x02 equals STX, so it goes out followed by 0x00, as the adapter's printed
                // frame shows.
                Assert.Equal(1, Identify(Path.Combine(adapters.Dir, "ttyUSB0"), 0x02));
                Assert.Equal("02 06 02 00 03 00 a1", adapter.StandardOutput.ReadLine());
                byte[] frame = { 0x02, 0x0B, 0x02, 0x07, 0x00, 0x02, 0x41, 0x42, 0x00, 0x43 };
                // The stored reply holds the echoed STB 0x02 without its escape 0x00: STX, length
                // 0x0B, STB, type 7, 0x00, version 2, "AB", 0x00, "C", with no checksum.
                Assert.Equal(frame, new ComDataSet().RxData.Take(frame.Length).ToArray());

                adapters.Start("ttyUSB1", "AB", "C", "--bad-crc");
                // A reply whose checksum fails sets Com_State to 2.
                Assert.Equal(2, Identify(Path.Combine(adapters.Dir, "ttyUSB1"), 0x10));
            }
        }

        [Fact]
        public void ReplyWithShortBodyOrSplitAfterBodyStxIsKept()
        {
            using (StandInAdapters adapters = new StandInAdapters())
            {
                // A FIFO lets the test hand the parser each read itself; DiscardInBuffer fails on
                // it after each frame, once the parser has set Com_State.
                string port = Path.Combine(adapters.Dir, "ttyS0");
                System.Diagnostics.Process.Start("mkfifo", "\"" + port + "\"").WaitForExit();
                RS232HdwCore link = new RS232HdwCore();
                link.PortName = port;
                Assert.True(link.OpenComPort());
                // Opened after the link has opened the FIFO for reading, because opening a FIFO's
                // write end blocks until a reader exists.
                using (FileStream wire = new FileStream(port, FileMode.Open, FileAccess.Write))
                {
                    // No body, a one-byte body, then a body STX that ends one read while its 0x00
                    // comes in the next; the byte past the fill level is still the last checksum.
                    foreach (string[] reply in new[] { new[] { "02 03 f8" }, new[] { "02 04 11 de" }, new[] { "02 05 02", "00 33 a4" } })
                    {
                        // Reset before each reply so AwaitReply waits for this one.
                        link.Com_State = 0;
                        foreach (string chunk in reply)
                        {
                            byte[] bytes = chunk.Split(' ').Select(b => System.Convert.ToByte(b, 16)).ToArray();
                            wire.Write(bytes, 0, bytes.Length);
                            wire.Flush();
                            // The pause lets the watcher thread raise DataReceived and the parser
                            // read this chunk before the next is written, so a split reply arrives
                            // in two reads.
                            Thread.Sleep(50);
                        }
                        Assert.Equal(1, AwaitReply(link));
                    }
                }
                // Closing ComPrt stops the watcher thread before the descriptor is closed.
                link.ComPrt.Close();
                // The last reply as stored is STX, length 5, STB, 0x33; the escape 0x00 that came
                // in the second read is dropped.
                Assert.Equal(new byte[] { 0x02, 0x05, 0x02, 0x33 }, new ComDataSet().RxData.Take(4).ToArray());
            }
        }

        [Fact]
        public void ScannerReportsEveryPortInNameOrder()
        {
            using (StandInAdapters adapters = new StandInAdapters())
            {
                adapters.Start("ttyUSB0", "SN-1", "Adapter one", "--type", "5", "--version", "3");
                adapters.Start("ttyUSB1", "SN-2", "Adapter two", "--bad-crc");
                adapters.Start("ttyUSB2", "SN-3", "Adapter three", "--silent");
                // This folder is named like a port and sorts first by ordinal order, but it cannot
                // be opened, so it stays unconnected with status 3.
                Directory.CreateDirectory(Path.Combine(adapters.Dir, "ttyACM0"));

                AdapterInfo[] ports = new ComPortScanner().GetSortedPorts();

                // Status 3 goes to the folder and the silent adapter, 1 to the good reply and 2 to
                // the failed checksum.
                Assert.Equal(new byte[] { 3, 1, 2, 3 }, ports.Select(p => p.Status).ToArray());
                // The silent port did open, so it counts as connected though it never answered.
                Assert.Equal(new[] { false, true, true, true }, ports.Select(p => p.IsConnected).ToArray());
                Assert.Equal("SN-1", ports[1].SerialNumber);
                Assert.Equal("Adapter one", ports[1].Description);
                Assert.Equal((AdapterType)5, ports[1].Model);
                Assert.Equal(AppVersion.V3, ports[1].Version);
                // Only a reply with status 1 fills the text fields, so a failed checksum leaves
                // SerialNumber null.
                Assert.Null(ports[2].SerialNumber);
            }
        }
    }
}
