/*
 * Reacts to downloader and download-item events on the manager form, keeps the download list
 * sorted and saved, and shuts the client down. Downloader callbacks may arrive off the UI thread,
 * so progress is marshalled with Invoke, and the shutdown flag is checked before and after each
 * lock is taken. Item actions end in RefreshDownloads followed by StartDownloads, so new downloads
 * start only from a list that has been sorted, saved and reloaded. ValidateDownload asks the
 * driver service whether a download may go ahead and throws to block it, while OnRetryRequested
 * adds the URL and driver GUID to the exception before handing it to the retry manager. Shared
 * state is guarded by separate locks (progressLock, updateLock, stateLock, itemLock, activeLock),
 * and advertisement and proxy helpers sit alongside.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.ServiceModel;
using System.Windows.Forms;

using SyteVia.DownloadManager.Library;
using SyteVia.Common;
using SyteVia.Common.FileDownloader;
using SyteVia.Common.Client;
using SyteVia.DownloadManager.Configuration;
using SyteVia.Common.Communication;

using SyteVia.DriverDetective.ExceptionLogging;
using SyteVia.DriverDetective.ExceptionLogging.CustomExceptions;


namespace SyteVia.DownloadManager.Client
{
    public partial class DownloadManagerForm : Form
    {
        #region Methods

        #region Event handlers

        /// <summary>
        /// A disable while the update manager reports an update stops every download and sets
        /// isInitialized, so a later enable resumes them. Once isInitialized is set, any other
        /// change calls ResumeDownloads(false), including a disable when no update is pending.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            // Called first so EnabledChanged subscribers run before downloads are stopped or
            // resumed.
            base.OnEnabledChanged(e);

            if (!Enabled && GetUpdateManager().HasUpdate)
            {
                StopAllDownloads();
                isInitialized = true;
                return;
            }

            if (!isInitialized)
                return;

            ResumeDownloads(false);
        }

        /// <summary>
        /// The sender must be a Downloader, because it is cast directly when the matching item is
        /// looked up.
        /// </summary>
        private void OnDownloaderProgressChanged(object obj, DownloaderProgressChangedEventArgs e)
        {
            DownloadItem downloadItem;

            // When raised on a worker thread, the call is re-run synchronously on the UI thread,
            // unless shutdown has already begun.
            if (InvokeRequired)
            {
                if (IsShuttingDown())
                    return;

                Invoke(new DownloaderProgressChangedHandler(OnDownloaderProgressChanged), new object[] { obj, e });
                return;
            }

            if (IsShuttingDown())
                return;

            lock (progressLock)
            {
                // Rechecked inside the lock because shutdown may have started while this thread
                // waited for progressLock.
                if (IsShuttingDown())
                    return;

                // Null when no item is bound to this downloader, and the progress event is then
                // dropped.
                downloadItem = FindItemByDownloader((Downloader)obj);

                if (downloadItem != null)
                    downloadItem.OnProgressChanged(e);
            }
        }

        /// <summary>
        /// The sender must be a DownloadItem. Any exception is passed to ExceptionUtility under the
        /// "Client" screen name instead of propagating into the UI event loop.
        /// </summary>
        private void HandleMoveUp(object sender, EventArgs e)
        {
            try
            {
                MoveUp(GetFile((DownloadItem)sender));
            }
            catch (Exception downloaderException)
            {
                ExceptionUtility.HandleException(downloaderException, "Client");
            }
        }

        private void HandleMoveDown(object sender, EventArgs e)
        {
            try
            {
                MoveDown(GetFile((DownloadItem)sender));
            }
            catch (Exception downloaderException)
            {
                ExceptionUtility.HandleException(downloaderException, "Client");
            }
        }

        /// <summary>
        /// Unlike a stop, a cancel also removes the file entry from the list before its downloader
        /// is stopped and discarded.
        /// </summary>
        private void HandleDownloadCancelled(object sender, EventArgs e)
        {
            try
            {
                FileDownloadEx fileDownload = GetFile((DownloadItem)sender);

                if (fileDownload != null)
                    RemoveFile(fileDownload);

                Downloader downloader = FindDownloader((DownloadItem)sender);

                if (downloader != null)
                {
                    downloader.StopDownload();
                    RemoveDownloader(downloader);
                }

                // Refreshed before starting so StartDownloads works from the sorted, saved and
                // reloaded list.
                RefreshDownloads();
                StartDownloads();
            }
            catch (Exception downloaderException)
            {
                ExceptionUtility.HandleException(downloaderException, "Client");
            }
        }

        /// <summary>
        /// Stops and discards the item's downloader but keeps its file entry in the list.
        /// </summary>
        private void HandleDownloadStopped(object sender, EventArgs e)
        {
            try
            {
                Downloader downloader = FindDownloader((DownloadItem)sender);

                if (downloader != null)
                {
                    downloader.StopDownload();
                    RemoveDownloader(downloader);
                }

                RefreshDownloads();
                StartDownloads();
            }
            catch (Exception downloaderException)
            {
                ExceptionUtility.HandleException(downloaderException, "Client");
            }
        }

        private void HandleListChanged(object sender, EventArgs e)
        {
            try
            {
                RefreshDownloads();
                StartDownloads();
            }
            catch (Exception downloaderException)
            {
                ExceptionUtility.HandleException(downloaderException, "Client");
            }
        }

        private void OnRetryRequested(object sender, RetryEventArgs e)
        {
            FileDownloadEx fileDownload;

            if (IsShuttingDown())
                return;

            // Already-handled retry events are ignored.
            if (e == null || e.Handled)
                return;

            if (GetDownloadRetryManager() == null)
                return;

            fileDownload = FindFile((Downloader)sender);

            if (fileDownload != null)
            {
                // Keys are added only when absent because Exception.Data.Add throws on a duplicate
                // key, for example when the same exception is reported again.
                if (!e.Exception.Data.Contains("DownloadURL"))
                    e.Exception.Data.Add("DownloadURL", fileDownload.DownloadURI);

                if (!e.Exception.Data.Contains("DriverGUID"))
                    e.Exception.Data.Add("DriverGUID", fileDownload.DriverGuid.ToString());
            }

            // Reached even when no file matches the downloader, in which case the exception is
            // passed on without the extra data.
            GetDownloadRetryManager().AutoRetryAndShowMessage(e);
        }

        /// <summary>
        /// Never sets e.Cancel. A download is blocked by throwing, after the failure has been
        /// logged.
        /// </summary>
        private void ValidateDownload(object sender, CancelEventArgs e)
        {
            string screenName = "Client";
            bool validateResult;
            ExtendedPropertyCollection exceptionProperties;
            Exception lastException;
            DownloadTask downloadTask;

            #region Pre-download validation

            if (IsShuttingDown())
                return;

            // updateLock serializes validations, so only one server check runs at a time.
            lock (updateLock)
            {
                if (IsShuttingDown())
                    return;

                lastException = null;
                downloadTask = FindBinding((Downloader)sender);

                if (downloadTask == null)
                {
                    lastException = new Exception("Pre-download validation failed due to missing downloader information.");
                }
                else
                {
                    try
                    {
                        // The server decides using the API key, the user and machine tokens, and
                        // the driver GUID. A true result clears errorShown and returns without
                        // logging.
                        validateResult = GetDriverServiceClient().ValidateDownloadCount(GetConfiguredApiKey(), GetComputerInfo().UserToken, GetComputerInfo().MachineToken, downloadTask.ActiveDownload.DriverGuid);
                        if (validateResult)
                        {
                            errorShown = false;
                        }
                        else
                        {
                            lastException = new Exception("Pre-download validation failed at the server.");
                            // A server refusal is logged under the "Other" screen name, not
                            // "Client".
                            screenName = "Other";
                        }
                    }
                    catch (FaultException<ExceptionDetail> faultExceptionDetail)
                    {
                        // WCF faults are rethrown straight away, skipping the token reset and
                        // logging below.
                        throw faultExceptionDetail;
                    }
                    catch (Exception downloadValidationEx)
                    {
                        lastException = downloadValidationEx;
                    }
                }

                if (lastException == null)
                    return;

                // A KeyException clears the user token to the empty-GUID string. Failures during
                // the reset are ignored so that the original exception is still logged and thrown.
                if (lastException is KeyException)
                {
                    try
                    {
                        GetComputerInfo().UserToken = Guid.Empty.ToString();
                    }
                    catch
                    {
                    }
                }

                exceptionProperties = new ExtendedPropertyCollection();
                // URL and GUID are attached only when a task was found.
                if (downloadTask != null)
                {
                    exceptionProperties.Add("Download URL", downloadTask.ActiveDownload.DownloadURI);
                    exceptionProperties.Add("Driver GUID", downloadTask.ActiveDownload.DriverGuid.ToString());
                }

                ExceptionUtility.HandleException(lastException, screenName, exceptionProperties);

                throw lastException;
            }

            #endregion
        }

        #endregion

        #region Downloads sorting, saving and sync methods

        /// <summary>
        /// Replaces Downloads with the sorted collection returned by DmHelper.
        /// </summary>
        private void SortDownloads()
        {
            lock (stateLock)
            {
                Downloads = DmHelper.SortFileDownloads(Downloads);
            }
        }

        private void SaveDownloads()
        {
            lock (stateLock)
            {
                DmHelper.SaveDownloadManagerFiles(Downloads);
            }
        }

        private void RefreshDownloads()
        {
            // SortDownloads and SaveDownloads take stateLock again; C# locks are reentrant on the
            // same thread, so the nesting does not block.
            lock (stateLock)
            {
                SortDownloads();
                SaveDownloads();
                Reload();
            }
        }
        #endregion

        #region Shutdown
        /// <summary>
        /// The flag is set before anything else so that handlers on other threads start bailing
        /// out. isBusy stops re-entry, and calls from other threads are re-run on the UI thread.
        /// </summary>
        public void ShutdownClient()
        {
            SetShuttingDown(true);

            if (isBusy)
                return;

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(ShutdownClient));
                return;
            }

            isBusy = true;

            try
            {
                // Each collection is null-checked outside and inside its own lock, cleared with
                // failures swallowed, then set to null.
                if (downloadItems != null)
                {
                    lock (itemLock)
                    {
                        if (downloadItems != null)
                        {
                            try { downloadItems.Clear(); }
                            catch { }
                            downloadItems = null;
                        }
                    }
                }

                if (Downloads != null)
                {
                    lock (stateLock)
                    {
                        if (Downloads != null)
                        {
                            try { Downloads.Clear(); }
                            catch { }
                            Downloads = null;
                        }
                    }
                }

                if (ActiveDownloads != null)
                {
                    lock (activeLock)
                    {
                        if (ActiveDownloads != null)
                        {
                            // Each active task is disposed before the list is cleared.
                            foreach (DownloadTask downloadTask in ActiveDownloads)
                            {
                                try { downloadTask.Dispose(); }
                                catch { }
                            }

                            try { ActiveDownloads.Clear(); }
                            catch { }
                            ActiveDownloads = null;
                        }
                    }
                }

                if (RefreshTimer != null)
                {
                    try { RefreshTimer.Stop(); }
                    catch { }
                    try { RefreshTimer.Dispose(); }
                    catch { }
                    RefreshTimer = null;
                }

                try { Close(); }
                catch { }
                try { Application.Exit(); }
                catch { }
            }
            finally
            {
                // Reset even if teardown throws.
                isBusy = false;
            }
        }

        /// <summary>
        /// Converts a WCF ExceptionDetail chain into plain exceptions, keeping only the messages.
        /// For example, detail "A" with inner "B" becomes Exception("A", Exception("B")), and null
        /// gives null.
        /// </summary>
        private Exception UnwrapException(ExceptionDetail exceptionDetail)
        {
            Exception innerException = null;

            if (exceptionDetail == null)
                return null;

            if (exceptionDetail.InnerException != null)
                innerException = UnwrapException(exceptionDetail.InnerException);

            if (innerException != null)
                return new Exception(exceptionDetail.Message, innerException);

            return new Exception(exceptionDetail.Message);
        }
        #endregion

        #region Advertisements
        private void LoadAdvertisement()
        {
            string uriString = String.Empty;
            Uri currentUri = null;
            
            try
            {
                if (!GetAdsEnabled())
                    return;

                // The app setting takes precedence over the AdvertiserUrl from GetConfig.
                uriString = ConfigurationManager.AppSettings["AdvertiserUrl"];

                if (String.IsNullOrEmpty(uriString))
                    uriString = GetConfig().AdvertiserUrl;

                if (String.IsNullOrEmpty(uriString))
                    return;

                // Appends height, width, the fixed "dm" value, the API key and both tokens as
                // query parameters.
                uriString = String.Format("{0}?h={1}&w={2}&k={3}&apiKey={4}&userToken={5}&machineToken={6}", uriString,
                    advertiser.AdvertisementSize.Height.ToString(), advertiser.AdvertisementSize.Width.ToString(), "dm", DMConfig.Instance.APIKey.ToString(),
                    GetComputerInfo().UserToken, GetComputerInfo().MachineToken);

                currentUri = new Uri(uriString);

                // Uri equality compares values, so an unchanged address only refreshes the
                // advertiser instead of reassigning it.
                if (advertiser.AdvertisementUri != currentUri)
                    advertiser.AdvertisementUri = new Uri(uriString);
                else
                    advertiser.Refresh();

                advertiserAvailable = true;
            }
            catch
            {
                // Any failure marks the advertiser unavailable, and UpdateAdvertiserLayout then
                // hides it.
                advertiserAvailable = false;
            }
        }

        /// <summary>
        /// With advertiser.Top 400, Bottom 490 and innerPanel.Top 50, showing gives an inner height
        /// of 344 and a bottom-panel height of 327. Hiding gives 440 and 423.
        /// </summary>
        private void UpdateAdvertiserLayout(bool showAdvertisement)
        {
            try
            {
                if (GetAdsEnabled() && showAdvertisement && advertiserAvailable)
                {
                    innerPanel.Height = advertiser.Top - innerPanel.Top - 6;
                    advertiser.Visible = true;
                }
                else
                {
                    innerPanel.Height = advertiser.Bottom - innerPanel.Top;
                    advertiser.Visible = false;
                }

                bottomPanel.Height = innerPanel.Height - 17;
            }
            catch
            {
            }
                
            return;
        }
        #endregion

        #region Proxy Settings
        private bool UseDefaultProxy()
        {
            // Passes an empty string and null to SetDefaultProxy and returns its result.
            return ProxyUtility.SetDefaultProxy(String.Empty, null);
        }

        private bool ApplyProxySettings(ProxySettings proxySettings)
        {
            // Null settings return false without calling ProxyUtility.
            if (proxySettings == null)
                return false;
            else
                return ProxyUtility.SetProxy(proxySettings);
        }
        #endregion

        #endregion
    }
}
