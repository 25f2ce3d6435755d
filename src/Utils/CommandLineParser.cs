using HP.SupportFramework.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;
using Microsoft.Win32;
using System.Security.Principal;
using System.Web.Configuration;
using System.Linq;
using SolutionsFrameworkService.ELRITRA.Utils;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    /// <summary>
    /// Holds the results of ParseCommandLine; nothing resets the properties, so a second call on
    /// the same instance adds to RemoteFiles and keeps earlier true flags.
    /// </summary>
    internal class CommandLineParser
    {
        public string AllArgs = string.Empty;

        /// <summary>
        /// Becomes true only for checkonly=true in any letter case; other values leave it
        /// unchanged.
        /// </summary>
        public bool CheckOnly { get; set; }

        public string Host { get; set; }

        /// <summary>
        /// One download entry; its URL may be rewritten in place by the host expansion after the
        /// parameter loop.
        /// </summary>
        internal class RemoteFile
        {
            public string RemoteFileURL { get; set; }

            public string FileTitle { get; set; }

            public RemoteFile(string url, string title)
            {
                RemoteFileURL = url;
                FileTitle = title;
            }
        }
        /// <summary>
        /// Null until the first entry is added, so readers must check for null as well as for an
        /// empty list.
        /// </summary>
        public List<RemoteFile> RemoteFiles { get; set; }

        /// <summary>
        /// Keeps only the last remotefile value seen; after the loop it is paired with fileTitle to
        /// form at most one extra entry.
        /// </summary>
        private string remoteFileURL { get; set; }
        private string fileTitle { get; set; }

        public string LC { get; set; }

        public string CC { get; set; }

        public string Source { get; set; }

        public bool UserOptin { get; set; }

        public string Caller { get; set; }

        public bool IsRestartFromRunOnce { get; set; }

        public bool Register { get; set; }

        public bool Unregister { get; set; }

        /// <summary>
        /// Compared against a lowercased copy of the argument, so the scheme matches in any case;
        /// the two prefixes are 10 and 11 characters long.
        /// </summary>
        private string launcherprotocol = "elritra://";
        private string launcherprotocol2 = "elritra2://";

        /// <summary>
        /// Parsing failures are logged when debugging is on and never thrown to the caller.
        /// </summary>
        public void ParseCommandLine(string[] args)
        {
            char[] ampSeparator = { '&' };
            char[] equalSeparator = { '=' };
            char[] pipeSeparator = { '|' };

            String key = String.Empty;
            String value = String.Empty;
            String inputParameters = String.Empty;
            String protocolURI = String.Empty;
            string args_launch = string.Empty;

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ParseCommandLine: args.length=" + args.Length + "\r\nargs: " + string.Join(" ", args), DebugLog.IndentType.Indent);
            }

            try
            {
                // One argument uses args[0] and two use args[1]; an empty chosen argument, or any
                // other count, skips all parsing and leaves every property at its default.
                if ((args.Length == 1 && !string.IsNullOrEmpty(args[0])) || (args.Length == 2 && !string.IsNullOrEmpty(args[1])))
                {
                    args_launch = (args.Length == 2 ? args[1] : args[0]).Trim();

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("ELRITRA input - inputParameters = " + args_launch, DebugLog.IndentType.None);
                    }
                    // Only this lowercase copy is used to test the scheme; the parameters are cut
                    // from args_launch, so values keep their original case.
                    inputParameters = args_launch.ToLower();

                    if (inputParameters.StartsWith(launcherprotocol) || inputParameters.StartsWith(launcherprotocol2))
                    {
                        int len = inputParameters.Length;
                        int plen = (inputParameters.StartsWith(launcherprotocol2) ? launcherprotocol2 : launcherprotocol).Length;
                        if (len > plen)
                        {
                            // Runs only when text follows the scheme; a bare scheme leaves
                            // protocolURI empty, which splits into one empty pair that is logged
                            // as unsupported.
                            protocolURI = args_launch.Substring(plen, len - plen);

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Protocol parameters = " + protocolURI, DebugLog.IndentType.None);
                            }
                        }

                        foreach (string param in protocolURI.Split(ampSeparator))
                        {
                            // The limit of 2 keeps any later '=' inside the value, and a pair with
                            // no '=' gets an empty value; decoding happens after splitting, so %26
                            // and %3D inside values do not split pairs.
                            string[] pair = param.Split(equalSeparator, 2);
                            int i = pair.Length;

                            // Needs to be RemoteFile, and either Name or URI
                            // name - decode as it's a file name
                            // URI - decode as it's arbitrary URI      
                            key = HttpUtility.UrlDecode(pair[0]);
                            value = i > 1 ? HttpUtility.UrlDecode(pair[1]) : string.Empty;

                            // Keys match in any case; values keep their decoded case.
                            switch (key.ToLower())
                            {
                                case "checkonly":
                                    if (value.ToLower() == "true")
                                    {
                                        CheckOnly = true;
                                    }
                                    continue;

                                // Repeats overwrite, so only the last remotefile and the last
                                // filetitle reach the single entry built after the loop.
                                case "remotefile":
                                    remoteFileURL = value;
                                    continue;

                                case "filetitle":
                                    fileTitle = value;
                                    continue;

                                case "lc":
                                    LC = value;
                                    continue;

                                case "cc":
                                    CC = value;
                                    continue;

                                case "source":
                                    Source = value;
                                    continue;

                                case "optin":
                                    // Only "true" in any case or "1" sets the flag; the registry
                                    // write below still runs for any value and stores the current
                                    // flag as "True" or "False".
                                    if (value.ToLower() == "true" || value == "1")
                                    {
                                        UserOptin = true;
                                    }

                                    try
                                    {
                                        // Writes under HKEY_USERS at the path InitFolders builds
                                        // from the process owner's SID; if that path is unset or
                                        // the key cannot be written, the exception is logged and
                                        // parsing goes on.
                                        using (RegistryKey settings = Registry.Users.CreateSubKey(CommonUtils.UserSettingsKeyPath)) settings.SetValue("UserOptin", UserOptin.ToString());
                                    }
                                    catch (Exception ex)
                                    {
                                        if (DebugLog.IsDebug)
                                        {
                                            DebugLog.LogDebugMessage("Exception setting UserOptin to registry: " + ex.Message, DebugLog.IndentType.None);
                                        }
                                    }
                                    continue;

                                case "h":
                                    Host = value;
                                    continue;

                                case "p":
                                    try
                                    {
                                        // Expects "url|title", split at the first pipe so the
                                        // title may contain pipes; without a pipe the title index
                                        // is out of range and the entry is dropped with a log
                                        // message. Each "p" pair adds one entry.
                                        var urlTitle = value.Split(pipeSeparator, 2);
                                        var url = urlTitle[0];
                                        var title = urlTitle[1];

                                        if (RemoteFiles == null)
                                        {
                                            RemoteFiles = new List<RemoteFile>();
                                        }
                                        RemoteFiles.Add(new RemoteFile(url, title));
                                    }
                                    catch (Exception ex)
                                    {
                                        if (DebugLog.IsDebug)
                                        {
                                            DebugLog.LogDebugMessage("Exception parsing P parameter: " + ex.Message, DebugLog.IndentType.None);
                                        }
                                    }
                                    continue;

                                case "caller":
                                    Caller = value;
                                    continue;

                                default:
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("Unsupported parameter: " + key, DebugLog.IndentType.None);
                                    }
                                    continue;
                            }
                        }

                        // Added after all "p" entries, and only when both parts are non-empty.
                        if (!String.IsNullOrEmpty(remoteFileURL) && !string.IsNullOrEmpty(fileTitle))
                        {
                            if (RemoteFiles == null)
                            {
                                RemoteFiles = new List<RemoteFile>();
                            }
                            RemoteFiles.Add(new RemoteFile(remoteFileURL, fileTitle));
                        }

                        // Expand host name if override specified
                        if (RemoteFiles != null && !string.IsNullOrEmpty(Host))
                        {
                            foreach (var remoteFile in RemoteFiles)
                            {
                                if (!remoteFile.RemoteFileURL.ToLower().StartsWith("http://") && !remoteFile.RemoteFileURL.ToLower().StartsWith("https://"))
                                {
                                    if (!string.IsNullOrEmpty(Host))
                                    {
                                        remoteFile.RemoteFileURL = (Host == "ftp" ? "https://ftp.downloads.example" : "https://" + Host) + remoteFile.RemoteFileURL;
                                    }
                                }
                            }
                        }

                        // Figure out the caller's name
                        if (Caller == null)
                        {
                            // Reached only on the protocol path; a caller pair, even with an empty
                            // value, leaves Caller non-null and skips this lookup.
                            Caller = ProcessAPI.GetParentProcessName(null);
                        }
                    }
                    else if (args.Length > 1 && args[1] == "/Restart")
                    {
                        // These switches compare args[1] exactly and case-sensitively, and are
                        // reached only when that argument is not a protocol URL.
                        IsRestartFromRunOnce = true;
                    }
                    else if (args.Length > 1 && args[1] == "/Register")
                    {
                        Register = true;
                    }
                    else if (args.Length > 1 && args[1] == "/Unregister")
                    {
                        Unregister = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends parsing; properties set before it keep their values.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ParseCommandLine " + ex.Message + "\r\n" + ex.StackTrace, DebugLog.IndentType.None);
                }
            }

            if (DebugLog.IsDebug)
            {
                // Pairs with the Indent at entry so nested debug output lines up.
                DebugLog.LogDebugMessage("ParseCommandLine: exiting", DebugLog.IndentType.Outdent);
            }
        }
    }
}
