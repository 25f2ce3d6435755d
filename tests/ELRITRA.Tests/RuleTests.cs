/*
 * Checks the rules the program's jobs rest on: link and argument parsing, where the opt-in is
 * kept, how downloads fail or pass, which local paths count as valid, and how the language is
 * chosen. Several tests change the user's data files, folders and registry, and App.Reset clears
 * that shared state. The tests run one at a time because the assembly turns off test
 * parallelization.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using SolutionsFrameworkService.ELRITRA.Models;
using SolutionsFrameworkService.ELRITRA.Utils;
using Xunit;
using Status = SolutionsFrameworkService.ELRITRA.Models.WebDownloaderInstaller.DownloadStatusType;

namespace ELRITRA.Tests
{
    /// <summary>
    /// The rules and error paths the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The arguments are passed exactly as given, so each caller puts App.Exe first, where the
        /// program's own path would be.
        /// </summary>
        static CommandLineParser Parse(params string[] args)
        {
            var parser = new CommandLineParser();
            parser.ParseCommandLine(args);
            return parser;
        }

        [Fact]
        public void Link_IsDecoded_AndKeepsItsParameters()
        {
            // The remote file address arrives percent-encoded under the elritra2 scheme and must
            // come back decoded. The title's %20 must become a space, the language code must be
            // kept as "FR" without changing its case, and the unknown parameter must be ignored.
            var parser = Parse(App.Exe, "elritra2://remotefile=https%3A%2F%2Fftp.vendor.example%2Fpub%2Fsp12345.exe&filetitle=Audio%20Driver" +
                "&lc=FR&cc=fr&source=page&checkonly=true&caller=browser&unknown=1");
            var file = Assert.Single(parser.RemoteFiles);
            Assert.Equal("https://ftp.vendor.example/pub/sp12345.exe", file.RemoteFileURL);
            Assert.Equal("Audio Driver", file.FileTitle);
            Assert.Equal("FR", parser.LC);
            Assert.Equal("page", parser.Source);
            Assert.True(parser.CheckOnly);
            Assert.Equal("browser", parser.Caller);
            // A link with a remote file but no file title must yield no file list at all, which is
            // null rather than empty.
            Assert.Null(Parse(App.Exe, "elritra://remotefile=https://ftp.vendor.example/pub/sp12345.exe").RemoteFiles);
            // a value's encoded '&' or '+' is its own, and an empty parameter loses none after it
            parser = Parse(App.Exe, "elritra://remotefile=https%3A%2F%2Fftp.vendor.example%2Fpub%2Fsp12345.exe&&filetitle=R%26D%20C%2B%2B&lc=de&");
            // The value is split on '&' before it is decoded, so the encoded "R%26D%20C%2B%2B"
            // must become "R&D C++". The empty parameter from "&&" and the trailing '&' must not
            // cost the lc value that follows.
            Assert.Equal("R&D C++", Assert.Single(parser.RemoteFiles).FileTitle);
            Assert.Equal("de", parser.LC);
        }

        [Fact]
        public void FileList_TakesTheHost_ForAddressesThatArentAbsolute()
        {
            // In the list form, each p gives an address and a title joined by '|', and h gives the
            // host. The "broken" entry has no '|' and is dropped, which leaves 2 files.
            var parser = Parse(App.Exe, "elritra://p=/pub/a.exe|A&p=http://ftp.vendor.example/pub/b.exe|B&p=broken&h=ftp.vendorcorp.example");
            Assert.Equal(2, parser.RemoteFiles.Count);
            // The relative path /pub/a.exe must take https and the host from h, while the absolute
            // http address must be kept as it is.
            Assert.Equal("https://ftp.vendorcorp.example/pub/a.exe", parser.RemoteFiles[0].RemoteFileURL);
            Assert.Equal("http://ftp.vendor.example/pub/b.exe", parser.RemoteFiles[1].RemoteFileURL);
            // A bare host name must not be used as it stands; the test expects the full name
            // shown.
            Assert.Equal("https://ftp.downloads.example/pub/a.exe", Parse(App.Exe, "elritra://p=/pub/a.exe|A&h=ftp").RemoteFiles[0].RemoteFileURL);
        }

        [Theory]
        [InlineData("1", "True")]
        [InlineData("true", "True")]
        [InlineData("0", "False")]
        public void OptIn_IsKeptInTheUsersSettings(string optin, string kept)
        {
            CommonUtils.InitFolders();
            // Parsing alone writes the opt-in: "1" and "true" must be stored as "True", and "0" as
            // "False".
            Parse(App.Exe, "elritra://remotefile=https://ftp.vendor.example/pub/a.exe&filetitle=A&optin=" + optin);
            using (var settings = Registry.Users.OpenSubKey(CommonUtils.UserSettingsKeyPath))
            {
                Assert.Equal(kept, settings.GetValue("UserOptin"));
            }
        }

        [Theory]
        [InlineData("/Restart", true, false, false)]
        [InlineData("/Register", false, true, false)]
        [InlineData("/Unregister", false, false, true)]
        [InlineData("/Other", false, false, false)]
        public void PlainArguments_SetTheirFlags(string argument, bool restart, bool register, bool unregister)
        {
            var parser = Parse(App.Exe, argument);
            Assert.Equal(restart, parser.IsRestartFromRunOnce);
            Assert.Equal(register, parser.Register);
            Assert.Equal(unregister, parser.Unregister);
            // If any other argument follows, /Restart no longer counts, so it is recognised only
            // as the single argument after the program path.
            Assert.False(Parse(App.Exe, argument, "more").IsRestartFromRunOnce);
        }

        [Theory]
        [InlineData("/Register")]
        [InlineData("/Unregister")]
        public void Registering_LeavesTheSessionsDataFile_AndRunOnce(string argument)
        {
            // The data file and the RunOnce value are both created before the program runs, so the
            // test can check afterwards that registering left each of them in place and created no
            // history file.
            App.Reset();
            Directory.CreateDirectory(CommonUtils.AppDataFolder);
            File.WriteAllText(CommonUtils.ELRITRADataXmlFile, "<ELRITRAData><Properties /><ELRITRAFiles /></ELRITRAData>");
            App.SetRunOnce();
            Assert.True(App.Run(argument).WaitForExit(30000));
            Assert.True(File.Exists(CommonUtils.ELRITRADataXmlFile));
            Assert.False(File.Exists(CommonUtils.HistoryXmlFile));
            // The value is read from the registry's file, because this process's in-memory
            // registry does not see changes made by the program's process.
            Assert.True(App.HasRunOnce());
        }

        /// <summary>
        /// Starts each download with cleared state and an empty downloads folder. A URL ending in
        /// .exe is treated as an installer. The downloader is returned so that callers can inspect
        /// its status, error code and file.
        /// </summary>
        static WebDownloaderInstaller Download(string url, bool serverValid = false)
        {
            App.Reset();
            Directory.CreateDirectory(CommonUtils.DownloadsFolder);
            var downloader = new WebDownloaderInstaller
            {
                RemoteFileUrl = url,
                FileTitle = "Test",
                IsInstaller = url.EndsWith(".exe"),
                LocalfilePath = CommonUtils.DownloadsFolder + "\\" + Path.GetFileName(url),
                IsServerValid = serverValid,
            };
            using (var done = new ManualResetEventSlim())
            {
                // Both handlers are attached before DownloadFileAsync runs, so a fast finish
                // cannot be missed, and the wait ends on either success or failure.
                downloader.OnDownloadComplete += (s, e) => done.Set();
                downloader.OnDownloadError += (s, e) => done.Set();
                downloader.DownloadFileAsync();
                Assert.True(done.Wait(30000));
            }
            return downloader;
        }

        [Theory]
        [InlineData("https://foreign.vendor.example/pub/sp12345.exe", "DIA_Subj")]
        [InlineData("https://untrusted.vendor.example/pub/sp12345.exe", "XCF_")]
        [InlineData("https://ftp.vendor.example/pub/missing.exe", "WEX_7")]
        public void Server_IsRefused_WithTheReason(string url, string errorCode)
        {
            var downloader = Download(url);
            Assert.Equal(Status.Failed, downloader.DownloadStatus);
            // Only the prefix is compared, since the full error code can carry more after it.
            Assert.StartsWith(errorCode, downloader.ErrorCode);
        }

        [Fact]
        public void File_WhoseServerGivesNoLength_IsOfUnknownSize_AndDownloads()
        {
            const string url = "https://ftp.vendor.example/chunked/pub/notes.txt";
            // When the server sends no length, CheckDiskSpace must still succeed, reporting a size
            // of 0, and the download must then finish.
            Assert.True(new WebDownloaderInstaller { RemoteFileUrl = url }.CheckDiskSpace(out ulong size));
            Assert.Equal(0UL, size);
            var downloader = Download(url, serverValid: true);
            Assert.Equal(Status.Downloaded, downloader.DownloadStatus);
        }

        [Theory]
        [InlineData("sp99999.exe", "DIA_SIG")]
        [InlineData("sp77777.exe", "DIA_SIG")]
        [InlineData("sp10001.exe", "DIA_OldSP")]
        public void DownloadedInstaller_IsChecked_BeforeItCounts(string file, string errorCode)
        {
            var downloader = Download("https://ftp.vendor.example/pub/" + file);
            Assert.Equal(Status.Failed, downloader.DownloadStatus);
            Assert.Equal(errorCode, downloader.ErrorCode);
            // A downloaded installer that fails its check must also have its file deleted.
            Assert.False(File.Exists(downloader.LocalfilePath));
        }

        [Fact]
        public void OnlyPlainPaths_InTheUsersFolders_AreValid()
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string link = Path.Combine(local, "ELRITRA link");
            File.Delete(link);
            File.WriteAllText(Path.Combine(local, "ELRITRA file"), "x");
            // Creates a symbolic link to the real file, so that the link and its target are tested
            // side by side.
            System.Diagnostics.Process.Start("ln", "-s \"" + Path.Combine(local, "ELRITRA file") + "\" \"" + link + "\"").WaitForExit();
            Assert.True(CommonUtils.IsValidFileFormat(Path.Combine(local, "ELRITRA file")));
            // The link must be refused even though its target passes. Relative paths, paths
            // containing "..", and paths outside the user's folders must be refused as well.
            Assert.False(CommonUtils.IsValidFileFormat(link));
            Assert.False(CommonUtils.IsValidFileFormat("relative\\file.exe"));
            Assert.False(CommonUtils.IsValidFileFormat(local + "/../file.exe"));
            Assert.False(CommonUtils.IsValidFileFormat("/etc/passwd"));
        }

        [Theory]
        [InlineData("ar", "sa", "ar", true)]
        [InlineData("he", "il", "he", true)]
        [InlineData("fr", "fr", "fr", false)]
        [InlineData("ar", "", "ar", true)]
        [InlineData("e1", "us", "en", false)]
        public void Locale_FallsBackToEnglish_AndMirrorsForArabicAndHebrew(string lc, string cc, string language, bool rtl)
        {
            // The language "e1" is unsupported and must fall back to "en". Arabic and Hebrew must
            // read right to left even when no country is given.
            Localization.Instance.Initialize(lc, cc);
            Assert.Equal(language, Localization.Language);
            Assert.Equal(rtl, Localization.Instance.IsRTL());
            Assert.Equal("Retry", Localization.Instance.GetTranslationFromKey("Button_Retry"));
            // A key with no translation must come back unchanged.
            Assert.Equal("No_Such_Key", Localization.Instance.GetTranslationFromKey("No_Such_Key"));
        }
    }
}
