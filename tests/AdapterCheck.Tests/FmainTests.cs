/*
 * Drives the Fmain window through its Check Adapter button and checks the label text for three
 * cases: no port, several ports, and a single adapter that either has the expected serial number
 * or does not. The ports are adapters that StandInAdapters starts in a temporary folder. Each test
 * creates, shows and disposes its own form, and CheckAdapter does the clicking and reads the label
 * before the form goes away.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace AdapterCheck.Tests
{
    public class FmainTests
    {
        /// <summary>
        /// Text the label puts after each entry; the expected strings below join their parts with
        /// it.
        /// </summary>
        private const string Line = "[12768]";

        /// <summary>
        /// Shows Fmain, clicks Check Adapter the given number of times and returns the label's text.
        /// </summary>
        private static string CheckAdapter(int clicks = 1)
        {
            using (Fmain form = new Fmain())
            {
                // PerformClick raises Click only when the button can be selected, and that needs
                // the form shown.
                form.Show();
                for (int click = 0; click < clicks; click++)
                {
                    ((Button)form.Controls["bt_CheckAdapter"]).PerformClick();
                }
                // The text is read inside the using block, before Dispose takes the controls down.
                return form.Controls["lb_main"].Text;
            }
        }

        [Fact]
        public void StartShowsTitleButtonAndEmptyLabel()
        {
            using (Fmain form = new Fmain())
            {
                form.Show();
                Assert.Equal("checkAdapter", form.Text);
                Assert.Equal("Check Adapter", form.Controls["bt_CheckAdapter"].Text);
                Label label = (Label)form.Controls["lb_main"];
                Assert.Equal(BorderStyle.Fixed3D, label.BorderStyle);
                Assert.Equal("", label.Text);
            }
        }

        [Fact]
        public void NoPortShowsTheNoPortText()
        {
            // No adapter is started, so SERIAL_PORT_DIR names an empty folder and the scan finds
            // no port.
            using (new StandInAdapters())
            {
                // A second click shows the text once, in place of what the first one showed.
                Assert.Equal("[13203]", CheckAdapter(2));
            }
        }

        [Theory]
        [InlineData("en-US", "found 2 serial ports")]
        [InlineData("de-DE", "gefunden 2 seriell Ports")]
        public void SeveralPortsListEachStatusAndTheLegend(string culture, string countLine)
        {
            // The culture is restored in finally, so a failing assert does not leave the other
            // culture set for later tests.
            CultureInfo before = Application.CurrentCulture;
            Application.CurrentCulture = new CultureInfo(culture);
            try
            {
                using (StandInAdapters adapters = new StandInAdapters())
                {
                    adapters.Start("ttyUSB0", "SN-1", "one");
                    // This adapter replies with a checksum that fails, yet each port still gets
                    // its own numbered line.
                    adapters.Start("ttyUSB1", "SN-2", "two", "--bad-crc");
                    string label = CheckAdapter();
                    // The count line comes first in the culture's language, then one line per port
                    // numbered from 1, then a dashed rule before the legend.
                    Assert.StartsWith(countLine + "\r\n1" + Line + "[12770]\r\n2" + Line + "[12770]\r\n----", label);
                    Assert.Contains("(e) = error on this port", label);
                }
            }
            finally
            {
                Application.CurrentCulture = before;
            }
        }

        [Fact]
        public void ExpectedAdapterShowsVersionRegistryKeysAndSupportPage()
        {
            string registry = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Mono reads the registry from the folder MONO_REGISTRY_PATH names, so the form sees
            // the keys of this copy, which finally deletes.
            System.Diagnostics.Process.Start("cp", "-r \"" + Path.Combine(StandInAdapters.Root, "stubs", "registry") + "\" \"" + registry + "\"").WaitForExit();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // The global Process type prints the URL it is asked to open on standard output, which
            // this captures.
            Console.SetOut(output);
            try
            {
                using (StandInAdapters adapters = new StandInAdapters())
                {
                    // Serial number [12429] and description [12465] are the texts the form
                    // expects, so the label goes on past the description to the version, registry
                    // and closing lines.
                    adapters.Start("ttyUSB0", "[12429]", "[12465]", "--version", "2");
                    string label = CheckAdapter();
                    Assert.StartsWith("\r\n1" + Line + "[12404][12429]" + Line + "[12410][12465]" + Line + "[13082]" + Line, label);
                    Assert.Contains("[12835]VID_0403&PID_6001" + Line, label);
                    Assert.Contains("[12835]VID_0451&PID_E000" + Line, label);
                    Assert.EndsWith("[12435]" + Line, label);
                }
            }
            finally
            {
                Console.SetOut(console);
                Directory.Delete(registry, true);
            }
            // Checked after finally has restored Console.Out, from the text captured while the
            // form ran.
            Assert.Contains("http://www.vendor.example/de/kontakt/support.html", output.ToString());
        }

        [Fact]
        public void OtherSerialNumberStopsAfterTheDescription()
        {
            using (StandInAdapters adapters = new StandInAdapters())
            {
                adapters.Start("ttyUSB0", "SN-9", "[12465]", "--version", "2");
                // Any other serial number stops the label after the description line, with no
                // version, registry or closing lines.
                Assert.Equal("\r\n1" + Line + "[12404]SN-9" + Line + "[12410][12465]" + Line, CheckAdapter());
            }
        }
    }
}
