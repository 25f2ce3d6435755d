using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using SolutionsFrameworkService.ELRITRA.Utils;
using SolutionsFrameworkService.ELRITRA.ViewModels;
using SolutionsFrameworkService.ELRITRA.Views;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELRITRA.Tests
{
    /// <summary>
    /// The program's main window in the test host, joined as Program.Main and frmMain_Load join it: the link
    /// is parsed and recorded (CreateDownloadRequest), then the form loads, boots and starts its rows.
    /// Run with stubs/env.sh (stub vendor server, wintrust, xdg-open) under Xvfb with a window manager.
    /// </summary>
    internal sealed class App : IDisposable
    {
        public static readonly string Exe = typeof(frmMain).Assembly.Location;
        /// <summary>
        /// STUB_FILES must be set; Path.Combine throws on null, failing this class's static
        /// initialization.
        /// </summary>
        public static readonly string Files = Path.Combine(Environment.GetEnvironmentVariable("STUB_FILES"), "pub");
        public readonly frmMain Form = new frmMain();
        readonly Process self;

        /// <summary>
        /// The default appends "&amp;optin=1"; pass "" to leave it out.
        /// </summary>
        public static string Link(string file, string title, string more = "&optin=1") =>
            "elritra://remotefile=https://ftp.vendor.example/pub/" + file + "&filetitle=" + title + "&lc=en&cc=us&source=support" + more;

        public App(string link, Action prepare = null)
        {
            // Data and history files, downloads and static flags left by an earlier test would
            // otherwise reach this window. Reset runs before CreateDownloadRequest, which records
            // the request.
            Reset();
            prepare?.Invoke();
            var parser = new CommandLineParser();
            parser.ParseCommandLine(new[] { Exe, link });
            Assert.True(Form.CreateDownloadRequest(parser));
            // frmMain_Load counts the user's processes run from ELRITRA.exe and expects its own among them;
            // the test host isn't run from it, so a process named after the program's file stands in for it
            self = Process.Start(new ProcessStartInfo("bash", "-c \"exec -a '" + Exe + "' sleep 600\"") { UseShellExecute = false });
            try
            {
                Assert.True(WaitFor(() => Counted() == 1, 5), "other ELRITRA processes run");
                Form.Show();
                Assert.True(WaitFor(() => Rows.Count > 0), "no download row");
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        static int Counted() => HP.SupportFramework.Common.Utilities.ProcessAPI.GetProcessesCountByNameForUserSID("ELRITRA", CommonUtils.ProcessOwnerSID);

        public static void Reset()
        {
            CommonUtils.InitFolders();
            File.Delete(CommonUtils.ELRITRADataXmlFile);
            File.Delete(CommonUtils.HistoryXmlFile);
            if (Directory.Exists(CommonUtils.DownloadsFolder)) Directory.Delete(CommonUtils.DownloadsFolder, true);
            // Statics outlive each window in the shared test host, so they are set back here.
            Localization.Initialized = false;
            WebDownloaderVM.IsMultipleDownload = false;
        }

        /// <summary>
        /// The list may still be null before the form has loaded; an empty list keeps Rows.Count
        /// usable in WaitFor.
        /// </summary>
        public List<WebDownloaderVM> Rows => Field<List<WebDownloaderVM>>("downloadVMList") ?? new List<WebDownloaderVM>();

        public T Field<T>(string name) => (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

        public static XmlDocument Data => Load(CommonUtils.ELRITRADataXmlFile);

        public static XmlDocument Load(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        public void Click(Button button) => Form.Invoke(new Action(button.PerformClick));

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until) return false;
                // Pumps messages on this thread, where the form lives. Without it the form would
                // never load or update while a test waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Answers each dialog of type T that opens (modal dialogs run their own loop, where this timer ticks).
        /// </summary>
        public static System.Windows.Forms.Timer Answer<T>(Action<T> answer) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // ToList takes a snapshot, since answering may close a dialog and change OpenForms
                // mid-loop.
                foreach (T dialog in Application.OpenForms.OfType<T>().Where(f => f.Visible).ToList()) answer(dialog);
            };
            timer.Start();
            return timer;
        }

        public static void Press(Form dialog, string button) => ((Button)dialog.Controls[button]).PerformClick();

        /// <summary>
        /// Runs ELRITRA.exe itself, as the desktop does for a link or a command.
        /// </summary>
        public static Process Run(params string[] args) =>
            Process.Start(new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false });

        public static long Mark(string log) => File.Exists(log) ? new FileInfo(log).Length : 0;

        public static string Since(string log, long mark)
        {
            if (!File.Exists(log)) return string.Empty;
            // FileShare.ReadWrite lets the log be read while its writer still has it open.
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Only text written after Mark is returned.
                stream.Seek(mark, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// Sets the program's RunOnce value as BootStrapper does, written out at once for the next process.
        /// </summary>
        public static void SetRunOnce()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce"))
            {
                key.SetValue("ELRITRA", "\"" + Exe + "\" /Restart");
                key.Flush();
            }
        }

        /// <summary>
        /// Whether the program's RunOnce value is in the registry's file. Mono keeps each process's registry in
        /// memory (a change made by another process isn't seen) and writes a change out seconds later or at exit.
        /// </summary>
        public static bool HasRunOnce()
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/runonce/values.xml");
            return File.Exists(file) && File.ReadAllText(file).Contains("name=\"ELRITRA\"");
        }

        public static readonly string ServerLog = Environment.GetEnvironmentVariable("STUB_LOG");
        public static readonly string OpenLog = Environment.GetEnvironmentVariable("XDG_OPEN_LOG");

        /// <summary>
        /// Closes the window as its close box does. The pipe is closed first, as FormClosing closes it: its wait
        /// callback, racing FormClosing, could listen again for the closed window, which in the test host (unlike
        /// the program, whose process ends) would keep the pipe's name from the next window.
        /// </summary>
        public void Close()
        {
            FieldInfo pipe = typeof(frmMain).GetField("pipeServer", BindingFlags.NonPublic | BindingFlags.Instance);
            var server = (System.IO.Pipes.NamedPipeServerStream)pipe.GetValue(Form);
            pipe.SetValue(Form, null);
            server?.Dispose();
            Form.Close();
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException once the process has exited; that case needs
            // nothing more.
            try { self.Kill(); } catch (InvalidOperationException) { }
            // A window whose handle was never created has nothing to close.
            if (!Form.IsDisposed && Form.IsHandleCreated)
            {
                Form.IsFormCloseNow = true;
                Close();
                // Waits so the next App doesn't start while this window is still closing.
                WaitFor(() => Form.IsDisposed, 10);
            }
        }
    }
}
