using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using SyteVia.Common;
using SyteVia.Common.FileDownloader;
using SyteVia.DownloadManager.Client.Properties;
using SyteVia.DownloadManager.Library;

namespace SyteVia.DownloadManager.Client
{
    public partial class DownloadManagerForm : Form
    {
        /// <summary>
        /// Milliseconds between refreshes of the list; long enough to use a finished row's Launch File link.
        /// </summary>
        private const int RefreshInterval = 30000;

        /// <summary>
        /// The start sequence runs once the window shows, when calls from other threads are marshalled to it.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            checkBoxAutoRun.Checked = GetUserSettings().CloseOnComplete;
            folderLink.Text = GetUserSettings().DownloadSettings.DownloadLocation;

            // Rows are loaded before launch files are queued, and StartDownloads comes last
            // because it skips any file that has no row yet.
            Reload();
            LaunchDownloads(GetLaunchParms(), true);
            // With an update pending and no debugger attached, this throws, so StartDownloads
            // below is never reached.
            LaunchUpdater();
            StartDownloads();

            // 30000 ms gives one refresh every 30 seconds, begun only after the first start.
            RefreshTimer = new TimerHelper(RefreshInterval, RefreshActiveDownloads);
            RefreshTimer.Start();
        }

        #region Download queue

        /// <summary>
        /// Starts the waiting downloads in list order, up to the simultaneous downloads allowed.
        /// </summary>
        private void StartDownloads()
        {
            if (IsShuttingDown())
                return;

            // Both locks are held for the whole pass, so each turn's count check and the Add below
            // see the same active set.
            lock (stateLock)
            {
                lock (activeLock)
                {
                    if (Downloads == null || ActiveDownloads == null)
                        return;

                    // The loop walks a snapshot ordered by Sequence, so a lower Sequence starts
                    // first.
                    foreach (FileDownloadEx file in Downloads.OrderBy(o => o.Sequence).ToList())
                    {
                        // Return rather than continue: once the cap is reached, no later file may
                        // start.
                        if (ActiveDownloads.Count >= GetMaxSimultaneousDownloads())
                            return;

                        // A row saved while downloading has no downloader after a restart; it starts again.
                        if (FileDownloadEx.CheckIgnoreFile(file) || FindBindingForFile(file) != null
                            || (file.Status != FileDownloadStatuses.Waiting && file.Status != FileDownloadStatuses.Downloading))
                            continue;

                        DownloadItem item = FindItem(file);
                        // A file with no row stays waiting until a row for it exists.
                        if (item == null)
                            continue;

                        var downloader = new Downloader(file.DownloadURI, GetUserSettings().DownloadSettings.DownloadLocation, item.IsProcessing ? file.Name : null);
                        var task = new DownloadTask(downloader, item, file);
                        downloader.Validate += ValidateDownload;
                        downloader.ProgressChanged += OnDownloaderProgressChanged;
                        downloader.Retry += OnRetryRequested;
                        // The handler closes over this task, so the result reaches this row
                        // without looking up the downloader.
                        downloader.Completed += (sender, e) => OnDownloadTaskCompleted(task, e);

                        // Added before StartDownload so an early completion still finds the task
                        // in the set; otherwise the completion handler would drop it unreported.
                        ActiveDownloads.Add(task);
                        downloader.StartDownload();
                    }
                }
            }
        }

        /// <summary>
        /// Gives a finished download's result to its own row, drops it and starts the next one.
        /// </summary>
        private void OnDownloadTaskCompleted(DownloadTask task, DownloaderCompletedEventArgs e)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the downloader's thread until the UI thread has run the handler.
                if (!IsShuttingDown())
                    Invoke(new MethodInvoker(() => OnDownloadTaskCompleted(task, e)));
                return;
            }

            lock (activeLock)
            {
                // A download stopped from its row was dropped already.
                if (IsShuttingDown() || ActiveDownloads == null || !ActiveDownloads.Contains(task))
                    return;

                RemoveBinding(task);
            }

            task.Item.OnDownloadCompleted(e);
            RefreshDownloads();
            // The finished task left the active set above, so its slot is free for the next
            // waiting file.
            StartDownloads();
        }

        /// <summary>
        /// Files marked ignored are not counted; with no list the count is 0.
        /// </summary>
        private int CountInProgressDownloads()
        {
            lock (stateLock)
            {
                if (Downloads == null)
                    return 0;

                return Downloads.Count(o => !FileDownloadEx.CheckIgnoreFile(o)
                    && (o.Status == FileDownloadStatuses.Waiting || o.Status == FileDownloadStatuses.Downloading));
            }
        }

        /// <summary>
        /// Closes the manager when the user asked for it and no download is waiting or running.
        /// </summary>
        private void CloseIfDownloadsComplete()
        {
            if (CountInProgressDownloads() == 0 && GetUserSettings().CloseOnComplete)
                ShutdownClient();
        }

        #endregion

        #region Rows

        /// <summary>
        /// Callers walk the copy without holding itemLock; the result is null when no row list
        /// exists.
        /// </summary>
        private List<DownloadItem> CopyDownloadRows()
        {
            lock (itemLock)
            {
                if (downloadItems == null)
                    return null;

                return new List<DownloadItem>(downloadItems);
            }
        }

        private void UpdateRowPositions()
        {
            // With three rows, the first may only move down, the middle both ways and the last
            // only up; a single row moves neither way.
            List<DownloadItem> rows = downloadItemsPanel.Controls.OfType<DownloadItem>().ToList();
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i].CanMoveUp = i > 0;
                rows[i].CanMoveDown = i < rows.Count - 1;
            }
        }

        private int GetRowsHeight()
        {
            // Two rows 40 high with a margin of 3 above and below give 2 × (40 + 6) = 92.
            return downloadItemsPanel.Controls.OfType<DownloadItem>().Sum(o => o.Height + o.Margin.Vertical);
        }

        /// <summary>
        /// The button pauses all when a download waits or runs, else resumes the stopped ones.
        /// </summary>
        private void UpdatePauseButton()
        {
            bool inProgress = CountInProgressDownloads() > 0;
            pauseAllButton.Text = inProgress ? "Pause All" : "Resume All";

            lock (stateLock)
            {
                pauseAllButton.Enabled = inProgress || (Downloads != null && Downloads.Exists(o => !FileDownloadEx.CheckIgnoreFile(o)
                    && (o.Status == FileDownloadStatuses.Failed || o.Status == FileDownloadStatuses.Paused || o.Status == FileDownloadStatuses.Cancelled)));
            }
        }

        #endregion

        #region Errors

        private void ConvertFault(ExceptionDetail exceptionDetail)
        {
            ExceptionUtility.HandleException(UnwrapException(exceptionDetail), "Client");
        }

        private void ShowUpdateErrorMessage()
        {
            MessageBox.Show(string.Format(Resources.UpdateError, GetProductName()), GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion
    }
}
