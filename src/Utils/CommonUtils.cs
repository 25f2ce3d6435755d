/*
 * Shared static helpers for the process. InitFolders derives the executable's name and folder, the
 * process owner's SID, the pipe name, the per-user registry key path and the AppData and Downloads
 * locations, and it must run before anything reads those fields. Folder paths read from the user's
 * registry hive pass through IsValidFileFormat, which accepts only rooted paths inside the current
 * user's local AppData, Documents or Downloads folders; anything else falls back to the temp
 * folder. The remaining methods are independent checks: connectivity with optional waiting through
 * YieldedDelay, free space on the system drive, URL shape, installer signatures, and opening a
 * file through the shell.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Management;
using System.Reflection;
using System.Windows.Forms;
using HP.SupportFramework.Common.Utilities;
using System.Security.Permissions;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    public class CommonUtils
    {
        #region Declarations
        public static int MaxUrlLength = 5012;
        /// <summary>
        /// Set by InitFolders; the pipe name and the user key path below include this SID, so they
        /// stay null until that call.
        /// </summary>
        public static string ProcessOwnerSID = null;
        public static string AppDataFolder = null;
        public static string DownloadsFolder = null;
        /// <summary>
        /// Appended to the SID under HKEY_USERS; the leading backslash separates the two parts.
        /// </summary>
        static string ElritraUserKey = "\\Software\\IXVEVO\\ELRITRA";
        public static string UserSettingsKeyPath = null;
        internal static string MetaDataFileName = "ELRITRAData.xml";
        internal static string ELRITRADataXmlFile = null;
        internal static string HistoryXmlFile = null;
        public static string ELRITRAPipeName = null;
        /// <summary>
        /// A new GUID on each InitFolders call with pid 0, also written to the user's registry key.
        /// </summary>
        public static string SessionID = string.Empty;
        public static string ELRITRAProcessFile = string.Empty;
        public static string ELRITRAProcess = string.Empty;
        public static string ELRITRAPath = string.Empty;
        #endregion

        /// <summary>
        /// Polled by YieldedDelay about every 10 ms; returning true ends the wait early.
        /// </summary>
        public delegate bool IsYieldCancelled();

        // Determines if the current application is 32 or 64-bit.
        public static bool Is64Bit()
        {
            // Tests for the SysWOW64 copy of notepad at the system drive root, which is present on
            // 64-bit Windows whatever the bitness of this process.
            return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + "windows\\syswow64\\notepad.exe");
        }

        /// <summary>
        /// Returns the registry subkey prefix for the 32-bit view on 64-bit Windows, with a
        /// trailing backslash so it can be joined directly before the next key name; empty
        /// otherwise.
        /// </summary>
        public static string Set64BitPath()
        {
            if (Is64Bit())
                return "Wow6432Node\\";
            else
                return string.Empty;
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.ControlThread)]
        public static void InitFolders(int pid = 0)
        {
            // Set Current path
            CommonUtils.ELRITRAProcessFile = Assembly.GetExecutingAssembly().Location;
            // Example: "C:\Tools\App.exe" gives ELRITRAProcess "App.exe" and ELRITRAPath
            // "C:\Tools\" with its trailing separator; the step after that trims the name to
            // "App".
            CommonUtils.ELRITRAProcess = CommonUtils.ELRITRAProcessFile.Substring(CommonUtils.ELRITRAProcessFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            CommonUtils.ELRITRAPath = CommonUtils.ELRITRAProcessFile.Substring(0, CommonUtils.ELRITRAProcessFile.Length - ELRITRAProcess.Length);
            // Drops the last four characters, which assumes a dot and a three-letter extension.
            CommonUtils.ELRITRAProcess = CommonUtils.ELRITRAProcess.Substring(0, CommonUtils.ELRITRAProcess.Length - 4);

            ProcessOwnerSID = ProcessAPI.GetSidFromPid((pid == 0 ? System.Diagnostics.Process.GetCurrentProcess().Id : pid));

            // One pipe name per user SID, so processes of the same user share it and processes of
            // different users do not.
            ELRITRAPipeName = "SolutionsFrameworkService.ELRITRA@" + ProcessOwnerSID;

            UserSettingsKeyPath = ProcessOwnerSID + ElritraUserKey;

            // Only for the current process: opens and closes the user key, then stores a fresh
            // session GUID, creating the key if needed.
            if (pid == 0)
            {
                // Load = Touch
                Registry.Users.OpenSubKey(UserSettingsKeyPath)?.Close();

                // Session ID
                SessionID = Guid.NewGuid().ToString();
                using (RegistryKey settings = Registry.Users.CreateSubKey(UserSettingsKeyPath)) settings.SetValue("SessionID", SessionID);
            }

            // Determine AppData & Downloads folder
            string tempPath = Path.GetTempPath();
            // The temp folder is the default for both when the registry lookup fails or lacks the
            // values.
            string appDataFolderReg = tempPath;
            string downloadsFolderReg = tempPath;
            try
            {
                var userRegistry = Registry.Users.OpenSubKey(ProcessOwnerSID + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders");
                if (userRegistry != null)
                {
                    appDataFolderReg = (string)userRegistry.GetValue("Local AppData", appDataFolderReg);
                    // Prefers the Downloads known-folder GUID value, then "Personal" (Documents),
                    // then the temp path.
                    downloadsFolderReg = (string)userRegistry.GetValue("{374DE290-123F-4565-9164-39C4925E467B}", (string)userRegistry.GetValue("Personal", downloadsFolderReg));
                    userRegistry.Close();
                }
            }
            catch
            {
            }

            // A registry path outside the allowed folders is replaced with the temp path; the
            // AppData subfolder is created here, but the Downloads one is not.
            AppDataFolder = (IsValidFileFormat(appDataFolderReg) ? appDataFolderReg : tempPath) + @"\IXVEVO\ELRITRA";
            if (!Directory.Exists(AppDataFolder))
            {
                Directory.CreateDirectory(AppDataFolder);
            }

            DownloadsFolder = (IsValidFileFormat(downloadsFolderReg) ? downloadsFolderReg : tempPath) + @"\IXVEVO Downloads";

            ELRITRADataXmlFile = AppDataFolder + @"\" + CommonUtils.MetaDataFileName;
            HistoryXmlFile = AppDataFolder + @"\" + "ELRITRAHistory.xml";
        }

        internal static bool IsFileSigned(string fileName, bool isInstaller)
        {
            // Only installers are verified through the signature check; for any other file the
            // result is true without reading the file.
            bool isHpSigned = false;

            if (isInstaller)
            {
                isHpSigned = HP.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(fileName);
            }
            else
            {
                isHpSigned = true;
            }
            return isHpSigned;
        }

        public static bool YieldedDelay(int milliSecondsTimeout, IsYieldCancelled cancelAction = null)
        {
            // Runs milliSecondsTimeout / 10 rounds of a 10 ms sleep plus message pumping. Example:
            // 25 gives 2 rounds (about 20 ms), and anything under 10 returns true at once. Returns
            // false as soon as the callback reports cancellation.
            for (var count = 1; count <= milliSecondsTimeout / 10; count++)
            {
                System.Threading.Thread.Sleep(10);
                // Pumps the Windows Forms message queue so a UI thread stays responsive; event
                // handlers can run re-entrantly during the wait.
                Application.DoEvents();
                if (cancelAction != null && cancelAction())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Opens a file or folder as the desktop does. Mono's shell execute never reaches xdg-open for a
        /// document or a folder, so there they are handed to xdg-open directly.
        /// </summary>
        public static System.Diagnostics.Process StartShell(string fileName)
        {
            try
            {
                return System.Diagnostics.Process.Start(fileName);
            }
            catch (System.ComponentModel.Win32Exception) when (Type.GetType("Mono.Runtime") != null)
            {
                // The filter applies only under Mono; on other runtimes the Win32Exception reaches
                // the caller. Backslashes become slashes and the path is quoted so spaces survive.
                return System.Diagnostics.Process.Start("xdg-open", "\"" + fileName.Replace('\\', '/') + "\"");
            }
        }

        public static bool IsInternetConnected()
        {
            try
            {
                // Late-binds a COM class from a fixed CLSID and reads its IsConnectedToInternet
                // property; if the class is missing or the call fails, falls back to whether any
                // network interface is up.
                Type t = Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B"));
                object o = Activator.CreateInstance(t);
                return (bool)t.InvokeMember("IsConnectedToInternet", BindingFlags.GetProperty, null, o, null);
            }
            catch
            {
                return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            }
        }

        /// <summary>
        /// timeout counts attempts, not milliseconds. Example: 3 checks up to three times and waits
        /// about a second after each failure, so total failure takes about 3 s; zero or negative
        /// checks once without waiting.
        /// </summary>
        public static bool CheckForInternetWithWait(int timeout)
        {
            int retry = 0;

            if (timeout > 0)
            {
                do
                {
                    if (IsInternetConnected())
                    {
                        return true;
                    }

                    CommonUtils.YieldedDelay(1000);

                    retry++;
                } while (retry < timeout);
            }
            else
            {
                return IsInternetConnected();
            }

            return false;
        }

        /// <summary>
        /// Finds the logical disk for the Windows drive and returns true only when its free bytes
        /// exceed twice size; example: size 500 needs more than 1000 free. Returns true when no
        /// partition maps to that drive or when WMI throws.
        /// </summary>
        public static bool HasMoreDiskSpace(double size)
        {
            ManagementClass discs = null;
            ManagementObjectCollection moc = null;

            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection logicalDisks = null;
            try
            {
                discs = new ManagementClass("Win32_DiskPartition");
                moc = discs.GetInstances();
                searcher = new ManagementObjectSearcher();
                string partitionId = "";
                // First letter of windir, such as "C", matched with Contains against DeviceIDs
                // like "C:".
                string systemDrive = Environment.GetEnvironmentVariable("windir").Substring(0, 1);

                foreach (ManagementObject partition in moc)
                {
                    partitionId = Convert.ToString(partition["Name"]);
                    ObjectQuery logicalDisksQuery = new ObjectQuery("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partitionId + "'} where AssocClass = Win32_LogicalDiskToPartition");

                    searcher.Query = logicalDisksQuery;
                    // Disposes the previous partition's result set before the next query replaces
                    // it; the finally block disposes the last one.
                    logicalDisks?.Dispose();
                    logicalDisks = searcher.Get();

                    foreach (ManagementObject logicalDisk in logicalDisks)
                    {
                        if (logicalDisk["DeviceID"].ToString().Contains(systemDrive))
                        {
                            if (double.Parse(logicalDisk["FreeSpace"].ToString()) > size * 2)
                            {
                                return true;
                            }

                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return true;
            }
            finally
            {
                searcher?.Dispose();
                if (logicalDisks != null)
                {
                    logicalDisks.Dispose();
                }
                discs?.Dispose();
                moc?.Dispose();
            }
        }

        public static bool IsValidURL(string url)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Start validate URL: " + url, DebugLog.IndentType.None);
            }

            bool isValidUrl = false;
            try
            {
                Uri urlCheck = new Uri(url);
                if (String.IsNullOrEmpty(urlCheck.Query))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("No query string valid = true", DebugLog.IndentType.None);
                    }
                    isValidUrl = true;
                }
            }
            catch
            {

            }


            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("End validate URL:", DebugLog.IndentType.None);
            }
            return isValidUrl;
        }

        public static bool IsValidFileFormat(string fileName)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Start validate IsValidFileFormat: " + fileName, DebugLog.IndentType.None);
            }

            // Rejects relative paths, paths starting with a backslash (this includes UNC paths),
            // any "..", any ".\" and junction points before the folder check.
            if (!Path.IsPathRooted(fileName) || fileName.StartsWith("\\") || fileName.Contains("..") || fileName.Contains(".\\") || HP.SupportFramework.Common.Security.JunctionPoint.Exists(fileName))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Invalid file format", DebugLog.IndentType.None);
                }
                return false;
            }

            // Built from the current process's environment, so a path read from another user's
            // hive passes only if it lies inside this process user's folders.
            var validFolders = new String[]{
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Environment.GetEnvironmentVariable("USERPROFILE") + @"\Downloads"};

            foreach (string w in validFolders)
            {
                // Case-insensitive prefix match against each allowed folder.
                if (fileName.ToLowerInvariant().StartsWith(w.ToLowerInvariant()))
                    return true;
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("End validate IsValidFileFormat: " + false, DebugLog.IndentType.None);
            }
            return false;
        }
    }
}
