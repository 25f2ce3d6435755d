/*
 * Drives one download-and-install row of the main form. The constructor restores a file's saved
 * state from its XML node into a WebDownloaderInstaller, classifies the URL's extension and wires
 * the downloader's events. StartDownload uses the restored statuses to decide whether to resume,
 * retry, only show a result or wait on a running installer, and it checks the URL's scheme, host
 * and extension before any transfer. UpdateUI turns each download or install status into label
 * text, button state, progress bar, taskbar state and tray balloons, then raises this class's
 * events. UpdateELRITRAFileNode writes the state back to the data XML file so that a later run can
 * rebuild it through the constructor.
 */
namespace SolutionsFrameworkService.ELRITRA.ViewModels
{
    using System;
    using System.Xml;
    using System.Linq;
    using SolutionsFrameworkService.ELRITRA.Controls;
    using SolutionsFrameworkService.ELRITRA.Models;
    using SolutionsFrameworkService.ELRITRA.Utils;
    using System.Windows.Forms;
    using System.IO;
    using System.Text.RegularExpressions;
    using HP.SupportFramework.Common.Utilities;
    using SolutionsFrameworkService.ELRITRA.Views;

    /// <summary>
    /// Every control update goes through Invoke, so the update methods can be called from threads
    /// other than the one that owns the controls.
    /// </summary>
    internal class WebDownloaderVM : IDisposable
    {
        #region Delegate & Event

        public delegate void DownloaderVMEventHandler(object sender);

        /// <summary>
        /// Raised from UpdateUI's install branch while the install status is at or below
        /// Installing, unless sendEvents is false.
        /// </summary>
        public event DownloaderVMEventHandler OnInstallInit;
        /// <summary>
        /// Raised after a download event once DownloadStatus sits after Downloading in the enum's
        /// order.
        /// </summary>
        public event DownloaderVMEventHandler OnDownloadComplete;
        /// <summary>
        /// Raised when the install status is past Installing; IsInstallationCompleted is set just
        /// before it.
        /// </summary>
        public event DownloaderVMEventHandler OnInstallComplete;
        /// <summary>
        /// Raised from SetProgress after each progress update, once the bar and text have been set.
        /// </summary>
        public event DownloaderVMEventHandler OnDownloadProgress;

        #endregion Delegate & Event

        #region Field and Constructor

        /// <summary>
        /// Performs the transfer and the install; the constructor fills its fields, and its events
        /// drive UpdateUI.
        /// </summary>
        public WebDownloaderInstaller Downloader;
        /// <summary>
        /// Last percentage seen, kept within 0 to 100 when restored from XML, and shown again when
        /// a download is cancelled.
        /// </summary>
        private int DownloadProgress;

        public frmMain mainForm;
        public HPProgressBar ProgressBarStatus;
        public Label ProgressTextLabel;
        /// <summary>
        /// True when the restored DownloadStatus is at or below Downloading, meaning the saved
        /// transfer had not finished.
        /// </summary>
        public bool WasDownloading = false;

        public Label FileTextLabel;
        private Label OverallStatus;
        /// <summary>
        /// Last path segment of the remote URL, used for the extension check, the local file name
        /// and the label.
        /// </summary>
        private string fileNameOnly = "";

        public HPButton ActionButton;

        /// <summary>
        /// Saved to the data XML as its numeric value, so the order of the enum members is part of
        /// the saved format.
        /// </summary>
        public AttemptType AttemptTypeValue = AttemptType.Download;

        public enum AttemptType
        {
            Download,
            ReDownload,
            Install,
            ReInstall,
            InstallAll,
            ReInstallAll
        };

        /// <summary>
        /// Set from the restored InstallStatus, and set again in UpdateUI once the status passes
        /// Installing.
        /// </summary>
        public bool IsInstallationCompleted = false;
        /// <summary>
        /// Static, so every instance shares it; when it is set, the header uses the plural
        /// downloading text.
        /// </summary>
        public static bool IsMultipleDownload = false;

        /// <summary>
        /// Icon for the next balloon; each UpdateUI case sets it before calling SetProgressText, so
        /// the balloon shown there picks it up.
        /// </summary>
        public ToolTipIcon TrayIcon = ToolTipIcon.None;

        /// <summary>
        /// Translated progress template; SetProgress replaces its {0} with the received and total
        /// sizes.
        /// </summary>
        public string DownloadText;

