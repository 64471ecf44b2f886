/*
 * Shows one form whose button asks ComPortScanner for sorted adapter ports and writes the outcome
 * into a single label. With more than one port it shows a count, one status line per port and a
 * legend. With none it shows a not-found message. With exactly one it shows status, serial number
 * and description. For a matching serial number and version V1 to V3 it then adds version text and
 * entries from a scan of the USB device keys under HKEY_LOCAL_MACHINE, and it may open a support
 * page. Messages depend on whether the current culture's two-letter language name is "de".
 */
using AdapterCheck.HdwCore;
using AdapterCheck.SerialComPort;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace AdapterCheck
{
	public class Fmain : Form
	{
		public Fmain()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clears the placeholder text "lb_main" set by InitializeComponent, so the label starts
		/// empty until the button is pressed.
		/// </summary>
		private void Fmain_Load(object sender, EventArgs e)
		{
			lb_main.Text = "";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Rebuilds the label on each click, assigning lb_main.Text first and appending after that;
		/// which branch runs depends on the count returned by GetSortedPorts.
		/// </summary>
		private void bt_CheckAdapter_Click(object sender, EventArgs e)
		{
			ComPortScanner scanner = new ComPortScanner();
			// Holds one slot; GetLatestSerialPortFromRegistry grows it for each further entry.
			string[] flaggedKeys = new string[1];
			// The culture's two-letter language name, so "de" matches every German culture such as
			// "de-DE".
			string language = Application.CurrentCulture.TwoLetterISOLanguageName;
			AdapterInfo[] ports = scanner.GetSortedPorts();
			if (ports.Length > 1)
			{
				if (language == "de")
				{
					lb_main.Text = "gefunden " + Convert.ToString(ports.Length) + " seriell Ports";
				}
				else
				{
					lb_main.Text = "found " + Convert.ToString(ports.Length) + " serial ports";
				}
				// Each port adds a line break, its Status and two StringTable.es strings; serial
				// number and description appear only in the one-port case.
				for (int i = 0; i < ports.Length; i++)
				{
					lb_main.Text += "\r\n";
					lb_main.Text += ports[i].Status;
					lb_main.Text += StringTable.es(12768);
					lb_main.Text += StringTable.es(12770);
				}
				if (language == "de")
				{
					lb_main.Text += "\r\n----------------------\r\n(g) = good to update\r\n(e) = error on this port\r\n(?) = close, but may be your adapter\r\n(!)\t = maybe another Device mit COM-Port with same adapter\r\n----------------------\r\n";
				}
				else
				{
					lb_main.Text += "\r\n----------------------\r\n(g) = good to update\r\n(e) = error on this port\r\n(?) = close, but may be your adapter\r\n(!)\t = maybe another Device mit COM-Port with same adapter\r\n----------------------\r\n";
				}
				return;
			}
			// Only zero ports reach this test, since counts above one returned earlier; the
			// message is one of two StringTable.es entries chosen by language.
			if (ports.Length != 1)
			{
				if (language == "de")
				{
					lb_main.Text = StringTable.es(13147);
				}
				else
				{
					lb_main.Text = StringTable.es(13203);
				}
				return;
			}
			AdapterInfo port = ports[0];
			// With one port the text is reset, starting with a line break, to status, serial
			// number and description; each is followed by StringTable.es(12768), and the last two
			// are preceded by StringTable.es(12404) and StringTable.es(12410).
			lb_main.Text = "\r\n";
			lb_main.Text += port.Status;
			lb_main.Text += StringTable.es(12768);
			lb_main.Text += StringTable.es(12404);
			lb_main.Text += port.SerialNumber;
			lb_main.Text += StringTable.es(12768);
			lb_main.Text += StringTable.es(12410);
			lb_main.Text += port.Description;
			lb_main.Text += StringTable.es(12768);
			// Further details are added only when the serial number equals the
			// StringTable.es(12429) string; any other adapter ends with the three basic lines.
			if (port.SerialNumber != StringTable.es(12429))
			{
				return;
			}
			// V1, V2 and V3 each append their own text and continue; any other version returns
			// here, skipping the registry scan and the description check.
			switch (port.Version)
			{
			case AppVersion.V1:
				lb_main.Text += StringTable.es(12435);
				break;
			case AppVersion.V2:
				lb_main.Text += StringTable.es(13082);
				break;
			case AppVersion.V3:
				lb_main.Text += StringTable.es(13115);
				break;
			default:
				return;
			}
			lb_main.Text += StringTable.es(12768);
			// The boolean result is not used. Only the entries written into flaggedKeys are shown.
			GetLatestSerialPortFromRegistry(ref flaggedKeys);
			// Null slots are skipped; when the scan records nothing, the array still holds only
			// its first, null slot, so nothing is added.
			foreach (string entry in flaggedKeys)
			{
				if (entry != null)
				{
					lb_main.Text += entry;
				}
			}
			// A description equal to StringTable.es(12465) appends the StringTable.es(12435) text
			// also used for V1 and opens the support page through Process.Start.
			if (port.Description == StringTable.es(12465))
			{
				lb_main.Text += StringTable.es(12435);
				lb_main.Text += StringTable.es(12768);
				Process.Start("http://www.vendor.example/de/kontakt/support.html");
			}
		}

		/// <summary>
		/// Walks every subkey of the USB enumeration key and, for each name starting with "VID_",
		/// reads FriendlyName and two values named after device IDs. Each key that passes the match
		/// test gets an entry in ErrTab. The result is true when the VID_0451&amp;PID_E000 key
		/// passes that test or one of its instance subkeys holds "v26". Example: two matching keys
		/// replace the caller's one-slot array with two entries in scan order.
		/// </summary>
		private static bool GetLatestSerialPortFromRegistry(ref string[] ErrTab)
		{
			string vid0403Value = "";
			string friendlyName = "";
			string vid0451Value = "";
			int index = 0;
			bool flagged = false;
			RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
			RegistryKey usbKey = baseKey.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB\\");
			try
			{
				string[] deviceNames = usbKey.GetSubKeyNames();
				for (int i = 0; i < deviceNames.Length; i++)
				{
					string deviceName = deviceNames[i];
					if (deviceName.StartsWith("VID_"))
					{
						RegistryKey deviceKey = usbKey.OpenSubKey(deviceName);
						friendlyName = (string)deviceKey.GetValue("FriendlyName", "");
						vid0403Value = deviceKey.GetValue("VID_0403&PID_6001", "").ToString();
						vid0451Value = deviceKey.GetValue("VID_0451&PID_E000", "").ToString();
						// This also matches when the VID_0451&PID_E000 value is absent, so most
						// VID_ keys are recorded. ErrTab grows by a slot for each one.
						if (vid0451Value == "" || (vid0403Value != "" && vid0451Value == "v26"))
						{
							if (deviceName != "")
							{
								// Resizing to index + 1 before the write means the first hit keeps
								// the caller's single slot and fills slot 0, and the second makes
								// the length 2; with no hits the array stays as passed in.
								Array.Resize(ref ErrTab, index + 1);
								ErrTab[index++] = StringTable.es(12835) + deviceName + StringTable.es(12768);
							}
							if (deviceName == "VID_0451&PID_E000")
							{
								flagged = true;
							}
						}
						// A device key without FriendlyName is examined one level down, where each
						// instance subkey's values are read again.
						if (friendlyName == "")
						{
							string[] instanceNames = deviceKey.GetSubKeyNames();
							for (int j = 0; j < instanceNames.Length; j++)
							{
								string instanceName = instanceNames[j];
								RegistryKey instanceKey = deviceKey.OpenSubKey(instanceName);
								friendlyName = (string)instanceKey.GetValue("FriendlyName", "");
								if (friendlyName != "")
								{
									vid0403Value = instanceKey.GetValue("VID_0403&PID_6001", "").ToString();
								}
								vid0451Value = instanceKey.GetValue("VID_0451&PID_E000", "").ToString();
								if (vid0451Value == "")
								{
									Console.WriteLine(deviceName + " ---> " + friendlyName);
								}
								else if (vid0451Value == "v26" && deviceName == "VID_0451&PID_E000")
								{
									// The result can become true here from an instance holding
									// "v26", even when the device-level test did not set it.
									flagged = true;
								}
								instanceKey.Dispose();
							}
						}
						deviceKey.Dispose();
					}
				}
			}
			finally
			{
				// The per-device keys are disposed after their checks, the USB key and the base key
				// here.
				if (usbKey != null)
				{
					usbKey.Dispose();
				}
				baseKey.Dispose();
			}
			return flagged;
		}

		private void InitializeComponent()
		{
			lb_main = new Label();
			bt_CheckAdapter = new Button();
			SuspendLayout();
			lb_main.BorderStyle = BorderStyle.Fixed3D;
			lb_main.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			lb_main.Location = new Point(14, 11);
			lb_main.Name = "lb_main";
			lb_main.Size = new Size(520, 268);
			lb_main.TabIndex = 0;
			lb_main.Text = "lb_main";
			bt_CheckAdapter.Font = new Font("Microsoft Sans Serif", 15.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
			bt_CheckAdapter.Location = new Point(551, 11);
			bt_CheckAdapter.Name = "bt_CheckAdapter";
			bt_CheckAdapter.Size = new Size(187, 58);
			bt_CheckAdapter.TabIndex = 1;
			bt_CheckAdapter.Text = "Check Adapter";
			bt_CheckAdapter.UseVisualStyleBackColor = true;
			bt_CheckAdapter.Click += new EventHandler(bt_CheckAdapter_Click);
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(752, 291);
			Controls.Add(bt_CheckAdapter);
			Controls.Add(lb_main);
			Name = "Fmain";
			Text = "checkAdapter";
			Load += new EventHandler(Fmain_Load);
			ResumeLayout(false);
		}

		public static RS232HdwCore RS232 = new RS232HdwCore();

		public const string Home_V25d_Adp15t17_Url = "http://www.vendor.example/live_website/html/default/8a85818f2ac34b20012acc9b233c0243.de.html";

		public const string Home_V32_Adp18t19_Url = "http://www.vendor.example/live_website/html/default/309c90313a9c7084013b98caf41c35be.de.html";

		public const string Light_V42_Adp20t22_Url = "http://www.vendor.example/live_website/html/default/309c9031360ab81501380439e41b3dac.de.html";

		public const string Bus_V25d_Adp15t17_Url = "http://www.vendor.example/live_website/html/default/309c90313a9c7084013b9930eee43eb7.de.html";

		public const string Bus_V32_Adp18t19_Url = "http://www.vendor.example/live_website/html/default/8a85818f2ac34b20012acc9be9310247.de.html";

		public const string Sys_V42_Adp20t22_Url = "http://www.vendor.example/live_website/html/default/8a85818f2ac34b20012acca182740259.de.html";

		public const string TSE_V52_Adp30_OhneNet_Url = "http://www.vendor.example/live_website/html/default/309c90314375e7010143c3ea4d1c1f66.de.html";

		public const string TSE_V52_Adp30_Full_Url = "http://www.vendor.example/live_website/html/default/309c90314375e7010143c3f85f9e2096.de.html";

		public const string TSE_V52_Adp30LUpdate_Url = "http://www.vendor.example/live_website/html/default/309c90313cc81c09013d024892603f8d.de.html";

		public const string TSE_V52_Adp30SUpdate_Url = "http://www.vendor.example/live_website/html/default/309c90313cc81c09013d024d54163fe4.de.html";

		public const string DefaultUrl = "http://www.vendor.example/live_website/html/default/home.de.html;jsessionid=7AA1393280473411235936B79641FC69";

		public const string secuENTRY_V10_Adp10_Full_Url = "http://www.vendor.example/live_website/html/default/309c90314b30e1dc014cff4a48406d9e.de.html";

		private IContainer components;

		private Label lb_main;

		private Button bt_CheckAdapter;
	}
}
