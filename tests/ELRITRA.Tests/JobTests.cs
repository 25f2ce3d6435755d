using System.IO;
using System.Linq;
using System.Reflection;
using SolutionsFrameworkService.ELRITRA.Controls;
using SolutionsFrameworkService.ELRITRA.Models;
using SolutionsFrameworkService.ELRITRA.Utils;
using SolutionsFrameworkService.ELRITRA.ViewModels;
using SolutionsFrameworkService.ELRITRA.Views;
using Xunit;
using Status = SolutionsFrameworkService.ELRITRA.Models.WebDownloaderInstaller.DownloadStatusType;
using Install = SolutionsFrameworkService.ELRITRA.Models.WebDownloaderInstaller.InstallStatusType;

namespace ELRITRA.Tests
{
    /// <summary>
    /// One test for each job the program does, through its main window.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Keys are resolved through the same Localization the window uses, so expected texts
        /// follow whichever language the link set.
        /// </summary>
        static string Text(string key) => Localization.Instance.GetTranslationFromKey(key);

        /// <summary>
        /// Passes as soon as any one of the given states is reached. On timeout, the message
        /// carries the last status seen.
        /// </summary>
        static void WaitForStatus(App app, WebDownloaderVM row, params Status[] states) =>
            Assert.True(App.WaitFor(() => states.Contains(row.Downloader.DownloadStatus)), "status " + row.Downloader.DownloadStatus);

        static void WaitForInstallNow(WebDownloaderVM row) => WaitForButton(row, "Button_InstallNow");

        /// <summary>
        /// Both the translated text and Enabled must hold together. A button that shows the right
        /// label but is still disabled does not count.
        /// </summary>
        static void WaitForButton(WebDownloaderVM row, string key) =>
            Assert.True(App.WaitFor(() => row.ActionButton.Text == Text(key) && row.ActionButton.Enabled), "no " + key + " but " + row.ActionButton.Text);

        [Fact]
        public void Link_RecordsEntry_AndShowsRowWithTranslatedTexts()
        {
            using (var app = new App(App.Link("notes.txt", "Release Notes")))
            {
                var entry = App.Data.SelectSingleNode("//ELRITRAFile");
                // The link names only the file, and the recorded entry holds the full https
                // address built from it.
                Assert.Equal("https://ftp.vendor.example/pub/notes.txt", entry["DownloadUrl"].InnerText);
                Assert.Equal("Release Notes", entry["FileTitle"].InnerText);
                Assert.Equal("support", entry["LaunchPoint"].InnerText);
                Assert.Single(app.Rows);
                Assert.Equal("Release Notes (notes.txt)", app.Rows[0].FileTextLabel.Text);
                Assert.Equal("Contoso Download and Install Assistant", app.Field<System.Windows.Forms.Label>("lblTitle").Text);
            }
        }

        [Fact]
        public void Download_ReachesDownloaded_WithTheServersSize()
        {
            using (var app = new App(App.Link("sp12345.exe", "Audio Driver")))
            {
                var row = app.Rows[0];
                WaitForStatus(app, row, Status.Downloaded);
                WaitForInstallNow(row);
                // The size is read from the served test file, so the expected value moves with
                // that file rather than being written here.
                long size = new FileInfo(Path.Combine(App.Files, "sp12345.exe")).Length;
                Assert.Equal((ulong)size, row.Downloader.DownloadSize);
                // The label joins the translated status to the formatted size.
                Assert.Equal(Text("ProgressStatus_Downloaded") + " 5.1 KB", row.ProgressTextLabel.Text);
                var entry = App.Data.SelectSingleNode("//ELRITRAFile");
                // Statuses go into the data file as their enum integers, as the restart test also
                // writes them.
                Assert.Equal("6", entry["DownloadStatus"].InnerText);
                Assert.Equal(size.ToString(), entry["DownloadSize"].InnerText);
            }
        }