        /// <summary>
        /// Reads the saved state of one file from its XML node. DownloadUrl, FileTitle, LaunchPoint
        /// and CallingProcess must exist: InnerText is read straight off SelectSingleNode's result,
        /// so a missing node throws NullReferenceException. Every other child node is optional and
        /// is checked for null first.
        /// </summary>
        public WebDownloaderVM(frmMain owner, XmlNode elritraFileNode, HPButton actionButton, HPProgressBar progressBar,
            Label progressText, Label fileText, Label overallStatus)
        {
            this.mainForm = owner;
            Downloader = new WebDownloaderInstaller();
            // Lets the downloader ask whether the main form is closing, so that long waits can
            // stop early.
            Downloader.AbortAction = new CommonUtils.IsYieldCancelled(() => mainForm.IsFormCloseNow);
            Downloader.RemoteFileUrl = elritraFileNode.SelectSingleNode("DownloadUrl").InnerText;
            // Must follow the RemoteFileUrl assignment, because the history lookup matches on that
            // URL; it yields 0 when no entry is found.
            Downloader.DownloadSizeAdvisory = GetFileSizeFromHistoryFile(Downloader.RemoteFileUrl);
            Downloader.FileTitle = elritraFileNode.SelectSingleNode("FileTitle").InnerText;
            Downloader.LaunchPoint = elritraFileNode.SelectSingleNode("LaunchPoint").InnerText;
            Downloader.CallingProcess = elritraFileNode.SelectSingleNode("CallingProcess").InnerText;
            Downloader.FtpTrackingInfo = "&source=ELRITRA";
            Downloader.RetryDelay = 10;

            // An unparseable GUID is ignored, and the downloader keeps its own value.
            if (elritraFileNode.SelectSingleNode("DownloadJobId") != null)
            {
                try
                {
                    Downloader.DownloadJobId = new Guid(elritraFileNode.SelectSingleNode("DownloadJobId").InnerText);
                }
                catch
                {
                }
            }

            XmlNode downloadSize = elritraFileNode.SelectSingleNode("DownloadSize");
            if (downloadSize != null)
            {
                // TryParse sets DownloadSize to 0 when the text is not a valid unsigned number.
                ulong.TryParse(downloadSize.InnerText, out Downloader.DownloadSize);
            }

            XmlNode downloadStatus = elritraFileNode.SelectSingleNode("DownloadStatus");
            if (downloadStatus != null)
            {
                // Convert.ToInt16 is not wrapped in try here, so non-numeric text throws out of
                // the constructor. A value above the enum's highest member is ignored, and the
                // default status stays.
                int tempDownloadStatus = Convert.ToInt16(downloadStatus.InnerText);
                if (tempDownloadStatus <= (int)Enum.GetValues(typeof(WebDownloaderInstaller.DownloadStatusType)).Cast<WebDownloaderInstaller.DownloadStatusType>().Max<WebDownloaderInstaller.DownloadStatusType>())
                {
                    Downloader.DownloadStatus = (WebDownloaderInstaller.DownloadStatusType)tempDownloadStatus;
                }
                // Evaluated even when the stored number was rejected, so in that case it reflects
                // the downloader's default status.
                WasDownloading = (Downloader.DownloadStatus <= WebDownloaderInstaller.DownloadStatusType.Downloading);
            }

            XmlNode downloadProgress = elritraFileNode.SelectSingleNode("DownloadProgress");
            if (downloadProgress != null)
            {
                int tempDownloadProgress = Convert.ToInt16(downloadProgress.InnerText);
                // Out-of-range percentages are dropped, so the progress bar is never set outside 0
                // to 100.
                if (tempDownloadProgress >= 0 && tempDownloadProgress <= 100)
                {
                    DownloadProgress = tempDownloadProgress;
                }
            }

            XmlNode downloadStart = elritraFileNode.SelectSingleNode("DownloadStart");
            if (downloadStart != null)
            {
                try
                {
                    string dateToParse = downloadStart.InnerText;
                    // Parses, by position, the fixed layout that UpdateELRITRAFileNode writes
                    // (MM/dd/yyyy HH:mm:ss): month at 0, day at 3, year at 6, hour at 11, minute
                    // at 14, second at 17. Text that is too short or not numeric throws; the
                    // exception is swallowed and DownloadStart is left as it was.
                    Downloader.DownloadStart = new DateTime(Convert.ToInt16(dateToParse.Substring(6, 4)), Convert.ToInt16(dateToParse.Substring(0, 2)), Convert.ToInt16(dateToParse.Substring(3, 2)), Convert.ToInt16(dateToParse.Substring(11, 2)), Convert.ToInt16(dateToParse.Substring(14, 2)), Convert.ToInt16(dateToParse.Substring(17, 2)));
                }
                catch
                {
                }
            }

            XmlNode installStart = elritraFileNode.SelectSingleNode("InstallStart");
            if (installStart != null)
            {
                try
                {
                    string dateToParse = installStart.InnerText;
                    // Same positional parse as DownloadStart, for a value written in the same
                    // format.
                    Downloader.InstallStart = new DateTime(Convert.ToInt16(dateToParse.Substring(6, 4)), Convert.ToInt16(dateToParse.Substring(0, 2)), Convert.ToInt16(dateToParse.Substring(3, 2)), Convert.ToInt16(dateToParse.Substring(11, 2)), Convert.ToInt16(dateToParse.Substring(14, 2)), Convert.ToInt16(dateToParse.Substring(17, 2)));
                }
                catch
                {
                }
            }

            XmlNode attemptType = elritraFileNode.SelectSingleNode("AttemptType");
            if (attemptType != null)
            {
                int tempAttemptType = Convert.ToInt16(attemptType.InnerText);
                // Same bound check as the statuses: a number above the last AttemptType member
                // leaves Download in place.
                if (tempAttemptType <= (int)Enum.GetValues(typeof(AttemptType)).Cast<AttemptType>().Max<AttemptType>())
                {
                    AttemptTypeValue = (AttemptType)tempAttemptType;
                }
            }

            XmlNode installStatus = elritraFileNode.SelectSingleNode("InstallStatus");
            if (installStatus != null)
            {
                int tempInstallStatus = Convert.ToInt16(installStatus.InnerText);
                if (tempInstallStatus <= (int)Enum.GetValues(typeof(WebDownloaderInstaller.InstallStatusType)).Cast<WebDownloaderInstaller.InstallStatusType>().Max<WebDownloaderInstaller.InstallStatusType>())
                {
                    Downloader.InstallStatus = (WebDownloaderInstaller.InstallStatusType)tempInstallStatus;
                    // Any status after Installing counts as finished, whether the install
                    // succeeded or not.
                    IsInstallationCompleted = Downloader.InstallStatus > WebDownloaderInstaller.InstallStatusType.Installing;
                }
            }

            XmlNode mainExitCode = elritraFileNode.SelectSingleNode("MainExitCode");
            if (mainExitCode != null)
            {
                try
                {
                    Downloader.MainExitCode = mainExitCode.InnerText;
                }
                catch
                {
                }
            }

            XmlNode subExitCode = elritraFileNode.SelectSingleNode("SubExitCode");
            if (subExitCode != null)
            {
                try
                {
                    Downloader.SubExitCode = subExitCode.InnerText;
                }
                catch
                {
                }
            }

            // LastIndexOf returns -1 when there is no slash, so the whole URL is taken; for
            // example, .../pkgs/setup.EXE gives setup.EXE.
            fileNameOnly = Downloader.RemoteFileUrl.Substring(Downloader.RemoteFileUrl.LastIndexOf("/") + 1);

            // Names without a dot set neither IsInstaller nor UnsupportedExtension, so they pass
            // the extension check in StartDownload.
            if (fileNameOnly.Contains("."))
            {
                // Lowercased so the comparison ignores case: setup.EXE yields exe, which marks the
                // file as an installer.
                string fileExtn = fileNameOnly.Substring(fileNameOnly.LastIndexOf(".") + 1).ToLower();
                string[] ExeExts = { "exe", "msi", "msp", "msu", "p2" };
                foreach (string item in ExeExts)
                {
                    if (item == fileExtn)
                    { Downloader.IsInstaller = true; }
                }

                // Only non-installers are checked against the allowed list. A name like data.xyz
                // matches nothing and sets UnsupportedExtension, which makes StartDownload refuse
                // the download.
                if (!Downloader.IsInstaller)
                {
                    string[] AllowedExts = { "dmg", "zip", "hqx", "sit", "gz", "tgz", "rpm", "tar", "iso", "z", "pdf", "fmw", "depot", "001", "002", "003", "004", "005", "txt", "006", "htm", "swf", "007", "bin", "cab", "008", "009", "rfu", "msi", "sea", "rar", "dll", "img", "cpt", "html", "ltr", "3mf", "pkg", "z01", "z02", "efi", "lod", "shar", "cva", "doc", "reg", "upg", "ds", "ful", "fw", "hpvc", "msu", "oml", "sd", "xlsx", "z03", "brn", "deb", "dld", "fup", "hdr", "lzh", "md5", "nas", "run", "sitx", "tz", "upd", "vidyo", "vxd", "xml" };
                    bool extnFound = false;
                    foreach (string item in AllowedExts)
                    {
                        if (item == fileExtn)
                        { extnFound = true; break; }
                    }

                    if (!extnFound)
                    { Downloader.UnsupportedExtension = true; }
                }
            }

            // The local name combines the cleaned title and the remote name; for example, the
            // title Driver v2.1 (x64) with sp123.exe gives Driver v21 x64 - sp123.exe in the
            // downloads folder.
            Downloader.LocalfilePath = CommonUtils.DownloadsFolder + "\\" + CreateLocalFilename(Downloader.FileTitle, fileNameOnly);

            FileTextLabel = fileText;
            OverallStatus = overallStatus;
            FileTextLabel.Text = Downloader.FileTitle + " (" + fileNameOnly + ")";
            // The tooltip repeats the label text, so a long title cut off by the layout can still
            // be read.
            this.mainForm.tlpProgress.SetToolTip(this.FileTextLabel, this.FileTextLabel.Text);
            ActionButton = actionButton;
            ProgressBarStatus = progressBar;
            ProgressTextLabel = progressText;
            DownloadText = Localization.Instance.GetTranslationFromKey("ProgressStatus_Downloading");

            // Every download lifecycle event goes to one handler, which refreshes the UI from the
            // current DownloadStatus; size and progress events have their own handlers.
            this.Downloader.OnDownloadInit += new WebDownloaderInstaller.CompletedEventHandler(this.Downloader_OnDownloadEvent);
            this.Downloader.OnDownloadStart += new WebDownloaderInstaller.CompletedEventHandler(this.Downloader_OnDownloadEvent);
            this.Downloader.OnDownloadSizeRetrieved += new WebDownloaderInstaller.CompletedEventHandler(this.Downloader_OnDownloadSizeRetrieved);
            this.Downloader.OnDownloadProgress += new WebDownloaderInstaller.WebDownloadEventHandler(this.Downloader_OnDownloadProgress);
            this.Downloader.OnDownloadCancel += new WebDownloaderInstaller.CompletedEventHandler(this.Downloader_OnDownloadEvent);
            this.Downloader.OnDownloadComplete += new WebDownloaderInstaller.CompletedEventHandler(this.Downloader_OnDownloadEvent);
            this.Downloader.OnDownloadExists += new WebDownloaderInstaller.CompletedEventHandler(this.Downloader_OnDownloadEvent);
            this.Downloader.OnDownloadError += new WebDownloaderInstaller.CompletedEventHandler(this.Downloader_OnDownloadEvent);
            // Install events go to a separate handler, which refreshes from InstallStatus instead.
            this.Downloader.OnInstallInit += new WebDownloaderInstaller.CompletedEventHandler(this.Downloader_OnInstallEvent);
            this.Downloader.OnInstallComplete += new WebDownloaderInstaller.CompletedEventHandler(this.Downloader_OnInstallEvent);
            this.Downloader.OnInstallError += new WebDownloaderInstaller.CompletedEventHandler(this.Downloader_OnInstallEvent);
            this.Downloader.OnInstallFileNotFound += new WebDownloaderInstaller.CompletedEventHandler(this.Downloader_OnInstallEvent);
        }

