/*
 * Starts the Windows Forms message loop on the Fmain window.
 */
using System;
using System.Windows.Forms;

namespace AdapterCheck
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.Run(new Fmain());
		}
	}
}