        [Theory]
        [InlineData("elritra://remotefile=http://ftp.vendor.example/pub/sp12345.exe&filetitle=Plain", "DIA_Prot")]
        [InlineData("elritra://remotefile=https://ftp.other.example/pub/sp12345.exe&filetitle=Foreign", "DIA_Domain")]
        [InlineData("elritra://remotefile=https://ftp.vendor.example/pub/tool.xyz&filetitle=Unlisted", "DIA_UnsExt")]
        public void RefusedLink_EndsFailed_WithItsErrorCode(string link, string errorCode)
        {
            // Language and country are added so that each case differs only in the reason it is
            // refused.
            using (var app = new App(link + "&lc=en&cc=us"))
            {
                var row = app.Rows[0];
                WaitForStatus(app, row, Status.Failed);
                Assert.Equal(errorCode, row.Downloader.ErrorCode);
                Assert.True(App.WaitFor(() => row.ActionButton.Text == Text("Button_Retry")));
                Assert.Equal(Text("ProgressStatus_DownloadFailed"), row.ProgressTextLabel.Text);
            }
        }

        [Fact]
        public void Cancel_EndsCancelled_AndRetryDownloads()
        {
            // The path is moved under "/slow/" so that the transfer is still running when Cancel
            // is clicked.
            using (var app = new App(App.Link("data.zip", "Data", "").Replace("/pub/", "/slow/pub/")))
            {
                var row = app.Rows[0];
                // Waiting for the first bytes makes the click cancel a transfer in progress, not
                // one that has not started yet.
                Assert.True(App.WaitFor(() => row.Downloader.BytesTransferred > 0), "no progress");
                Assert.Equal(Text("Button_CancelDownload"), row.ActionButton.Text);
                app.Click(row.ActionButton);
                Assert.True(App.WaitFor(() => row.ActionButton.Text == Text("Button_Retry")));
                Assert.Equal(Text("ProgressStatus_Cancelled"), row.ProgressTextLabel.Text);
                Assert.Equal(Status.Cancelled, row.Downloader.DownloadStatus);
                // The same button now reads Retry, and clicking it starts the download again.
                app.Click(row.ActionButton);
                WaitForStatus(app, row, Status.Downloaded);
                // The attempt is recorded as a re-download, stored as the enum's integer text.
                Assert.Equal(ReDownload, App.Data.SelectSingleNode("//AttemptType").InnerText);
            }
        }

        static readonly string ReDownload = ((int)WebDownloaderVM.AttemptType.ReDownload).ToString();

        [Fact]
        public void SeveralFiles_WithHost_GiveRowEach_AndInstallAllInstallsEach()
        {
            using (var app = new App("elritra://p=/pub/sp12345.exe|Driver A&p=/pub/sp12346.exe|Driver B&p=/pub/notes.txt|Notes&h=ftp.vendor.example&lc=en&cc=us"))
            {
                Assert.True(App.WaitFor(() => app.Rows.Count == 3));
                Assert.Equal("https://ftp.vendor.example/pub/sp12346.exe", app.Rows[1].Downloader.RemoteFileUrl);
                var header = app.Field<System.Windows.Forms.Label>("lblOverallStatus");
                // The header's preferred height at its current width fits inside it, so its text
                // is not cut off.
                Assert.InRange(header.GetPreferredSize(new System.Drawing.Size(header.Width, 0)).Height, 1, header.Height);
                var installAll = app.Field<HPButton>("btnInstallAll");
                Assert.True(App.WaitFor(() => installAll.Enabled), "Install All stays off");
                var list = app.Field<System.Windows.Forms.FlowLayoutPanel>("flpDownloads");
                // Each row's button panel must lie fully inside the list's visible height, from
                // its top at or below zero to its bottom.
                Assert.All(app.Rows, row => Assert.InRange(row.ActionButton.Parent.Bottom, row.ActionButton.Parent.Height, list.ClientSize.Height));
                app.Click(installAll);
                // Only the first two rows are installers. The third is a text file and is not
                // checked here.
                Assert.All(app.Rows.Take(2), row => Assert.Equal(Install.Installed, row.Downloader.InstallStatus));
                // After installing, each button's right edge, measured in list coordinates, must
                // still fall within the list's width.
                Assert.All(app.Rows, row => Assert.InRange(row.ActionButton.Parent.Left + row.ActionButton.Right, row.ActionButton.Width, list.ClientSize.Width));
                // Every entry that saved an exit code holds the same code the single-installer
                // test expects.
                Assert.All(App.Data.SelectNodes("//MainExitCode").Cast<System.Xml.XmlNode>(), code => Assert.Equal("42", code.InnerText));
            }
        }

