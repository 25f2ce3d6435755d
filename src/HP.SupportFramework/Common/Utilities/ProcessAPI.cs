using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace HP.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Process queries: System.Diagnostics where it serves both platforms; what only the OS can answer
    /// (owner, parent, command line) through WMI on Windows and /proc on Linux.
    /// </summary>
    public static class ProcessAPI
    {
        static readonly bool IsUnix = Environment.OSVersion.Platform == PlatformID.Unix;

        /// <summary>
        /// The owner SID of a process; on Linux the Unix-user SID form S-1-22-1-&lt;uid&gt;.
        /// </summary>
        public static string GetSidFromPid(int pid)
        {
            try
            {
                if (IsUnix)
                {
                    foreach (string line in File.ReadAllLines("/proc/" + pid + "/status"))
                    {
                        if (line.StartsWith("Uid:"))
                        {
                            return "S-1-22-1-" + line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries)[1];
                        }
                    }
                    return null;
                }
                using (ManagementObject process = new ManagementObject("Win32_Process.Handle='" + pid + "'"))
                {
                    ManagementBaseObject owner = process.InvokeMethod("GetOwnerSid", null, null);
                    return owner == null ? null : (string)owner["Sid"];
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("GetSidFromPid exception: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The name of the parent of the given process (the current one when null).
        /// </summary>
        public static string GetParentProcessName(Process process = null)
        {
            try
            {
                int parentId = GetParentId(process == null ? Process.GetCurrentProcess().Id : process.Id);
                return Process.GetProcessById(parentId).ProcessName;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("GetParentProcessName exception: " + ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// The running process started from the given file, or null. Finds a managed program that Mono runs as "mono &lt;file&gt;" too.
        /// </summary>
        public static Process GetProcessByFileName(string path)
        {
            string wanted = NormalizePath(path);
            foreach (Process process in Process.GetProcesses())
            {
                foreach (string image in GetImagePaths(process))
                {
                    if (NormalizePath(image) == wanted)
                    {
                        return process;
                    }
                }
            }
            return null;
        }

        public static List<Process> GetChildren(Process parent)
        {
            List<Process> children = new List<Process>();
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (GetParentId(process.Id) == parent.Id)
                    {
                        children.Add(process);
                    }
                }
                catch
                {
                }
            }
            return children;
        }

        /// <summary>
        /// How many processes started from a file with the given name (no extension) the user with the given SID runs.
        /// </summary>
        public static int GetProcessesCountByNameForUserSID(string name, string sid)
        {
            int count = 0;
            foreach (Process process in Process.GetProcesses())
            {
                foreach (string image in GetImagePaths(process))
                {
                    if (string.Equals(Path.GetFileNameWithoutExtension(NormalizePath(image)), name, StringComparison.OrdinalIgnoreCase))
                    {
                        if (GetSidFromPid(process.Id) == sid)
                        {
                            count++;
                        }
                        break;
                    }
                }
            }
            return count;
        }

        static int GetParentId(int pid)
        {
            if (IsUnix)
            {
                // /proc/<pid>/stat: pid (comm) state ppid ...; comm may hold spaces, so read after the last ')'
                string stat = File.ReadAllText("/proc/" + pid + "/stat");
                return int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
            }
            using (ManagementObject process = new ManagementObject("Win32_Process.Handle='" + pid + "'"))
            {
                return Convert.ToInt32(process["ParentProcessId"]);
            }
        }

        /// <summary>
        /// The file a process runs: its main module on Windows; on Linux its executable and, when that
        /// is mono, the program file named first on its command line.
        /// </summary>
        static List<string> GetImagePaths(Process process)
        {
            List<string> paths = new List<string>();
            try
            {
                if (!IsUnix)
                {
                    paths.Add(process.MainModule.FileName);
                    return paths;
                }
                string[] args = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                paths.Add(args[0]);
                if (Path.GetFileName(args[0]).StartsWith("mono"))
                {
                    for (int i = 1; i < args.Length && paths.Count < 2; i++)
                    {
                        if (!args[i].StartsWith("-"))
                        {
                            paths.Add(args[i]);
                        }
                    }
                }
            }
            catch
            {
            }
            return paths;
        }

        static string NormalizePath(string path)
        {
            path = path.Replace('\\', '/');
            while (path.Contains("//"))
            {
                path = path.Replace("//", "/");
            }
            return path.ToLowerInvariant();
        }
    }
}