        #endregion Field and Constructor

        #region Start, Cancel Method

        /// <summary>
        /// Chooses an action from the restored statuses. A retry always downloads again. Otherwise,
        /// a running install is shown and waited on, a finished or failed install is only shown, an
        /// unfinished download is resumed, and a finished download is shown without downloading.
        /// IsRestartFromRunOnce skips the wait on the installer process.
        /// </summary>
        public void StartDownload(bool isRetry = false, bool IsRestartFromRunOnce = false)
        {
            Downloader.TransferType = 0;
            bool downloadAllowed = false;

            if (isRetry)
            {
                downloadAllowed = true;
            }
            else
            {
                if (Downloader.InstallStatus >= WebDownloaderInstaller.InstallStatusType.Installing)
                {
                    if (Downloader.InstallStatus == WebDownloaderInstaller.InstallStatusType.Installing)
                    {
                        SetProgressPercentage(100);
                        // With every flag false, this only updates the install-branch display: no
                        // balloon, no XML write and no events.
                        UpdateUI(false, false, false, false);

                        if (!IsRestartFromRunOnce)
                        {
                            Downloader.CheckInstallerProcessAndAsyncWait();
                        }
                    }
                    else
                    {
                        UpdateUI(false, false, false, false);
                    }
                }
                else if (Downloader.DownloadStatus <= WebDownloaderInstaller.DownloadStatusType.Downloading)
                {
                    // A download at or below Downloading was interrupted, so it resumes.
                    downloadAllowed = true;
                }
                else
                {
                    //Do not download: the file is already downloaded, so just display the Result.
                    UpdateUI(true, false, false, false);
                }
            }

            // Both the retry path and the resume path set their attempt type before the URL
            // checks, so a refused URL is still saved with it.
            if (downloadAllowed)
            {
                if (isRetry)
                {
                    AttemptTypeValue = AttemptType.ReDownload;
                }
                else
                {
                    AttemptTypeValue = AttemptType.Download;
                }

                // Validate the URL
                bool isValidUrl = CommonUtils.IsValidURL(Downloader.RemoteFileUrl);
                // The check runs on the lowercased prefix, so HTTPS in any case passes and plain
                // http fails.
                bool isURLProtocolValid = Downloader.RemoteFileUrl.ToLower().StartsWith("https");

                bool hpDomain = false;
                // The host is read only when both checks pass; otherwise hpDomain stays false and
                // the else branch below reports the reason.
                if (isURLProtocolValid && isValidUrl)
                {
                    try
                    {
                        string domain = new Uri(Downloader.RemoteFileUrl).Host.ToLower();
                        // The host must end with one of the three suffixes; a host equal to a
                        // suffix without its leading dot does not match.
                        hpDomain = domain.EndsWith(".vendor.example")
                                    || domain.EndsWith(".vendorcorp.example")
                                    || domain.EndsWith(".vendorcloud.example");
                    }
                    catch (Exception ex)
                    {
                        // A Uri that fails to construct is only logged; the download is then
                        // refused as a domain error.
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("Exception in StartDownload instantiating Uri: " + ex.Message);
                    }
                }

                // All three conditions must hold. The invalid-URL case is covered too, because
                // hpDomain can only be true when IsValidURL passed.
                if (isURLProtocolValid && hpDomain && !Downloader.UnsupportedExtension)
                {
                    // The downloads folder is created on demand so that the downloader has
                    // somewhere to write the local file.
                    if (!Directory.Exists(CommonUtils.DownloadsFolder))
                    {
                        // Create the folder if it does not exit.
                        Directory.CreateDirectory(CommonUtils.DownloadsFolder);
                    }

                    // Runs asynchronously; its progress and its end come back through the handlers
                    // wired in the constructor.
                    Downloader.DownloadFileAsync();
                }
                else
                {
                    // Error codes are chosen in priority order: extension first, then protocol,
                    // then domain. The domain code also covers URLs that failed IsValidURL.
                    if (Downloader.UnsupportedExtension)
                    {
                        Downloader.ErrorCode = "DIA_UnsExt";
                    }
                    else if (!isURLProtocolValid)
                    {
                        Downloader.ErrorCode = "DIA_Prot";
                    }
                    else
                    {
                        Downloader.ErrorCode = "DIA_Domain";
                    }
                    Downloader.DownloadStatus = WebDownloaderInstaller.DownloadStatusType.Failed;
                    // Goes through the same display, balloon and XML path as a real download
                    // failure.
                    UpdateUI(true, true, true);
                }
            }
        }