        [Fact]
        public void SignedInstaller_Installs_AndItsExitCodeIsSaved()
        {
            using (var app = new App(App.Link("sp12345.exe", "Audio Driver")))
            {
                var row = app.Rows[0];
                WaitForInstallNow(row);
                app.Click(row.ActionButton);
                Assert.Equal(Install.Installed, row.Downloader.InstallStatus);
                Assert.Equal(Text("Button_Reinstall"), row.ActionButton.Text);
                var entry = App.Data.SelectSingleNode("//ELRITRAFile");
                Assert.Equal("42", entry["MainExitCode"].InnerText);
                Assert.Equal("2", entry["InstallStatus"].InnerText);
            }
        }

        [Fact]
        public void InstallerChangedAfterDownload_IsRefused()
        {
            using (var app = new App(App.Link("sp12345.exe", "Audio Driver")))
            {
                var row = app.Rows[0];
                WaitForInstallNow(row);
                // The downloaded file is replaced after its checks passed. Installing must check
                // the signature again and delete the file.
                File.Copy(Path.Combine(App.Files, "sp99999.exe"), row.Downloader.LocalfilePath, true);
                app.Click(row.ActionButton);
                Assert.Equal(Install.InvalidSignature, row.Downloader.InstallStatus);
                Assert.False(File.Exists(row.Downloader.LocalfilePath));
            }
        }

        [Fact]
        public void Document_OpensOnTheDesktop()
        {
            using (var app = new App(App.Link("manual.pdf", "Manual")))
            {
                var row = app.Rows[0];
                WaitForButton(row, "SysTrayMenu_Open");
                Assert.True(row.ActionButton.IsLinkButton);
                // Marking the log position means only lines written after the click are searched.
                long mark = App.Mark(App.OpenLog);
                app.Click(row.ActionButton);
                Assert.Equal(Install.Installed, row.Downloader.InstallStatus);
                // Opened files are named "Title - file", the same form the Downloads-folder test
                // places by hand.
                Assert.True(App.WaitFor(() => App.Since(App.OpenLog, mark).Contains("Manual - manual.pdf")));
            }
        }

        [Fact]
        public void FileInDownloadsFolder_IsAlreadyDownloaded()
        {
            // The mark is taken before the window starts, so requests made during startup are
            // seen.
            long mark = App.Mark(App.ServerLog);
            // The second argument runs before the window starts and leaves a matching file in
            // Downloads.
            using (var app = new App(App.Link("sp12345.exe", "Audio Driver"), () =>
            {
                Directory.CreateDirectory(CommonUtils.DownloadsFolder);
                File.Copy(Path.Combine(App.Files, "sp12345.exe"), CommonUtils.DownloadsFolder + "\\Audio Driver - sp12345.exe");
            }))
            {
                WaitForStatus(app, app.Rows[0], Status.AlreadyDownloaded);
                // No GET means the file was not fetched again.
                Assert.DoesNotContain("GET /pub/sp12345.exe", App.Since(App.ServerLog, mark));
            }
        }

        [Fact]
        public void SecondStart_HandsItsLinkToTheFirstWindow()
        {
            using (var app = new App(App.Link("notes.txt", "Release Notes")))
            {
                App.SetRunOnce(); // the window's value, written out now for the second process
                // The second process is expected to hand over its link and exit, leaving the first
                // window with two rows.
                var second = App.Run(App.Link("manual.pdf", "Manual"));
                Assert.True(second.WaitForExit(30000));
                Assert.True(App.HasRunOnce(), "the second start removed the window's RunOnce value");
                Assert.True(App.WaitFor(() => app.Rows.Count == 2), "no second row");
                WaitForStatus(app, app.Rows[1], Status.Downloaded);
                Assert.Equal(2, App.Data.SelectNodes("//ELRITRAFile").Count);
            }
        }

