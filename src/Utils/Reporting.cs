/*
 * Builds usage-report query strings, from one download attempt or from a whole session, and sends
 * each as a single HEAD request. Both SendIISLog overloads feed SendReport, which first checks the
 * UserOptin registry value. It then puts the session id, app version, language and country in
 * front of the caller's values. Any failure, including the opt-in lookup itself, is caught and
 * only written to the debug log.
 */
using System;
using System.Net;
using System.Reflection;
using System.Web;
using Microsoft.Win32;
using HP.SupportFramework.Common.Utilities;
using SolutionsFrameworkService.ELRITRA.Models;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    /// <summary>
    /// Usage reports: one https request whose query string carries the values to a logging address on the
    /// vendor's domain, where IIS keeps the query in its log. Sent only when the user opted in (optin=).
    /// </summary>
    internal static class Reporting
    {
        #region Declarations
        // IIS logs keep the query string, so comments are held to the shorter limit
        public static bool IsIISReport = true;
        const string ReportUrl = "https://logs.vendor.example/elritra/report.aspx";
        #endregion

        /// <summary>
        /// Reports one download or install attempt.
        /// </summary>
        public static void SendIISLog(WebDownloaderInstaller downloader, int attemptType, bool isRestart)
        {
            // String fields from the downloader are URL-encoded so that an & or = inside a URL or
            // title can't split the query. The other fields are appended as their ToString text
            // without encoding.
            SendReport("report=attempt&attempt=" + attemptType +
                "&url=" + HttpUtility.UrlEncode(downloader.RemoteFileUrl) +
                "&title=" + HttpUtility.UrlEncode(downloader.FileTitle) +
                "&caller=" + HttpUtility.UrlEncode(downloader.CallingProcess) +
                "&launch=" + HttpUtility.UrlEncode(downloader.LaunchPoint) +
                "&dlstatus=" + downloader.DownloadStatus +
                "&inststatus=" + downloader.InstallStatus +
                "&error=" + HttpUtility.UrlEncode(downloader.ErrorCode) +
                "&size=" + downloader.DownloadSize +
                "&dltime=" + downloader.DownloadTime +
                "&insttime=" + downloader.InstallTime +
                "&transfer=" + downloader.TransferType +
                "&exit=" + HttpUtility.UrlEncode(downloader.MainExitCode) +
                "&subexit=" + HttpUtility.UrlEncode(downloader.SubExitCode) +
                "&restart=" + isRestart);
        }

        /// <summary>
        /// Reports the session once, with the feedback the user gave.
        /// </summary>
        public static void SendIISLog(int downloads, int feedbackResponse, string feedbackComment, string errorText, bool isRestart)
        {
            // isRestart appends as True or False, the text that bool.ToString gives.
            SendReport("report=session&downloads=" + downloads +
                "&feedback=" + feedbackResponse +
                "&comment=" + HttpUtility.UrlEncode(feedbackComment) +
                "&error=" + HttpUtility.UrlEncode(errorText) +
                "&restart=" + isRestart);
        }

        /// <summary>
        /// Opt-in requires the UserOptin value under HKEY_USERS at CommonUtils.UserSettingsKeyPath
        /// to read True, compared ignoring case. A missing key, a missing value or any other text
        /// counts as not opted in.
        /// </summary>
        static bool IsUserOptedIn()
        {
            using (RegistryKey settingsKey = Registry.Users.OpenSubKey(CommonUtils.UserSettingsKeyPath))
            {
                return settingsKey != null && string.Equals(settingsKey.GetValue("UserOptin") as string, bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }
        }

        static void SendReport(string values)
        {
            try
            {
                // Opt-in is checked before the address is built or logged, so nothing about the
                // report leaves the process for a user who hasn't agreed.
                if (!IsUserOptedIn())
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("User has not opted in, report not sent");
                    return;
                }
                // The common fields come first and the caller's values are joined after a single
                // &, for example
                // ?session=S&app=<version>&lc=en&cc=us&report=session&downloads=2&...
                string reportUrl = ReportUrl + "?session=" + CommonUtils.SessionID +
                    "&app=" + Assembly.GetExecutingAssembly().GetName().Version +
                    "&lc=" + Localization.Language + "&cc=" + Localization.Country + "&" + values;
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Sending report: " + reportUrl);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(reportUrl);
                req.Proxy = WebRequest.DefaultWebProxy;
                // HEAD sends the full query string without asking for a response body, since only
                // the request itself needs to reach the server's log.
                req.Method = "HEAD";
                req.Credentials = CredentialCache.DefaultCredentials;
                // GetResponse blocks, so this 15-second limit bounds how long a report can hold up
                // the calling thread.
                req.Timeout = 15000;
                // Closing the response releases the connection; an unclosed response can hold one
                // of the limited connections to the host and stall later requests.
                req.GetResponse().Close();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception sending report: " + ex.Message);
            }
        }
    }
}