        /// <summary>
        /// Passes false, while ForceCancelDownload passes true; what the flag changes is decided
        /// inside the downloader.
        /// </summary>
        public void CancelDownload()
        {
            Downloader.CancelDownload(false);
        }

        public void ForceCancelDownload()
        {
            Downloader.CancelDownload(true);
        }

        #endregion Start, Cancel Method

        #region Install Method

        /// <summary>
        /// Saves the attempt type to the data XML before control passes to the downloader. The
        /// form's IsInstallAll flag selects the all-files variants.
        /// </summary>
        internal void InstallOrOpen(bool isRetry)
        {
            if (isRetry)
            {
                AttemptTypeValue = mainForm.IsInstallAll ? AttemptType.ReInstallAll : AttemptType.ReInstall;
            }
            else
            {
                AttemptTypeValue = mainForm.IsInstallAll ? AttemptType.InstallAll : AttemptType.Install;
            }
            UpdateELRITRAFileNode();
            Downloader.InstallOrOpen();
        }

        /// <summary>
        /// Marks the install as done without waiting for the downloader and records the seconds
        /// elapsed since InstallStart. It then refreshes the install display with events on;
        /// updateXml decides whether the state is saved.
        /// </summary>
        internal void ForceInstallComplete(bool showBalloon, bool updateXml)
        {
            Downloader.InstallStatus = WebDownloaderInstaller.InstallStatusType.Installed;
            Downloader.InstallTime = (ulong)(DateTime.Now - Downloader.InstallStart).TotalSeconds;
            UpdateUI(false, showBalloon, updateXml);
        }

