/*
 * Provides one shared zero-length array per element type. Also checks once, in a static
 * constructor, whether the current process's lowercased name is in a fixed list, and caches the
 * answer for IsListedProcess.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal static class EmptyArray<T0>
{
    public static readonly T0[] Empty = new T0[0];
}

internal static class ProcessChecker
{
    static private bool supportedProcessRunning;
    static ProcessChecker()
    {
        List<string> supportedProcesses = new List<string>() { "allmydebugdatacollector_x86", "allmydebugdatacollector", "f1ut", "etfsecure_x64", "etfsecure" };
        using (Process current = Process.GetCurrentProcess())
        {
            // Lowercasing makes the case-sensitive Contains match the lowercase list entries
            // regardless of case.
            string name = current.ProcessName.ToLower();
            supportedProcessRunning = supportedProcesses.Contains(name);
        }
    }
    public static bool IsListedProcess()
    {
        return supportedProcessRunning;
    }
}