        [Fact]
        public void Register_ThenUnregister_AddAndRemoveBothProtocols()
        {
            // Both protocol names are registered for the current user only.
            Assert.True(App.Run("/Register").WaitForExit(30000));
            foreach (string protocol in new[] { "ELRITRA", "ELRITRA2" })
            {
                using (var command = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Classes\\" + protocol + "\\shell\\open\\command"))
                {
                    // The executable path and %1 are each quoted, so paths and links with spaces
                    // reach the program as one argument each.
                    Assert.Equal("\"" + App.Exe + "\" \"%1\"", command.GetValue(string.Empty));
                }
            }
            Assert.True(App.Run("/Unregister").WaitForExit(30000));
            foreach (string protocol in new[] { "ELRITRA", "ELRITRA2" })
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Classes\\" + protocol))
                {
                    Assert.Null(key);
                }
            }
        }

        [Theory]
        [InlineData(Status.Downloading, Install.Idle, true)]
        [InlineData(Status.Downloaded, Install.PendingInstall, true)]
        [InlineData(Status.Downloaded, Install.Installed, false)]
        [InlineData(Status.Downloaded, Install.Installing, false)]
        public void Restart_StaysForPendingWork_QuitsOtherwise(Status download, Install install, bool stays)
        {
            // The data file is written by hand, describing one file in the given state, and the
            // process is started as after a reboot.
            App.Reset();
            Directory.CreateDirectory(CommonUtils.AppDataFolder);
            File.WriteAllText(CommonUtils.ELRITRADataXmlFile, "<ELRITRAData><Properties><SessionID>s</SessionID><Language>en</Language><Country>us</Country></Properties>" +
                "<ELRITRAFiles><ELRITRAFile><CallingProcess /><LaunchPoint /><DownloadUrl>https://ftp.vendor.example/pub/sp12345.exe</DownloadUrl><FileTitle>Audio Driver</FileTitle>" +
                "<DownloadStatus>" + (int)download + "</DownloadStatus><InstallStatus>" + (int)install + "</InstallStatus></ELRITRAFile></ELRITRAFiles></ELRITRAData>");
            var process = App.Run("/Restart");
            try
            {
                // Staying means the process is still running after 8 seconds.
                Assert.Equal(stays, !process.WaitForExit(8000));
                // The data file is kept only while work is pending.
                Assert.Equal(stays, File.Exists(CommonUtils.ELRITRADataXmlFile));
                if (!stays)
                {
                    // Both quitting cases record the same install status in the history.
                    Assert.Equal("2", App.Load(CommonUtils.HistoryXmlFile).SelectSingleNode("//ELRITRAFile/InstallStatus").InnerText);
                }
            }
            finally
            {
                // A staying process is killed here so it cannot hold the data file for later
                // tests.
                if (!process.HasExited) process.Kill();
            }
        }

        [Fact]
        public void Closing_WhenDone_WritesHistory_AndRemovesTheDataFile()
        {
            using (var app = new App(App.Link("sp12345.exe", "Audio Driver")))
            {
                WaitForInstallNow(app.Rows[0]);
                app.Click(app.Rows[0].ActionButton);
                // Closing after the install finished needs no prompt, and the data file moves into
                // the history.
                app.Close();
                Assert.True(App.WaitFor(() => app.Form.IsDisposed));
                Assert.False(File.Exists(CommonUtils.ELRITRADataXmlFile));
                var session = App.Load(CommonUtils.HistoryXmlFile).SelectSingleNode("/ELRITRAHistory/ELRITRASessions/ELRITRAData");
                Assert.Equal("https://ftp.vendor.example/pub/sp12345.exe", session.SelectSingleNode("ELRITRAFiles/ELRITRAFile/DownloadUrl").InnerText);
            }
        }

