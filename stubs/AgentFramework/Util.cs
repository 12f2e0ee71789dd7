// Stands in for the agent framework's utility classes.
using System;
using System.Collections.Generic;
using System.IO;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Helpers of the agent.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// The agent's temp folder, created when missing.
        /// </summary>
        public static string GetTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "AgentTemp");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// Raises Created for new files in path matching filter. Callers may drop the object, so every
    /// instance stays referenced until it is disposed.
    /// </summary>
    public class MyFileWatcherImplementedAsAnObjectAdapter
    {
        private static List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        private FileSystemWatcher watcher;

        public MyFileWatcherImplementedAsAnObjectAdapter(string path, string filter)
        {
            watcher = new FileSystemWatcher(path, filter);
            watcher.EnableRaisingEvents = true;
            lock (watchers)
            {
                watchers.Add(watcher);
            }
        }

        public event FileSystemEventHandler Created
        {
            add { watcher.Created += value; }
            remove { watcher.Created -= value; }
        }

        /// <summary>
        /// Stops watching and releases the watcher.
        /// </summary>
        public void Dispose()
        {
            lock (watchers)
            {
                watchers.Remove(watcher);
            }
            watcher.Dispose();
        }
    }
}

namespace dradaria.agent.rpmagent.util
{
    /// <summary>
    /// The Win32 MEMORYSTATUSEX; only ullTotalPhys is used.
    /// </summary>
    public class MEMORYSTATUSEX
    {
        public ulong ullTotalPhys;
    }

    /// <summary>
    /// Stands in for the GlobalMemoryStatusEx P/Invoke: the total physical memory is the one the
    /// runtime reports.
    /// </summary>
    public class PinvokeGlobalMemStatEx
    {
        public MEMORYSTATUSEX GetMemDetails()
        {
            MEMORYSTATUSEX status = new MEMORYSTATUSEX();
            status.ullTotalPhys = (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
            return status;
        }
    }
}
