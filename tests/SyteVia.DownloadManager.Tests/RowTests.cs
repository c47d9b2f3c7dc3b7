/*
 * Checks the buttons on each download row and on the form: pause and start, cancel with its
 * confirmation, moving rows up and down, and Pause All. Downloads whose URL has hold=1 stay in
 * Downloading until Server.Release is set, so a test can act on a running row. Order changes are
 * checked both in the window and after a shutdown and restart. One test calls DmHelper's move
 * methods on a plain list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SyteVia.API.Services.ClientRetry;
using SyteVia.Common.Windows.UI.Controls;
using SyteVia.DownloadManager.Client;
using SyteVia.DownloadManager.Library;
using SyteVia.DownloadManager.Tests.Support;
using Xunit;

namespace SyteVia.DownloadManager.Tests
{
    public class RowTests : ManagerTest
    {
        /// <summary>
        /// Returns the row names in window order, which the move and cancel tests compare.
        /// </summary>
        private string[] Names()
        {
            return Rows.Select(o => o.Download.Name).ToArray();
        }

        [Fact]
        public void PauseStopsTheDownloadAndStartQueuesItAgain()
        {
            DriverServiceClientRetry.AllowDownloads = true;
            SaveList(Driver(0, "held", Server.Url("held.zip", "size=100000&hold=1")));
            Start();
            DownloadItem row = Rows.Single();
            WaitUntil(() => row.Download.Status == FileDownloadStatuses.Downloading);

            // Pausing the running download must leave it Paused, with no active downloads.
            Click(row, "pauseButton_Click", null, EventArgs.Empty);

            Assert.Equal(FileDownloadStatuses.Paused, row.Download.Status);
            Assert.Equal("Download paused", StatusText(row));
            Assert.Empty(ActiveDownloads);

            // Start only queues the row as Waiting. The server must then see a second request for
            // held.zip, which completes once released.
            Click(row, "startButton_Click", null, EventArgs.Empty);

            Assert.Equal(FileDownloadStatuses.Waiting, row.Download.Status);
            WaitUntil(() => Server.Count("held.zip") == 2 && ActiveDownloads.Count == 1);
            WaitUntil(() => row.Download.Status == FileDownloadStatuses.Downloading);
            Server.Release.Set();
            WaitUntil(() => row.Download.Status == FileDownloadStatuses.Complete);
        }

        [Fact]
        public void CancelAsksAndOnlyYesRemovesTheRow()
        {
            SaveList(Driver(0, "first", Server.Url("first.zip")), Driver(1, "second", Server.Url("second.zip")));
            Start();
            DownloadItem first = Rows.First();

            // ClickLater lets the stop handler wait on its question while Answer gives No, which
            // keeps both rows.
            ClickLater(first, "stopButton_Click", null, EventArgs.Empty);
            Answer("No");
            Assert.Equal(new[] { "first", "second" }, Names());

            ClickLater(first, "stopButton_Click", null, EventArgs.Empty);
            // Yes must remove the first row from both the window and the saved list.
            Answer("Yes");
            WaitUntil(() => Rows.Count == 1);
            Assert.Equal("second", Rows.Single().Download.Name);
            Assert.Equal("second", DmHelper.GetDownloadManagerFiles().Single().Name);
        }

        [Fact]
        public void MovesSwapRowsAndAreSaved()
        {
            SaveList(Driver(0, "a", Server.Url("a.zip")), Driver(1, "b", Server.Url("b.zip")), Driver(2, "c", Server.Url("c.zip")));
            Start();
            // The first row must show no up button, and the last row no down button.
            Assert.False(UI(() => Get<ImageButton>(Rows.First(), "upButton").Visible));
            Assert.False(UI(() => Get<ImageButton>(Rows.Last(), "downButton").Visible));

            // Starting from a, b, c, moving a down gives b, a, c. Moving the last row, c, up then
            // gives b, c, a, which must survive a restart.
            Click(Rows.First(), "downButton_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "b", "a", "c" }, Names());
            Click(Rows.Last(), "upButton_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "b", "c", "a" }, Names());

            UI(Form.ShutdownClient);
            Start();
            Assert.Equal(new[] { "b", "c", "a" }, Names());
        }

        [Fact]
        public void MovesStopAtTheEndsOfTheList()
        {
            FileDownloadEx first = Driver(0, "first", "");
            FileDownloadEx last = Driver(1, "last", "");
            var files = new List<FileDownloadEx> { first, last };

            // Moving the first entry up and the last entry down must change nothing. Only moving
            // last up swaps the two.
            DmHelper.MoveFileDownloadUp(files, first);
            DmHelper.MoveFileDownloadDown(files, last);
            Assert.Equal(new[] { "first", "last" }, DmHelper.SortFileDownloads(files).Select(o => o.Name));

            DmHelper.MoveFileDownloadUp(files, last);
            Assert.Equal(new[] { "last", "first" }, DmHelper.SortFileDownloads(files).Select(o => o.Name));
        }

        [Fact]
        public void PauseAllStopsEveryUnfinishedRowThenResumesThem()
        {
            DriverServiceClientRetry.AllowDownloads = true;
            SaveList(Driver(0, "a", Server.Url("a.zip", "size=100000&hold=1")), Driver(1, "b", Server.Url("b.zip", "size=100000&hold=1")), Driver(2, "c", Server.Url("c.zip", "size=100000&hold=1")));
            Start();
            // Of the three held downloads, two are expected to run at once.
            WaitUntil(() => ActiveDownloads.Count == 2);
            Button pauseAll = UI(() => Get<Button>(Form, "pauseAllButton"));
            Assert.Equal("Pause All", UI(() => pauseAll.Text));

            // Pause All is expected to mark every row Stopped, not Paused, end all active
            // downloads and relabel the button Resume All. A second click must clear Stopped and
            // let two downloads run again.
            UI(pauseAll.PerformClick);

            Assert.All(Rows, o => Assert.Equal(FileDownloadStatuses.Stopped, o.Download.Status));
            Assert.Empty(ActiveDownloads);
            Assert.Equal("Resume All", UI(() => pauseAll.Text));

            UI(pauseAll.PerformClick);

            Assert.All(Rows, o => Assert.NotEqual(FileDownloadStatuses.Stopped, o.Download.Status));
            Assert.Equal("Pause All", UI(() => pauseAll.Text));
            WaitUntil(() => ActiveDownloads.Count == 2);
        }
    }
}