        [Fact]
        public void Closing_WhileDownloading_AsksFirst()
        {
            using (var app = new App(App.Link("data.zip", "Data", "").Replace("/pub/", "/slow/pub/")))
            {
                var row = app.Rows[0];
                Assert.True(App.WaitFor(() => row.Downloader.BytesTransferred > 0), "no progress");
                bool iconDisposed = false;
                // The flag lets the test check that the tray icon is disposed together with the
                // window.
                app.Form.ntiSysTray.Disposed += (sender, e) => iconDisposed = true;
                string answer = null;
                // A single handler answers every exit prompt. Changing answer before each Close
                // picks the button it presses.
                using (App.Answer<ExitPrompt>(prompt => App.Press(prompt, answer)))
                {
                    // Cancel keeps the window open.
                    answer = "btnCancel";
                    app.Close();
                    Assert.True(app.Form.Visible);
                    // Background hides the window but leaves the download running.
                    answer = "btnBackground";
                    app.Close();
                    Assert.False(app.Form.Visible);
                    Assert.False(app.Form.IsDisposed);
                    Assert.Equal(Status.Downloading, row.Downloader.DownloadStatus);
                    // Exit cancels the running download and disposes the window.
                    answer = "btnExit";
                    app.Close();
                    Assert.True(App.WaitFor(() => app.Form.IsDisposed));
                    Assert.Equal(Status.Cancelled, row.Downloader.DownloadStatus);
                    Assert.True(iconDisposed, "the tray icon outlives the window");
                }
            }
        }

        [Fact]
        public void Feedback_IsSaved_AndReported()
        {
            using (var app = new App(App.Link("sp12345.exe", "Audio Driver")))
            using (App.Answer<frmFeedback>(feedback =>
            {
                // Choosing No is saved as response 1, with the comment as typed.
                feedback.optNo.Checked = true;
                feedback.txtComments.Text = "too slow";
                App.Press(feedback, "btnSubmit");
            }))
            {
                WaitForInstallNow(app.Rows[0]);
                app.Click(app.Rows[0].ActionButton);
                Assert.True(App.WaitFor(() => app.Field<System.Windows.Forms.Button>("lnkFeedback").Visible));
                app.Click(app.Field<System.Windows.Forms.Button>("lnkFeedback"));
                var properties = App.Data.SelectSingleNode("//Properties");
                Assert.Equal("1", properties["FeedbackResponse"].InnerText);
                Assert.Equal("too slow", properties["FeedbackComment"].InnerText);
                // The mark is set after the feedback is saved, so only the report sent on closing
                // is matched. The comment's space is encoded as '+'.
                long mark = App.Mark(App.ServerLog);
                app.Close();
                Assert.True(App.WaitFor(() => App.Since(App.ServerLog, mark).Contains("report=session&downloads=1&feedback=1&comment=too+slow")));
            }
        }

