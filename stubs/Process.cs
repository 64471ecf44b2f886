// Stand-in for the browser that System.Diagnostics.Process.Start(url) opens, compiled into the
// program by AdapterCheck.csproj only when not building on Windows: under Mono on Linux that call
// throws Win32Exception and never starts a handler. Declared in the global namespace, this type is
// what Fmain gets for Process; it prints the URL it was asked to open on standard output.
using System;

public static class Process
{
    public static void Start(string url)
    {
        Console.WriteLine(url);
    }
}
