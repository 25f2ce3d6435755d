using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using HP.SupportFramework.Common.Utilities;
using SolutionsFrameworkService.ELRITRA.Controls;
using SolutionsFrameworkService.ELRITRA.Models;
using SolutionsFrameworkService.ELRITRA.Properties;
using SolutionsFrameworkService.ELRITRA.Resources.Controls;
using SolutionsFrameworkService.ELRITRA.Utils;
using SolutionsFrameworkService.ELRITRA.ViewModels;
using CommandLineParser = SolutionsFrameworkService.ELRITRA.Utils.CommandLineParser;

namespace SolutionsFrameworkService.ELRITRA.Views
{
    internal partial class frmMain : Form
    {
        #region Private Fields
        DateTime appStartTime = DateTime.Now;
        List<WebDownloaderVM> downloadVMList;
        string ErrorText = string.Empty;

        bool isFirstTime = true;
        bool startupProcessXml = true;

        /// <summary>
        /// -1 means no answer yet; 0, 1 and 2 mean yes, no and unsure.
        /// </summary>
        int FeedbackResponse = -1;
        string FeedbackComment = string.Empty;

        NamedPipeServerStream pipeServer;
        static Mutex singleInstanceMutex;
        List<string[]> UrlRequests;
        #endregion

        /// <summary>
        /// When true, FormClosing skips the exit prompt and runs ExitRoutine.
        /// </summary>
        internal bool IsFormCloseNow;
        internal bool IsAnyInstalling;
        /// <summary>
        /// Mirrored as InstallAll under Properties in the data file so it survives a restart.
        /// </summary>
        internal bool IsInstallAll;
        /// <summary>
        /// Set by SessionEnding, a /Restart received over the pipe, or a shutdown close reason.
        /// </summary>
        internal bool IsWindowsEnding;
        bool AllDownloaded;
        bool ShowFeedback;
        /// <summary>
        /// True when this process does not own the session: it registered, unregistered or
        /// forwarded to a running instance. It is also set once the report has been sent.
        /// </summary>
        bool ReportSent;
        frmFeedback feedbackForm;
        bool IsFeedbackObtained;
        #region Constructor
        internal frmMain()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        /// <summary>
        /// CommonUtils.InitFolders runs before the instance check; CreateDownloadRequest also calls
        /// it when ProcessOwnerSID is still null, and that SID is used for the process count and
        /// the mutex name. Only the first instance that bootstraps from an existing data file shows
        /// the window; every other path closes the form straight away.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            ntiSysTray.Visible = false;
            ntiSysTray.Click += ntiSysTray_Click;

            CommonUtils.InitFolders();

            bool isPreviousInstaceRunning = IsPreviousInstanceRunning();
            bool showForm = false;