        #endregion Install Method

        #region Update UI

        /// <summary>
        /// Replaces each character the platform forbids in file names; with ' ' as replaceChar, a
        /// colon or question mark becomes a space.
        /// </summary>
        private string MakeSafeFilename(string filename, char replaceChar)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                filename = filename.Replace(c, replaceChar);
            }
            return filename;
        }

        /// <summary>
        /// The regex keeps only ASCII letters, digits and whitespace, so titles written in the
        /// listed languages' scripts would lose most of their text. For those languages only the
        /// remote file name is used.
        /// </summary>
        private string CreateLocalFilename(string fileTitle, string fileName)
        {
            fileTitle = Regex.Replace(fileTitle, "[^a-zA-Z\\d\\s]", string.Empty);
            string localFileName = "";

            if (Localization.Language == "ar" || Localization.Language == "he" || Localization.Language == "ru" ||
                Localization.Language == "zh" || Localization.Language == "ko" || Localization.Language == "th" ||
                Localization.Language == "ja")
            {
                localFileName = fileName;
            }
            else
            {
                localFileName = fileTitle + " - " + fileName;
            }
            return MakeSafeFilename(localFileName, ' ');
        }

        /// <summary>
        /// Saves the state as soon as the size is known, so a later run can show the total for an
        /// interrupted download.
        /// </summary>
        private void Downloader_OnDownloadSizeRetrieved(object sender, EventArgs e)
        {
            UpdateELRITRAFileNode();
        }

        private void Downloader_OnDownloadProgress(object sender, WebDownloaderInstaller.DownloadProgress e)
        {
            SetProgress(e.BytesReceived, e.ProgressPercentage);
        }

        /// <summary>
        /// All flags true: show the download state, allow a balloon, save the XML and raise events.
        /// </summary>
        private void Downloader_OnDownloadEvent(object sender, EventArgs e)
        {
            UpdateUI(true, true, true);
        }

        private void Downloader_OnInstallEvent(object sender, EventArgs e)
        {
            UpdateUI(false, true, true);
        }

        /// <summary>
        /// Maps the current status onto the row's controls. isDownloadEvent picks DownloadStatus or
        /// InstallStatus, showBalloon lets SetProgressText pop a tray balloon, updateXml saves the
        /// state at the end, and sendEvents raises this class's events. A download status with no
        /// case leaves the controls as they were.
        /// </summary>
        private void UpdateUI(bool isDownloadEvent, bool showBalloon, bool updateXml, bool sendEvents = true)
        {
            if (isDownloadEvent)
            {
                switch (Downloader.DownloadStatus)
                {
                    case WebDownloaderInstaller.DownloadStatusType.Initializing:
                        // The singular header is set first, then overwritten with the plural one
                        // when several files are downloading.
                        SetOverallStatus(Localization.Instance.GetTranslationFromKey("App_Header_SwDownloading_one"));
                        if (IsMultipleDownload)
                        {
                            SetOverallStatus(Localization.Instance.GetTranslationFromKey("App_Header_SwDownloading_more"));
                        }
                        TrayIcon = ToolTipIcon.Info;
                        SetProgressText(Localization.Instance.GetTranslationFromKey("ProgressStatus_Initializing"), false);
                        if (showBalloon)
                        {
                            this.mainForm.SetNotifyBalloon(
                                5,
                                Localization.Instance.GetTranslationFromKey("SysTrayBalloon_Downloading") + " " + Downloader.FileTitle,
                                ToolTipIcon.Info);
                        }
                        SetActionButton(true, Localization.Instance.GetTranslationFromKey("Button_CancelDownload"), true);
                        // A fresh transfer starts the bar at 0.
                        SetProgressPercentage(0);
                        break;

                    case WebDownloaderInstaller.DownloadStatusType.Downloading:
                        SetOverallStatus(Localization.Instance.GetTranslationFromKey("App_Header_SwDownloading_one"));
                        if (IsMultipleDownload)
                        {
                            SetOverallStatus(Localization.Instance.GetTranslationFromKey("App_Header_SwDownloading_more"));
                        }
                        // Saves the state when a transfer starts; progress itself goes through
                        // SetProgress, which does not save.
                        UpdateELRITRAFileNode();
                        break;

                    case WebDownloaderInstaller.DownloadStatusType.Cancelled:
                        TrayIcon = ToolTipIcon.Warning;
                        SetProgressText(Localization.Instance.GetTranslationFromKey("ProgressStatus_Cancelled"), showBalloon);
                        SetActionButton(true, Localization.Instance.GetTranslationFromKey("Button_Retry"), true);
                        // Shows the last percentage reached rather than zero, because the transfer
                        // stopped part way.
                        SetProgressPercentage(DownloadProgress);
                        Windows7TaskbarExtension.SetProgressState(this.mainForm, Windows7TaskbarState.Paused);
                        break;

                    case WebDownloaderInstaller.DownloadStatusType.Failed:
                        TrayIcon = ToolTipIcon.Error;
                        SetProgressText(Localization.Instance.GetTranslationFromKey("ProgressStatus_DownloadFailed"), showBalloon);
                        SetActionButton(true, Localization.Instance.GetTranslationFromKey("Button_Retry"), true);
                        Windows7TaskbarExtension.SetProgressState(this.mainForm, Windows7TaskbarState.Error);
                        break;

                    case WebDownloaderInstaller.DownloadStatusType.FileNotFound:
                        SetProgressText(Localization.Instance.GetTranslationFromKey("ProgressStatus_FileNotFound"), showBalloon);
                        SetActionButton(true, Localization.Instance.GetTranslationFromKey("Button_Retry"), true);
                        SetProgressPercentage(0);
                        Windows7TaskbarExtension.SetProgressState(this.mainForm, Windows7TaskbarState.Error);
                        break;

                    case WebDownloaderInstaller.DownloadStatusType.NoEnoughDiskSpace:
                        TrayIcon = ToolTipIcon.Error;
                        SetProgressText(Localization.Instance.GetTranslationFromKey("ProgressStatus_DiskFull"), showBalloon);
                        SetActionButton(true, Localization.Instance.GetTranslationFromKey("Button_Retry"), true);
                        Windows7TaskbarExtension.SetProgressState(this.mainForm, Windows7TaskbarState.Error);
                        break;

                    case WebDownloaderInstaller.DownloadStatusType.Downloaded:
                        TrayIcon = ToolTipIcon.Info;
                        // The size is passed separately, so the label shows it but the balloon
                        // shows only the translated prefix and the title.
                        SetProgressText(Localization.Instance.GetTranslationFromKey("ProgressStatus_Downloaded"), showBalloon, " " + WebDownloaderInstaller.SizeSuffix(this.Downloader.DownloadSize));
                        
                        //Hide Install button for non installer type file
                        if (Downloader.IsInstaller)
                        {
                            // The install button stays disabled while an install-all run or any
                            // other install is in progress; files that are not installers get an
                            // Open link instead.
                            SetActionButton(!mainForm.IsInstallAll && !mainForm.IsAnyInstalling, Localization.Instance.GetTranslationFromKey("Button_InstallNow"));
                        }
                        else
                        {
                            SetActionButton(true, Localization.Instance.GetTranslationFromKey("SysTrayMenu_Open"), true);
                        }

                        if (Downloader.DownloadStatus == WebDownloaderInstaller.DownloadStatusType.Downloaded)
                        {
                            SetProgressPercentage(100);
                        }
                        Windows7TaskbarExtension.SetProgressState(this.mainForm, Windows7TaskbarState.NoProgress);
                        break;

                    case WebDownloaderInstaller.DownloadStatusType.AlreadyDownloaded:
                        TrayIcon = ToolTipIcon.Info;
                        SetProgressText(Localization.Instance.GetTranslationFromKey("ProgressStatus_FileExists"), showBalloon, " " + WebDownloaderInstaller.SizeSuffix(this.Downloader.DownloadSize));

                        //Hide Install button for non installer type file
                        if (Downloader.IsInstaller)
                        {
                            SetActionButton(!mainForm.IsInstallAll && !mainForm.IsAnyInstalling, Localization.Instance.GetTranslationFromKey("Button_InstallNow"));
                        }
                        else
                        {
                            SetActionButton(true, Localization.Instance.GetTranslationFromKey("SysTrayMenu_Open"), true);
                        }

                        SetProgressPercentage(100);
                        Windows7TaskbarExtension.SetProgressState(this.mainForm, Windows7TaskbarState.NoProgress);
                        break;
                }

                // Any status placed after Downloading in the enum counts as the end of the
                // download for listeners.
                if (sendEvents)
                {
                    DebugLog.LogDebugMessage("UpdateUI-sendEvents: " + Downloader.DownloadStatus.ToString());
                    if (Downloader.DownloadStatus > WebDownloaderInstaller.DownloadStatusType.Downloading &&
                         OnDownloadComplete != null)
                    {
                        OnDownloadComplete(this);
                    }
                }
            }
            else
            {
                //Install event
                SetOverallStatus(Localization.Instance.GetTranslationFromKey("App_Header_SwInstalling") + "\r\n" + Localization.Instance.GetTranslationFromKey("App_Header_SwInstallingNote"));
                // The installing header and its note are set for every install status before the
                // switch.
                switch (Downloader.InstallStatus)
                {
                    case WebDownloaderInstaller.InstallStatusType.Installing:
                        TrayIcon = ToolTipIcon.Info;
                        SetProgressText(Localization.Instance.GetTranslationFromKey("Button_Installing") + ":", showBalloon, " " + WebDownloaderInstaller.SizeSuffix(this.Downloader.DownloadSize));
                        SetActionButton(false, Localization.Instance.GetTranslationFromKey("Button_InstallNow"));
                        // While the installer runs, the bar shows a text message, since the
                        // install has no measurable percentage.
                        SetProgressMessage("..." + Localization.Instance.GetTranslationFromKey("Button_Installing") + "...");
                        Windows7TaskbarExtension.SetProgressState(this.mainForm, Windows7TaskbarState.Indeterminate);
                        break;

                    case WebDownloaderInstaller.InstallStatusType.Installed:
                        // For files that are not installers, the text and button stay unchanged
                        // here; only the bar fills.
                        if (Downloader.IsInstaller)
                        {
                            TrayIcon = ToolTipIcon.Info;
                            SetProgressText(Localization.Instance.GetTranslationFromKey("ProgressStatus_InstallComplete"), showBalloon, " " + WebDownloaderInstaller.SizeSuffix(Downloader.DownloadSize));
                            SetActionButton(true, Localization.Instance.GetTranslationFromKey("Button_Reinstall"), true);
                        }
                        SetProgressPercentage(100);

                        Windows7TaskbarExtension.SetProgressState(this.mainForm, Windows7TaskbarState.NoProgress);
                        break;

                    default:
                        TrayIcon = ToolTipIcon.Error;
                        // Every status other than Installing and Installed lands here and is shown
                        // as an error.
                        if (Downloader.InstallStatus == WebDownloaderInstaller.InstallStatusType.FileNotFound)
                        {
                            SetProgressText(Localization.Instance.GetTranslationFromKey("ProgressStatus_FileNotFound"), showBalloon);
                            SetActionButton(true, Localization.Instance.GetTranslationFromKey("Button_Retry"), true);
                            SetProgressPercentage(0);
                        }
                        else if (Downloader.InstallStatus == WebDownloaderInstaller.InstallStatusType.AppClosing && mainForm.IsWindowsEnding)
                        {
                            // When the app is closing because Windows is ending, nothing is shown,
                            // raised or saved, so the saved state stays as it was.
                            sendEvents = false;
                            updateXml = false;
                        }
                        else
                        {
                            string prefix = Localization.Instance.GetTranslationFromKey("ProgressStatus_InstallFailed");
                            // The translated text holds a {0} for the exit code. With MainExitCode
                            // 1603 and a text like Install failed ({0}), the result is Install
                            // failed (1603); with no exit code, the whole ({0}) is removed.
                            SetProgressText(Downloader.MainExitCode == null ? prefix.Replace("({0})", string.Empty) : prefix.Replace("{0}", Downloader.MainExitCode), showBalloon);
                            SetActionButton(true, Localization.Instance.GetTranslationFromKey("Button_Reinstall"), true);
                            SetProgressPercentage(100);
                        }
                        Windows7TaskbarExtension.SetProgressState(this.mainForm, Windows7TaskbarState.Error);
                        break;
                }

                if (sendEvents)
                {
                    // IsInstallationCompleted is set before OnInstallComplete fires, so handlers
                    // already see it.
                    if (Downloader.InstallStatus > WebDownloaderInstaller.InstallStatusType.Installing)
                    {
                        IsInstallationCompleted = true;
                        if (OnInstallComplete != null)
                            OnInstallComplete(this);
                    }
                    else
                    {
                        if (OnInstallInit != null)
                            OnInstallInit(this);
                    }
                }
            }

            // Runs in both branches after the events, unless the AppClosing case cleared it.
            if (updateXml)
            {
                UpdateELRITRAFileNode();

            }
        }

        /// <summary>
        /// Invoke runs the update on the thread that owns the control. Failures, such as a control
        /// that is already disposed, are swallowed so that a closing form does not stop the
        /// downloader.
        /// </summary>
        private void SetOverallStatus(string text)
        {
            try
            {
                OverallStatus.Invoke(new Action(() =>
                {
                    OverallStatus.Text = text;
                }));

            }
            catch
            {
                //Ignore exception if cannot invoke
            }
        }

        /// <summary>
        /// Skipped when the button is null or no longer has a parent; isLink switches the button to
        /// its link style.
        /// </summary>
        private void SetActionButton(bool enabled, string text, bool isLink = false)
        {
            try
            {
                if (ActionButton != null && ActionButton.Parent != null)
                {
                    ActionButton.Invoke(new Action(() =>
                    {
                        ActionButton.Enabled = enabled;
                        ActionButton.IsLinkButton = isLink;
                        ActionButton.Text = text;
                    }));
                }
            }
            catch
            {
                //Ignore exception if cannot invoke
            }
        }

        /// <summary>
        /// Stores the percentage for later display, fills in the size text and the bar, then raises
        /// OnDownloadProgress. Right-to-left languages put the total first, separated by a
        /// backslash. Otherwise the received size comes first, separated by a slash, with units as
        /// formatted by SizeSuffix.
        /// </summary>
        public void SetProgress(ulong bytesReceived, int progressPercentage)
        {
            DownloadProgress = progressPercentage;
            string size = string.Empty;
            if (Localization.Instance.IsRTL())
            {
                size = WebDownloaderInstaller.SizeSuffix(Downloader.DownloadSize) + "\\" + WebDownloaderInstaller.SizeSuffix(bytesReceived);
            }
            else
            {
                size = WebDownloaderInstaller.SizeSuffix(bytesReceived) + "/" + WebDownloaderInstaller.SizeSuffix(Downloader.DownloadSize);
            }
            SetProgressText(DownloadText.Replace("{0}", size), false);
            SetProgressPercentage(progressPercentage);

            if (OnDownloadProgress != null)
                OnDownloadProgress(this);

        }

        /// <summary>
        /// Clears any message text, so the bar shows the percentage.
        /// </summary>
        private void SetProgressPercentage(int progressPercentage)
        {
            try
            {
                if (ProgressBarStatus != null && ProgressBarStatus.Parent != null)
                {
                    ProgressBarStatus.Invoke(new Action(() =>
                    {
                        ProgressBarStatus.Text = "";
                        ProgressBarStatus.Value = progressPercentage;
                    }));
                }
            }
            catch
            {
                //Ignore exception if cannot invoke
            }
        }

        /// <summary>
        /// Replaces the bar's text with a message and leaves its value as it was.
        /// </summary>
        private void SetProgressMessage(string message)
        {
            try
            {
                if (ProgressBarStatus != null && ProgressBarStatus.Parent != null)
                {
                    ProgressBarStatus.Invoke(new Action(() =>
                    {
                        ProgressBarStatus.Text = message;
                    }));
                }
            }
            catch
            {
                //Ignore exception if cannot invoke
            }
        }

        /// <summary>
        /// size is appended to the label only; the balloon shows the prefix followed by the file
        /// title, using the icon in TrayIcon.
        /// </summary>
        private void SetProgressText(string prefix, bool showBalloon, string size = "")
        {
            try
            {
                if (ProgressTextLabel != null && ProgressTextLabel.Parent != null)
                {
                    ProgressTextLabel.Invoke(new Action(() =>
                    {
                        ProgressTextLabel.Text = prefix + size;
                        if (showBalloon)
                        {
                            this.mainForm.SetNotifyBalloon(3, prefix + " " + Downloader.FileTitle, TrayIcon);
                        }
                    }));
                }
            }
            catch
            {
                //Ignore exception if cannot invoke
            }
        }

        /// <summary>
        /// Finds the entry whose DownloadUrl equals the remote URL exactly, including case, and
        /// writes the current state into it. When no entry matches, the document is still passed
        /// back to LoadOrSaveXMLDoc unchanged. Any exception is swallowed, so a failed save never
        /// interrupts the caller.
        /// </summary>
        internal void UpdateELRITRAFileNode()
        {
            try
            {
                XmlDocument xmlDoc = null;
                // The helper is called first with a null document and again at the end with the
                // filled one.
                XmlUtils.LoadOrSaveXMLDoc(ref xmlDoc, CommonUtils.ELRITRADataXmlFile);
                XmlNode entry = null;
                foreach (XmlNode fileNode in xmlDoc.DocumentElement.SelectNodes("ELRITRAFiles/ELRITRAFile"))
                {
                    XmlNode urlNode = fileNode.SelectSingleNode("DownloadUrl");
                    if (urlNode != null && urlNode.InnerText == Downloader.RemoteFileUrl)
                    { entry = fileNode; break; }
                }
                if (entry != null)
                {
                    // Enum values are stored as numbers, which the constructor reads back with
                    // Convert.ToInt16 and bound-checks.
                    XmlUtils.AddOrUpdateXmlNode(ref xmlDoc, "AttemptType", Convert.ToInt16(AttemptTypeValue).ToString(), entry);

                    if (Downloader.DownloadJobId != Guid.Empty)
                    {
                        XmlUtils.AddOrUpdateXmlNode(ref xmlDoc, "DownloadJobId", Downloader.DownloadJobId.ToString(), entry);
                    }

                    XmlUtils.AddOrUpdateXmlNode(ref xmlDoc, "DownloadStatus", Convert.ToInt16(Downloader.DownloadStatus).ToString(), entry);
                    // Uses the same MM/dd/yyyy HH:mm:ss layout that the constructor parses by
                    // character position.
                    XmlUtils.AddOrUpdateXmlNode(ref xmlDoc, "DownloadStart", Downloader.DownloadStart.ToString("MM/dd/yyyy HH:mm:ss"), entry);
                    // The saved progress comes from the bar's value rather than from
                    // DownloadProgress, so it matches what was on screen.
                    XmlUtils.AddOrUpdateXmlNode(ref xmlDoc, "DownloadProgress", this.ProgressBarStatus.Value.ToString(), entry);
                    XmlUtils.AddOrUpdateXmlNode(ref xmlDoc, "DownloadSize", Downloader.DownloadSize.ToString(), entry);
                    XmlUtils.AddOrUpdateXmlNode(ref xmlDoc, "InstallStatus", Convert.ToInt16(Downloader.InstallStatus).ToString(), entry);
                    XmlUtils.AddOrUpdateXmlNode(ref xmlDoc, "InstallStart", Downloader.InstallStart.ToString("MM/dd/yyyy HH:mm:ss"), entry);
                    // Exit codes are written only when known, so an unknown code does not
                    // overwrite a value saved earlier.
                    if (Downloader.MainExitCode != null)
                    {
                        XmlUtils.AddOrUpdateXmlNode(ref xmlDoc, "MainExitCode", Downloader.MainExitCode, entry);
                    }
                    if (Downloader.SubExitCode != null)
                    {
                        XmlUtils.AddOrUpdateXmlNode(ref xmlDoc, "SubExitCode", Downloader.SubExitCode, entry);
                    }
                }
                XmlUtils.LoadOrSaveXMLDoc(ref xmlDoc, CommonUtils.ELRITRADataXmlFile);

                CommonUtils.YieldedDelay(20);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks up a size for the URL in the history file, matching DownloadUrl case-insensitively
        /// on ELRITRAFile elements at any depth. The first match with a size above zero wins; a
        /// zero or unparseable size moves on to the next match. Returns 0 when the file is missing,
        /// nothing matches, or reading throws.
        /// </summary>
        private ulong GetFileSizeFromHistoryFile(string RemoteFileUrl)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("GetFileSizeFromHistoryFile for " + RemoteFileUrl);
            ulong downloadSize = 0;

            try
            {
                XmlDocument xmlDoc = null;
                if (File.Exists(CommonUtils.HistoryXmlFile))
                {
                    XmlUtils.LoadOrSaveXMLDoc(ref xmlDoc, CommonUtils.HistoryXmlFile);
                    string remoteUrlLower = RemoteFileUrl.ToLower();
                    foreach (XmlNode elritraFile in xmlDoc.DocumentElement.SelectNodes("//ELRITRAFile"))
                    {
                        XmlNode urlNode = elritraFile.SelectSingleNode("DownloadUrl");
                        if (urlNode == null || urlNode.InnerText.ToLower() != remoteUrlLower)
                        {
                            continue;
                        }

                        XmlNode downloadSizeNode = elritraFile.SelectSingleNode("DownloadSize");
                        if (downloadSizeNode != null)
                        {
                            ulong.TryParse(downloadSizeNode.InnerText, out downloadSize);
                            if (downloadSize > 0)
                            {
                                break; //Look no further
                            }
                        }
                    }
                }
                else
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("File not found: " + CommonUtils.HistoryXmlFile);
                }

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("GetFileSizeFromHistoryFile exception: " + ex.Message);
            }
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("GetFileSizeFromHistoryFile returning " + downloadSize.ToString());
            return downloadSize;
        }


        #endregion Update UI

        /// <summary>
        /// Disposes only the downloader; the controls passed in are not disposed here.
        /// </summary>
        public void Dispose()
        {
            Downloader.Dispose();
        }
    }
}
