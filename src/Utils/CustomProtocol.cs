using System;
using Microsoft.Win32;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    /// <summary>
    /// Registers and unregisters a URL protocol (name://) for the current user under Software\Classes.
    /// DebugLog holds the text of what was done.
    /// </summary>
    internal static class CustomProtocol
    {
        /// <summary>
        /// Text only grows, one line per call; nothing in this class clears it.
        /// </summary>
        public static string DebugLog = string.Empty;

        public static void RegisterUrlProtocol(string name, string exePath)
        {
            try
            {
                using (RegistryKey protocolKey = Registry.CurrentUser.CreateSubKey("Software\\Classes\\" + name))
                {
                    // The default value carries the display name, and the presence of the URL
                    // Protocol value, even when empty, is what makes the shell treat the key as a
                    // protocol handler.
                    protocolKey.SetValue(string.Empty, "URL:" + name + " Protocol");
                    protocolKey.SetValue("URL Protocol", string.Empty);
                    using (RegistryKey commandKey = protocolKey.CreateSubKey("shell\\open\\command"))
                    {
                        commandKey.SetValue(string.Empty, "\"" + exePath + "\" \"%1\"");
                    }
                }
                DebugLog += "Registered " + name + ":// for " + exePath + "\r\n";
            }
            catch (Exception ex)
            {
                DebugLog += "Exception registering " + name + ":// : " + ex.Message + "\r\n";
            }
        }

        /// <summary>
        /// Removes the protocol when it is registered for this exe.
        /// </summary>
        public static void UnregisterUrlProtocol(string name, string exePath)
        {
            try
            {
                string command = null;
                using (RegistryKey commandKey = Registry.CurrentUser.OpenSubKey("Software\\Classes\\" + name + "\\shell\\open\\command"))
                {
                    if (commandKey != null)
                    {
                        command = commandKey.GetValue(string.Empty) as string;
                    }
                }
                // This is a case-insensitive substring match, so a command naming the exe in other
                // casing still counts. A key that points at another program is left in place.
                if (command != null && command.IndexOf(exePath, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // DeleteSubKeyTree removes the shell and command subkeys along with the
                    // protocol key.
                    Registry.CurrentUser.DeleteSubKeyTree("Software\\Classes\\" + name);
                    DebugLog += "Unregistered " + name + ":// for " + exePath + "\r\n";
                }
                else
                {
                    DebugLog += name + ":// is not registered for " + exePath + "\r\n";
                }
            }
            catch (Exception ex)
            {
                DebugLog += "Exception unregistering " + name + ":// : " + ex.Message + "\r\n";
            }
        }
    }
}
