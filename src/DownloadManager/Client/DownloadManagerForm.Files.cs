/*
 * Keeps the form's download rows (DownloadItem controls) in step with the stored file list, and
 * looks up the DownloadTask bindings that tie a Downloader to its row and file. Reload and
 * LoadFiles rebuild the rows from DmHelper's files through RefreshItems, which reuses any row
 * already showing the same file. Three locks guard three collections: itemLock guards the rows,
 * stateLock guards Downloads and activeLock guards ActiveDownloads. Files are matched by
 * DriverGuid rather than by reference in most lookups, so two instances with the same GUID count
 * as one file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SyteVia.Common.FileDownloader;
using SyteVia.DownloadManager.Library;

namespace SyteVia.DownloadManager.Client
{
    public partial class DownloadManagerForm : Form
    {
        #region Private Method(s)

        #region Add/Remove File(s)
        /// <summary>
        /// A null list returns at once and leaves lastCheck unchanged. Null entries are skipped. A
        /// row found by DriverGuid is reused, otherwise a new one is created, and either way it
        /// goes through InsertFileControl.
        /// </summary>
        private void RefreshItems(List<FileDownloadEx> files)
        {
            if (files == null)
                return;

            lock (itemLock)
            {
                // Layout is suspended so that inserting many rows doesn't relayout the panel each
                // time, and the finally block resumes it even if an insert throws.
                downloadItemsPanel.SuspendLayout();
                try
                {
                    foreach (FileDownloadEx fileDownload in files)
                    {
                        if (fileDownload != null)
                        {
                            // Reuse the existing row or create a new one
                            DownloadItem item = FindItem(fileDownload);

                            if (item == null)
                                item = CreateFileControl(fileDownload);

                            InsertFileControl(item);
                        }
                    }

                    UpdateRowPositions();
                    UpdatePauseButton();

                    // The height is set after the rows are positioned so that the panel fits every
                    // row.
                    downloadItemsPanel.Height = GetRowsHeight();
                }
                finally
                {
                    downloadItemsPanel.ResumeLayout();
                }
                // This is reached only when the refresh completes, because an exception leaves the
                // lock after the finally block and skips this line.
                lastCheck = DateTime.Now;
            }
        }

        private void Reload()
        {
            // Holding itemLock across the clear and the reload keeps other row lookups from seeing
            // an empty list in between. RefreshItems takes the same lock again, which C# allows on
            // the same thread.
            lock (itemLock)
            {
                // Clear drivers controls
                RemoveFileControls();

                // Add all files back to the list
                LoadFiles();
            }
        }
        /// <summary>
        /// Drops the row from downloadItems and from the panel, then resizes the panel and
        /// repositions the remaining rows.
        /// </summary>
        private void RemoveItem(DownloadItem item)
        {
            if (item == null) return;

            lock (itemLock)
            {
                if (downloadItems != null)
                {
                    if (downloadItems.Contains(item))
                        downloadItems.Remove(item);
                }

                downloadItemsPanel.SuspendLayout();
                try
                {
                    downloadItemsPanel.Controls.Remove(item);
                    downloadItemsPanel.Height = GetRowsHeight();
                }
                finally
                {
                    downloadItemsPanel.ResumeLayout();
                }
                UpdateRowPositions();
            }
        }
        /// <summary>
        /// Matching by DriverGuid means a different instance with the same GUID counts as present.
        /// A null file gives false.
        /// </summary>
        private bool ContainsFile(FileDownloadEx file)
        {
            if (file == null) return false;
            lock (stateLock)
            {
                if (Downloads != null)
                {
                    foreach (FileDownloadEx fileDownload in Downloads)
                    {
                        if (fileDownload == null) continue;
                        if (fileDownload.DriverGuid == file.DriverGuid)
                            return true;
                    }
                }
            }
            // Doesn't exist so return false;
            return false;
        }
        private void LoadFiles()
        {
            List<FileDownloadEx> managerFiles = DmHelper.GetDownloadManagerFiles();
            RefreshItems(managerFiles);
        }
        /// <summary>
        /// The reorder and the RefreshDownloads call run under one stateLock so that no other
        /// thread sees the list half-updated. MoveDown below works the same way.
        /// </summary>
        private void MoveUp(FileDownloadEx file)
        {
            if (file == null) return;

            lock (stateLock)
            {
                DmHelper.MoveFileDownloadUp(Downloads, file);
                RefreshDownloads();
            }
        }
        private void MoveDown(FileDownloadEx file)
        {
            if (file == null) return;

            lock (stateLock)
            {
                DmHelper.MoveFileDownloadDown(Downloads, file);
                RefreshDownloads();
            }
        }
        /// <summary>
        /// Locks are taken in the order stateLock, then itemLock. The file is removed from
        /// Downloads and from DmHelper's store before its row is found by DriverGuid and removed.
        /// </summary>
        private void RemoveFile(FileDownloadEx file)
        {
            if (file == null) return;

            lock (stateLock)
            {
                if (Downloads != null)
                {
                    if (Downloads.Contains(file))
                        Downloads.Remove(file);
                }

                DmHelper.RemoveDownloadManagerFile(file);

                lock (itemLock)
                {
                    DownloadItem item = FindItem(file);
                    if (item != null)
                        RemoveItem(item);
                }
            }
        }
        /// <summary>
        /// Builds a file for the URI with a fixed name, a size of 1000 and a fresh GUID, so it can
        /// never match an existing row. It then adds a row for it and saves.
        /// </summary>
        private void AddDownloadUri(string uri)
        {
            FileDownloadEx file = new FileDownloadEx();
            file.Name = "Temporary.zip";
            file.DriverGuid = Guid.NewGuid();
            file.Size = 1000L;
            file.DownloadURI = uri;
            // Sequence is the current row count, so the new file orders after the rows already
            // shown. For example, with 3 rows it gets Sequence 3.
            file.Sequence = downloadItems.Count;

            AddFileControl(file);
            SaveDownloads();
        }
        #endregion

        #region Downloader Management
        /// <summary>
        /// A null task, a null list or a task that isn't in the list all return quietly.
        /// </summary>
        private void RemoveBinding(DownloadTask task)
        {
            // Validation
            if (task == null) return;

            lock (activeLock)
            {
                if (ActiveDownloads == null) return;

                // If it's not in the list - that's fine
                if (!ActiveDownloads.Contains(task)) return;

                // Remove the downloader
                ActiveDownloads.Remove(task);
            }
        }
        /// <summary>
        /// Lookup and removal run under one activeLock so that the binding can't change between
        /// them. RemoveBinding's nested lock is re-entrant.
        /// </summary>
        private void RemoveDownloader(Downloader downloader)
        {
            // Validation
            if (downloader == null)
                return;

            lock (activeLock)
            {
                DownloadTask task = FindBinding(downloader);
                if (task != null)
                    RemoveBinding(task);
            }
        }
        /// <summary>
        /// Downloaders are compared by reference, and the first matching task is returned.
        /// </summary>
        private DownloadTask FindBinding(Downloader downloader)
        {
            if (downloader == null) return null;

            lock (activeLock)
            {
                if (ActiveDownloads == null || ActiveDownloads.Count == 0)
                    return null;

                foreach (DownloadTask task in ActiveDownloads)
                {
                    if (task.Downloader == downloader)
                        return task;
                }
                return null;
            }
        }
        private DownloadTask FindBindingForItem(DownloadItem item)
        {
            if (item == null) return null;

            lock (activeLock)
            {
                if (ActiveDownloads == null || ActiveDownloads.Count == 0)
                    return null;

                foreach (DownloadTask task in ActiveDownloads)
                {
                    if (task.Item == item)
                        return task;
                }
                return null;
            }
        }
        /// <summary>
        /// Tasks with no ActiveDownload are skipped, and the file is matched by DriverGuid.
        /// </summary>
        private DownloadTask FindBindingForFile(FileDownloadEx file)
        {
            if (file == null) return null;

            lock (activeLock)
            {
                if (ActiveDownloads == null || ActiveDownloads.Count == 0)
                    return null;

                foreach (DownloadTask task in ActiveDownloads)
                {
                    if (task.ActiveDownload != null && task.ActiveDownload.DriverGuid == file.DriverGuid)
                        return task;
                }
                return null;
            }
        }
        private FileDownloadEx GetFile(DownloadItem item)
        {
            if (item == null) return null;
            return item.Download;
        }
        /// <summary>
        /// Walks the list from CopyDownloadRows and returns the first row whose Download has the
        /// same DriverGuid, or null when nothing matches or there are no rows.
        /// </summary>
        private DownloadItem FindItem(FileDownloadEx file)
        {
            if (file == null) return null;

            lock (itemLock)
            {
                List<DownloadItem> items = CopyDownloadRows();
                if (items != null && items.Count > 0)
                {
                    foreach (DownloadItem item in items)
                    {
                        if (item.Download != null && item.Download.DriverGuid == file.DriverGuid)
                            return item;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Goes from the downloader to its binding and then to the row, giving null when the
        /// downloader has no binding.
        /// </summary>
        private DownloadItem FindItemByDownloader(Downloader downloader)
        {
            if (downloader == null) return null;

            DownloadTask task = FindBinding(downloader);
            if (task == null) return null;

            return task.Item;
        }
        private FileDownloadEx FindFile(Downloader downloader)
        {
            if (downloader == null) return null;

            DownloadTask task = FindBinding(downloader);
            if (task == null) return null;

            return task.ActiveDownload;
        }
        /// <summary>
        /// This is the reverse of FindItemByDownloader: it goes from the row through its binding to
        /// the downloader.
        /// </summary>
        private Downloader FindDownloader(DownloadItem item)
        {
            if (item == null) return null;

            DownloadTask task = FindBindingForItem(item);
            if (task == null) return null;

            return task.Downloader;
        }
        #endregion

        #endregion
    }
}