            DebugLog.Init("ELRITRA", false, isPreviousInstaceRunning);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("============Begin " + Application.ProductName + " v" + Application.ProductVersion + "============", DebugLog.IndentType.None);
            }
            CommandLineParser parser = new CommandLineParser();
            var args = Environment.GetCommandLineArgs();
            parser.ParseCommandLine(args);
            // Must be set before the branches. It decides whether the command line becomes a new
            // request and whether the data file is processed immediately.
            IsRestartFromRunOnce = parser.IsRestartFromRunOnce;
            if (parser.Register)
            {
                CustomProtocol.RegisterUrlProtocol(CommonUtils.ELRITRAProcess, CommonUtils.ELRITRAProcessFile);
                CustomProtocol.RegisterUrlProtocol(CommonUtils.ELRITRAProcess + "2", CommonUtils.ELRITRAProcessFile);
                ReportSent = true; // registering leaves the session's data file alone
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(CustomProtocol.DebugLog, DebugLog.IndentType.None);
                }
            }
            else if (parser.Unregister)
            {
                CustomProtocol.UnregisterUrlProtocol(CommonUtils.ELRITRAProcess, CommonUtils.ELRITRAProcessFile);
                CustomProtocol.UnregisterUrlProtocol(CommonUtils.ELRITRAProcess + "2", CommonUtils.ELRITRAProcessFile);
                // As with registering, this keeps ExitRoutine from sending the report, deleting
                // the data file or removing the RunOnce value.
                ReportSent = true;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(CustomProtocol.DebugLog, DebugLog.IndentType.None);
                }
            }
            else if (isPreviousInstaceRunning)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("First instance exists, so writing to pipe", DebugLog.IndentType.None);
                }
                // Each of the 3 attempts waits up to 5000 ms to connect and then 500 ms after a
                // failure, so in the worst case this instance closes after about 16.5 s.
                WriteToELRITRAPipe(args, 5000);
                ReportSent = true; // the running window owns the session and its data file
            }
            else
            {
                // A RunOnce launch carries only /Restart, so no request is written and the data
                // file from the interrupted session is replayed.
                if (!IsRestartFromRunOnce)
                {
                    CreateDownloadRequest(parser);
                }

                string dataFile = CommonUtils.ELRITRADataXmlFile;
                // With no data file, showForm stays false and the form closes; ReportSent is still
                // false, so ExitRoutine goes on to SendReport.
                if (File.Exists(dataFile))
                {
                    Icon = Properties.Resources.HPSA_updater;
                    ntiSysTray.Icon = new Icon(Properties.Resources.HPSA_updater, SystemInformation.SmallIconSize);
                    lnkDownloads.ForeColor = ColorTranslator.FromHtml("#007DBA");
                    lnkFeedback.ForeColor = ColorTranslator.FromHtml("#007DBA");
                    btnClose.ForeColor = ColorTranslator.FromHtml("#007DBA");
                    if (BootStrapper())
                    {
                        showForm = true;
                    }
                }
            }
            if (showForm)
            {
                // Only the instance that shows the window listens on the pipe.
                ListenForPipeRequests();

                // The restart path builds rows at once; the normal path leaves that to the first
                // Activated event through startupProcessXml.
                if (IsRestartFromRunOnce)
                {
                    ProcessXmlData();
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("enabling timer in load", DebugLog.IndentType.None);
                    }
                    tmrRefresh.Interval = 300;
                    tmrRefresh.Enabled = true;
                }
            }
            else
            {
                // Setting the flag before Close makes FormClosing skip the exit prompt and go
                // straight to ExitRoutine.
                IsFormCloseNow = true;
                Close();
            }
        }
        private void ntiSysTray_Click(object sender, EventArgs e)
        {
            var arg = e as MouseEventArgs;
            if (arg != null)
            {
                if ((arg.Button == MouseButtons.Left) && (WindowState == FormWindowState.Minimized))
                {
                    WindowState = FormWindowState.Normal;
                }
            }
        }
        private void frmMain_Activated(object sender, EventArgs e)
        {
            if (isFirstTime)
            {
                ntiSysTray.Visible = true;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("First time activation, adjusting Button widths", DebugLog.IndentType.None);
                }
                isFirstTime = false;
                WindowForeground.BringToFront(this);
                AdjustButtonWidth();
                if (startupProcessXml)
                {
                    ProcessXmlData();
                }
            }
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("form closing, IsWindowsEnding=" + IsWindowsEnding.ToString() +
                    "; e.CloseReason=" + e.CloseReason.ToString(), DebugLog.IndentType.None);
            }

            // At session end the prompt is skipped and the form always closes.
            if (IsWindowsEnding || (e.CloseReason == CloseReason.WindowsShutDown))
            {
                IsWindowsEnding = true;
                IsFormCloseNow = true;
            }
            if (!IsFormCloseNow)
            {
                if (AllDownloaded)
                {
                    IsFormCloseNow = true;
                    // A visible feedback panel means every install is complete and feedback is
                    // already on screen, so no separate dialog is requested.
                    if (!tblFeedback.Visible) ShowFeedback = true;
                }
                else
                {
                    ExitPrompt exitPrompt = new ExitPrompt();
                    Localization.Instance.SetRTLMode(exitPrompt);
                    exitPrompt.Text = Text;
                    exitPrompt.Icon = Icon;
                    // Cancel keeps the window, Yes closes it, and No hides it to the tray while
                    // downloads continue.
                    switch (exitPrompt.ShowDialog())
                    {
                        case DialogResult.Cancel:
                            e.Cancel = true;
                            break;
                        case DialogResult.Yes:
                            IsFormCloseNow = true;
                            break;
                        case DialogResult.No:
                            e.Cancel = true;
                            SetNotifyBalloon(5, ntiSysTray.Text, ToolTipIcon.Info);
                            Visible = false;
                            break;
                    }
                }
            }
            if (IsFormCloseNow)
            {
                // ExitRoutine can show the modal feedback dialog. The pipe stays open and the
                // mutex held until it returns.
                ExitRoutine(e);

                // Nulling the field is what makes WaitForConnectionCallBack return without
                // re-listening when the pending wait completes on Close.
                if (pipeServer != null) pipeServer.Close(); pipeServer = null;
                try
                {
                    if (singleInstanceMutex != null)
                    {
                        // ReleaseMutex throws when the calling thread does not own the mutex. That
                        // is the case when IsPreviousInstanceRunning opened an existing one
                        // instead of creating it, and the catch below absorbs it.
                        singleInstanceMutex.ReleaseMutex();
                        singleInstanceMutex = null;
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception releasing mutex: " + ex.Message, DebugLog.IndentType.None);
                    }
                }
            }
        }

        #region Pipe Communications
        /// <summary>
        /// pipe server listening
        /// </summary>
        public void ListenForPipeRequests()
        {
            // One server instance, inbound only. Each connection disposes its server and the
            // callback calls this method again, so one client is served at a time. Buffer sizes of
            // 0 leave the sizes to the system.
            bool error = false;
            try
            {
                // only processes running as the current user may connect
                PipeSecurity pipeSecurity = new PipeSecurity();
                try
                {
                    using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
                    {
                        pipeSecurity.AddAccessRule(new PipeAccessRule(currentIdentity.User,
                                                                      PipeAccessRights.FullControl,
                                                                      AccessControlType.Allow));
                    }
                }
                catch (Exception)
                {
                    pipeSecurity = null; // no ACL where the platform can't build one (Mono)
                }
                // PipeOptions.Asynchronous required
                pipeServer = new NamedPipeServerStream(CommonUtils.ELRITRAPipeName,
                                                       PipeDirection.In,
                                                       1,
                                                       PipeTransmissionMode.Byte,
                                                       PipeOptions.Asynchronous,
                                                       0,
                                                       0,
                                                       pipeSecurity);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Wait for a connection", DebugLog.IndentType.None);
                }
                // The server itself is passed as state so the callback uses this exact instance.
                pipeServer.BeginWaitForConnection(WaitForConnectionCallBack, pipeServer);
            }
            catch (Exception ex)
            {
                error = true;
                ErrorText = "Exception in ListenForPipeRequests: " + ex.Message;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(ErrorText, DebugLog.IndentType.None);
                }
            }
            finally
            {
                // After a failure here nothing listens, and later instances give up after their
                // write retries.
                if (error)
                    if (pipeServer != null) pipeServer.Close();
            }
        }
        /// <summary>
        /// callback called after BeginWaitForConnection
        /// </summary>
        /// <param name="iar"></param>
        private void WaitForConnectionCallBack(IAsyncResult iar)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("WaitForConnectionCallBack", DebugLog.IndentType.None);
            }
            // FormClosing and Dispose set the field to null before the pending wait completes.
            // Closing the stream ends the wait and lands here, and returning early stops a new
            // listener from being created on a closing form.
            if (pipeServer == null)
            {
                return;
            }
            string[] receivedData = null;
            try
            {

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Get the pipe", DebugLog.IndentType.None);
                }
                // Get the pipe
                NamedPipeServerStream server = pipeServer = (NamedPipeServerStream)iar.AsyncState;
                try
                {
                    // End waiting for the connection
                    pipeServer.EndWaitForConnection(iar);
                    // The whole message must fit in one Read of at most MaxUrlLength bytes. Bytes
                    // the client wrote beyond that are not consumed.
                    var buffer = new byte[CommonUtils.MaxUrlLength];

                    // Read the incoming message
                    int size = pipeServer.Read(buffer, 0, CommonUtils.MaxUrlLength);

                    // Convert byte buffer to string
                    // The problem with this is FilePath will contain 0's that are in the string, so padding has to be 
                    // checked either here or when parsing
                    string stringData = Encoding.ASCII.GetString(buffer, 0, buffer.Length).Substring(0, size);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("stringData received=" + stringData, DebugLog.IndentType.None);
                    }

                    // Reverses the sender's join. Args ["a","b"] are sent as "a\r\nb&Caller=P" and
                    // arrive as ["a","b&Caller=P"]; the caller name stays attached to the last
                    // argument.
                    receivedData = stringData.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    // The RunOnce entry launches the program with /Restart. If an instance is
                    // already running, that launch forwards /Restart here, and the running window
                    // treats it as session end: it closes and no new listener is started.
                    if (stringData.Contains("/Restart"))
                    {
                        IsWindowsEnding = true;
                    }
                }
                finally
                {
                    if (server != null)
                        ((IDisposable)server).Dispose();
                }
            }
            catch (Exception ex)
            {
                ErrorText = "Exception in WaitForConnectionCallBack: " + ex.Message;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(ErrorText, DebugLog.IndentType.None);
                }
            }
            finally
            {
                if (pipeServer != null) pipeServer.Close();
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ListenForPipeRequests", DebugLog.IndentType.None);
            }
            // The next listener is started before this request is handed to the UI thread, so
            // another instance can connect while this one is processed.
            if (!IsWindowsEnding) ListenForPipeRequests();
            try
            {
                // Invoke blocks this pool thread until the UI thread has run the delegate. It
                // throws once the form handle is gone, which ends the callback silently.
                this.Invoke(
                    new Action(
                        () =>
                        {
                            if (IsWindowsEnding)
                            {
                                this.Close();
                                return;
                            }
                            if (receivedData != null)
                            {
                                // IsFeedbackShown is set while ExitRoutine holds the modal
                                // feedback dialog during closing. Requests arriving then are not
                                // queued; the dialog is brought forward instead.
                                if (IsFeedbackShown)
                                {
                                    WindowForeground.BringToFront(feedbackForm);
                                    Visible = false;
                                    return;
                                }
                                // Requests are queued and handled on a timer, not here, so that
                                // data-file writes and row creation run from one place on the UI
                                // thread.
                                SetupTimerForCreateDownloadRequest(receivedData);
                            }
                        }
                        ));
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Writes the command line to the pipe of the already running instance,
        /// retrying a few times before giving up
        /// </summary>
        /// <param name="args"></param>
        /// <param name="timeout"></param>
        public void WriteToELRITRAPipe(string[] args, int timeout = 5000)
        {
            // write out attempts before giving up
            for (int i = 0; i < 3; i++)
            {
                // Up to 3 attempts, 500 ms apart. The loop leaves after the first complete write.
                // The arguments are joined with CRLF and the parent process name is appended to
                // the last one.
                try
                {
                    using (var pipeClient = new NamedPipeClientStream(".",
                                                                      CommonUtils.ELRITRAPipeName,
                                                                      PipeDirection.Out,
                                                                      PipeOptions.WriteThrough))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Connecting to server pipe", DebugLog.IndentType.None);
                        }
                        pipeClient.Connect(timeout);
                        string stringMessage = string.Join("\r\n", args) + "&Caller=" +
                                               ProcessAPI.GetParentProcessName();
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("sending " + stringMessage, DebugLog.IndentType.None);
                        }
                        // ASCII turns any non-ASCII character into '?'. The encoded message must
                        // fit in the server's MaxUrlLength read.
                        var data = Encoding.ASCII.GetBytes(stringMessage);
                        pipeClient.Write(data, 0, data.Length);
                        pipeClient.Close();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in WriteToELRITRAPipe, attempt " + i + ": " + ex.Message, DebugLog.IndentType.None);
                    }
                    Thread.Sleep(500);
                }
            }
        }

        #endregion

        #endregion

        #region Methods
        bool IsFeedbackShown;
        /// <summary>
        /// Returns true only when the data file loads, its first entry has a title or a URL-derived
        /// name, and Properties holds a SessionID. On that path it localizes the UI, registers the
        /// RunOnce restart, hooks SessionEnding and creates downloadVMList. Any exception returns
        /// false and is kept in ErrorText.
        /// </summary>
        private bool BootStrapper()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("BootStrapper entered", DebugLog.IndentType.Indent);
            }
            bool result = false;
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("IsRestartFromRunOnce=" + IsRestartFromRunOnce.ToString(), DebugLog.IndentType.None);
                }
                XmlDocument elritraDataXmlDoc = null;

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("loading ELRITRADataXmlFile to look for first valid download request",
                        DebugLog.IndentType.None);
                }
                XmlUtils.LoadOrSaveXMLDoc(ref elritraDataXmlDoc, CommonUtils.ELRITRADataXmlFile);
                // Only the first ELRITRAFile entry is checked. If there is none, the null
                // dereference goes to the catch below and BootStrapper returns false.
                XmlNode elritraFileNode = elritraDataXmlDoc.DocumentElement.SelectSingleNode("ELRITRAFiles/ELRITRAFile");
                string firstFileTitle = elritraFileNode.SelectSingleNode("FileTitle").InnerText;
                if (firstFileTitle == string.Empty)
                {
                    string tmpUrl = elritraFileNode.SelectSingleNode("DownloadUrl").InnerText;
                    // Uses the last path segment when no title was stored: "a/b/setup.exe" gives
                    // "setup.exe". A URL ending in '/' gives an empty title and is treated as no
                    // valid request.
                    firstFileTitle = tmpUrl.Substring(tmpUrl.LastIndexOf("/") + 1);
                }
                if (firstFileTitle == string.Empty)
                {
                    //getting blank node as an artifact, no valid download requests found in xml
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("No valid download requests found in xml", DebugLog.IndentType.None);
                    }
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("First valid file to download: " + firstFileTitle, DebugLog.IndentType.None);
                    }

                    // result is set only inside this branch. If Localization was already
                    // initialized, BootStrapper returns false and the form is not shown.
                    if (!Localization.Initialized)
                    {
                        XmlNode propertiesNode = elritraDataXmlDoc.DocumentElement.SelectSingleNode("Properties");

                        // A data file without a SessionID under Properties is not treated as a
                        // session, and the form is not shown.
                        if (propertiesNode.SelectSingleNode("SessionID") != null)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Looking for lang country", DebugLog.IndentType.None);
                            }
                            string lang = "en";
                            string country = "us";

                            if (propertiesNode != null)
                            {
                                XmlNode langNode = propertiesNode.SelectSingleNode("Language");
                                if (langNode != null)
                                {
                                    lang = langNode.InnerText.ToLower();
                                }
                                XmlNode countryNode = propertiesNode.SelectSingleNode("Country");
                                if (countryNode != null)
                                {
                                    country = countryNode.InnerText;
                                }
                            }
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Lang=" + lang + " country=" + country, DebugLog.IndentType.None);
                            }
                            XmlNode FeedbackResponseNode = propertiesNode.SelectSingleNode("FeedbackResponse");
                            XmlNode FeedbackCommentNode = propertiesNode.SelectSingleNode("FeedbackComment");
                            // Both nodes must be present. CreateDownloadRequest writes them empty;
                            // Convert.ToInt16 then throws, and FeedbackResponse stays -1 (no
                            // answer yet). A value outside the Int16 range behaves the same way.
                            if (FeedbackResponseNode != null && FeedbackCommentNode != null)
                            {
                                try
                                {
                                    FeedbackResponse = Convert.ToInt16(FeedbackResponseNode.InnerText);
                                }
                                catch
                                {

                                }
                                FeedbackComment = FeedbackCommentNode.InnerText;
                            }

                            Localization.Instance.Initialize(lang, country);
                            //Initialize Application Title from Translation XML
                            Text = Localization.Instance.GetTranslationFromKey("App_Title");
                            // When the translated title begins with the prefix tested here, the
                            // label shows the subtitle key instead; otherwise it repeats the
                            // title.
                            if (Text.StartsWith("HP"))
                            {
                                lblTitle.Text = Localization.Instance.GetTranslationFromKey("App_SubTitle");
                            }
                            else
                            {
                                lblTitle.Text = Text;
                            }
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Localizing UI elements", DebugLog.IndentType.None);
                            }
                            Localization.Instance.SetRTLMode(this);
                            btnAction.Text = Localization.Instance.GetTranslationFromKey("Button_Install");
                            btnInstallAll.Text = Localization.Instance.GetTranslationFromKey("Button_InstallAll");
                            // AdjustButtonWidth later overwrites both MinimumSize values on first
                            // activation.
                            btnAction.MinimumSize = btnInstallAll.Size;
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("btnInstall.Size: " + btnAction.Size.Width.ToString() + "; " + btnAction.Size.Height.ToString(), DebugLog.IndentType.None);
                            }
                            lnkDownloads.Text = Localization.Instance.GetTranslationFromKey("Link_DownloadsFolder");
                            lnkFeedback.Text = Localization.Instance.GetTranslationFromKey("Link_ProvideFeedback");
                            mnuExit.Text = Localization.Instance.GetTranslationFromKey("SysTrayMenu_Exit");
                            mnuOpen.Text = Localization.Instance.GetTranslationFromKey("SysTrayMenu_Open");
                            lblStatus.Text = Localization.Instance.GetTranslationFromKey("ProgressStatus_Initializing") + " " + firstFileTitle;
                            lblOverallStatus.Text = Localization.Instance.GetTranslationFromKey("App_Header_SwDownloading_one");
                            btnClose.Text = Localization.Instance.GetTranslationFromKey("Link_CloseWindow");
                            btnClose.Click += btnClose_Click;
                            lblCloseTitle.Text = Localization.Instance.GetTranslationFromKey("App_Header_ClosePrompt");
                            lblCloseDesp.Text = Localization.Instance.GetTranslationFromKey("App_Footer_disclaimer");

                            try
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("Setting up fail safe app execution point at startup for current user", DebugLog.IndentType.None);
                                }
                                // If the session is cut short by logoff or reboot, this makes
                                // Windows start the program once at next logon with /Restart so
                                // the saved data file is replayed. Windows removes a RunOnce value
                                // before running it, and a normal close removes it in ExitRoutine.
                                using (var key = Registry.CurrentUser.CreateSubKey(runOnceKey))
                                    if (key != null) key.SetValue(Application.ProductName, "\"" + Application.ExecutablePath + "\" /Restart");
                            }
                            catch (Exception ex)
                            {
                                ErrorText = "Exception setting RunOnce: " + ex.Message;
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage(ErrorText, DebugLog.IndentType.None);
                                }
                            }

                            SystemEvents.SessionEnding += SystemEvents_SessionEnding;

                            downloadVMList = new List<WebDownloaderVM>();
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorText = "Exception in BootStrapper: " + ex.Message;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(ErrorText + "\r\n" + ex.StackTrace, DebugLog.IndentType.None);
                }
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("BootStrapper exiting, returning " + result.ToString(), DebugLog.IndentType.Outdent);
            }

            return result;
        }
        bool tmrCreateDownloadRequestEntered;
        /// <summary>
        /// Called on the UI thread through Invoke. The queue is created on first use; a timer that
        /// is already running keeps its interval.
        /// </summary>
        void SetupTimerForCreateDownloadRequest(string[] receivedData)
        {
            if (UrlRequests == null)
            {
                UrlRequests = new List<string[]>();
            }
            // Contains compares array references, so every received array counts as a new entry.
            if (!UrlRequests.Contains(receivedData))
            {
                lock (UrlRequests)
                {
                    UrlRequests.Add(receivedData);
                }
            }
            if (!tmrCreateDownloadRequest.Enabled)
            {
                tmrCreateDownloadRequest.Interval = 500;
                tmrCreateDownloadRequest.Enabled = true;
            }
        }
        /// <summary>
        /// With no parser, a row is built for every entry in the data file (startup or restart).
        /// With a parser, rows are built only for that request's URLs. The return value is
        /// inverted: an exception sets result, so the method returns false only on failure.
        /// </summary>
        private bool ProcessXmlData(CommandLineParser parser = null)
        {
            // Cleared first so the first Activated event does not process the file a second time.
            startupProcessXml = false;
            bool result = false;
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ProcessXmlData entered" + (parser == null ? string.Empty : ", parser.RemoteFiles.Count=" + parser.RemoteFiles.Count.ToString()), DebugLog.IndentType.Indent);
            }
            try
            {
                XmlDocument elritraDataXmlDoc = null;

                XmlUtils.LoadOrSaveXMLDoc(ref elritraDataXmlDoc, CommonUtils.ELRITRADataXmlFile);
                if (parser == null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("metadata file is loaded, enumerating entries", DebugLog.IndentType.None);
                    }

                    foreach (XmlNode elritraFileNode in elritraDataXmlDoc.DocumentElement.SelectSingleNode("ELRITRAFiles").ChildNodes)
                    {
                        CreateDownloader(elritraFileNode);
                    }
                    SetInstallAllButtonState();
                    IsInstallAll = GetInstallAllFromXmlData(elritraDataXmlDoc);
                }
                else
                {
                    foreach (CommandLineParser.RemoteFile remoteFile in parser.RemoteFiles)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("metadata file is loaded, checking for entry for " + remoteFile.RemoteFileURL, DebugLog.IndentType.None);
                        }
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Full xml: " + elritraDataXmlDoc.OuterXml, DebugLog.IndentType.None);
                        }
                        XmlNode elritraFileNode = elritraDataXmlDoc.DocumentElement.SelectNodes("ELRITRAFiles/ELRITRAFile/DownloadUrl").Cast<XmlNode>().FirstOrDefault(url => url.InnerText.ToLower() == remoteFile.RemoteFileURL.ToLower())?.ParentNode;
                        if (elritraFileNode != null)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Forcing foreground", DebugLog.IndentType.None);
                            }
                            WindowForeground.BringToFront(this);
                            CreateDownloader(elritraFileNode);
                            SetInstallAllButtonState();
                        }
                    }
                }
                if (IsRestartFromRunOnce)
                {
                    PostRebootProcessor();
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Forcing foreground", DebugLog.IndentType.None);
                    }
                    WindowForeground.BringToFront(this);
                    tmrRefresh.Interval = 300;
                    tmrRefresh.Enabled = true;
                }
                // With more than one row, the header switches to its plural form and the first
                // button loses its red style.
                if (downloadVMList.Count > 1)
                {
                    lblOverallStatus.Text = Localization.Instance.GetTranslationFromKey("App_Header_SwDownloading_more");
                    btnAction.IsRedButton = false;
                }
            }
            catch (Exception ex)
            {
                ErrorText = "Exception in ProcessXmlData: " + ex.Message;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(ErrorText + "\r\n" + ex.StackTrace, DebugLog.IndentType.None);
                }
                result = true;
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ProcessXmlData exiting", DebugLog.IndentType.Outdent);
            }
            return !result;
        }
        /// <summary>
        /// Until the first activation it keeps pulling the visible window forward every 300 ms.
        /// After that it runs once: it stops itself, starts system-info collection and repaints the
        /// progress bars.
        /// </summary>
        private void tmrRefresh_Tick(object sender, EventArgs e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("timer click, isFirstTime=" + isFirstTime.ToString(), DebugLog.IndentType.None);
            }
            if (isFirstTime)
            {
                if (Visible)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Forcing foreground", DebugLog.IndentType.None);
                    }
                    WindowForeground.BringToFront(this);
                }
            }
            else
            {
                tmrRefresh.Enabled = false;

                CollectSysInfAsynch();
                WindowForeground.BringToFront(this);

                if ((downloadVMList != null) && (downloadVMList.Count > 0))
                {
                    // A missing user32 library is ignored so the repaint below still runs.
                    try { SendMessage(flpDownloads.Handle, 277, 7, 0); } catch (DllNotFoundException) { }
                    foreach (WebDownloaderVM downloaderVM in downloadVMList)
                    {
                        downloaderVM.ProgressBarStatus.Invalidate();
                    }
                }
            }
        }
        Thread sysInfoThread = null;
        /// <summary>
        /// At most one collection thread per process, because the field is never reset. SendReport
        /// joins it.
        /// </summary>
        private void CollectSysInfAsynch()
        {
            if (sysInfoThread == null)
            {
                sysInfoThread = new Thread(SysInfo.CollectSystemInfo);
                sysInfoThread.Priority = ThreadPriority.BelowNormal;
                sysInfoThread.Start();
            }
        }
        const string runOnceKey = "Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce";

        bool IsRestartFromRunOnce;
        /// <summary>
        /// Creates a downloader for the given entry, or restarts the existing one if it was
        /// cancelled or failed. Each download gets its own row so several can run concurrently.
        /// </summary>
        /// <param name="ELRITRAFileNode"></param>
        private void CreateDownloader(XmlNode ELRITRAFileNode)
        {
            // Rows are matched to entries by URL, ignoring case; if several rows match, the last
            // one wins.
            string tmpUrl = ELRITRAFileNode.SelectSingleNode("DownloadUrl").InnerText;
            
            WebDownloaderVM thisWebDownloaderVM = null;
            foreach (WebDownloaderVM downloaderVM in downloadVMList)
            {
                if (tmpUrl.ToLower() == downloaderVM.Downloader.RemoteFileUrl.ToLower())
                {
                    thisWebDownloaderVM = downloaderVM;
                }
            }
            if (thisWebDownloaderVM != null)
            {
                // An existing row restarts only after cancel, failure or file-not-found. Rows in
                // any other state are left as they are.
                if((thisWebDownloaderVM.Downloader.DownloadStatus == WebDownloaderInstaller.DownloadStatusType.Cancelled)
                    || (thisWebDownloaderVM.Downloader.DownloadStatus == WebDownloaderInstaller.DownloadStatusType.Failed)
                    || (thisWebDownloaderVM.Downloader.DownloadStatus == WebDownloaderInstaller.DownloadStatusType.FileNotFound))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(tmpUrl + " already in the list, status=" + thisWebDownloaderVM.Downloader.DownloadStatus.ToString() + "; restarting download", DebugLog.IndentType.None);
                    }
                    thisWebDownloaderVM.StartDownload(true, IsRestartFromRunOnce);
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(tmpUrl + " already in the list, ignoring", DebugLog.IndentType.None);
                    }
                }
            }
            else
            {
                WebDownloaderVM webDownloader = null;
                // The first row uses the controls already on the form; later rows get cloned
                // controls in a new table.
                if (downloadVMList.Count == 0)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Creating downloader for first item", DebugLog.IndentType.None);
                    }
                    webDownloader = new WebDownloaderVM(this,
                                        ELRITRAFileNode,
                                        btnAction,
                                        pbrStatus,
                                        lblStatus,
                                        lblFileName,
                                        lblOverallStatus);
                }
                else
                {
                    // One row's height is the table height plus its vertical margin. Only the 2nd
                    // and 3rd rows grow the panel and the window's minimum height; further rows
                    // scroll. For a 60 px table with 6 px margin the panel grows by 66, then 132
                    // in total.
                    var flpHeight = tblDownload.Height + tblDownload.Margin.Vertical;
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Window height: " + Height.ToString(), DebugLog.IndentType.None);
                    }
                    if (downloadVMList.Count == 1)
                    {
                        btnInstallAll.Visible = true;
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("downloadVMList.Count: " + downloadVMList.Count.ToString(), DebugLog.IndentType.None);
                    }
                    if (downloadVMList.Count < 3)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Increasing height by " + flpHeight.ToString(), DebugLog.IndentType.None);
                        }
                        flpDownloads.Height += flpHeight;
                        MinimumSize = new Size(MinimumSize.Width, MinimumSize.Height + flpHeight);
                    }
                    SuspendLayout();
                    //Create duplicate controls of the first download row
                    Label tmplblStatus = new Label
                    {
                        Font = lblStatus.Font,
                        ForeColor = lblStatus.ForeColor,
                        Margin = lblStatus.Margin,
                        AutoSize = lblStatus.AutoSize,
                        AutoEllipsis = lblStatus.AutoEllipsis,
                        Dock = lblStatus.Dock,
                        TextAlign = lblStatus.TextAlign,
                        Anchor = lblStatus.Anchor,
                        Text = "Just set something to the lable for auto size.....",
                    };
                    Label tmplblFileName = new Label
                    {
                        Font = lblFileName.Font,
                        Margin = lblFileName.Margin,
                        AutoSize = false,
                        AutoEllipsis = lblFileName.AutoEllipsis,
                        Dock = lblFileName.Dock,
                        TextAlign = lblFileName.TextAlign,
                        Anchor = lblFileName.Anchor,
                        Size = lblFileName.Size,
                    };
                    HPProgressBar tmpPbrStatus = new HPProgressBar
                    {
                        AutoSize = pbrStatus.AutoSize,
                        Size = pbrStatus.Size,
                        AutoSizeMode = pbrStatus.AutoSizeMode,
                        MinimumSize = pbrStatus.MinimumSize,
                        Dock = pbrStatus.Dock,
                        Margin = pbrStatus.Margin,
                    };
                    HPButton tmpbtnInstall = new HPButton
                    {
                        Font = btnAction.Font,
                        Margin = btnAction.Margin,
                        Size = btnAction.Size,
                        AutoSize = btnAction.AutoSize,
                        UseVisualStyleBackColor = btnAction.UseVisualStyleBackColor,
                        TextImageRelation = btnAction.TextImageRelation,
                        IsRedButton = false,
                        Anchor = btnAction.Anchor,
                        Dock = btnAction.Dock,
                    };
                    TableLayoutPanel controlHolder = new TableLayoutPanel
                    {
                        Size = tblDownload.Size,
                        Margin = tblDownload.Margin,
                        AutoSize = tblDownload.AutoSize,
                        AutoSizeMode = tblDownload.AutoSizeMode,
                        Dock = tblDownload.Dock,
                        ColumnCount = tblDownload.ColumnCount,
                        RowCount = tblDownload.RowCount,
                    };
                    controlHolder.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                    controlHolder.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    TableLayoutPanel flpStatus = new TableLayoutPanel
                    {
                        Dock = DockStyle.Fill,
                        ColumnCount = 2,
                        Size = this.flpStatus.Size,
                        AutoSizeMode = this.flpStatus.AutoSizeMode,
                        Anchor = this.flpStatus.Anchor,
                        Margin = this.flpStatus.Margin,
                    };
                    flpStatus.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    flpStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                    flpStatus.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    flpStatus.Controls.Add(tmplblStatus, 0, 0);
                    flpStatus.Controls.Add(tmplblFileName, 1, 0);
                    controlHolder.Controls.Add(flpStatus, 0, 0);
                    controlHolder.Controls.Add(tmpPbrStatus, 0, 1);
                    controlHolder.Controls.Add(tmpbtnInstall, 1, 1);
                    flpDownloads.Controls.Add(controlHolder);

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Creating downloader for 2nd or subsequent item", DebugLog.IndentType.None);
                    }
                    webDownloader = new WebDownloaderVM(this, 
                                        ELRITRAFileNode,
                                        tmpbtnInstall,
                                        tmpPbrStatus,
                                        tmplblStatus,
                                        tmplblFileName,
                                        lblOverallStatus);
                    ResumeLayout(false);
                    PerformLayout();
                }
                // Caps the status text at the progress bar width minus the file-name label width
                // so both fit on one line: 300 - 120 leaves 180.
                webDownloader.ProgressTextLabel.MaximumSize = new Size(webDownloader.ProgressBarStatus.Width - webDownloader.FileTextLabel.Width, webDownloader.ProgressTextLabel.Height);
                // The Tag links the button back to its row for ActionButton_Click.
                webDownloader.ActionButton.Tag = webDownloader;
                webDownloader.ActionButton.Click += ActionButton_Click;
                webDownloader.OnDownloadComplete += webDownloaderVM_OnDownloadComplete;
                webDownloader.OnInstallInit += webDownloaderVM_OnInstallInit;
                webDownloader.OnInstallComplete += webDownloaderVM_OnInstallComplete;
                webDownloader.OnDownloadProgress += webDownloaderVM_OnDownloadProgress;
                AllDownloaded = false;
                // The row is added before StartDownload, so events raised by the start already
                // find it in downloadVMList.
                downloadVMList.Add(webDownloader);
                // Pumps messages so the new row is painted before the download starts. Timer ticks
                // can also run here, hence the guard in tmrCreateDownloadRequest_Tick.
                Application.DoEvents();
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Initiating download", DebugLog.IndentType.None);
                }
                webDownloader.StartDownload(false, IsRestartFromRunOnce);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Download initiated", DebugLog.IndentType.None);
                }
                if (downloadVMList.Count > 1)
                {
                    // Static, and set here only once there is more than one row; nothing here
                    // clears it.
                    WebDownloaderVM.IsMultipleDownload = true;
                }
            }
        }
        private bool CreateDownloadRequestEntered;
        /// <summary>
        /// Merges the parser's URLs into the data file, creating the file with its Properties when
        /// it is missing. A URL already present, ignoring case, keeps its existing entry. Returns
        /// false on any exception; the file is written only at the end, so a failure saves nothing.
        /// </summary>
        internal bool CreateDownloadRequest(CommandLineParser parser)
        {
            // Read by tmrCreateDownloadRequest_Tick, which waits for the next tick while this is
            // true.
            CreateDownloadRequestEntered = true;
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("CreateDownloadRequest entered", DebugLog.IndentType.Indent);
                }
                XmlDocument elritraDataXmlDoc = null;
                XmlNode rootNode = null;
                XmlNode elritraFilesNode = null;

                if (CommonUtils.ProcessOwnerSID == null)
                {
                    CommonUtils.InitFolders();
                }
                if (File.Exists(CommonUtils.ELRITRADataXmlFile))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(CommonUtils.ELRITRADataXmlFile + " already exists", DebugLog.IndentType.None);
                    }
                    XmlUtils.LoadOrSaveXMLDoc(ref elritraDataXmlDoc, CommonUtils.ELRITRADataXmlFile);
                    rootNode = elritraDataXmlDoc.DocumentElement;
                    elritraFilesNode = rootNode.SelectSingleNode("ELRITRAFiles");
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(CommonUtils.ELRITRADataXmlFile + " doesnt exist yet, creaating new", DebugLog.IndentType.None);
                    }
                    elritraDataXmlDoc = new XmlDocument();
                    rootNode = XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "ELRITRAData", null, elritraDataXmlDoc);
                    var node = XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "Properties", null, rootNode);
                    XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "SessionID", CommonUtils.SessionID, node);
                    string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "AppVersion", appVersion, node);
                    string nodeName = "Start";
                    DateTime time = DateTime.Now;
                    //Output Universal Coordinated time (UTC)
                    time = time.ToUniversalTime();
                    XmlUtils.AddXmlNode(ref elritraDataXmlDoc, nodeName, time.ToString("MM/dd/yyyy HH:mm:ss UTC"), node);
                    XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "Language", parser.LC, node);
                    XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "Country", parser.CC, node);
                    // Written empty on purpose; BootStrapper only restores feedback when both
                    // nodes exist.
                    XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "FeedbackResponse", string.Empty, node);
                    XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "FeedbackComment", string.Empty, node);
                    elritraFilesNode = XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "ELRITRAFiles", null, rootNode);
                }
                foreach (CommandLineParser.RemoteFile remoteFile in parser.RemoteFiles)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Checking if passed url already exists in metadata file", DebugLog.IndentType.None);
                    }
                    XmlNode elritraFileNode = elritraFilesNode.SelectNodes("ELRITRAFile/DownloadUrl").Cast<XmlNode>().FirstOrDefault(url => url.InnerText.ToLower() == remoteFile.RemoteFileURL.ToLower());
                    if (elritraFileNode == null)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Passed url doesnt exist in metadata file, creating new entry", DebugLog.IndentType.None);
                        }
                        elritraFileNode = XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "ELRITRAFile", string.Empty, elritraFilesNode);
                        XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "CallingProcess", parser.Caller, elritraFileNode);
                        XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "LaunchPoint", parser.Source, elritraFileNode);
                        XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "DownloadUrl", remoteFile.RemoteFileURL, elritraFileNode);
                        XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "FileTitle", remoteFile.FileTitle, elritraFileNode);
                        // A new entry starts with AttemptType and DownloadStatus at "0".
                        XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "AttemptType", "0", elritraFileNode);
                        XmlUtils.AddXmlNode(ref elritraDataXmlDoc, "DownloadStatus", "0", elritraFileNode);
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Passed url already exists in metadata file, not creating new entry", DebugLog.IndentType.None);
                        }
                    }
                }
                // The document is populated here, so this call writes the merged result back to
                // the data file.
                XmlUtils.LoadOrSaveXMLDoc(ref elritraDataXmlDoc, CommonUtils.ELRITRADataXmlFile);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("CreateDownloadRequest exiting", DebugLog.IndentType.Outdent);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in CreateDownloadRequest: " + ex.Message + "\r\n" + ex.StackTrace, DebugLog.IndentType.None);
                }
                CreateDownloadRequestEntered = false;
                return false;
            }
            CreateDownloadRequestEntered = false;
            return true;
        }
        /// <summary>
        /// determines if another instance of the app is currently running for the current user
        /// </summary>
        /// <returns></returns>
        private bool IsPreviousInstanceRunning()
        {
            // The instance decision rests only on this process count for the owner SID; the mutex
            // does not affect the return value. Any count other than 1, including 0, is reported
            // as another instance running.
            int count = ProcessAPI.GetProcessesCountByNameForUserSID(CommonUtils.ELRITRAProcess, CommonUtils.ProcessOwnerSID);
            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            // The Global\ prefix makes the name visible across sessions, and the owner SID keeps
            // different users from sharing one mutex.
            string mutexName = "Global\\" + CommonUtils.ProcessOwnerSID + "_" + assemblyName;
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Attempting to check existing mutex for " + mutexName, DebugLog.IndentType.None);
            }
            bool createdNew = false;
            try
            {
                singleInstanceMutex = Mutex.OpenExisting(mutexName);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Mutex already exists", DebugLog.IndentType.None);
                }
            }
            catch (Exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("no existing mutex found, creating a new one", DebugLog.IndentType.None);
                }
                // initiallyOwned is true, so the UI thread owns a newly created mutex until
                // FormClosing releases it.
                singleInstanceMutex = new Mutex(true, mutexName, out createdNew);
            }
            //if more than one instance of the app is running, exit
            if (count == 1)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs after a RunOnce restart and decides whether the window stays. This code treats
        /// statuses at or below Downloading as unfinished and at or above Downloaded as downloaded.
        /// </summary>
        private void PostRebootProcessor()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("IsRestartFromRunOnce is true, deciding whether to stay or quit", DebugLog.IndentType.None);
            }
            //loop through each of the controls to see if any remaining downloads are in queue or downloading
            bool isDownloadingOrPending = false;
            bool isDownloaded = false;
            bool isInstalling = false;
            int indexForInstalling = -1;
            for (int i = 0; i < downloadVMList.Count; i++)
            {
                WebDownloaderVM downloaderVM = downloadVMList[i];
                //if one of the downloads is queued or actively downloading, we have to stay open
                //**added downloader.WasDownloading check because the DL status may switch back to downloaded before the check
                //  and this app continue to sit open when the user has logged off, etc.
                if ((downloaderVM.Downloader.DownloadStatus <= WebDownloaderInstaller.DownloadStatusType.Downloading)
                        || downloaderVM.WasDownloading)
                {
                    isDownloadingOrPending = true;
                    // One unfinished row is enough to stay, so the scan stops here.
                    break;
                }
                //if one or more of the downloads are complete and awaiting installation, we have to stay open
                if (downloaderVM.Downloader.DownloadStatus >= WebDownloaderInstaller.DownloadStatusType.Downloaded)
                {
                    if (downloaderVM.Downloader.InstallStatus == WebDownloaderInstaller.InstallStatusType.Installing)
                    {
                        indexForInstalling = i;
                        isInstalling = true;
                    }
                    else if (downloaderVM.Downloader.InstallStatus == WebDownloaderInstaller.InstallStatusType.PendingInstall)
                    {
                        isDownloaded = true;
                    }
                    else if (IsInstallAll && (indexForInstalling != -1) && (i > indexForInstalling))
                    {
                        isDownloaded = true;
                        break;
                    }
                }
            }
            if (isDownloadingOrPending || isDownloaded)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("One or more items were downloading or one or more items are pending install, so must stay to show the user about download status",
                                    DebugLog.IndentType.None);
                }
                tmrRebootProcessor.Interval = 300;
                tmrRebootProcessor.Enabled = true;
            }
            else
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("No pending downloads or pending installs available, app will not be shown", DebugLog.IndentType.None);
                }
                if (isInstalling)
                {
                    foreach (WebDownloaderVM downloaderVM in downloadVMList)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Forcing install complete on installing item", DebugLog.IndentType.None);
                        }
                        if (downloaderVM.Downloader.InstallStatus == WebDownloaderInstaller.InstallStatusType.Installing)
                        {
                            downloaderVM.ForceInstallComplete(false, true);
                        }
                    }
                }
                // Runs synchronously on the UI thread, because the form closes right after and no
                // tick will start the background collection.
                SysInfo.CollectSystemInfo();
                IsFormCloseNow = true;
                Close();
            }
        }
        /// <summary>
        /// One-shot. The row that was installing when the session ended is marked Installed. With
        /// InstallAll, later downloaded installer rows are clicked in list order to continue the
        /// interrupted run.
        /// </summary>
        private void tmrRebootProcessor_Tick(object sender, EventArgs e)
        {
            tmrRebootProcessor.Enabled = false;
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("tmrRebootProcessor_Tick: IsInstallAll=" + IsInstallAll.ToString(), DebugLog.IndentType.None);
            }
            CollectSysInfAsynch();
            int indexForInstalling = -1;
            for (int i = 0; i < downloadVMList.Count; i++)
            {
                WebDownloaderVM downloaderVM = downloadVMList[i];
                if (downloaderVM.Downloader.InstallStatus == WebDownloaderInstaller.InstallStatusType.Installing)
                {
                    indexForInstalling = i;
                    downloaderVM.Downloader.InstallStatus = WebDownloaderInstaller.InstallStatusType.Installed;
                    downloaderVM.ForceInstallComplete(true, true);
                }
                else if (indexForInstalling != -1)
                {
                    if (i > indexForInstalling)
                    {
                        if ((downloaderVM.Downloader.DownloadStatus >= WebDownloaderInstaller.DownloadStatusType.Downloaded)
                            && (downloaderVM.Downloader.IsInstaller)
                            && IsInstallAll)
                        {
                            // An install can lead to the form closing. The loop stops once
                            // IsFormCloseNow is set, and InstallAll then stays persisted for the
                            // next restart.
                            downloaderVM.ActionButton.PerformClick();
                        }
                    }
                }

                if (IsFormCloseNow)
                {
                    break;
                }
            }
            if (!IsFormCloseNow)
            {
                IsInstallAll = false;
                UpdateXmlDataProperties("InstallAll", IsInstallAll.ToString());
                SetInstallAllButtonState();
                // Cleared only here. Until then, requests that arrive over the pipe are also
                // routed through PostRebootProcessor by ProcessXmlData.
                IsRestartFromRunOnce = false;
            }
        }
        private void webDownloaderVM_OnDownloadProgress(object sender)
        {
            // Averages only rows that are downloading, with integer division: 41 and 70 show 55 on
            // the taskbar.
            int downloadsCount = 0;
            int average = 0;
            foreach (WebDownloaderVM downloaderVM1 in downloadVMList)
            {
                if (downloaderVM1.Downloader.DownloadStatus == WebDownloaderInstaller.DownloadStatusType.Downloading)
                {
                    downloadsCount++;
                    average += downloaderVM1.ProgressBarStatus.Value;
                }
            }
            Windows7TaskbarExtension.SetProgressState(this, Windows7TaskbarState.Normal);
            if (downloadsCount != 0)
            {
                Windows7TaskbarExtension.SetProgressValue(this, average / downloadsCount, 100d);
            }
        }
        private void webDownloaderVM_OnInstallInit(object sender)
        {
            IsAnyInstalling = true;
        }
        private void webDownloaderVM_OnDownloadComplete(object sender)
        {
            SendLogForAttempt(sender);
            SetInstallAllButtonState();
        }
        private void webDownloaderVM_OnInstallComplete(object sender)
        {
            IsAnyInstalling = false;
            SendLogForAttempt(sender);
            SetInstallAllButtonState();
        }
        /// <summary>
        /// Each attempt's log is sent on its own thread. Threads are kept so SendReport can join
        /// them all before the session report.
        /// </summary>
        private void SendLogForAttempt(object sender)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("SendLogForAttempt: creating thread", DebugLog.IndentType.None);
            }
            WebDownloaderVM downloaderVM = (WebDownloaderVM)sender;
            Thread sendLogThread = new Thread(() => Reporting.SendIISLog(downloaderVM.Downloader, (int)downloaderVM.AttemptTypeValue, IsRestartFromRunOnce));
            sendLogThread.Start();
            if(sendLogThreadList == null)
            {
                sendLogThreadList = new List<Thread>();
            }
            sendLogThreadList.Add(sendLogThread);
        }
        List<Thread> sendLogThreadList;
        internal void SetNotifyBalloon(int timeoutSeconds, string text, ToolTipIcon icon)
        {
            // Signals any running NotifyWait that a newer balloon has replaced the one it was
            // waiting on.
            newBalloonNotification = true;
            try
            {
                ntiSysTray.ShowBalloonTip(timeoutSeconds * 1000, Text, text, icon);
                SetNotifyText();
            }
            catch
            {
            }
        }
        private void NotifyWait(int timeoutSeconds)
        {
            newBalloonNotification = false;
            for (int i = 0; i < timeoutSeconds; i++)
            {
                if (!CommonUtils.YieldedDelay(1000, () => IsFormCloseNow))
                {
                    break;
                }
                if (newBalloonNotification)
                {
                    return;
                }
            }
            //Hide/Show the icon
            if (!IsDisposed)
            {
                ntiSysTray.Visible = false;
                ntiSysTray.Visible = true;
            }
        }
        bool newBalloonNotification;
        /// <summary>
        /// Only non-zero counts appear, one per line. A row can count once for its download state
        /// and once for its install state. The tray tag keeps the tip without the title.
        /// </summary>
        internal void SetNotifyText()
        {
            int pending = 0;
            int downloaded = 0;
            int InstallPending = 0;
            int InstallCompleted = 0;
            int Cancelled = 0;
            int Failed = 0;
            foreach (WebDownloaderVM downloader in downloadVMList)
            {
                // Past PendingInstall, anything other than Installed or Installing is counted as
                // failed.
                if (downloader.Downloader.InstallStatus > WebDownloaderInstaller.InstallStatusType.PendingInstall)
                {
                    if (downloader.Downloader.InstallStatus == WebDownloaderInstaller.InstallStatusType.Installed)
                    {
                        InstallCompleted++;
                    }
                    else if (downloader.Downloader.InstallStatus == WebDownloaderInstaller.InstallStatusType.Installing)
                    {
                        InstallPending++;
                    }
                    else
                    {
                        Failed++;
                    }

                }
                if (downloader.Downloader.DownloadStatus <= WebDownloaderInstaller.DownloadStatusType.Downloading)
                {
                    pending++;
                }
                else if (downloader.Downloader.DownloadStatus == WebDownloaderInstaller.DownloadStatusType.Downloaded || downloader.Downloader.DownloadStatus == WebDownloaderInstaller.DownloadStatusType.AlreadyDownloaded)
                {
                    downloaded++;
                }
                else
                {
                    if (downloader.Downloader.DownloadStatus == WebDownloaderInstaller.DownloadStatusType.Cancelled)
                    {
                        Cancelled++;
                    }
                    if (downloader.Downloader.DownloadStatus == WebDownloaderInstaller.DownloadStatusType.Failed)
                    {
                        Failed++;
                    }
                }
            }
            string tip = string.Empty;
            if (pending != 0)
            {
                if (tip != string.Empty) tip += "\r\n";
                tip += Localization.Instance.GetTranslationFromKey("SysTrayTip_Downloading").Replace("{0}", pending.ToString());
            }
            if (downloaded != 0)
            {
                if (tip != string.Empty) tip += "\r\n";
                tip += Localization.Instance.GetTranslationFromKey("SysTrayTip_Downloaded").Replace("{0}", downloaded.ToString());
            }
            if (InstallPending != 0)
            {
                if (tip != string.Empty) tip += "\r\n";
                tip += Localization.Instance.GetTranslationFromKey("SysTrayTip_Installing").Replace("{0}", InstallPending.ToString());
            }
            if (InstallCompleted != 0)
            {
                if (tip != string.Empty) tip += "\r\n";
                tip += Localization.Instance.GetTranslationFromKey("SysTrayTip_Installed").Replace("{0}", InstallCompleted.ToString());
            }
            if (Cancelled != 0)
            {
                if (tip != string.Empty) tip += "\r\n";
                tip += Localization.Instance.GetTranslationFromKey("SysTrayTip_Cancelled").Replace("{0}", Cancelled.ToString());
            }
            if (Failed != 0)
            {
                if (tip != string.Empty) tip += "\r\n";
                tip += Localization.Instance.GetTranslationFromKey("SysTrayTip_Failed").Replace("{0}", Failed.ToString());
            }
            ntiSysTray.Tag = tip;
            SetNotifyIconText(ntiSysTray, Text + "\r\n" + tip);
        }

        /// <summary>
        /// The private field is set so the public Text setter's length limit does not apply. Longer
        /// text is cut to 124 characters plus "...", which is 127 and fits the 128-character tray
        /// tip with its terminator.
        /// </summary>
        internal static void SetNotifyIconText(NotifyIcon ni, string text)
        {
            if (text.Length >= 128)
            {
                text = text.Substring(0, 124) + "...";
            }
            Type t = typeof(NotifyIcon);
            BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            t.GetField("text", hidden).SetValue(ni, text);
            // The icon is refreshed only when it is already in the tray.
            if ((bool?)t.GetField("added", hidden)?.GetValue(ni) == true) // Mono has no such field
                t.GetMethod("UpdateIcon", hidden).Invoke(ni, new object[] { true });
        }
        /// <summary>
        /// used to make sure that the width of the action button is equal to the longest
        /// translated string in the initial master multilanguage string list
        /// </summary>
        private void AdjustButtonWidth()
        {
            // The widest of all button captions in the current language sets one minimum size for
            // both buttons, so captions never need resizing later. 12 px is added: 88 becomes 100.
            // Any failure leaves the earlier sizes in place.
            try
            {
                //we use a Size variable to store the length of the longest button string.
                Size standardSize = new Size(0, 0);
                using (Graphics g = btnAction.CreateGraphics())
                {
                    foreach (var translationKey in new string[] { "Button_Cancel", "Button_Cancelling", "Button_Install", "Button_CancelDownload", "Button_Installing", "Button_Retry", "Button_Reinstall", "Button_InstallAll" })
                    {
                        Size size = g.MeasureString(Localization.Instance.GetTranslationFromKey(translationKey), btnAction.Font).ToSize();
                        if (size.Width > standardSize.Width)
                        {
                            standardSize = size;
                        }
                    }
                }
                //font adds a little bit to the width, add a little padding
                standardSize.Width = standardSize.Width + 12;
                btnAction.MinimumSize = standardSize;
                btnInstallAll.MinimumSize = standardSize;
            }
            catch
            {
            }

        }
        #endregion
        // exit routine to ensure data file is saved in event of system shutdown or windows closure
        private void ExitRoutine(FormClosingEventArgs e)
        {
            // Shutdown path: the report is sent only when nothing is left to download or install.
            // Otherwise the data file and RunOnce value stay for the restart. Normal close: the
            // RunOnce value is removed, optional feedback is shown, unfinished downloads are
            // cancelled, and the report is sent once.
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ExitRoutine", DebugLog.IndentType.None);
            }

            try
            {
                if (IsWindowsEnding || (e.CloseReason == CloseReason.WindowsShutDown))
                {
                    IsWindowsEnding = true;
                    if (AllDownloaded && !IsInstallAll && !IsAnyInstalling)
                    {
                        SendReport();
                    }
                }
                else
                {
                    try
                    {
                        using (var key = Registry.CurrentUser.OpenSubKey(runOnceKey, true))
                            if(key != null && !ReportSent) key.DeleteValue(Application.ProductName, false); // only the session's own window
                    }
                    catch
                    {
                    }
                    if (ShowFeedback)
                    {
                        ntiSysTray.Visible = false;
                        Hide();
                        IsFeedbackShown = true;
                        // Modal, so closing waits here until the feedback dialog is dismissed.
                        ShowFeedbackWindow(true);
                    }
                    if ((downloadVMList != null) && !AllDownloaded)
                    {
                        foreach (WebDownloaderVM downloaderVM in downloadVMList)
                        {
                            // Cancels only rows still initializing or downloading, with a 100 ms
                            // yield between them.
                            if (downloaderVM.Downloader.DownloadStatus <= WebDownloaderInstaller.DownloadStatusType.Downloading)
                            {
                                downloaderVM.ForceCancelDownload();
                                CommonUtils.YieldedDelay(100);
                            }
                        }
                        AllDownloaded = true;
                    }
                    if(!ShowFeedback)
                    {
                        if (feedbackForm != null)
                        {
                            if (!feedbackForm.IsDisposed)
                            {
                                feedbackForm.Close();
                                feedbackForm.Dispose();
                                feedbackForm = null;
                            }
                        }
                    }
                    // ShowFeedback is reset before the next test, so sending the report depends
                    // only on ReportSent.
                    ShowFeedback = false;
                    if (!ShowFeedback && !ReportSent)
                    {
                        SendReport();
                        // ReportSent keeps a second FormClosing pass from reporting again and from
                        // deleting the RunOnce value.
                        ReportSent = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ExitRoutine: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("windows logoff/shutdown", DebugLog.IndentType.None);
            }
            IsWindowsEnding = true;
        }
        /// <summary>
        /// Joins the system-info and per-attempt log threads first so their work is finished before
        /// the session report. Then it appends the session to the history file, deletes the data
        /// file and removes the SessionID value. The joins block the calling thread.
        /// </summary>
        internal void SendReport()
        {
            if(sysInfoThread != null)
            {
                sysInfoThread.Join();
            }
            if(sendLogThreadList != null)
            {
                foreach(var sendLogThread in sendLogThreadList)
                {
                    sendLogThread.Join();
                }
            }
            if ((downloadVMList != null) && (downloadVMList.Count > 0))
            {
                // No session log is sent when no download row was created.
                Reporting.SendIISLog(downloadVMList.Count, FeedbackResponse, FeedbackComment, ErrorText, IsRestartFromRunOnce);
            }
            #region Report Logging
            try
            {
                if (File.Exists(CommonUtils.ELRITRADataXmlFile))
                {
                    XmlDocument newXmlDoc = null;
                    XmlDocument tempXmlDoc = null;
                    XmlNode rootNode = null;
                    XmlNode elritraSessionsNode = null;

                    XmlUtils.LoadOrSaveXMLDoc(ref tempXmlDoc, CommonUtils.ELRITRADataXmlFile);
                    try
                    {
                        if (File.Exists(CommonUtils.HistoryXmlFile))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage(CommonUtils.HistoryXmlFile + " exists", DebugLog.IndentType.None);
                            }
                            XmlUtils.LoadOrSaveXMLDoc(ref newXmlDoc, CommonUtils.HistoryXmlFile);
                            rootNode = newXmlDoc.DocumentElement;
                            elritraSessionsNode = rootNode.SelectSingleNode("ELRITRASessions");
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage(CommonUtils.HistoryXmlFile + " doesn't exist yet, creating new", DebugLog.IndentType.None);
                            }

                            if (!Directory.Exists(CommonUtils.AppDataFolder))
                            {
                                Directory.CreateDirectory(CommonUtils.AppDataFolder);
                            }
                            newXmlDoc = new XmlDocument();
                            rootNode = XmlUtils.AddXmlNode(ref newXmlDoc, "ELRITRAHistory", null, newXmlDoc);
                            XmlUtils.AddXmlNode(ref newXmlDoc, "Properties", null, rootNode);
                            elritraSessionsNode = XmlUtils.AddXmlNode(ref newXmlDoc, "ELRITRASessions", null, rootNode);
                        }
                        // Deep-copies the whole data-file root into the history document, so each
                        // report adds one session under ELRITRASessions.
                        elritraSessionsNode.AppendChild(newXmlDoc.ImportNode(tempXmlDoc.DocumentElement, true));
                        XmlUtils.LoadOrSaveXMLDoc(ref newXmlDoc, CommonUtils.HistoryXmlFile);
                    }
                    catch (Exception e)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception appending to history log: " + e.Message, DebugLog.IndentType.None);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in sendReport: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            #endregion
            try
            {
                // After this, BootStrapper on the next start finds no data file and the window
                // stays closed.
                File.Delete(CommonUtils.ELRITRADataXmlFile);
            }
            catch
            {
            }

            try
            {
                // A missing key yields null, and the dereference lands in the empty catch.
                using (RegistryKey ELRITRAKey = Registry.Users.OpenSubKey(CommonUtils.UserSettingsKeyPath, true))
                    ELRITRAKey.DeleteValue("SessionID", false);
            }
            catch
            {
            }
        }
        #region Control Events
        #region Download related
        private void ActionButton_Click(object sender, EventArgs e)
        {
            HPButton btn = (HPButton)sender;
            WebDownloaderVM downloaderVM = ((WebDownloaderVM)btn.Tag);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ActionButton_Click: DownloadStatus=" + downloaderVM.Downloader.DownloadStatus.ToString() +
                    "; InstallStatus=" + downloaderVM.Downloader.InstallStatus.ToString(), DebugLog.IndentType.None);
            }
            switch (downloaderVM.Downloader.DownloadStatus)
            {
                case WebDownloaderInstaller.DownloadStatusType.Initializing:
                case WebDownloaderInstaller.DownloadStatusType.Downloading:
                    btn.Text = Localization.Instance.GetTranslationFromKey("Button_Cancelling");
                    downloaderVM.ProgressTextLabel.Text = btn.Text + ": " + downloaderVM.Downloader.FileTitle;
                    btn.Enabled = false;
                    downloaderVM.CancelDownload();
                    break;
                case WebDownloaderInstaller.DownloadStatusType.Cancelled:
                case WebDownloaderInstaller.DownloadStatusType.Failed:
                case WebDownloaderInstaller.DownloadStatusType.FileNotFound:
                    AllDownloaded = false;
                    downloaderVM.StartDownload(true, IsRestartFromRunOnce);
                    break;
                case WebDownloaderInstaller.DownloadStatusType.Downloaded:
                case WebDownloaderInstaller.DownloadStatusType.AlreadyDownloaded:
                    if (downloadVMList.Count == 1)
                    {
                        lblOverallStatus.Text = Localization.Instance.GetTranslationFromKey("App_Header_SwInstalling") + "\r\n" +
                                             Localization.Instance.GetTranslationFromKey("App_Header_SwInstallingNote");
                    }
                    // Every downloaded row is disabled for the duration of the InstallOrOpen call
                    // and re-enabled after it returns.
                    foreach (WebDownloaderVM downloaderVM1 in downloadVMList)
                    {
                        if (downloaderVM1.Downloader.DownloadStatus >= WebDownloaderInstaller.DownloadStatusType.Downloaded)
                        {
                            downloaderVM1.ActionButton.Enabled = false;
                            downloaderVM1.UpdateELRITRAFileNode();
                        }
                    }
                    btnInstallAll.Enabled = false;
                    // Passes true when the row's install has already gone past PendingInstall.
                    downloaderVM.InstallOrOpen(downloaderVM.Downloader.InstallStatus > WebDownloaderInstaller.InstallStatusType.PendingInstall);
                    foreach (WebDownloaderVM downloaderVM2 in downloadVMList)
                    {
                        if (downloaderVM2.Downloader.DownloadStatus >= WebDownloaderInstaller.DownloadStatusType.Downloaded)
                        {
                            downloaderVM2.ActionButton.Enabled = true;
                        }
                    }
                    SetInstallAllButtonState();
                    break;
            }
        }
        /// <summary>
        /// InstallAll=True is written to the data file before the installs start, so a restart in
        /// the middle lets tmrRebootProcessor_Tick continue the sequence. It is reset only if the
        /// loop finishes without the form closing.
        /// </summary>
        private void btnInstallAll_Click(object sender, EventArgs e)
        {
            IsInstallAll = true;
            UpdateXmlDataProperties("InstallAll", IsInstallAll.ToString());
            lblOverallStatus.Text = Localization.Instance.GetTranslationFromKey("App_Header_SwInstalling") + "\r\n" +
                                 Localization.Instance.GetTranslationFromKey("App_Header_SwInstallingNote");
            for (int i = 0; i < downloadVMList.Count; i++)
            {
                WebDownloaderVM downloaderVM = downloadVMList[i];
                if (downloaderVM.Downloader.DownloadStatus >= WebDownloaderInstaller.DownloadStatusType.Downloaded)
                {
                    // Only rows flagged as installers are clicked, in list order; other downloaded
                    // rows are skipped.
                    if (downloaderVM.Downloader.IsInstaller)
                    {
                        downloaderVM.ActionButton.PerformClick();
                    }
                    if (IsFormCloseNow)
                    {
                        break;
                    }
                }
            }
            if (!IsFormCloseNow)
            {
                IsInstallAll = false;
                UpdateXmlDataProperties("InstallAll", IsInstallAll.ToString());
                SetInstallAllButtonState();
            }
        }
        /// <summary>
        /// A missing Properties or InstallAll node, or text that does not parse, yields false.
        /// bool.ToString writes "True" or "False", which Convert.ToBoolean reads back.
        /// </summary>
        private bool GetInstallAllFromXmlData(XmlDocument ELRITRADataXmlDoc)
        {
            try
            {
                XmlNode node = ELRITRADataXmlDoc.DocumentElement.SelectSingleNode("Properties");
                if (node != null)
                {
                    XmlNode valueNode = node.SelectSingleNode("InstallAll");
                    if (valueNode != null)
                    {
                        return Convert.ToBoolean(valueNode.InnerText);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("GetInstallAllFromXmlData exception: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            return false;
        }
        /// <summary>
        /// Reloads, edits and saves the whole data file on each call. Without a Properties node
        /// nothing is written; errors are only logged.
        /// </summary>
        private void UpdateXmlDataProperties(string name, string value)
        {
            try
            {
                XmlDocument ELRITRADataXmlDoc = null;
                XmlUtils.LoadOrSaveXMLDoc(ref ELRITRADataXmlDoc, CommonUtils.ELRITRADataXmlFile);
                XmlNode node = ELRITRADataXmlDoc.DocumentElement.SelectSingleNode("Properties");
                if (node != null)
                {
                    XmlUtils.AddOrUpdateXmlNode(ref ELRITRADataXmlDoc, name, value, node);
                    XmlUtils.LoadOrSaveXMLDoc(ref ELRITRADataXmlDoc, CommonUtils.ELRITRADataXmlFile);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("UpdateInstallAllInXmlData exception: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }
        /// <summary>
        /// AllDownloaded means no row is still at or below Downloading; an empty list counts as all
        /// downloaded and all installed. Install All is enabled only when there are 2 or more rows,
        /// 2 or more successful downloads and no install running. For example, Downloaded, Failed
        /// and Downloaded gives 2 successes and enables it.
        /// </summary>
        private void SetInstallAllButtonState()
        {
            int successfulDownloads = 0;
            AllDownloaded = true;
            bool isAllInstall = true;
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("SetInstallAllButtonState: checking states of all downlods to determine whether to enable install all button",
                                DebugLog.IndentType.None);
            }
            foreach (WebDownloaderVM downloaderVM in downloadVMList)
            {
                if (downloaderVM.Downloader.DownloadStatus > WebDownloaderInstaller.DownloadStatusType.Downloading)
                {
                    if (downloaderVM.Downloader.DownloadStatus >= WebDownloaderInstaller.DownloadStatusType.Downloaded)
                    {
                        successfulDownloads++;
                    }
                    if (!downloaderVM.IsInstallationCompleted)
                    {
                        isAllInstall = false;
                    }
                }
                else
                {
                    isAllInstall = false;
                    AllDownloaded = false;
                }
            }
            DebugLog.LogDebugMessage("SetInstallAllButtonState: AllDownloaded=" + AllDownloaded.ToString() + "downloadVMList.Count =" + downloadVMList.Count, DebugLog.IndentType.None);
            if (AllDownloaded && (downloadVMList.Count > 1))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("All downloads finished", DebugLog.IndentType.None);
                }
                var enableInstallAll = (successfulDownloads > 1) && (!IsInstallAll && !IsAnyInstalling);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("successfulDownloads=" + successfulDownloads.ToString() + "; IsInstallAll=" + IsInstallAll.ToString() + "; IsAnyInstalling=" + IsAnyInstalling.ToString() + "; enableInstallAll=" + enableInstallAll.ToString(), DebugLog.IndentType.None);
                }
                try
                {
                    // May be called from download events on another thread, so control updates go
                    // through Invoke. An exception from a failed Invoke is ignored.
                    btnInstallAll.Invoke(
                        new Action(delegate
                                       {
                                           btnInstallAll.Enabled = enableInstallAll;
                                       }));
                }
                catch { }
            }
            else
            {
                try
                {
                    btnInstallAll.Invoke(
                        new Action(delegate
                                       {
                                           btnInstallAll.Enabled = false;
                                       }));
                }
                catch { }
            }
            if (isAllInstall)
            {
                try
                {
                    this.Invoke(
                        new Action(delegate
                                       {
                                           lblOverallStatus.Text = Localization.Instance.GetTranslationFromKey("App_Header_SwComplete");
                                           tblFeedback.Visible = true;
                                           plFeedback.Visible = true;
                                           tblBottom.Visible = false;
                                           // Shrinks the window by the height of the bottom panel
                                           // that was just hidden.
                                           Height -= tblBottom.Height;
                                       }));
                }
                catch { }
            }
            else
            {
                this.Invoke(
                    new Action(delegate
                    {
                        lblOverallStatus.Text = Localization.Instance.GetTranslationFromKey("App_Header_SwDownloading_" + (WebDownloaderVM.IsMultipleDownload ? "more" : "one"));
                    }));
            }
        }

        private void flpDownloads_Scroll(object sender, ScrollEventArgs e)
        {
            foreach (WebDownloaderVM downloaderVM in downloadVMList)
            {
                downloaderVM.ProgressBarStatus.Invalidate();
            }
        }

        /// <summary>
        /// While the horizontal scrollbar is shown, right padding equal to a vertical scrollbar's
        /// width is added. With more than three rows the Install All button's right margin grows by
        /// the same amount.
        /// </summary>
        private void flpDownloads_Layout(object sender, LayoutEventArgs e)
        {
            if(sender is FlowLayoutPanel)
            {
                FlowLayoutPanel flp = (FlowLayoutPanel)sender;
                if(flp.HorizontalScroll.Visible)
                {
                    var width = SystemInformation.VerticalScrollBarWidth;
                    flp.Padding = new Padding(0, 0, width, 0);
                    Padding margin = btnInstallAll.Margin;
                    if (downloadVMList.Count > 3)
                    {
                        btnInstallAll.Margin = new Padding(margin.Left, margin.Top, margin.Right + width, margin.Bottom);
                    }
                }
                else
                {
                    flp.Padding = new Padding(0, 0, 0, 0);
                }
            }
            
        }
        #endregion
        #region System Tray Button Events
        private void NotifyIcon1_Click(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            Visible = true;
            WindowForeground.SetForegroundWindow(Handle);
        }
        private void NotifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                typeof(NotifyIcon).GetMethod("ShowContextMenu",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.
                  Invoke(ntiSysTray, null); // Mono's NotifyIcon opens its menu by itself
            }
            else
            {
                if (WindowState == FormWindowState.Minimized)
                {
                    WindowState = FormWindowState.Normal;
                }
                Visible = true;
                WindowForeground.SetForegroundWindow(Handle);
            }
        }
        private void ImageLink_MouseEnter(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            btn.Font = new Font(btn.Font, FontStyle.Underline);
        }
        private void ImageLink_MouseLeave(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            btn.Font = new Font(btn.Font, FontStyle.Regular);
        }
        private void lnkDownloads_Click(object sender, EventArgs e)
        {
            if(CommonUtils.IsValidFileFormat(CommonUtils.DownloadsFolder))
            {
                CommonUtils.StartShell(CommonUtils.DownloadsFolder);
                pictureBox1.Focus();
            }
        }
        private void mnuOpen_Click(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            Visible = true;
            WindowForeground.SetForegroundWindow(Handle);
        }
        private void mnuExit_Click(object sender, EventArgs e)
        {
            IsFormCloseNow = true;
            Close();
        }
        #endregion
        #region Help and Feedback Section
        /// <summary>
        /// The dialog is created once and reused. A stored answer of 0, 1 or 2 preselects Yes, No
        /// or Unsure, and -1 selects nothing. Both values are written back to the data file on
        /// every call, including a cancelled one.
        /// </summary>
        private void ShowFeedbackWindow(bool isModal)
        {
            if (feedbackForm == null)
            {
                feedbackForm = new frmFeedback(this, isModal);
                feedbackForm.Text = Text;
                feedbackForm.Icon = Icon;
                // 256 characters when reporting goes through the log service, 512 otherwise.
                feedbackForm.txtComments.MaxLength = Reporting.IsIISReport ? 256 : 512;
                Localization.Instance.SetRTLMode(feedbackForm);
                if (FeedbackResponse >= 0)
                {
                    switch (FeedbackResponse)
                    {
                        case 1:
                            feedbackForm.optNo.Checked = true;
                            break;
                        case 2:
                            feedbackForm.optUnsure.Checked = true;
                            break;
                        default:
                            feedbackForm.optYes.Checked = true;
                            break;
                    }
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("FeedbackComment=" + FeedbackComment, DebugLog.IndentType.None);
                }
                feedbackForm.txtComments.Text = FeedbackComment;
            }
            if (isModal)
            {
                if (feedbackForm.ShowDialog(this) == DialogResult.OK)
                {
                    IsFeedbackObtained = true;
                }
            }
            else
            {
                feedbackForm.Show(this);
            }
            // Shown non-modally, this reads only answers from an earlier OK, because Show returns
            // at once.
            if (IsFeedbackObtained)
            {
                if (feedbackForm.optYes.Checked)
                {
                    FeedbackResponse = 0;
                }
                if (feedbackForm.optNo.Checked)
                {
                    FeedbackResponse = 1;
                }
                if (feedbackForm.optUnsure.Checked)
                {
                    FeedbackResponse = 2;
                }
                if (FeedbackResponse >= 0)
                {
                    FeedbackComment = feedbackForm.txtComments.Text;
                }
            }
            UpdateXmlDataProperties("FeedbackResponse", FeedbackResponse.ToString());
            UpdateXmlDataProperties("FeedbackComment", FeedbackComment);
        }

        private void lnkFeedback_Click(object sender, EventArgs e)
        {
            ShowFeedbackWindow(true);
            pictureBox1.Focus();
        }

        #endregion
        #endregion
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        /// <summary>
        /// Re-entrancy guard. CreateDownloader calls Application.DoEvents, which can fire this tick
        /// again while a pass is still running. A pass that finds CreateDownloadRequestEntered set
        /// does nothing and waits for the next tick.
        /// </summary>
        private void tmrCreateDownloadRequest_Tick(object sender, EventArgs e)
        {
            if(!tmrCreateDownloadRequestEntered)
            {
                if(DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("tmrCreateDownloadRequest_Tick entered tmrCreateDownloadRequestEntered=" + tmrCreateDownloadRequestEntered.ToString() +
                        "; CreateDownloadRequestEntered=" + CreateDownloadRequestEntered.ToString() +
                        "; UrlRequests count =" + UrlRequests.Count.ToString(), DebugLog.IndentType.Indent);
                }
                tmrCreateDownloadRequestEntered = true;
                if (CreateDownloadRequestEntered)
                {
                    if(DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("CreateDownloadRequestEntered is true. Will attempt again in next tick", DebugLog.IndentType.None);
                    }
                }
                else
                {
                    if(DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("CreateDownloadRequestEntered is false, proceeding with processing pending requests using while loop", DebugLog.IndentType.None);
                    }
                    // Walks the queue from the end, so removing entry i does not move the lower
                    // entries still to be visited. With three requests the order is 2, 1, 0.
                    int i = UrlRequests.Count - 1;
                    if(DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("before while loop, i=" + i.ToString(), DebugLog.IndentType.None);
                    }
                    for (; i >= 0; i--)
                    {
                        if(DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Inside while loop, parsing commandline for " + i.ToString(), DebugLog.IndentType.None);
                        }
                        CommandLineParser parser = new CommandLineParser();
                        parser.ParseCommandLine(UrlRequests[i]);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Processing request " + i.ToString(), DebugLog.IndentType.None);
                        }
                        // A request whose data-file write fails stays queued. It is retried every
                        // 500 ms until it succeeds, because the timer only stops when the queue is
                        // empty.
                        if (CreateDownloadRequest(parser))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("DL request created, removing it from list", DebugLog.IndentType.None);
                            }
                            lock (UrlRequests)
                            {
                                UrlRequests.Remove(UrlRequests[i]);
                            }
                            // With a parser, ProcessXmlData builds rows only for the URLs this
                            // request just merged into the data file.
                            ProcessXmlData(parser);
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("DL request creation failed", DebugLog.IndentType.None);
                            }
                        }
                    }
                    if (UrlRequests.Count == 0)
                    {
                        tmrCreateDownloadRequest.Enabled = false;
                    }
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("tmrCreateDownloadRequest_Tick exiting UrlRequests count=" + UrlRequests.Count.ToString(), DebugLog.IndentType.Outdent);
                }
                tmrCreateDownloadRequestEntered = false;
            }
        }

        /// <summary>
        /// The tray icon is disposed explicitly so it leaves the tray. The pipe is closed after the
        /// base dispose, and the null field stops the callback from listening again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                ntiSysTray.Dispose();
            }
            base.Dispose(disposing);
            if (pipeServer != null) pipeServer.Close(); pipeServer = null;
        }

    }
}
