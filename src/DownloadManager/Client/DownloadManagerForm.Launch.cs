/*
 * Manages the form's download rows: it resumes stopped rows, adds the files named by launch
 * parameters, starts the external updater, and adds or removes the per-file row controls.
 * LaunchDownloads can first poll for an application update. It then takes the user token from the
 * parameters and handles each driver guid: a saved cancelled entry is requeued, and an unknown
 * guid is fetched from the service. The result is persisted through DmHelper, then Reload and
 * StartDownloads run on the UI thread. Shared download state is guarded by stateLock and the row
 * list by itemLock; several methods here hold both.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Forms;
using SelroRex.Exceptions;
using SyteVia.Common;
using SyteVia.Common.Client;
using SyteVia.Common.Windows.ClientUpdate;
using SyteVia.DownloadManager.Library;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SyteVia.DownloadManager.Client
{
    public partial class DownloadManagerForm : Form
    {
        /// <summary>
        /// Resumes each row whose file is Failed or Paused, and Cancelled rows only when
        /// includeCancelled is true; rows in any other status are left alone, and the pause button
        /// is refreshed afterwards in every case.
        /// </summary>
        public void ResumeDownloads(bool includeCancelled)
        {
            if (InvokeRequired)
            {
                // Invoke blocks until the UI-thread call finishes, and the return keeps the body
                // from also running on the calling thread.
                Invoke(new MethodInvoker(() => ResumeDownloads(includeCancelled)));
                return;
            }

            lock (stateLock)
            {
                lock (itemLock)
                {
                    var items = CopyDownloadRows();
                    // A null or empty row collection skips the loop but still refreshes the pause
                    // button.
                    if (items != null && items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            var file = GetFile(item);
                            // For example, with includeCancelled false, a Paused row is resumed
                            // while a Cancelled one is not.
                            if (file.Status == FileDownloadStatuses.Failed ||
                                file.Status == FileDownloadStatuses.Paused ||
                                (includeCancelled && file.Status == FileDownloadStatuses.Cancelled))
                            {
                                item.Resume();
                            }
                        }
                    }

                    UpdatePauseButton();
                }
            }
        }

        public void LaunchDownloads(LaunchParms launchParms, bool checkForUpdates)
        {
            // The update poll is skipped while a debugger is attached, and otherwise runs only
            // when no config is loaded yet or the loaded config has HasSmartClient set.
            if (checkForUpdates && !Debugger.IsAttached)
            {
                try
                {
                    if (!IsConfigLoaded() || GetConfig().HasSmartClient)
                    {
                        GetUpdateManager().PollForUpdate(this);
                    }
                }
                catch (ApplicationUpdateRequiredException)
                {
                    // An update-required exception passes through unchanged instead of being
                    // wrapped again by the general handler below.
                    throw;
                }
                catch (System.Net.WebException wex)
                {
                    // Web failures are logged, then wrapped as a service or plain connection
                    // failure; without a retry manager they are always treated as a plain
                    // connection failure.
                    ExceptionUtility.HandleException(wex, "Client");
                    if (GetDownloadRetryManager() != null && GetDownloadRetryManager().IsWebServiceException(wex))
                    {
                        throw new ApplicationUpdateRequiredException(new WebServiceConnectionException(wex));
                    }
                    throw new ApplicationUpdateRequiredException(new WebConnectionException(wex));
                }
                catch (Exception ex)
                {
                    ExceptionUtility.HandleException(ex, "Client");
                    // Any other poll failure is logged and wrapped, so a failed poll always
                    // surfaces as ApplicationUpdateRequiredException.
                    throw new ApplicationUpdateRequiredException(ex);
                }
            }

            if (launchParms == null)
                return;

            // The registration key replaces the user token only when it is non-empty, is not
            // Guid.Empty's text, and differs from the current token ignoring case.
            if (!string.IsNullOrEmpty(launchParms.RegistrationKey) &&
                launchParms.RegistrationKey != Guid.Empty.ToString() &&
                string.Compare(launchParms.RegistrationKey, GetComputerInfo().UserToken, true) != 0)
            {
                GetComputerInfo().UserToken = launchParms.RegistrationKey;
            }

            // Without driver guids nothing is queued, and no reload or start happens.
            if (launchParms.DriverGuids == null)
                return;

            if (launchParms.DriverGuids.Count == 0)
                return;

            lock (stateLock)
            {
                List<FileDownloadEx> savedDownloadManagerFiles;
                try
                {
                    // If reading the saved list throws, it is treated as an empty list.
                    savedDownloadManagerFiles = DmHelper.GetDownloadManagerFiles();
                }
                catch
                {
                    savedDownloadManagerFiles = new List<FileDownloadEx>();
                }

                // New files are numbered after the saved ones; with 3 saved entries, two new files
                // get sequences 3 and 4.
                var sequence = 0;
                if (savedDownloadManagerFiles != null)
                    sequence = savedDownloadManagerFiles.Count;

                errorShown = false;
                var changed = false;
                var downloadFiles = new List<FileDownloadEx>();

                foreach (var driverGuid in launchParms.DriverGuids)
                {
                    // A guid already in the saved list is never fetched again; only a Cancelled
                    // entry changes, going back to Queued, with its row resumed if FindItem finds
                    // one.
                    var fileDownload = savedDownloadManagerFiles.Find(o => o.DriverGuid == driverGuid);
                    if (fileDownload != null)
                    {
                        if (fileDownload.Status == FileDownloadStatuses.Cancelled)
                        {
                            fileDownload.Status = FileDownloadStatuses.Queued;
                            FindItem(fileDownload)?.Resume();
                            changed = true;
                        }
                        continue;
                    }

                    try
                    {
                        // The file description is requested with the configured API key plus the
                        // user and machine tokens.
                        var driverFileDownload = GetSelroRexService().GetDriverFileDownload(GetConfiguredApiKey(), GetComputerInfo().UserToken, GetComputerInfo().MachineToken, driverGuid);
                        if (driverFileDownload == null)
                        {
                            // A null result is skipped silently unless debugging was requested.
                            if (ClientUtility.IsDebugRequested())
                            {
                                MessageBox.Show(string.Format("Download Manager did not receive a File object from driver guid '{0}'", driverGuid.ToString()));
                            }
                            continue;
                        }

                        // A file with no download URL is reported to the user and skipped, so it
                        // is never persisted.
                        if (string.IsNullOrEmpty(driverFileDownload.DownloadURI))
                        {
                            var message = string.Format("Download Manager could not retrieve the url for the file '{0}'.", driverFileDownload.Description);
                            MessageBox.Show(this, message, GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            continue;
                        }

                        downloadFiles.Add(new FileDownloadEx(driverFileDownload) { DriverGuid = driverGuid, Sequence = sequence++ });
                    }
                    catch (FaultException<ExceptionDetail> ex)
                    {
                        // Service faults go to ConvertFault; if that returns, the loop moves on to
                        // the next guid.
                        ConvertFault(ex.Detail);
                    }
                }

                try
                {
                    // New files are added through AddDownloadManagerFiles; the saved list,
                    // including requeued entries, is written back only when no new file was
                    // fetched.
                    if (downloadFiles.Count > 0)
                    {
                        try
                        {
                            DmHelper.AddDownloadManagerFiles(downloadFiles);
                        }
                        catch (Exception ex)
                        {
                            throw new ApplicationException("Failed to add download manager files in SmartLaunch", ex);
                        }
                    }
                    else if (changed)
                    {
                        try
                        {
                            DmHelper.SaveDownloadManagerFiles(savedDownloadManagerFiles);
                        }
                        catch (Exception ex)
                        {
                            throw new ApplicationException("Failed to save download manager file in SmartLaunch", ex);
                        }
                    }
                }
                catch (Exception)
                {
                    // Persistence failures are swallowed only while an update is pending;
                    // otherwise they propagate.
                    if (!GetUpdateManager().HasUpdate)
                    {
                        throw;
                    }
                }

                // With an update pending, the rows are neither reloaded nor started.
                if (GetUpdateManager().HasUpdate)
                    return;

                // Reload runs before StartDownloads, and each is marshalled to the UI thread when
                // called from another thread.
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(Reload));
                }
                else
                {
                    Reload();
                }

                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(StartDownloads));
                }
                else
                {
                    StartDownloads();
                }
            }
        }

        /// <summary>
        /// Returns true without acting when there is no update, the form is disposed, or a debugger
        /// is attached. Otherwise it never returns normally: it always throws
        /// ApplicationUpdateRequiredException, carrying the start failure as its cause when the
        /// updater could not be launched.
        /// </summary>
        public bool LaunchUpdater()
        {
            ApplicationUpdateRequiredException ex = null;

            if (!GetUpdateManager().HasUpdate) return true;
            if (IsDisposed) return true;
            if (Debugger.IsAttached) return true;

            Enabled = false;
            // The form is disabled, and whether it was initialized is saved as PausedForUpdate
            // before the user is asked.
            GetUserSettings().PausedForUpdate = isInitialized;
            GetUserSettings().Save();

            var frmUpdateConfirm = new UpdateConfirm(GetConfig());

            // Declining the dialog falls through to throwing a causeless update exception.
            if (frmUpdateConfirm.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    // The config path is quoted so that a path with spaces reaches the updater as
                    // one argument; the debug flag is then appended.
                    var debugRequestedArgs = string.Format("\"{0}\"", GetConfig().FileFullName);
                    debugRequestedArgs = ClientUtility.AppendDebugRequestedString(debugRequestedArgs);

                    var proc = new Process();
                    var start = new ProcessStartInfo(Path.Combine(Application.StartupPath, "SyteVia.ClientUpdater.exe"));
                    start.UseShellExecute = true;
                    start.ErrorDialog = true;
                    start.ErrorDialogParentHandle = Handle;
                    start.Arguments = debugRequestedArgs;
                    // The runas verb asks for elevation, which works only with UseShellExecute set
                    // to true.
                    start.Verb = "runas";
                    // EnableRaisingEvents must be true for Exited to fire and reach
                    // OnUpdaterExited.
                    proc.EnableRaisingEvents = true;
                    proc.StartInfo = start;
                    proc.Exited += OnUpdaterExited;
                    proc.Start();
                    // Blocks the calling thread for 2.5 seconds after starting the updater, before
                    // the exception is thrown.
                    Thread.Sleep(2500);
                }
                catch (System.ComponentModel.Win32Exception win32Exception) //if user clicks No on the UAC prompt, an exception is thrown.
                {
                    ex = new ApplicationUpdateRequiredException(win32Exception);
                    // The native error code is kept in the exception's Data so callers can tell
                    // why the start failed.
                    ex.Data.Add("NativeErrorCode", win32Exception.NativeErrorCode);
                }
                catch (Exception ex2)
                {
                    ex = new ApplicationUpdateRequiredException(ex2);
                }
            }

            if (ex == null)
            {
                ex = new ApplicationUpdateRequiredException();
            }

            throw ex;
        }

        /// <summary>
        /// Does nothing when no retry manager field is set; otherwise it clears the retry table,
        /// then drops the field.
        /// </summary>
        public void ResetRetryManager()
        {
            if (retryManager == null) return;
            GetDownloadRetryManager().ClearRetryTable();
            retryManager = null;
        }

        /// <summary>
        /// Removes every row control from the panel and empties downloadItems; RemoveFileControls
        /// takes itemLock again, which Monitor locks allow on the same thread.
        /// </summary>
        private void ClearFileControls()
        {
            lock (itemLock)
            {
                RemoveFileControls();
                if (downloadItems != null)
                {
                    downloadItems.Clear();
                }
            }
        }

        private void RemoveFileControls()
        {
            lock (itemLock)
            {
                // Rows are collected first because removing controls while enumerating the
                // Controls collection would change it during the loop.
                var deadControlCollector = new List<Control>();
                foreach (Control ctrl in downloadItemsPanel.Controls)
                {
                    if (ctrl is DownloadItem)
                    {
                        deadControlCollector.Add(ctrl);
                    }
                }

                // Layout stays suspended during removal, and the finally block resumes it even if
                // a removal throws.
                downloadItemsPanel.SuspendLayout();
                try
                {
                    foreach (var deadControl in deadControlCollector)
                    {
                        downloadItemsPanel.Controls.Remove(deadControl);
                    }

                    // The panel height is recomputed to match the remaining rows.
                    downloadItemsPanel.Height = GetRowsHeight();
                }
                finally
                {
                    downloadItemsPanel.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Returns null for a null file; otherwise it builds a visible row and wires its move,
        /// cancel, suspend and resume events to the form's handlers, with Resumed going to
        /// HandleListChanged.
        /// </summary>
        private DownloadItem CreateFileControl(FileDownloadEx downloadFile)
        {
            if (downloadFile == null)
                return null;

            var newPanel = new DownloadItem(GetUserSettings(), downloadFile);
            newPanel.Visible = true;

            newPanel.MoveUp += HandleMoveUp;
            newPanel.MoveDown += HandleMoveDown;
            newPanel.Cancelled += HandleDownloadCancelled;
            newPanel.Suspended += HandleDownloadStopped;
            newPanel.Resumed += HandleListChanged;

            return newPanel;
        }

        private void AddFileControl(FileDownloadEx downloadFile)
        {
            if (downloadFile == null)
                return;

            // A null file returns early above, so InsertFileControl always receives a row here.
            var downloadDisplay = CreateFileControl(downloadFile);

            InsertFileControl(downloadDisplay);
        }

        /// <summary>
        /// Can be called twice for the same row: the row is added to downloadItems, the panel and
        /// Downloads only when each does not already hold it.
        /// </summary>
        private void InsertFileControl(DownloadItem fileDownloadPanel)
        {
            if (fileDownloadPanel == null)
                return;

            lock (itemLock)
            {
                // The row list is created lazily on first insert.
                if (downloadItems == null) downloadItems = new List<DownloadItem>();

                if (!downloadItems.Contains(fileDownloadPanel))
                {
                    downloadItems.Add(fileDownloadPanel);
                }

                if (downloadItemsPanel != null && !downloadItemsPanel.Controls.Contains(fileDownloadPanel))
                {
                    downloadItemsPanel.SuspendLayout();
                    try
                    {
                        fileDownloadPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                        // The row is kept 20 pixels narrower than bottomPanel, and the anchor lets
                        // it stretch when the panel resizes.
                        fileDownloadPanel.Width = bottomPanel.Width - 20;

                        downloadItemsPanel.Controls.Add(fileDownloadPanel);
                        downloadItemsPanel.Height = GetRowsHeight();
                    }
                    finally
                    {
                        downloadItemsPanel.ResumeLayout();
                    }
                }

                // The file is recorded in Downloads under stateLock, taken inside itemLock.
                lock (stateLock)
                {
                    var file = GetFile(fileDownloadPanel);
                    if (!ContainsFile(file))
                    {
                        Downloads.Add(file);
                    }
                }
            }
        }
    }
}
