using AdapterCheck.SerialComPort;
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace AdapterCheck.HdwCore
{
	/// <summary>
	/// Probes every serial port for an adapter through the program's one serial link, Fmain.RS232,
	/// with the identify request, and reports each port as an AdapterInfo.
	/// </summary>
	internal class ComPortScanner
	{
		/// <summary>
		/// STB of the identify request; the adapter echoes it in its reply.
		/// </summary>
		private const byte IdentifySTB = 0x10;

		/// <summary>
		/// Length of the identify request: STX, length, STB, module type, 0x00, checksum.
		/// </summary>
		private const ushort IdentifyLength = 6;

		/// <summary>
		/// Milliseconds an open port is given to answer.
		/// </summary>
		private const ushort AnswerTime = 500;

		/// <summary>
		/// Status of a port that gave no reply, ComDataSet's starting Status.
		/// </summary>
		private const byte NoAnswer = 3;

		private ComProtocol protocol = new ComProtocol();

		/// <summary>
		/// Every serial port in order of its name, each probed once.
		/// </summary>
		public AdapterInfo[] GetSortedPorts()
		{
			string[] names = SerialPort.GetPortNames();
			Array.Sort(names, StringComparer.Ordinal);
			AdapterInfo[] ports = new AdapterInfo[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				ports[i] = Probe(names[i]);
			}
			return ports;
		}

		/// <summary>
		/// Status is Com_State after the reply (1 passed, 2 failed its checksum), or NoAnswer when
		/// the port did not open or nothing came within the answer time.
		/// </summary>
		private AdapterInfo Probe(string name)
		{
			RS232HdwCore link = Fmain.RS232;
			AdapterInfo port = new AdapterInfo();
			port.Status = NoAnswer;
			link.PortName = name;
			link.Com_State = 0;
			port.IsConnected = link.OpenComPort();
			if (!port.IsConnected)
			{
				return port;
			}
			ComDataSet request = new ComDataSet(3, true, AnswerTime);
			request.TxD_len = IdentifyLength;
			request.TxD_STB = IdentifySTB;
			protocol.TxCCDnglPrtcl(request);
			port.TxBuffer = Copy(request.TxData, request.Laenge);
			Stopwatch watch = Stopwatch.StartNew();
			while (link.Com_State == 0 && watch.ElapsedMilliseconds < request.AntwZeit)
			{
				Thread.Sleep(1);
			}
			link.CloseComport();
			if (link.Com_State != 0)
			{
				port.Status = link.Com_State;
			}
			if (port.Status != 1)
			{
				return port;
			}
			// The reply as the parser stores it: STX, length, STB, type, 0x00, version, serial
			// number, 0x00, description; its checksum is not kept.
			byte[] reply = request.RxData;
			int length = reply[1];
			port.RxBuffer = Copy(reply, length - 1);
			port.Model = (AdapterType)reply[3];
			port.Version = (AppVersion)reply[5];
			string[] texts = Encoding.ASCII.GetString(reply, 6, Math.Max(0, length - 7)).Split(new char[] { '\0' }, 2);
			port.SerialNumber = texts[0];
			port.Description = texts.Length > 1 ? texts[1] : "";
			return port;
		}

		private static byte[] Copy(byte[] buffer, int count)
		{
			byte[] copy = new byte[count];
			Array.Copy(buffer, copy, count);
			return copy;
		}
	}
}
