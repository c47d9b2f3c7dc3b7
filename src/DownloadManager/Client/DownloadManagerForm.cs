/*
 * Holds the state of the download manager window and the accessors that create its service
 * clients, retry managers, update manager and user settings the first time they are asked for,
 * mostly from values in the DMConfig singleton. The bulk operations that complete, pause or stop
 * downloads first move themselves onto the UI thread. They then take stateLock and then itemLock,
 * walk the rows returned by CopyDownloadRows and skip any row whose file is ignored or already
 * finished. The pause and stop paths then refresh the pause button.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;

using SyteVia.API.Services.ClientRetry;
using SyteVia.Common.Client;
using SyteVia.Common.FileDownloader;
using SyteVia.Common.Windows.UI.Controls;
using SyteVia.DownloadManager.Configuration;
using SyteVia.DownloadManager.Library;
using SyteVia.DriverDetective.ExceptionLogging.CustomExceptions;
using SyteVia.Common;


namespace SyteVia.DownloadManager.Client
{
    public partial class DownloadManagerForm : Form
    {
        #region Fields
        private const int RetryLimit = 5;

        protected TimerHelper RefreshTimer;

        private bool isInitialized;
        private bool advertiserAvailable;
        private bool isRunning;
        /// <summary>
        /// Null means the ShowAds setting has not been read yet; GetAdsEnabled fills it once and
        /// reuses it afterwards.
        /// </summary>
        private bool? adsEnabled;

        private ComputerInfo computerInfo;
        private DriverServiceClientRetry driverServiceClient;
        private SelroRex.Services.SelroRexService selroRexService;
        private SyteVia.DownloadManager.Communication.ClientRetryManager retryManager;
        private SyteVia.Common.Windows.ClientUpdate.UpdateManager updateManager;
        private SyteVia.Common.Communication.ClientRetryManager updateRetryManager;
        private DmUserSettings userSettings;
        private LaunchParms launchParms;
        private bool paused;
        private bool shuttingDown;
        private IWebProxy proxy;
        private KeyException.FaultCodes faultCode;
        private bool errorShown;
        private bool isBusy;

        private IContainer components;
        private CustomPanel mainPanel;
        private CustomPanel innerPanel;
        private CustomPanel bottomPanel;
        private CustomFlowLayoutPanel downloadItemsPanel;
        private Button buttonCancel;
        private NotifyIcon trayIcon;
        private Button buttonRetry;
        private Button buttonStart;
        private CheckBox checkBoxAutoRun;
        private Button buttonSettings;
        private Button pauseAllButton;
        private CustomPanel folderPanel;
        private Label labelStatus;
        private LinkLabel folderLink;
        private LinkLabel changeFolderLink;
        private PictureBox iconPictureBox;
        private Advertiser advertiser;
        private LinkLabel linkLabelSupport;

        protected List<FileDownloadEx> Downloads = new List<FileDownloadEx>();
        protected List<DownloadItem> downloadItems = new List<DownloadItem>();
        protected List<DownloadTask> ActiveDownloads = new List<DownloadTask>();


        #region Sync Locks
        /// <summary>
        /// Every method shown takes stateLock before itemLock; new code that needs both should keep
        /// that order so two threads cannot each hold one lock while waiting for the other.
        /// </summary>
        private object activeLock = new object();
        private object itemLock = new object();
        private object stateLock = new object();
        private object progressLock = new object();
        private object updateLock = new object();
        private object eventLock = new object();
        #endregion

        /// <summary>
        /// Starts at DateTime.MinValue, which is earlier than any real time.
        /// </summary>
        private DateTime lastCheck = DateTime.MinValue;
        #endregion



        #region Constructors
        /// <summary>
        /// InitializeComponent runs first so the controls exist before the advertisement is loaded,
        /// and the layout is then updated with whatever advertiserAvailable holds at that point.
        /// </summary>
        public DownloadManagerForm()
        {
            this.InitializeComponent();

            this.LoadAdvertisement();

            this.UpdateAdvertiserLayout(advertiserAvailable);
        }


        /// <summary>
        /// Constructor with download launch parameters.
        /// </summary>
        /// <param name="launchParms">Download manager launch parameters</param>
        public DownloadManagerForm(LaunchParms launchParms)
            : this()
        {
            // Chaining to the parameterless constructor means the whole UI is built before the
            // launch parameters are stored; storing them starts nothing.
            this.SetLaunchParms(launchParms);
        }
        #endregion


        /// <summary>
        /// Reads the APIKey app setting directly, not through DMConfig as GetConfiguredApiKey does.
        /// A null or empty value returns the fixed fallback string, so callers never get null from
        /// this method.
        /// </summary>
        public static string GetApiKey()
        {
            string apiKey = ConfigurationManager.AppSettings["APIKey"];

            if (string.IsNullOrEmpty(apiKey))
                return "YOUR-API-KEY";

            return apiKey;
        }

        public bool GetAdsEnabled()
        {
            // The converted value is cached, so a change to ShowAds after the first call is not
            // seen until a new form is created.
            if (!adsEnabled.HasValue)
                adsEnabled = SafeValue.Bool(ConfigurationManager.AppSettings["ShowAds"]);

            return adsEnabled.Value;
        }

        #region Downloader Settings Properties
        /// <summary>
        /// Distributor api key for web service calls
        /// </summary>
        public string GetConfiguredApiKey()
        {
            return GetConfig().APIKey;
        }

        /// <summary>
        /// Client computer info
        /// </summary>
        public ComputerInfo GetComputerInfo()
        {
            // Built on first use from the distributor name, product name and license file name in
            // the config; later config changes do not rebuild it unless SetComputerInfo replaces
            // it.
            if (computerInfo == null)
                computerInfo = new ComputerInfo(this.GetDistributorName(), this.GetProductName(), this.GetConfig().LicenseFileName);

            return computerInfo;
        }

        private void SetComputerInfo(ComputerInfo value)
        {
            computerInfo = value;
        }

        public bool HasUserToken()
        {
            // True only when the token is non-empty and is not the text of Guid.Empty. The first
            // GetComputerInfo call here may create the ComputerInfo instance.
            return (!string.IsNullOrEmpty(this.GetComputerInfo().UserToken) && this.GetComputerInfo().UserToken != Guid.Empty.ToString());
        }

        /// <summary>
        /// Downloader settings
        /// </summary>
        public SyteVia.DownloadManager.Configuration.DMConfig GetConfig()
        {
            // All config accessors in this class read through this singleton, so they share one
            // configuration object.
            return SyteVia.DownloadManager.Configuration.DMConfig.Instance;
        }

        public bool IsConfigLoaded()
        {
            // This only tests whether the singleton instance is null; it does not check any of its
            // values.
            return (this.GetConfig() != null);
        }

        public DriverServiceClientRetry GetDriverServiceClient()
        {
            if (driverServiceClient == null)
                driverServiceClient = DriverServiceClientRetry.CreateDriverService();

            return driverServiceClient;
        }

        public SelroRex.Services.SelroRexService GetSelroRexService()
        {
            if (this.selroRexService == null)
            {
                // The handlers are attached only when the service is created, so repeated calls
                // return the same instance without subscribing OnRetryFailed or
                // OnRegistrationKeyValidated twice.
                this.selroRexService = new SelroRex.Services.SelroRexService();
                this.selroRexService.Retry += new SyteVia.Common.Communication.RetryEventHandler(this.OnRetryFailed);
                this.selroRexService.ValidateRegistrationKeyComplete += new SelroRex.Services.Events.ValidateRegistrationKeyCompleteEventHandler(this.OnRegistrationKeyValidated);
            }
            return this.selroRexService;
        }

        /// <summary>
        /// ClientRetryManager for the download manager
        /// </summary>
        public SyteVia.DownloadManager.Communication.ClientRetryManager GetDownloadRetryManager()
        {
            if (retryManager == null)
                retryManager = new SyteVia.DownloadManager.Communication.ClientRetryManager(GetDistributorName(), GetProductName());

            return retryManager;
        }

        public SyteVia.Common.Windows.ClientUpdate.UpdateManager GetUpdateManager()
        {
            if (updateManager == null)
            {
                // Building the update manager also creates the update retry manager. Its Retry
                // event is routed to OnDownloadRetry, and UpdateFound calls ResetLayout.
                updateManager = new SyteVia.Common.Windows.ClientUpdate.UpdateManager(this.GetConfig(), this.GetUpdateRetryManager());
                updateManager.Retry += new SyteVia.Common.Communication.RetryEventHandler(this.OnDownloadRetry);
                updateManager.UpdateFound += new EventHandler(this.ResetLayout);
            }

            return updateManager;
        }

        private SyteVia.Common.Communication.ClientRetryManager GetUpdateRetryManager()
        {
            if (updateRetryManager == null)
                updateRetryManager = new SyteVia.Common.Communication.ClientRetryManager(GetDistributorName(), GetProductName());

            return updateRetryManager;
        }

        /// <summary>
        /// App settings for the downloader.
        /// </summary>
        public DmUserSettings GetUserSettings()
        {
            if (userSettings == null)
                userSettings = new DmUserSettings(GetDistributorName(), GetProductName());

            return userSettings;
        }

        public string GetDistributorName()
        {
            return this.GetConfig().DistributorName;
        }

        public string GetDistributorUrl()
        {
            return this.GetConfig().DistributorURL;
        }

        public string GetProductName()
        {
            return this.GetConfig().ProductName;
        }

        /// <summary>
        /// Returns the user's simultaneous downloads setting, capped by the configured maximum downloads when one is set.
        /// </summary>
        public int GetMaxSimultaneousDownloads()
        {
            // A MaxDownloads of zero or less means no cap. For example, with MaxDownloads 3 and a
            // user setting of 5 the result is 3; with MaxDownloads 0 the user's 5 is returned
            // unchanged.
            if (this.GetConfig().MaxDownloads > 0)
                return Math.Min(this.GetConfig().MaxDownloads, GetUserSettings().DownloadSettings.SimultaneousDownloads);

            return GetUserSettings().DownloadSettings.SimultaneousDownloads;
        }

        /// <summary>
        /// Downloader execution launch parameters
        /// </summary>
        public LaunchParms GetLaunchParms()
        {
            return launchParms;
        }

        public void SetLaunchParms(LaunchParms value)
        {
            launchParms = value;
        }

        public bool IsPaused()
        {
            return this.paused;
        }

        public void SetPaused(bool value)
        {
            this.paused = value;
        }

        public bool IsShuttingDown()
        {
            // Also reports true once the form is disposed, even if SetShuttingDown was never
            // called.
            return this.shuttingDown || this.IsDisposed;
        }

        private void SetShuttingDown(bool value)
        {
            shuttingDown = value;
        }

        public IWebProxy GetProxy()
        {
            return proxy;
        }

        private void SetProxy(IWebProxy value)
        {
            proxy = value;
        }

        public KeyException.FaultCodes GetFaultCode()
        {
            return faultCode;
        }

        private void SetFaultCode(KeyException.FaultCodes value)
        {
            faultCode = value;
        }
        #endregion


        /// <summary>
        /// Passes a completed download to every download item that is not finished, ignored or pending.
        /// </summary>
        public void OnDownloaderCompleted(DownloaderCompletedEventArgs e)
        {
            // Invoke blocks until the nested call finishes on the UI thread. The return that
            // follows it keeps the body from also running on the calling thread.
            if(this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    this.OnDownloaderCompleted(e);
                })
                );
                return;
            }

            // Outer stateLock, then itemLock, matching the order used by the pause and stop
            // methods.
            lock (stateLock)
            {
                lock (itemLock)
                {
                    // A null or empty result simply does nothing.
                    List<DownloadItem> items = this.CopyDownloadRows();

                    if(items != null && items.Count > 0)
                    {
                        foreach(DownloadItem item in items)
                        {
                            FileDownloadEx fileDownload = this.GetFile(item);

                            // Unlike pause and stop, this also skips Pending rows, so only rows
                            // already in progress receive the completion event.
                            if(FileDownloadEx.CheckIgnoreFile(fileDownload)
                                || fileDownload.Status == FileDownloadStatuses.Completed || fileDownload.Status == FileDownloadStatuses.Unsuccessful || fileDownload.Status == FileDownloadStatuses.Removed
                                || fileDownload.Status == FileDownloadStatuses.Pending)
                                continue;

                            // Each remaining row gets the same event arguments; what a row does
                            // with them is up to DownloadItem.
                            item.OnDownloadCompleted(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pauses every download that is not finished or ignored.
        /// </summary>
        public void PauseAllDownloads()
        {
            if(this.InvokeRequired)
            {
                // The method group is re-invoked on the UI thread, and the return keeps the
                // caller's thread from running the body as well.
                this.Invoke(new MethodInvoker(PauseAllDownloads));
                return;
            }

            lock (stateLock)
            {
                lock (itemLock)
                {
                    List<DownloadItem> items = this.CopyDownloadRows();

                    if(items != null && items.Count > 0)
                    {
                        foreach (DownloadItem item in items)
                        {
                            FileDownloadEx fileDownload = this.GetFile(item);

                            // Pending rows are not skipped here, so they are paused too.
                            if (FileDownloadEx.CheckIgnoreFile(fileDownload) || fileDownload.Status == FileDownloadStatuses.Completed || fileDownload.Status == FileDownloadStatuses.Unsuccessful || fileDownload.Status == FileDownloadStatuses.Removed)
                                continue;

                            item.Pause();
                        }
                    }

                    // Runs even when no rows were paused, so the button always reflects the
                    // current state after the call.
                    this.UpdatePauseButton();
                }
            }
        }

        /// <summary>
        /// Stops every download that is not finished or ignored.
        /// </summary>
        public void StopAllDownloads()
        {
            if (this.InvokeRequired)
            {
                // Same UI-thread marshalling as PauseAllDownloads.
                this.Invoke(new MethodInvoker(StopAllDownloads));
                return;
            }

            lock (stateLock)
            {
                lock (itemLock)
                {
                    List<DownloadItem> items = this.CopyDownloadRows();

                    if (items != null && items.Count > 0)
                    {
                        foreach (DownloadItem item in items)
                        {
                            FileDownloadEx fileDownload = this.GetFile(item);

                            // Uses the same skip rule as PauseAllDownloads: ignored, completed,
                            // unsuccessful and removed files are left alone.
                            if (FileDownloadEx.CheckIgnoreFile(fileDownload) || fileDownload.Status == FileDownloadStatuses.Completed || fileDownload.Status == FileDownloadStatuses.Unsuccessful || fileDownload.Status == FileDownloadStatuses.Removed)
                                continue;

                            // Stop is called per row instead of clearing the list, so each row
                            // keeps its own entry after stopping.
                            item.Stop();
                        }
                    }

                    // The pause button is refreshed after stopping, because stopped rows change
                    // which state the button should show.
                    this.UpdatePauseButton();
                }
            }
        }

        public void ResetUpdateState()
        {
            // Delegates entirely to ResumeDownloads with false; it sets no fields of its own.
            this.ResumeDownloads(false);
        }
    }
}
