// Stand-in for System.IO.Ports.SerialPort, compiled into the program by AdapterCheck.csproj only
// when not building on Windows. Mono's SerialPort cannot carry RS232HdwCore on Linux: setting
// ReceivedBytesThreshold throws NotImplementedException, Open() fails on a pseudo-terminal and
// DataReceived is never raised. Declared in the global namespace, this type is what RS232HdwCore
// and ComPortScanner get for SerialPort. It has only the members they call and does the real work
// on a Linux tty through libc; the line settings are kept as given and the tty is used as it is.
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

public class SerialPort
{
    private const int O_RDWR = 0x2;
    private const int O_NOCTTY = 0x100;
    private const int O_NONBLOCK = 0x800;
    private const int FIONREAD = 0x541B;
    private const int TCIFLUSH = 0;
    private const int TCOFLUSH = 1;

    [DllImport("libc", SetLastError = true)]
    private static extern int open(string path, int flags);

    [DllImport("libc")]
    private static extern int close(int fd);

    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

    [DllImport("libc", SetLastError = true)]
    private static extern int ioctl(int fd, int request, out int value);

    [DllImport("libc", SetLastError = true)]
    private static extern int tcflush(int fd, int queue);

    private volatile int fd = -1;

    private Thread watcher;

    /// <summary>
    /// Raised from a background thread whenever bytes wait, as the Windows driver does. Its
    /// arguments are null: their constructor is not public, and RS232HdwCore does not read them.
    /// </summary>
    public event SerialDataReceivedEventHandler DataReceived;

    public string PortName { get; set; }
    public int BaudRate { get; set; }
    public Parity Parity { get; set; }
    public StopBits StopBits { get; set; }
    public int DataBits { get; set; }
    public int ReadTimeout { get; set; }
    public int WriteTimeout { get; set; }
    public int ReceivedBytesThreshold { get; set; }

    public bool IsOpen
    {
        get { return fd >= 0; }
    }

    public int BytesToRead
    {
        get
        {
            int count;
            Check(ioctl(fd, FIONREAD, out count));
            return count;
        }
    }

    /// <summary>
    /// Ports are the ttyS*, ttyUSB* and ttyACM* entries of /dev, or of the folder that the
    /// environment variable SERIAL_PORT_DIR names, as full paths.
    /// </summary>
    public static string[] GetPortNames()
    {
        string dir = Environment.GetEnvironmentVariable("SERIAL_PORT_DIR") ?? "/dev";
        string[] kinds = { "ttyS", "ttyUSB", "ttyACM" };
        return Directory.GetFileSystemEntries(dir)
            .Where(path => kinds.Any(kind => Path.GetFileName(path).StartsWith(kind)))
            .ToArray();
    }

    public void Open()
    {
        int handle = open(PortName, O_RDWR | O_NOCTTY | O_NONBLOCK);
        Check(handle);
        fd = handle;
        watcher = new Thread(() => Watch(handle));
        watcher.IsBackground = true;
        watcher.Start();
    }

    /// <summary>
    /// The descriptor is closed only after the watcher has stopped, so it never polls a closed or
    /// reused one.
    /// </summary>
    public void Close()
    {
        int handle = fd;
        fd = -1;
        if (watcher != Thread.CurrentThread)
        {
            watcher.Join();
        }
        close(handle);
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        byte[] chunk = new byte[count];
        int got = Check((int)read(fd, chunk, (IntPtr)count));
        Array.Copy(chunk, 0, buffer, offset, got);
        return got;
    }

    public string ReadExisting()
    {
        byte[] chunk = new byte[BytesToRead];
        return Encoding.ASCII.GetString(chunk, 0, Read(chunk, 0, chunk.Length));
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        byte[] chunk = new byte[count];
        Array.Copy(buffer, offset, chunk, 0, count);
        if (Check((int)write(fd, chunk, (IntPtr)count)) != count)
        {
            throw new IOException("Only part of the data was written to " + PortName);
        }
    }

    public void DiscardInBuffer()
    {
        Check(tcflush(fd, TCIFLUSH));
    }

    public void DiscardOutBuffer()
    {
        Check(tcflush(fd, TCOFLUSH));
    }

    private void Watch(int handle)
    {
        int count;
        while (fd == handle)
        {
            if (ioctl(handle, FIONREAD, out count) == 0 && count > 0 && DataReceived != null)
            {
                DataReceived(this, null);
            }
            Thread.Sleep(2);
        }
    }

    private int Check(int result)
    {
        if (result < 0)
        {
            throw new IOException(PortName + ": errno " + Marshal.GetLastWin32Error());
        }
        return result;
    }
}
