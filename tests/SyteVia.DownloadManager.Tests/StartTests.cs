/*
 * Starts the download manager through the shared fixture and checks what its window shows at
 * start. The checks cover saved downloads listed as rows, the download folder in the link, the
 * visible controls, an empty list with pause-all disabled and nothing logged, Cancel disposing the
 * window, and the folder link reloading the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SyteVia.DownloadManager.Library;
using SyteVia.DownloadManager.Tests.Support;
using Xunit;

namespace SyteVia.DownloadManager.Tests
{
    public class StartTests : ManagerTest
    {
        [Fact]
        public void StartListsTheSavedDownloads()
        {
            // Sequences 0 and 1 match the name order asserted below, so the rows are expected in
            // saved order.
            SaveList(Driver(0, "audio.zip", Server.Url("a")), Driver(1, "video.zip", Server.Url("v")));

            Start();

            Assert.Equal(new[] { "audio.zip", "video.zip" }, Rows.Select(o => o.Download.Name));
            Assert.Equal(DownloadFolder, UI(() => Get<LinkLabel>(Form, "folderLink").Text));
            Assert.True(UI(() => Get<Button>(Form, "pauseAllButton").Visible && Get<CheckBox>(Form, "checkBoxAutoRun").Visible && Get<Button>(Form, "buttonCancel").Visible));
        }

        [Fact]
        public void StartWithAnEmptyListShowsNoRows()
        {
            Start();

            Assert.Empty(Rows);
            Assert.False(UI(() => Get<Button>(Form, "pauseAllButton").Enabled));
            // ExceptionLog reads as empty when the log file is absent, and the fixture's
            // constructor deletes that file before each test.
            Assert.Equal(string.Empty, ExceptionLog);
        }

        [Fact]
        public void CancelClosesTheManager()
        {
            Start();

            UI(() => Get<Button>(Form, "buttonCancel").PerformClick());

            WaitUntil(() => Form.IsDisposed);
        }

        [Fact]
        public void FolderLinkReloadsTheList()
        {
            Start();
            // Saved only after the window is up, so the row can appear only through the reload
            // that the link handler performs.
            DmHelper.AddDownloadManagerFiles(new List<FileDownloadEx> { Driver(0, "added.zip", Server.Url("added")) });

            // The two nulls are passed as the handler's sender and event arguments.
            Click(Form, "OnLinkLabelClicked", null, null);

            Assert.Equal("added.zip", Rows.Single().Download.Name);
        }
    }
}
