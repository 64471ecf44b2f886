using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AdapterCheck.Tests
{
    /// <summary>
    /// A temporary folder named by SERIAL_PORT_DIR, holding the stand-in adapters of stubs/ that a
    /// test starts; they are stopped and the folder removed on Dispose.
    /// </summary>
    internal sealed class StandInAdapters : IDisposable
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        public readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        private readonly List<System.Diagnostics.Process> running = new List<System.Diagnostics.Process>();

        public StandInAdapters()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("SERIAL_PORT_DIR", Dir);
        }

        /// <summary>
        /// Starts stubs/adapter.py as Dir/name and returns once its port is linked.
        /// </summary>
        public System.Diagnostics.Process Start(string name, params string[] args)
        {
            string path = Path.Combine(Dir, name);
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo("python3",
                string.Join(" ", new[] { Path.Combine(Root, "stubs", "adapter.py"), path }.Concat(args).Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            System.Diagnostics.Process adapter = System.Diagnostics.Process.Start(info);
            running.Add(adapter);
            adapter.StandardOutput.ReadLine();
            return adapter;
        }

        public void Dispose()
        {
            foreach (System.Diagnostics.Process adapter in running)
            {
                adapter.Kill();
                adapter.WaitForExit();
            }
            Directory.Delete(Dir, true);
        }

        private static string FindRoot(string dir)
        {
            return Directory.Exists(Path.Combine(dir, "stubs")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        }
    }
}
