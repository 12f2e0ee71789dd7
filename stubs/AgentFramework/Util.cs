using System;
using System.Collections.Generic;
using System.IO;

namespace dradaria.agent.framework.util
{
    public static class Utility
    {
        /// <summary>The agent's temp folder, created when missing.</summary>
        public static string GetTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "AgentTemp");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// Watches <c>path</c> for files matching <c>filter</c> from construction on and raises Created.
    /// Callers drop the object, so every instance keeps itself referenced for the life of the process.
    /// </summary>
    public class MyFileWatcherImplementedAsAnObjectAdapter
    {
        private static readonly object instancesLock = new object();
        private static readonly List<MyFileWatcherImplementedAsAnObjectAdapter> instances =
            new List<MyFileWatcherImplementedAsAnObjectAdapter>();

        private readonly FileSystemWatcher watcher;

        public MyFileWatcherImplementedAsAnObjectAdapter(string path, string filter)
        {
            watcher = new FileSystemWatcher(path, filter);
            watcher.Created += (sender, e) => Created?.Invoke(sender, e);
            watcher.EnableRaisingEvents = true;
            lock (instancesLock)
            {
                instances.Add(this);
            }
        }

        public event FileSystemEventHandler Created;
    }
}

namespace dradaria.agent.rpmagent.util
{
    /// <summary>Same shape as the Win32 MEMORYSTATUSEX; only ullTotalPhys is filled in here.</summary>
    public class MEMORYSTATUSEX
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }

    /// <summary>
    /// Stand-in for the GlobalMemoryStatusEx P/Invoke: no kernel32 here, so the total physical
    /// memory is the one the runtime reports.
    /// </summary>
    public class PinvokeGlobalMemStatEx
    {
        public MEMORYSTATUSEX GetMemDetails()
        {
            MEMORYSTATUSEX status = new MEMORYSTATUSEX();
            status.dwLength = 64;
            status.ullTotalPhys = (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
            return status;
        }
    }
}