        [Fact]
        public void TrayIcon_CountsTheStates_TakesARightClick_AndInstallAllNeedsTwoDownloads()
        {
            // The second file is on a foreign host and fails, so the tip counts one downloaded
            // file and one failed file.
            using (var app = new App("elritra://p=https://ftp.vendor.example/pub/sp12345.exe|Driver&p=https://ftp.other.example/pub/x.exe|Foreign&lc=en&cc=us"))
            {
                // The tip text is read from the icon's Tag, one state per line.
                Assert.True(App.WaitFor(() => (string)app.Form.ntiSysTray.Tag == "1 downloaded\r\n1 failed"), "tip: " + app.Form.ntiSysTray.Tag);
                // NotifyIcon.OnMouseDown is non-public, so reflection is used to simulate a right
                // click.
                typeof(System.Windows.Forms.NotifyIcon).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(app.Form.ntiSysTray, new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Right, 1, 0, 0, 0) });
                var installAll = app.Field<HPButton>("btnInstallAll");
                Assert.True(installAll.Visible);
                // With only one file downloaded, Install All is shown but stays disabled.
                Assert.False(installAll.Enabled);
            }
        }

        [Fact]
        public void DownloadsFolderLink_OpensTheFolder()
        {
            using (var app = new App(App.Link("notes.txt", "Release Notes")))
            {
                WaitForButton(app.Rows[0], "SysTrayMenu_Open");
                long mark = App.Mark(App.OpenLog);
                app.Click(app.Field<System.Windows.Forms.Button>("lnkDownloads"));
                // The open log records paths with forward slashes, so the Downloads folder is
                // compared in that form.
                Assert.True(App.WaitFor(() => App.Since(App.OpenLog, mark).Contains(CommonUtils.DownloadsFolder.Replace('\\', '/'))));
            }
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("0", false)]
        public void Reports_ReachTheServer_OnlyWhenOptedIn(string optin, bool reported)
        {
            long mark = App.Mark(App.ServerLog);
            using (var app = new App(App.Link("notes.txt", "Release Notes", "&optin=" + optin)))
            using (App.Answer<frmFeedback>(feedback => App.Press(feedback, "btnSubmit")))
            {
                WaitForButton(app.Rows[0], "SysTrayMenu_Open");
                app.Close();
                Assert.True(App.WaitFor(() => app.Form.IsDisposed));
                string log = App.Since(App.ServerLog, mark);
                // The HEAD check with its jobId and status is sent whether or not the user opted
                // in.
                Assert.Contains("HEAD /pub/notes.txt?jobId=", log);
                Assert.Contains("&status=200&source=ELRITRA", log);
                // The attempt report carries the URL-encoded address, with lowercase hex escapes.
                Assert.Equal(reported, log.Contains("report=attempt&attempt=0&url=https%3a%2f%2fftp.vendor.example%2fpub%2fnotes.txt&title=Release+Notes"));
                Assert.Equal(reported, log.Contains("report=session&downloads=1"));
            }
        }

        [Fact]
        public void ArabicLink_MirrorsTheWindow_WithEnglishFallbackTexts()
        {
            // Only the language and country change. The window mirrors, and the title falls back
            // to English.
            using (var app = new App(App.Link("notes.txt", "Release Notes").Replace("lc=en&cc=us", "lc=ar&cc=sa")))
            {
                Assert.Equal(System.Windows.Forms.RightToLeft.Yes, app.Form.RightToLeft);
                Assert.True(app.Form.RightToLeftLayout);
                Assert.Equal("Contoso Download and Install Assistant", app.Form.Text);
            }
        }

        [Fact]
        public void DebugLog_Writes_OnlyWhenSwitchedOn()
        {
            // A test-only key and log name keep this away from the program's own debug setting.
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\IXVEVO\\ELRITRATest"))
            {
                string log = Path.Combine(Path.GetTempPath(), "ELRITRATest.log");
                File.Delete(log);
                key.SetValue("Debug", 0);
                // Init is called again after each change, because the Debug value is only read
                // there.
                HP.SupportFramework.Common.Utilities.DebugLog.Init("ELRITRATest", false, false);
                HP.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("off");
                Assert.False(File.Exists(log));
                key.SetValue("Debug", 1);
                HP.SupportFramework.Common.Utilities.DebugLog.Init("ELRITRATest", false, false);
                HP.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("begin", HP.SupportFramework.Common.Utilities.DebugLog.IndentType.Indent);
                HP.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("inside");
                HP.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("end", HP.SupportFramework.Common.Utilities.DebugLog.IndentType.Outdent);
                string[] lines = File.ReadAllLines(log);
                Assert.Equal(3, lines.Length);
                // Indent shifts the following line by two characters, and Outdent brings the next
                // line back.
                Assert.Equal(lines[0].IndexOf("begin") + 2, lines[1].IndexOf("inside"));
                Assert.Equal(lines[0].IndexOf("begin"), lines[2].IndexOf("end"));
                // The program's own log name is restored for the tests that follow.
                HP.SupportFramework.Common.Utilities.DebugLog.Init("ELRITRA", false, false);
            }
        }
    }
}
