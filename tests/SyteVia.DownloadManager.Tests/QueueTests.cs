/*
 * Checks the download queue against the test server: which rows may download, how many run at once
 * and in what order, how failures are retried, and what refreshing does with finished rows. Tests
 * that expect downloads to run set DriverServiceClientRetry.AllowDownloads first. The first test
 * leaves it unset and expects every row to be refused. Each test waits for a row's status to
 * change through WaitUntil.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SyteVia.API.Services.ClientRetry;
using SyteVia.Common;
using SyteVia.Common.Communication;
using SyteVia.DownloadManager.Client;
using SyteVia.DownloadManager.Library;
using SyteVia.DownloadManager.Tests.Support;
using Xunit;

namespace SyteVia.DownloadManager.Tests
{
    public class QueueTests : ManagerTest
    {
        /// <summary>
        /// Shared setup for tests that need one finished row. It saves one driver whose URL ends in
        /// driver.zip, starts the client and waits until the row is Complete.
        /// </summary>
        private DownloadItem CompleteOneDownload()
        {
            DriverServiceClientRetry.AllowDownloads = true;
            SaveList(Driver(0, "Driver", Server.Url("driver.zip")));
            Start();
            DownloadItem row = Rows.Single();
            WaitUntil(() => row.Download.Status == FileDownloadStatuses.Complete);
            return row;
        }

        [Fact]
        public void PaidDownloadCheckRefusesEveryDownload()
        {
            FileDownloadEx[] files = { Driver(0, "a", Server.Url("a.zip")), Driver(1, "b", Server.Url("b.zip")), Driver(2, "c", Server.Url("c.zip")) };
            SaveList(files);

            Start();

            // Without AllowDownloads, each of the three rows must end in Error with the
            // server-side validation message. Each file's URL and GUID must be logged, and the
            // server must see no request.
            WaitUntil(() => Rows.All(o => o.Download.Status == FileDownloadStatuses.Error));
            Assert.All(Rows, o => Assert.Equal("Download error!", StatusText(o)));
            Assert.All(Rows, o => Assert.Equal("Pre-download validation failed at the server.", StatusTip(o)));
            Assert.All(files, o => Assert.Contains("Download URL: " + o.DownloadURI + "\n  Driver GUID: " + o.DriverGuid, ExceptionLog));
            Assert.Empty(Server.Requests);
        }

        [Fact]
        public void DownloadsRunInListOrderUpToTheSimultaneousSetting()
        {
            DriverServiceClientRetry.AllowDownloads = true;
            SetSimultaneousDownloads(2);
            // A file named one.zip already exists. The first download must therefore be saved as
            // one (1).zip with its 70000 bytes, while one.zip keeps its text.
            Directory.CreateDirectory(DownloadFolder);
            File.WriteAllText(Path.Combine(DownloadFolder, "one.zip"), "kept");
            SaveList(Driver(0, "one", Server.Url("one.zip", "size=70000&together=2")), Driver(1, "two", Server.Url("two.zip", "size=50000&together=2")), Driver(2, "three", Server.Url("three.zip")));

            Start();

            WaitUntil(() => Rows.All(o => o.Download.Status == FileDownloadStatuses.Complete));
            Assert.All(Rows, o => Assert.Equal("Download complete", StatusText(o)));
            // With the setting at 2, at most two requests may run at once, and three.zip, third in
            // the list, must be requested last.
            Assert.Equal(2, Server.MostAtOnce);
            Assert.Equal("three.zip", Server.Requests.Last());
            Assert.Equal(new[] { "one (1).zip", "two.zip", "three.zip" }, Rows.Select(o => o.Download.Name));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(DownloadFolder, "one.zip")));
            Assert.Equal(70000, new FileInfo(Path.Combine(DownloadFolder, "one (1).zip")).Length);
            Assert.Equal(50000, new FileInfo(Path.Combine(DownloadFolder, "two.zip")).Length);
        }

        [Fact]
        public void MaxDownloadsCapsTheSimultaneousSetting()
        {
            SetSimultaneousDownloads(5);
            Start();
            // A setting of 5 is capped to 3, while a setting of 2, under the cap, is returned
            // unchanged.
            Assert.Equal(3, Form.GetMaxSimultaneousDownloads());

            Form.GetUserSettings().DownloadSettings.SimultaneousDownloads = 2;
            Assert.Equal(2, Form.GetMaxSimultaneousDownloads());
        }

        [Fact]
        public void FailedTryIsRetriedBeforeTheUserIsAsked()
        {
            DriverServiceClientRetry.AllowDownloads = true;
            SaveList(Driver(0, "bad", Server.Url("bad.zip", "fail=1")));

            Start();
            Answer("Cancel");

            // The expected count is one try plus RetryLimit automatic retries. With the shown
            // RetryManager, the failures seen at counts 0, 1 and 2 are each retried after a
            // second, and the fourth asks the user. Cancel then leaves the row in Error, so the
            // server sees 1 + 3 = 4 requests.
            Assert.Equal(1 + RetryManager.RetryLimit, Server.Count("bad.zip"));
            DownloadItem row = Rows.Single();
            WaitUntil(() => row.Download.Status == FileDownloadStatuses.Error);
            Assert.Equal("Download error!", StatusText(row));
        }

        [Fact]
        public void FinishedRowLeavesTheListOnRefresh()
        {
            CompleteOneDownload();

            // Refresh must drop the Complete row from both the window and the saved list.
            Click(Form, "RefreshActiveDownloads", null, null);

            Assert.Empty(Rows);
            Assert.Empty(DmHelper.GetDownloadManagerFiles());
        }

        [Fact]
        public void LaunchFileLinkShowsTheDownloadedFile()
        {
            DownloadItem row = CompleteOneDownload();
            Assert.True(UI(() => Get<LinkLabel>(row, "launchFileButton").Visible));

            Click(row, "launchFileButton_Click", null, null);

            // The shown path uses the URL's file name, driver.zip, not the row's name, Driver.
            Assert.Equal(Path.Combine(DownloadFolder, "driver.zip"), WindowsUtility.LastShownPath);
        }

        [Fact]
        public void CloseWhenCompleteIsSavedAndClosesOnceNothingRuns()
        {
            DriverServiceClientRetry.AllowDownloads = true;
            SaveList(Driver(0, "held", Server.Url("held.zip", "size=100000&hold=1")));
            Start();

            // Checking the box is expected to save CloseOnComplete at once.
            UI(() => Get<CheckBox>(Form, "checkBoxAutoRun").Checked = true);
            Assert.True(Settings.CloseOnComplete);

            DownloadItem row = Rows.Single();
            WaitUntil(() => row.Download.Status == FileDownloadStatuses.Downloading);
            // While the held download still runs, refresh must not close the window.
            Click(Form, "RefreshActiveDownloads", null, null);
            Assert.False(Form.IsDisposed);

            Server.Release.Set();
            WaitUntil(() => row.Download.Status == FileDownloadStatuses.Complete);
            DownloadManagerForm form = Form;
            // After completion, the refresh is queued on the UI thread with BeginInvoke. The test
            // then waits until that form, kept in a local, is disposed.
            form.BeginInvoke(new MethodInvoker(() => Call(form, "RefreshActiveDownloads", null, null)));
            WaitUntil(() => form.IsDisposed);
        }
    }
}
