/*
 * Downloads a remote file to LocalfilePath, preferring a Windows BITS job and falling back to
 * WebClient, and can then launch the file and wait for the installer process it starts.
 * DownloadFileAsync either reuses a valid local file or hands off to a starter thread, which
 * checks disk space and probes the server with an HTTPS HEAD request before it creates or
 * reattaches a BITS job. A 500 ms timer then polls the BITS job state, or relays WebClient
 * progress. BITS and WebClient completion both end in RaiseCompletionEvent, which stops the timer,
 * sends a tracking HEAD request and raises one of the cancel, complete or error events. Status,
 * sizes, error codes and timings are public fields shared by the caller, the worker threads and
 * the timer callbacks, and InstallOrOpen expects the downloaded file to already be on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Diagnostics;
using Microsoft.Win32;
using HP.SupportFramework.Common.Utilities;
using System.Reflection;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using HP.SupportFramework.ServiceManager.Utilities;
using HP.SupportFramework.ServiceManager;
using System.Management;
using SolutionsFrameworkService.ELRITRA.Bits;
using SolutionsFrameworkService.ELRITRA.Utils;
using System.Timers;
using System.Security;
using Net = System.Net;
using System.Security.Permissions;

namespace SolutionsFrameworkService.ELRITRA.Models
{
	/// <summary>
	/// A Class that can download a file via BITS or WebClient and install the resulting file if it
	/// is an executable installer.
	/// </summary>
    public class WebDownloaderInstaller : IDisposable
    {
        /// <summary>
        /// Provides data after each progress update of a file download.
        /// </summary>
        public class DownloadProgress : EventArgs
        {
            /// <summary>
            /// Bytes received so far, copied from BytesTransferred when the event is raised.
            /// </summary>
            public ulong BytesReceived;
            /// <summary>
            /// Whole percent computed by SetDownloadProgress as BytesTransferred * 100 /
            /// DownloadSize, so 512 of 2048 bytes gives 25.
            /// </summary>
            public int ProgressPercentage;
            public DownloadProgress(ulong received, int percentage)
            {
                this.BytesReceived = received;
                this.ProgressPercentage = percentage;
            }
        }
        /// <summary>
        /// Unit names indexed by the power of 1024 that SizeSuffix computes: index 0 is bytes, 1 is
        /// KB, 2 is MB, and so on.
        /// </summary>
        static readonly string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
        public delegate void WebDownloadEventHandler(object sender, DownloadProgress e);
        public delegate void CompletedEventHandler(object sender, EventArgs e);
        public String CallingProcess;				// Programmatic name of the calling method
        public string LaunchPoint;                  // Name of the workflow launching the download
        public string FileTitle;                    // Friendly name of the file download
        public string RemoteFileUrl;				// Web URL of the file to download
        public string LocalfilePath;				// Where to download the file to locally
        public bool IsInstaller;                    // Flag whether file is an installer
        public bool UnsupportedExtension;			// Flag not to allow invalid downloads
        public ulong DownloadSize;                  // Size of the download
        /// <summary>
        /// Size that CheckDiskSpace and isValidLocalFile prefer over a server lookup; a nonzero
        /// value set by the caller skips the HEAD request, and SetDownloadProgress fills it from
        /// the first known transfer size.
        /// </summary>
        public ulong DownloadSizeAdvisory;          // Advisory size of the download
        public ulong BytesTransferred;              // Bytes already transferred
        public ulong DownloadTime;                  // Time in seconds to download this file
        public DateTime InstallStart;               // Time installation started
        public DateTime DownloadStart;              // Time download started
        public ulong InstallTime;                   // Time in seconds to install this file
        /// <summary>
        /// Only filled from the BITS job when debug logging is on and the job has reached a final
        /// state.
        /// </summary>
        public uint BITSErrorCount;                 // ErrorCount from BITS job
        /// <summary>
        /// Appended verbatim after the jobId query parameter on download and tracking URLs, so it
        /// must already carry its own separators.
        /// </summary>
        public string FtpTrackingInfo = "";            // FTP Tracking Info
        /// <summary>
        /// When false, InstallOrOpen launches the file without the signature, format and version
        /// checks.
        /// </summary>
        public bool CheckSignatureBeforeInstall = true;  // Flag whether file signature should be checked prior to installation
        /// <summary>
        /// Overwritten by whichever step last failed; cleared at the start of DownloadFileAsync and
        /// InstallOrOpen.
        /// </summary>
        public String ErrorText = string.Empty;	// Error description in the event of download progress error
        /// <summary>
        /// Guid.Empty means no BITS job exists; any other value makes the starter thread reattach
        /// to that job with GetJob instead of creating a new one. RaiseCompletionEvent and
        /// DownloadByWebClient reset it.
        /// </summary>
        internal Guid DownloadJobId = Guid.Empty;   // File download job ID

        /// <summary>
        /// 0 selects BITS and 1 selects WebClient; the registry can override it, and every BITS
        /// failure path switches it to 1.
        /// </summary>
        public short TransferType;
        /// <summary>
        /// Cast directly to BG_JOB_PRIORITY, and only used when the registry holds no BITSPriority
        /// value.
        /// </summary>
        public short BITSPriority;
        /// <summary>
        /// Passed to BITS only when nonzero, so 0 keeps the BITS default; the same applies to
        /// NoProgressTimeout.
        /// </summary>
        public uint RetryDelay;
        public uint NoProgressTimeout;

        /// <summary>
        /// Once true, CheckCertificate skips the server probe; it is set by any HEAD request that
        /// returns a positive length.
        /// </summary>
        public bool IsServerValid;
        /// <summary>
        /// Held as an int so that casting it to ulong yields ulong.MaxValue, the value BITS
        /// reports, and WebClient's -1 becomes after its cast, when the total size is unknown.
        /// </summary>
        private int BG_SIZE_UNKNOWN = -1;
        /// <summary>
        /// Number of 500 ms timer ticks, about 180 seconds, after which a BITS job that is still
        /// queued or has moved at most 100 bytes is cancelled and the download is retried with
        /// WebClient.
        /// </summary>
        private ulong timeOutCount = 360;
        /// <summary>
        /// Guards only the TimerSync flag.
        /// </summary>
        private object _objLock = new object();
        public event WebDownloadEventHandler OnDownloadProgress = null;                     // Download is in progress. Provides a progress and download percentage.
        public event CompletedEventHandler OnDownloadInit = null;                           // Download has been initialized
        public event CompletedEventHandler OnDownloadStart = null;                          // Download has been started
        public event CompletedEventHandler OnDownloadSizeRetrieved = null;                  // Returns the file's byte size of the data to download
        public event CompletedEventHandler OnDownloadCancel = null;                         // Notification that download has been cancelled
        public event CompletedEventHandler OnDownloadError = null;                          // Notification that download has un-successfully completed
        public event CompletedEventHandler OnDownloadComplete = null;                       // Notification that download has completed
        public event CompletedEventHandler OnDownloadExists = null;                         // Notification that the file has already been downloaded

        public event CompletedEventHandler OnInstallInit = null;                            // Notification that the file is about to install
        public event CompletedEventHandler OnInstallComplete = null;                        // Notification that the file installation completed
        public event CompletedEventHandler OnInstallFileNotFound = null;                    // Notification that the file installation was not able to find the installed file
        public event CompletedEventHandler OnInstallError = null;                           // Notification that the file installation error occurred (prob. permissions)

        /// <summary>
        /// Identifier sent in the jobId query parameter: the BITS job ID, a fresh GUID for
        /// WebClient, or a fresh GUID when disk space is too low so the tracking call still has an
        /// ID.
        /// </summary>
        private string _downloadGUID = "";                                                  // Job ID sent to FTP to track downloads

        /// <summary>
        /// "0" means no error so far; RaiseCompletionEvent reports "0" to the tracking URL as
        /// "200", and other codes are sent as they stand.
        /// </summary>
        public String ErrorCode = "";               // Byte error code of process for WEBXX and BITX
        /// <summary>
        /// Static, so once one BITS job times out every later download by any instance in the
        /// process uses WebClient.
        /// </summary>
        static bool ForceWebClient = false;

        // Output for install/exit code
        public string MainExitCode;
        /// <summary>
        /// Exit code of the first child process of the installer, captured by
        /// WaitForInstallerToComplete when that child exits before the parent.
        /// </summary>
        public string SubExitCode;

        /// <summary>
        /// Serializes SendFTPTracking so that concurrent completion paths on this instance send
        /// their tracking requests one at a time.
        /// </summary>
        private object locker = new object();

		#region Interfaces

		// BITS interfaces
		private Process InstallerProcess;
		private WebClient webclient;
		/// <summary>
		/// Shared by all instances and created on first use; DownloadByWebClient sets it back to
		/// null, so the next BITS attempt builds a new manager.
		/// </summary>
		private static IBackgroundCopyManager bcm;
        private IBackgroundCopyJob downloadJob;
        private System.Timers.Timer jobTimer=null;
        /// <summary>
        /// Reentrancy flag for jobTimer_Elapsed: while true, timer ticks return without doing work.
        /// </summary>
        private bool _timerSync;
        private int startUpCheckCount;
        /// <summary>
        /// Read and written under _objLock because timer ticks run on thread-pool threads and can
        /// overlap with each other and with completion code.
        /// </summary>
        private bool TimerSync
        {
            get
            {
                lock (_objLock)
                {
                    return _timerSync;
                }
            }
            set
            {
                lock (_objLock)
                {
                    _timerSync = value;
                }
            }
        }
        /// <summary>
        /// Counts the timer ticks that actually ran, not the ones skipped by TimerSync; compared
        /// against timeOutCount.
        /// </summary>
        private ulong timerCount;
        #endregion Interfaces

        #region Status Enumerations
        /// <summary>
        /// Status enumeration of the downloading process
        /// </summary>
        public enum DownloadStatusType
        {
            /// <summary>
            /// DownloadFileSync compares these by ordinal, waiting only while the value is below
            /// Cancelled and is not NoEnoughDiskSpace, so in practice while Initializing or
            /// Downloading; reordering members changes when that wait ends.
            /// </summary>
            Initializing,           // The download process is initializing
            NoEnoughDiskSpace,      // The current disk doesn't have the capacity of the download size
            Downloading,            // The download process is actively downloading the file to local disk
            Cancelled,              // The download process was cancelled by user
            Failed,                 // The download process failed - either by canceling due to lack of diskspace, or network error.
            FileNotFound,           // Generic error. File is not found at the download URL and there's no knowledge of what happened.
            Downloaded,             // Download Completed
            AlreadyDownloaded,      // The file has already downloaded
        }
        public DownloadStatusType DownloadStatus;

        /// <summary>
        /// Status enumeration of the installing process
        /// </summary>
        public enum InstallStatusType
        {
            Idle,                   // Is idle and hasn't started installing. No installation file has bee downloaded.
            /// <summary>
            /// PendingInstall is an alias with the same value 0 as Idle, so the next member,
            /// Installing, gets 1.
            /// </summary>
            PendingInstall = Idle,  // Downloaded, not yet installing
            Installing,             // Is currently installing the exe file
            Installed,              // Has successfully installed the exe file
            FileNotFound,           // Installation file is not found. Usually happens when downloading of file is not completed
            Exception,				// An exception in the file occurred. Usually futher information is indicated when an error dialog appears.
            InvalidSignature,		// Installation file was downloaded but invalid signature
            AppClosing,
        }
        public InstallStatusType InstallStatus;
        /// <summary>
        /// Polled through CommonUtils.YieldedDelay in every wait loop here, and invoked directly in
        /// WaitForInstallerToComplete to tell an aborted wait from an installer that exited.
        /// </summary>
        public CommonUtils.IsYieldCancelled AbortAction = null;
        /// <summary>
        /// Set by CancelDownload; when true, SendFTPTracking starts its request without waiting for
        /// the response.
        /// </summary>
        private bool _isAppClosing = false;
        /// <summary>
        /// Consecutive BITS GetState failures; reset to 0 by any successful call.
        /// </summary>
        private int ErrorCount;

        #endregion Status Enumerations

        /// <summary>
        /// Default constructor
        /// </summary>
        public WebDownloaderInstaller()
        {
        }

		/// <summary>
        /// Async public method to download the file, will raise events at each state
		/// </summary>
		public void DownloadFileAsync()
        {
            // Resets per-run state; DownloadStatus stays Initializing until the starter thread or
            // the existing-file check moves it on.
            ErrorText = string.Empty;
            DownloadStatus = DownloadStatusType.Initializing;
            // This assignment is process-wide, so every later HTTP request in the process, not
            // only this download, negotiates TLS 1.0, 1.1 or 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            try
            {
                // Opens or creates the per-user settings key under HKEY_USERS and reads
                // TransferType, defaulting to the current value; a missing key, bad number or
                // access error is swallowed and leaves the field unchanged.
                using (RegistryKey settings = Registry.Users.CreateSubKey(CommonUtils.UserSettingsKeyPath))
                    TransferType = Convert.ToInt16(settings.GetValue("TransferType", TransferType.ToString()));
                // Any stored value other than 0 or 1 falls back to BITS.
                if (TransferType != 0 && TransferType != 1)
                    TransferType = 0;
            }
            catch { }
            if (OnDownloadInit != null)
                OnDownloadInit(this, null);
            // Validating an existing file can make a network HEAD request and wait up to 30
            // seconds for file access, so it runs on its own thread to keep this call
            // non-blocking.
            if (File.Exists(LocalfilePath))
            {
                ThreadStart ts = new ThreadStart(ValidateExistingDownload);
                Thread t = new Thread(ts);
                t.Start();
            }
            else
                InitializeAndStartDownloadAsync();
        }

        /// <summary>
        /// Blocks the caller by polling every 100 ms until the status leaves Initializing or
        /// Downloading; completion is reported only through the status fields and events.
        /// </summary>
        public void DownloadFileSync()
        {
            DownloadFileAsync();
            // Stops waiting early when YieldedDelay returns false for AbortAction, even though the
            // download itself keeps running.
            while (DownloadStatus < DownloadStatusType.Cancelled && DownloadStatus != DownloadStatusType.NoEnoughDiskSpace)
                if (!CommonUtils.YieldedDelay(100, AbortAction)) break;
        }

        /// <summary>
        /// This method is associated with a download in which the file already exists in the local download path. In this case, a fast check
        /// on file size and a checksum on the content are performed against the local downloaded file and the remote URL website to see if the 
        /// file is correct with which to download. If so, a flag that file has already been downloaded, skips the download existing file 
        /// process and continues as usual.
        /// </summary>        
        private void ValidateExistingDownload()
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("ValidateExistingDownload: checking if local file is valid");
            // A process already running from LocalfilePath counts as proof that the file is
            // complete, so it is not re-validated or deleted while in use.
            InstallerProcess = ProcessAPI.GetProcessByFileName(LocalfilePath);
            if (InstallerProcess != null || isValidLocalFile())
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("local file is valid, signaling already downloaded");
                DownloadStatus = DownloadStatusType.AlreadyDownloaded;
                // Marks all bytes as transferred without raising a progress event; if DownloadSize
                // is still 0 the call changes nothing.
                SetDownloadProgress(DownloadSize, DownloadSize, false);
                if (OnDownloadExists != null) OnDownloadExists(this, null);
                if (InstallerProcess != null)
                {
                    InstallStatus = InstallStatusType.Installing;
                    // Year 1 means InstallStart still holds default(DateTime), so an earlier start
                    // time is kept but a missing one is filled in.
                    if (this.InstallStart.Year == 1) this.InstallStart = System.DateTime.Now;
                    if (OnInstallInit != null) OnInstallInit(this, null);
                    CheckInstallerProcessAndAsyncWait();
                }
            }
            else
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("local file is not valid, starting download async");
                // isValidLocalFile has already deleted the invalid file, so the download starts
                // with an empty target path.
                InitializeAndStartDownloadAsync();
            }
        }

        private void InitializeAndStartDownloadAsync()
        {
            try
            {
                // The COM manager is created once for all instances; if creation fails this
                // instance drops to WebClient, and the starter thread never calls into BITS
                // because TransferType is now 1.
                if (bcm == null)
                    bcm = (IBackgroundCopyManager)new BackgroundCopyManager();
            }
            catch (Exception ex)
            {
                bcm = null;
                TransferType = 1; // download via web client
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("BackgroundCopyManager instantiation exception: " + ex.Message);
            }
            // BITS setup, disk checks and HEAD requests all run on a new thread so that
            // DownloadFileAsync returns immediately.
            ThreadStart ts = new ThreadStart(DownloadFileStarterThread);
            Thread t = new Thread(ts);
            t.Start();
        }

        /// <summary>
        /// Starts a thread to allow the RCW (BackgroundCopyManager) component to initialize properly.
        /// </summary>
        private void DownloadFileStarterThread()
        {     
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("In DownloadFileStarterThread");
            ulong size = 0;
            // The size found here is not used further, but CheckDiskSpace may set
            // DownloadSize-related fields and ErrorCode through the server lookup.
            if (!CheckDiskSpace(out size))
            {
                _downloadGUID = Guid.NewGuid().ToString();
                ErrorCode = "DIA_LowDisk";

                DownloadStatus = DownloadStatusType.NoEnoughDiskSpace;
                // Low disk space is reported through OnDownloadComplete with status
                // NoEnoughDiskSpace, not through OnDownloadError, and no timer is started.
                OnDownloadComplete(this, null);
                return;
            }

            // Starting from "0" lets later steps overwrite the code with the first real failure;
            // DownloadSize is cleared so the first known transfer size re-triggers
            // OnDownloadSizeRetrieved.
            ErrorCode = "0";
            DownloadStatus = DownloadStatusType.Downloading;
            DownloadSize = 0;

            if (ForceWebClient)
                TransferType = 1;
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Initiating server validation");
            // A positive HEAD response length is the gate here; a non-https URL, no internet, or a
            // certificate or HTTP failure sends the run straight to the failure branch below.
            if (CheckCertificate(RemoteFileUrl))
            {
                if (TransferType == 0)
                {
                    // An existing job ID means an earlier BITS job for this instance, which is
                    // reattached below instead of duplicated.
                    if (DownloadJobId == Guid.Empty)
                    {
                        DownloadStart = System.DateTime.Now;
                        try
                        {
                            // A failure here leaves downloadJob null, which the next check turns
                            // into a switch to WebClient.
                            bcm.CreateJob("Application Update", BG_JOB_TYPE.BG_JOB_TYPE_DOWNLOAD, out DownloadJobId, out downloadJob);
                        }
                        catch (Exception ex)
                        {
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("BackgroundCopyManager CreateJob exception: " + ex.Message);
                        }
                        if (downloadJob == null)
                        {
                            TransferType = 1; // switch to webclient
                        }
                        else
                        {
                            try
                            {
                                _downloadGUID = DownloadJobId.ToString();
                                // The new job's ID is sent as a query parameter so that the
                                // tracking request sent at completion can be matched to this
                                // download.
                                string downloadUrl = RemoteFileUrl + "?jobId=" + _downloadGUID + FtpTrackingInfo;
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("BITS Download URL = " + downloadUrl);
                                downloadJob.AddFile(downloadUrl, LocalfilePath);
                            }
                            catch (Exception ex)
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("BackgroundCopyManager AddFile exception: " + ex.Message);
                                TransferType = 1; // switch to webclient
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            Guid jobId = DownloadJobId;
                            // A copy is passed by ref so that the COM call cannot overwrite
                            // DownloadJobId.
                            bcm.GetJob(ref jobId, out downloadJob);
                        }
                        catch (Exception ex)
                        {
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("BackgroundCopyManager GetJob exception: " + ex.Message);
                            TransferType = 1; // switch to webclient
                        }
                    }

                    if (downloadJob != null)
                    {
                        try
                        {
                            // A registry value under the per-user settings key overrides the
                            // BITSPriority field; on a read error the field value stays.
                            BG_JOB_PRIORITY job_priority = (BG_JOB_PRIORITY)this.BITSPriority;
                            try
                            {
                                using (RegistryKey settings = Registry.Users.CreateSubKey(CommonUtils.UserSettingsKeyPath))
                                    job_priority = (BG_JOB_PRIORITY)Convert.ToInt16(settings.GetValue("BITSPriority", Convert.ToInt16(job_priority).ToString()));
                            }
                            catch { }
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Using BG_JOB_PRIORITY = " + job_priority.ToString());
                            downloadJob.SetPriority(job_priority);
                            if (RetryDelay > 0) downloadJob.SetMinimumRetryDelay(RetryDelay);
                            if (NoProgressTimeout > 0) downloadJob.SetNoProgressTimeout(NoProgressTimeout);
                            // BITS jobs are created suspended, so nothing transfers until Resume
                            // is called.
                            downloadJob.Resume();
                        }
                        catch (Exception ex)
                        {
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception resuming download job: " + ex.Message);
                            TransferType = 1; // switch to webclient
                        }
                    }
                }

                // Called on every path: it does nothing while TransferType is still 0, and starts
                // the WebClient download when BITS was never used or any step above switched to 1.
                DownloadByWebClient();
            }
            else
            {
                // Server validation failure is also reported through OnDownloadComplete, with
                // status Failed, and no tracking request or timer follows.
                DownloadStatus = DownloadStatusType.Failed;
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Raising OnDownloadComplete event for failure of server validation");
                OnDownloadComplete(this, null);
                return;
            }

            // Started for both transfer types: with BITS it polls job state and drives completion,
            // with WebClient it only re-raises progress every 500 ms.
            jobTimer = new System.Timers.Timer(500);
            jobTimer.Elapsed += new ElapsedEventHandler(jobTimer_Elapsed);
            jobTimer.Start();
            if (OnDownloadStart != null)
                OnDownloadStart(this, null);
        }


        /// <summary>
        /// For download & install, this creates a seperate thread to wait until the process resulting from 
        /// launching the downloaded file (either initiated from BITS or WebClient) completes
        /// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
		public void CheckInstallerProcessAndAsyncWait()
        {
            // Looks the process up again by file path instead of trusting the field, so an
            // installer that exited since the last check is treated as finished at once.
            InstallerProcess = ProcessAPI.GetProcessByFileName(LocalfilePath);
            if (InstallerProcess == null)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Installer process is not running, raising complete event");
                InstallStatus = InstallStatusType.Installed;
                // Measured from InstallStart, so it is only meaningful when InstallStart was set
                // before this call.
                InstallTime = (ulong)(System.DateTime.Now - InstallStart).TotalSeconds;
                if (OnInstallComplete != null)
                    OnInstallComplete(this, null);
            }
            else
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Installer process is running, spawning thread to wait");
                // The wait can last as long as the installer runs, so it moves to another thread
                // and OnInstallComplete is raised from there.
                ThreadStart installWaitThread = new ThreadStart(WaitForInstallerToComplete);
                Thread installWaitThreadWorker = new Thread(installWaitThread);
                installWaitThreadWorker.Start();
            }
        }

		/// <summary>
		/// Spawned thread waits for file install to complete. This thing might take a really long time on some 
		/// computers. Plus the initial launched installer might spawn another installer so we'll wait on that 
		/// one too if it occurs.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
		private void WaitForInstallerToComplete()
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("WaitForInstallerToComplete begin", DebugLog.IndentType.Indent);
            try
            {
                Process firstChildProc = null;
                bool exitCodeDone = false;
                // Polls every 500 ms instead of blocking on the process, so AbortAction can end
                // the wait.
                while (!InstallerProcess.HasExited)
                {
                    if (firstChildProc == null)
                    {
                        // Children are looked up until at least one is found; only the first one
                        // found is tracked, and a child that starts later than the first hit is
                        // ignored.
                        List<Process> children = ProcessAPI.GetChildren(InstallerProcess);
                        if (children.Count == 0) children = null;
                        else firstChildProc = children[0];
                    }
                    // exitCodeDone keeps the child's exit code from being read and logged on every
                    // later poll.
                    if (firstChildProc != null && firstChildProc.HasExited && !exitCodeDone)
                    {
                        exitCodeDone = true;
                        try
                        {
                            SubExitCode = firstChildProc.ExitCode.ToString();
                        }
                        catch (Exception sex)
                        {
                            ErrorText = "Exception getting exit code of first child: " + sex.Message;
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage(ErrorText);
                        }
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("SubExitCode=" + SubExitCode);
                    }
                    if (!CommonUtils.YieldedDelay(500, AbortAction))
						break;
                }
                // An abort leaves MainExitCode unread and the status AppClosing, and InstallTime
                // is then not updated below.
                if (AbortAction())
                {
                    InstallStatus = InstallStatusType.AppClosing;
                }
                else
                {
                    try
                    {
                        // Reading ExitCode after HasExited is true returns the installer's own
                        // exit code; failure leaves MainExitCode null.
                        MainExitCode = InstallerProcess.ExitCode.ToString();
                    }
                    catch (Exception cex)
                    {
                        ErrorText = "Exception getting exit code of first child: " + cex.Message;
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage(ErrorText);
                    }
                    InstallStatus = InstallStatusType.Installed;
                }
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("InstallerProcessId=" + InstallerProcess.Id.ToString() + "; MainExitCode= " + (MainExitCode == null ? "null" : MainExitCode) + (firstChildProc == null ? string.Empty : "; firstChildProc=" + firstChildProc.Id.ToString() + "; SubExitCode=" + (SubExitCode == null ? "null" : SubExitCode)));
                if (InstallStatus == InstallStatusType.Installed)
                    InstallTime = (ulong)(System.DateTime.Now - InstallStart).TotalSeconds;
                if (OnInstallComplete != null)
                    OnInstallComplete(this, null);
            }
            catch (Exception ex)
            {
                ErrorText = "Exception in WaitForInstallerToComplete: " + ex.Message;
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage(ErrorText);
            }
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("WaitForInstallerToComplete end", DebugLog.IndentType.Outdent);
        }


        /// <summary>
        /// Web download data received notification method
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Parameters associated with the event</param>
        private void OnFileDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            // A transfer without error still has to pass the size, signature, format and version
            // checks before it counts as Downloaded; isValidLocalFile deletes the file when it
            // fails them.
            if (e.Error == null)
            {
                if (isValidLocalFile())
                {
                    DownloadStatus = DownloadStatusType.Downloaded;
                }
                else
                {
                    DownloadStatus = DownloadStatusType.Failed;
                }
            }
            else
            {
                // The HTTP status number, such as 404, becomes ErrorCode when the server answered;
                // without a response the previous code stays.
                HttpWebResponse resp = (HttpWebResponse)((WebException)e.Error).Response;
                if (resp != null)
                    ErrorCode = ((int)resp.StatusCode).ToString();
                // A cancelled transfer overrides the HTTP code; an error that is not a cancel
                // leaves the status at Downloading, and RaiseCompletionEvent then turns it into
                // Failed because the file does not validate.
                if (e.Cancelled)
                {
                    DownloadStatus = DownloadStatusType.Cancelled;
                    ErrorCode = "DIA_WebRespNull";
                }
                ErrorText = "OnFileDownloadComplete: " + e.Error.Message;
            }
            RaiseCompletionEvent();
        }

        /// <summary>
        /// Common final code for all download paths. Raises final event for FW consumption.
        /// </summary>
        private void RaiseCompletionEvent()
        {
            try
            {
                // Raising the flag first makes any timer tick still in flight return at once, and
                // clearing the job fields means a later DownloadFileAsync starts a new BITS job.
                TimerSync = true;
                downloadJob = null;
                DownloadJobId = Guid.Empty;
                if (jobTimer != null)
                    jobTimer.Stop();
                jobTimer = null;
            }
            catch { }

            // The tracking request is sent before any event, so subscribers run only after the
            // server has been told the outcome.
            SendFTPTracking(ErrorCode != "0" ? ErrorCode : "200");
            // Measured from DownloadStart, which DownloadByWebClient resets when BITS falls back,
            // so for a fallback only the WebClient time is counted.
            DownloadTime = (ulong)(System.DateTime.Now - DownloadStart).TotalSeconds;
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Total time taken for " + FileTitle + " is: " + DownloadTime.ToString());

            // Every outcome except cancel is re-validated here, so a Downloaded status whose file
            // fails the checks ends as an error and the file is removed.
            if (DownloadStatus != DownloadStatusType.Cancelled && !isValidLocalFile())
                DownloadStatus = DownloadStatusType.Failed;

            // Only a status still at Downloaded reaches OnDownloadComplete; any other non-cancel
            // status is forced to Failed and the partial file is deleted.
            switch (DownloadStatus)
            {
                case DownloadStatusType.Cancelled:
                    AttemptToDeleteFile(GetFileInfo());
                    if (OnDownloadCancel != null)
                        OnDownloadCancel(this, null);
                    break;
                case DownloadStatusType.Downloaded:
                    if (OnDownloadComplete != null)
                        OnDownloadComplete(this, null);
                    break;
                default:
                    AttemptToDeleteFile(GetFileInfo());
                    DownloadStatus = DownloadStatusType.Failed;
                    if (OnDownloadError != null)
                        OnDownloadError(this, null);
                    break;
            }
        }

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
		public static void Extract(String sourceZip, String destinationFolder)
        {
            // Uses late-bound calls on the Windows Shell COM object: NameSpace opens the zip and
            // the destination folder as shell folders, and CopyHere copies every item from the zip
            // into the destination.
            Type objShellAppType = Type.GetTypeFromProgID("Shell.Application");
            object objShellApp = Activator.CreateInstance(objShellAppType);
            object objSource1 = objShellAppType.InvokeMember("NameSpace",
                System.Reflection.BindingFlags.InvokeMethod, null, objShellApp, new object[] { sourceZip });
            object objDestination = objShellAppType.InvokeMember("NameSpace",
                System.Reflection.BindingFlags.InvokeMethod, null, objShellApp,
                    new object[] { destinationFolder });
            object Items1 = objSource1.GetType().InvokeMember("Items",
                System.Reflection.BindingFlags.InvokeMethod, null, objSource1, null);
            objDestination.GetType().InvokeMember("CopyHere",
                System.Reflection.BindingFlags.InvokeMethod, null, objDestination,
                 new object[] { Items1, 4 });
        }

        /// <summary>
        /// Formats a byte count with one decimal in the largest fitting 1024-based unit, with the
        /// unit first for right-to-left languages.
        /// </summary>
        public static String SizeSuffix(ulong value)
        {
            try
            {
                // For 1536 bytes, log base 1024 is about 1.06, so i is 1 and the value is divided
                // by 1 << 10 = 1024, giving "1.5 KB"; any input for which these steps throw
                // returns an empty string.
                int i = (int)Math.Log(value, 1024);
                decimal adjustedSize = (decimal)value / (1L << (i * 10));
                return string.Format(Localization.Instance.IsRTL() ? "{1} {0:n1}" : "{0:n1} {1}",
                    adjustedSize, SizeSuffixes[i]);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Web download progress changed notification method
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Parameters associated with the event</param>
        private void OnFileDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress arriving after a cancel or failure is ignored; passing false here updates
            // the byte count without raising an event, since the timer raises the progress events
            // for WebClient.
            if (DownloadStatus == DownloadStatusType.Downloading)
            {
                try
                {
                    SetDownloadProgress((ulong)e.TotalBytesToReceive,
											(ulong)e.BytesReceived, false);
                }
                catch { }
            }
        }

        /// <summary>
        /// Records the total size once and the transferred count each time, and raises
        /// OnDownloadProgress only when updateProgress is true and some bytes have arrived.
        /// </summary>
        void SetDownloadProgress(ulong size, ulong transferred, bool updateProgress)
        {
            try
            {
                if (size > 0)
                {
                    // Only the first known size is kept, so later calls cannot change
                    // DownloadSize; ulong.MaxValue, the unknown-size marker, is skipped until a
                    // real size arrives.
                    if (DownloadSize == 0 && size != (ulong)BG_SIZE_UNKNOWN)
                    {
                        DownloadSize = size;
                        DownloadSizeAdvisory = size;
                        if (OnDownloadSizeRetrieved != null)
                            OnDownloadSizeRetrieved(this, null);
                    }
                    BytesTransferred = transferred;
                    if (updateProgress && transferred > 0)
                    {
                        int progressPercentage = 0;
                        // With 3,000,000 of 12,000,000 bytes this gives 25. If DownloadSize is
                        // still 0 the division throws and the catch below only logs it.
                        progressPercentage = (int)((BytesTransferred * 100) / DownloadSize);
                        if (OnDownloadProgress != null)
                        {
                            OnDownloadProgress(this, new DownloadProgress(BytesTransferred, progressPercentage));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in SetDownloadProgress(size=" + size.ToString() + ", trans=" + transferred.ToString() + ", updateProgress=" + updateProgress.ToString() + "): " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets the status first so that progress handlers and the timer's transferring branch stop
        /// updating at once; the events themselves come from the completion paths.
        /// </summary>
        public void CancelDownload(bool isAPPClosing = false)
        {
            _isAppClosing = isAPPClosing;
            DownloadStatus = DownloadStatusType.Cancelled;

            if (downloadJob != null)
            {
                try
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Canceling BITS job");
                    // A successful cancel is picked up by the next timer tick as the CANCELLED
                    // state, which leads to RaiseCompletionEvent; if the call throws, completion
                    // is raised here directly.
                    downloadJob.Cancel();
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception canceling BITS job: " + ex.Message);
                    RaiseCompletionEvent();
                }
            }
            if (webclient != null)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Canceling webclient job");
				ErrorCode = "DIA_Cancelled";
                // CancelAsync makes WebClient call OnFileDownloadComplete with Cancelled set,
                // which raises OnDownloadCancel.
                webclient.CancelAsync();
            }
            // A 5 ms interval makes the timer notice the cancelled BITS job almost at once instead
            // of waiting up to 500 ms.
            if (jobTimer != null)
                jobTimer.Interval = 5;
        }

        /// <summary>
        /// Checks to see if the local file is available and valid through a quick content checksum.
        /// </summary>
        /// <returns>True if the file exists and is valid; otherwise, false</returns>
        private bool isValidLocalFile()
        {
            bool valid = false;
            if (File.Exists(LocalfilePath))
            {
                FileInfo localFileInfoObj = null;
                // Prefers the known size and asks the server only when none is known; a server
                // size of 0, meaning unknown or unreachable, lets the size test pass.
                ulong remoteFileSize = DownloadSizeAdvisory;
                if (remoteFileSize == 0) remoteFileSize = GetFileSizeFromServer(RemoteFileUrl);
                try
                {
                    localFileInfoObj = GetFileInfo();
                    // For example, a 1,048,576-byte local file matches a remote size of 1,048,576
                    // and sets valid; any size mismatch leaves valid false whatever the checks
                    // below find.
                    if ((long)remoteFileSize == localFileInfoObj.Length || remoteFileSize == 0)
                    {
                        DownloadSize = remoteFileSize;
                        if (OnDownloadSizeRetrieved != null) OnDownloadSizeRetrieved(this, null);
                        valid = true;
                    }
                    // These checks can only clear valid, never set it, and they run even when the
                    // size did not match.
                    bool sigResult = CommonUtils.IsFileSigned(LocalfilePath, IsInstaller);
                    bool isValidStructure = CommonUtils.IsValidFileFormat(LocalfilePath);
                    if (!sigResult || !isValidStructure)
                    {
                        valid = false;
                        ErrorCode = "DIA_SIG";
                    }
                    else if (!CheckDownloadedFileVersion(LocalfilePath, RemoteFileUrl))
                    {
                        valid = false;
                        ErrorCode = "DIA_OldSP";
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("isValidFile exception getting local file size: " + ex.Message);
                }
                // Any file that does not validate is deleted here, so callers that get false can
                // start a fresh download into the same path.
                if (!valid && localFileInfoObj != null)
                {
                    AttemptToDeleteFile(localFileInfoObj);
                }
            }
            return valid;
        }

        /// <summary>
        /// Invokes the downloaded installation file passed in. Call this method when OnDownloadInstallationFileComplete event occurs to install the resulting file.
        /// </summary>
		/// <returns>The main exit code of the install.</returns>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
		public string InstallOrOpen()
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Install() entered for: " + FileTitle, DebugLog.IndentType.Indent);
            // Exit codes are cleared so that the returned value belongs only to this launch; it
            // stays null for non-installers and on failure.
            MainExitCode = null;
            SubExitCode = null;

            ErrorText = string.Empty;
            if (File.Exists(LocalfilePath))
            {
                bool OKToInstall = false;
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("CheckSignatureBeforeInstall " + CheckSignatureBeforeInstall.ToString());
                if (CheckSignatureBeforeInstall)
                {
                    // Same signature, file format and version rules as isValidLocalFile, but
                    // without the size test; a failed file is deleted before OnInstallError is
                    // raised.
                    if (CommonUtils.IsFileSigned(LocalfilePath, IsInstaller) &&
                        CommonUtils.IsValidFileFormat(LocalfilePath) && 
                        CheckDownloadedFileVersion(LocalfilePath, RemoteFileUrl))
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("signature valid");

                        OKToInstall = true;
                    }
                    else
                    {
                        AttemptToDeleteFile(GetFileInfo());
                        InstallStatus = InstallStatusType.InvalidSignature;
                        if (OnInstallError != null)
                            OnInstallError(this, null);
                    }
                }
                else
                {
                    OKToInstall = true;
                }

                if (OKToInstall)
                {
                    try
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("downloaded file exists, starting to launch");

                        InstallStatus = InstallStatusType.Installing;
                        InstallStart = System.DateTime.Now;

                        // CommonUtils.StartShell starts the file and returns the process that
                        // WaitForInstallerToComplete waits on.
                        InstallerProcess = CommonUtils.StartShell(LocalfilePath);

                        if(IsInstaller)
                        {
                            if (OnInstallInit != null)
                                OnInstallInit(this, null);
                            // Runs on the calling thread, so for installers InstallOrOpen blocks
                            // until the installer exits or AbortAction ends the wait.
                            WaitForInstallerToComplete();
                        }
                        else
                        {
                            // Files that are not installers are opened and reported as installed
                            // at once, with an InstallTime of about zero.
                            InstallStatus = InstallStatusType.Installed;
                            InstallTime = (ulong)(System.DateTime.Now - InstallStart).TotalSeconds;
                            if (OnInstallComplete != null)
                                OnInstallComplete(this, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorText = "Exception invoking downloaded exe: " + ex.Message;
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage(ErrorText);
                        InstallTime = (ulong)(System.DateTime.Now - InstallStart).TotalSeconds;
                        InstallStatus = InstallStatusType.Exception;
                        if (OnInstallError != null)
                            OnInstallError(this, null);
                    }
                }
            }
            else
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("downloaded file not found locally");

                // Both statuses are set so callers that only inspect DownloadStatus also see that
                // the file is missing.
                DownloadStatus = DownloadStatusType.FileNotFound;
                InstallStatus = InstallStatusType.FileNotFound;
                if (OnInstallFileNotFound != null)
                    OnInstallFileNotFound(this, null);
            }
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Install() exiting for '" + FileTitle + "' returning " + (MainExitCode == null ? "null" : MainExitCode), DebugLog.IndentType.Outdent);
            return MainExitCode;
        }
        /// <summary>
        /// Gets the local file information object and releases the file if possible in case the file is read-only
        /// </summary>
        /// <returns>FileInfo object</returns>
        private FileInfo GetFileInfo()
        {
            int tryAgainAfterThisManyTries = 0;
            // First waits for write access, polling every 100 ms for at most 300 retries, about 30
            // seconds, so an installer or scanner that still holds the file can release it.
            while (!isFileWriteable(LocalfilePath))
            {
                if (!CommonUtils.YieldedDelay(100, AbortAction)) break;
                tryAgainAfterThisManyTries++;
                if (tryAgainAfterThisManyTries > 300)  // 30 seconds
                    break;
            }
            tryAgainAfterThisManyTries = 0;
            // Constructing a FileInfo touches only the path, so this loop mostly guards against
            // path errors; after about 30 seconds of failures it returns null.
            do
            {
                FileInfo localFileInfoObj = null;
                try
                {
                    localFileInfoObj = new FileInfo(LocalfilePath);
                    return localFileInfoObj;
                }
                catch { }
                if (!CommonUtils.YieldedDelay(100, AbortAction)) break;
                tryAgainAfterThisManyTries++;
            }
            while (tryAgainAfterThisManyTries <= 300);  // 30 seconds
            return null;
        }

        /// <summary>
        /// Helper method to validate filename in a try blocked scenario
        /// </summary>
        /// <param name="filePath">File path to the file</param>
        /// <returns>True if file is writeable; false otherwise.</returns>
        private bool isFileWriteable(string filePath)
        {
            try
            {
                // Opening in append mode and closing at once tests write access without changing
                // the file's contents.
                new StreamWriter(filePath, true).Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Helper method to delete a file in a try blocked scenario
        /// </summary>
        /// <param name="fileInfoObj">File information of the file to delete</param>
        private void AttemptToDeleteFile(FileInfo fileInfoObj)
        {
            int tryAgainAfterThisManyTries = 0;
            do
            {
                try
                {
                    // Clearing attributes first lets read-only files be deleted.
                    fileInfoObj.Attributes = FileAttributes.Normal;
                    fileInfoObj.Delete();
                    // Waits until the file is really gone, since a delete can be deferred while
                    // another handle is open; YieldedDelay returning false ends this wait.
                    while (File.Exists(LocalfilePath))
                    {
                        if (!CommonUtils.YieldedDelay(100, AbortAction)) break;
                    }
                    break;
                }
                catch (Exception)
                {
                }
                // Up to 30 attempts 100 ms apart, about 3 seconds, before giving up silently.
                if (!CommonUtils.YieldedDelay(100, AbortAction)) break;
                tryAgainAfterThisManyTries++;
            } while (tryAgainAfterThisManyTries < 30);
        }

        public bool CheckDiskSpace(out ulong size)
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("CheckDiskSpace");
            size = 0;
            // Size source order: caller's advisory value, then a size already learned during this
            // run, then a HEAD request; a size of 0 from a failed lookup is still passed to
            // CommonUtils.HasMoreDiskSpace.
            if (DownloadSizeAdvisory != 0)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Using file size from history");
                size = DownloadSizeAdvisory;
            }
            else
                if (DownloadSize != 0)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Using already established download size");
                size = DownloadSize;
            }
            else
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Obtaining file size from server");
                size = GetFileSizeFromServer(RemoteFileUrl);
            }
            return CommonUtils.HasMoreDiskSpace(size);
        }

        /// <summary>
        /// Method to quickly analyze remote URL certificate and validity of the machine certs, etc.
        /// </summary>
        /// <param name="RemoteFileUrl">Remote File URL to download</param>
        /// <returns>True if pass; false otherwise</returns>
        private bool CheckCertificate(string RemoteFileUrl)
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("CheckCertificate: Begin - IsServerValid=" + IsServerValid.ToString(), DebugLog.IndentType.Indent);
            // The probe runs only once per instance; after one success, later runs skip the
            // network check.
            if (!IsServerValid)
            {
                if (GetFileSizeFromServer(RemoteFileUrl) > 0) IsServerValid = true;
            }
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("CheckCertificate: Returning IsServerValid=" + IsServerValid.ToString(), DebugLog.IndentType.Outdent);
            return IsServerValid;
        }

        /// <summary>
        /// Method to quickly determine the remote file size by doing a http head request to the ftp server.
        /// </summary>
        /// <param name="RemoteFileUrl"></param>
        /// <returns>Returns size of the remote file</returns>
        private ulong GetFileSizeFromServer(string RemoteFileUrl)
        {
            ulong size = 0;
            // Without internet no request is made, ErrorCode becomes DIA_NoInet and 0 is returned,
            // which CheckCertificate treats as a failed server check.
            if (CommonUtils.IsInternetConnected())
            {
                try
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Calling GetFileSizeFromHEADRequst");
                    size = GetFileSizeFromHEADRequst(RemoteFileUrl);
                    if (size > 0) IsServerValid = true;
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception: " + ex.Message);
                    ErrorCode = "DIA_GFS_Ex2";
                }
            }
            else
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("No Internet detected");
                ErrorCode = "DIA_NoInet";
            }
            return size;
        }

        /// <summary>
        /// Helper method to get resulting file size from URL http HEAD request
        /// </summary>
        /// <param name="RemoteFileUrl">Remote File URL to download</param>
        /// <returns>Size of header response if occurs; 0 otherwise</returns>
        private ulong GetFileSizeFromHEADRequst(string RemoteFileUrl)
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Enter GetFileSizeFromHEADRequst");
            ulong size = 0;
            // Only https URLs are probed; anything else returns 0 with DIA_Prot, which makes the
            // whole download fail server validation.
            if (RemoteFileUrl.ToLower().StartsWith("https"))
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(RemoteFileUrl);
                req.Proxy = WebRequest.DefaultWebProxy;
                req.Method = "HEAD";
                req.Credentials = CredentialCache.DefaultCredentials;
                // The scope records certificate validation problems for this request; after the
                // request its ErrorType, if set to 1 to 4, replaces whatever ErrorCode the request
                // itself set.
                ServerCertificateValidationScope scope = new ServerCertificateValidationScope(req);
                using (scope)
                {
                    try
                    {
                        HttpWebResponse httpResonse = (HttpWebResponse)req.GetResponse();
                        // Something to point out here, when we get this HTTP response, 
                        // the remote server is using something called Transfer-Encoding chunks.
                        // As such, this response is not actually capable of retrieving a CONTENT-Length
                        // with the .GetResponseHeader(). Instead it has to be retrieved directly from
                        // HttpWebResponse.ContentLength
                        size = httpResonse.ContentLength > 0 ? (ulong)httpResonse.ContentLength : 0;  // -1: length not given
                        httpResonse.Close();
                    }
                    catch (WebException ex)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("WebException - Status code: " + ((int)ex.Status));
                        // Uses the numeric WebExceptionStatus, not an HTTP status, so a name
                        // resolution failure is reported as WEX_1.
                        ErrorCode = "WEX_" + ((int)ex.Status);
                    }
                    catch (Exception exc)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage(exc.Message);
                        ErrorCode = "DIA_GFS_Ex1";
                    }
                    switch (scope.ErrorType)
                    {
                        case 1: ErrorCode = "XCF_" + scope.X509ChainStatusFlagsError.ToString(); break;
                        case 2: ErrorCode = "POL_" + scope.PolicyError.ToString(); break;
                        case 3: ErrorCode = "DIA_Subj"; break;
                        case 4: ErrorCode = "DIA_CEx"; break;
                    }
                }
                scope = null;
            }
            else
            {
                ErrorCode = "DIA_Prot";
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("ErrorCode = " + ErrorCode);
            }
            return size;
        }

        /// <summary>
        /// Method to capture telemtry of all applicable data tracking items
        /// </summary>
        /// <param name="errorCode">The status to log</param>
        private void SendFTPTracking(string errorCode)
        {
            // The lock is held for the whole request, so concurrent completions on one instance
            // send their tracking calls one after the other.
            lock (locker)
            {
                if (CommonUtils.IsInternetConnected())
                {
                    try
                    {
                        // Reports the outcome by repeating a HEAD request to the download URL with
                        // the job ID and status as query parameters.
                        string downloadUrlSend = RemoteFileUrl + "?jobId=" + _downloadGUID + "&status=" + errorCode + FtpTrackingInfo;
                        HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(downloadUrlSend);
                        req.Proxy = WebRequest.DefaultWebProxy;
                        req.Method = "HEAD";
                        req.Credentials = CredentialCache.DefaultCredentials;
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("SendFTPTracking for error = " + downloadUrlSend);
                        // During app shutdown the request is only started, not awaited, so closing
                        // is not held up by the network.
                        if (!_isAppClosing)
                            req.GetResponse().Close();
                        else
                            req.BeginGetResponse(null, null);
                        return;
                    }
                    catch (System.Net.WebException wex)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("SendFTPTracking Exception = " + wex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Performs deeper analysis of assemblies to see if version matches download path specified version.
        /// </summary>
        /// <param name="localFilePath">Local file path</param>
        /// <param name="remoteURL">Remote download URL path</param>
        /// <returns>True if version matches remote path; false otherwise</returns>
        private bool CheckDownloadedFileVersion(string localFilePath, string remoteURL)
        {
            // Applies only to remote file names such as sp12345.exe; any other name passes without
            // reading version data.
            if (Regex.IsMatch(Path.GetFileName(remoteURL), @"^sp\d+.exe$", RegexOptions.IgnoreCase))
            {
                System.Diagnostics.FileVersionInfo localFileVersion = FileVersionInfo.GetVersionInfo(localFilePath);
                // For a matching name, a local file whose major file version is 2 returns false
                // and is rejected; major version 0 passes.
                if (localFileVersion.FileMajorPart != 0)
                { // A package whose file major version part is not 0 is discarded

                    return false;
                }
            }
            return true;
        }

        #region IDisposable Pattern implementation 
        /// <summary>  
        /// Implement IDisposable.  
        /// </summary> 
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Raising TimerSync first keeps a tick that fires during disposal from doing work.
            if (jobTimer != null)
            {
                TimerSync = true;
                jobTimer.Dispose();
                jobTimer = null;
            }
            if (webclient != null)
            {
                webclient.Dispose();
                webclient = null;
            }
        }
        #endregion IDisposable Pattern implementation 

        private void jobTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // System.Timers.Timer can fire a new tick while the last is still running, so an
                // overlapping tick returns here without work.
                if (TimerSync)
                    return;
                TimerSync = true;

                timerCount++;
                // Only BITS downloads are polled for state; WebClient downloads use this tick just
                // to raise progress.
                if (TransferType == 0)
                {
                    bool timeOut = false;
                    BG_JOB_STATE downloadState = BG_JOB_STATE.BG_JOB_STATE_QUEUED;
                    _BG_JOB_PROGRESS downloadProgress = new _BG_JOB_PROGRESS();
                    try
                    {
                        downloadJob.GetState(out downloadState);
                        ErrorCount = 0;
                    }
                    catch (Exception devx)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in OnTimerCheck for GetState: " + devx.Message + devx.StackTrace + " ErrorCount= " + ErrorCount.ToString());
                        ErrorCount++;
                        // After 61 consecutive failed reads, about 30 seconds at 500 ms, the job
                        // is treated as failed, which leads below to a WebClient retry.
                        if (ErrorCount > 60)
                        {
                            downloadState = BG_JOB_STATE.BG_JOB_STATE_ERROR;
                            ErrorCode = "DIA_Job";
                        }
                    }


                    switch (downloadState)
                    {
                        case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED:
                            try
                            {
                                downloadJob.GetProgress(out downloadProgress);
                                SetDownloadProgress(downloadProgress.BytesTotal, downloadProgress.BytesTotal, true);
                                // Complete makes BITS commit the transferred file to
                                // LocalfilePath, so the signature check after it sees the final
                                // file.
                                downloadJob.Complete();
                                DownloadStatus = DownloadStatusType.Downloaded;
                                // Only the signature is checked here; RaiseCompletionEvent later
                                // runs the full validation again and turns a failed file into an
                                // error.
                                if (!CommonUtils.IsFileSigned(LocalfilePath, IsInstaller))
                                {
                                    ErrorCode = "DIA_SIG";
                                    DownloadStatus = DownloadStatusType.Failed;
                                    AttemptToDeleteFile(GetFileInfo());    
                                }
                            }
                            catch (Exception docex)
                            {
                                DownloadStatus = DownloadStatusType.Failed;
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception completing download job: " + docex.Message);
                            }
                            break;
                        // The BITS error code is read before the job is cancelled, since
                        // cancelling discards the job and its error.
                        case BG_JOB_STATE.BG_JOB_STATE_ERROR:
                            try
                            {
                                GetErrorCode();
                            }
                            catch (Exception eex)
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetErrorCode: " + eex.Message);
                            }
                            try { downloadJob.Cancel(); }
                            catch { }
                            DownloadStatus = DownloadStatusType.Failed;
                            break;
                        // Progress is reported only while the run is still Downloading, so a
                        // cancel in progress is not overwritten by late updates.
                        case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRING:
                            if (DownloadStatus == DownloadStatusType.Downloading)
                            {
                                downloadJob.GetProgress(out downloadProgress);
                                SetDownloadProgress(downloadProgress.BytesTotal, downloadProgress.BytesTransferred, true);
                                // With timeOutCount 360 this fires after about 180 seconds of
                                // ticks if 100 bytes or fewer have moved, cancels the job and
                                // forces WebClient for the rest of the process.
                                if (timerCount >= timeOutCount && downloadProgress.BytesTransferred <= 100)
                                {
                                    try { downloadJob.Cancel(); }
                                    catch { }
                                    ForceWebClient = true;
                                    timeOut = true;
                                }
                            }
                            break;
                        case BG_JOB_STATE.BG_JOB_STATE_CANCELLED:
                            ErrorCode = "DIA_Cancelled";
                            DownloadStatus = DownloadStatusType.Cancelled;
                            break;
                        // A job still queued after the same tick limit, with 100 bytes or fewer
                        // recorded, gets the same WebClient fallback.
                        case BG_JOB_STATE.BG_JOB_STATE_QUEUED:
                            if (timerCount >= timeOutCount && BytesTransferred <= 100)
                            {
                                try { downloadJob.Cancel(); }
                                catch { }
                                ForceWebClient = true;
                                timeOut = true;
                            }
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("downloadState=" + downloadState.ToString() + "; BITSErrorCount=" + BITSErrorCount.ToString());
                            break;
                    }
                    // A timed-out job is retried with WebClient directly; RaiseCompletionEvent is
                    // not called, so no tracking or completion event is sent for the BITS attempt.
                    if (timeOut)
                    {
                        if (jobTimer != null)
                        {
                            TimerSync = true;
                            jobTimer.Stop();
                            jobTimer.Dispose();
                            jobTimer = null;
                        }
                        TransferType = 1; // switch to webclient
                        DownloadByWebClient();
                    }
                    else if (downloadState == BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED || downloadState == BG_JOB_STATE.BG_JOB_STATE_ERROR || downloadState == BG_JOB_STATE.BG_JOB_STATE_CANCELLED)
                    {
                        if (jobTimer != null)
                        {
                            TimerSync = true;
                            jobTimer.Stop();
                            jobTimer.Dispose();
                            jobTimer = null;
                        }
                        // The BITS error count is read only for the debug log.
                        if (DebugLog.IsDebug)
                        {
                            try
                            {
                                downloadJob.GetErrorCount(out BITSErrorCount);
                            }
                            catch (Exception gex)
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception calling GetErrorCount: " + gex.Message);
                            }
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("download job finished, downloadState=" + downloadState.ToString() + "; BITSErrorCount=" + BITSErrorCount.ToString());
                        }
                        // A failed BITS job is retried with WebClient instead of being reported;
                        // ErrorCode is cleared so the BITS error does not carry into the new
                        // attempt.
                        if (downloadState == BG_JOB_STATE.BG_JOB_STATE_ERROR)
                        {
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Could not obtain BITS job status for first 30 seconds or BITS failed, switching to webclient download");
                            ErrorCode = "";
                            TransferType = 1; // switch to webclient
                            DownloadByWebClient();
                        }
                        else
                        {
                            // Transferred and cancelled jobs end here, and RaiseCompletionEvent
                            // decides between complete, cancel and error.
                            RaiseCompletionEvent();
                        }
                    }
                }
                else
                {
                    // WebClient's own handler records bytes without raising events, so subscribers
                    // receive WebClient progress at this 500 ms rate, once both size and bytes are
                    // known.
                    if (DownloadSize > 0 && BytesTransferred > 0)
                        SetDownloadProgress(DownloadSize, BytesTransferred, true);
                }
            }
            catch (Exception ex)
            {
                ErrorText = "Exception in OnTimerCheck: " + ex.Message;
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage(ErrorText);
            }
            finally
            {
                // Always cleared so the next tick can run, even after a tick that stopped and
                // disposed the timer.
                TimerSync = false;
            }
        }

        private void GetErrorCode()
        {
            // Skipped when the status is already Failed so that an earlier, more specific code is
            // not replaced.
            if (DownloadStatus != DownloadStatusType.Failed)
            {
                Bits.IBackgroundCopyError bitsError;
                downloadJob.GetError(out bitsError);
                BG_ERROR_CONTEXT errorContext;
                int errorCode;
                bitsError.GetError(out errorContext, out errorCode);
                // The HRESULT is written as lowercase hex; a negative value prints in two's
                // complement, so -1 would give BIT_ffffffff.
                ErrorCode = "BIT_" + errorCode.ToString("x");
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("GetErrorCode: " + ErrorCode);
            }
        }

        private void DownloadByWebClient()
        {
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("TransferType = " + TransferType.ToString());
            // Does nothing unless TransferType is 1, which lets the starter thread call it on
            // every path.
            if (TransferType == 1)
            {
                try
                {
                    DownloadStatus = DownloadStatusType.Downloading;
                    DownloadStart = System.DateTime.Now;
                    // BITS state is discarded, including the shared manager, so the timer's BITS
                    // branch is not used and a later BITS attempt starts clean.
                    downloadJob = null;
                    DownloadJobId = Guid.Empty;
                    bcm = null;
                    // A fresh GUID is sent as the jobId so the WebClient attempt can be tracked
                    // separately from any BITS job.
                    _downloadGUID = Guid.NewGuid().ToString();
                    string downloadUrl = RemoteFileUrl + "?jobId=" + _downloadGUID + FtpTrackingInfo;
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Webclient Download URL = " + downloadUrl);
                    Uri downloadURI = new Uri(downloadUrl);
                    webclient = new WebClient();
                    // Progress and completion come back on these handlers; completion ends in
                    // RaiseCompletionEvent.
                    webclient.DownloadProgressChanged += OnFileDownloadProgressChanged;
                    webclient.DownloadFileCompleted += OnFileDownloadComplete;
                    webclient.DownloadFileAsync(downloadURI, LocalfilePath);
                }
                catch (WebException ex)
                {
                    // For a WebException the HTTP status name, such as NotFound, becomes the error
                    // code and the status is left unchanged.
                    HttpWebResponse resp = (HttpWebResponse)ex.Response;
                    ErrorCode = resp.StatusCode.ToString();
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception initiating download: " + ex.Message);
                    DownloadStatus = DownloadStatusType.Failed;
                    // Any other exception while starting the transfer is reported through
                    // OnDownloadComplete with status Failed, without a tracking request.
                    OnDownloadComplete(this, null);
                }
            }
        }
    } // WebDownloaderInstaller
} // namespace SolutionsFrameworkService.ELRITRA.Models
