using System.IO;
using System.Linq;
using SolutionsFrameworkService.ELRITRA.Controls;
using SolutionsFrameworkService.ELRITRA.Models;
using SolutionsFrameworkService.ELRITRA.Utils;
using SolutionsFrameworkService.ELRITRA.ViewModels;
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
        static string Text(string key) => Localization.Instance.GetTranslationFromKey(key);

        static void WaitForStatus(App app, WebDownloaderVM row, params Status[] states) =>
            Assert.True(App.WaitFor(() => states.Contains(row.Downloader.DownloadStatus)), "status " + row.Downloader.DownloadStatus);

        [Fact]
        public void Link_RecordsEntry_AndShowsRowWithTranslatedTexts()
        {
            using (var app = new App(App.Link("notes.txt", "Release Notes")))
            {
                var entry = App.Data.SelectSingleNode("//ELRITRAFile");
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
                long size = new FileInfo(Path.Combine(App.Files, "sp12345.exe")).Length;
                Assert.Equal((ulong)size, row.Downloader.DownloadSize);
                Assert.True(App.WaitFor(() => row.ActionButton.Text == Text("Button_InstallNow") && row.ActionButton.Enabled));
                Assert.Equal(Text("ProgressStatus_Downloaded") + " 5.1 KB", row.ProgressTextLabel.Text);
                var entry = App.Data.SelectSingleNode("//ELRITRAFile");
                Assert.Equal("6", entry["DownloadStatus"].InnerText);
                Assert.Equal(size.ToString(), entry["DownloadSize"].InnerText);
            }
        }
    }
}
