/*
 * A status row for one download. The owner passes progress and completion callbacks in through
 * OnProgressChanged and OnDownloadCompleted. These set the status on the FileDownloadEx and call
 * DrawUI, which redraws the label, progress bar and action buttons from that status. The action
 * buttons call Pause, Resume or RequestCancel, which change the status, redraw, and raise
 * Suspended, Resumed or Cancelled so the owner can act. Every status change and redraw except
 * SetDownload runs under syncLock, so callback and button paths do not interleave. The first
 * progress callback fixes a unique file name in the download folder.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SyteVia.Common.Windows;
using SyteVia.DownloadManager.Library;
using SyteVia.Common;
using SyteVia.DownloadManager.Client.Properties;
using SyteVia.API.Types;

namespace SyteVia.DownloadManager.Client
{
	public partial class DownloadItem : UserControl
	{
		#region Events

		public event EventHandler MoveUp;
		public event EventHandler MoveDown;
		public event EventHandler Suspended;
		public event EventHandler Resumed;
		public event EventHandler Cancelled;
		/// <summary>
		/// Shared by the progress, completion, cancel, pause, stop, resume and reset paths, so a
		/// status change and the redraw that follows it happen as one step.
		/// </summary>
		private object syncLock = new object();

		#endregion Events

		#region Variables

		DmUserSettings _userSettings;
		FileDownloadEx _file;
		/// <summary>
		/// Stays empty until the first progress callback picks the on-disk name. Until then
		/// DisplayName returns an empty string.
		/// </summary>
		string _fileName = string.Empty;
		bool _isPaused = false;
		bool _canMoveUp = true;
		bool _isBusy = false;
		bool _canMoveDown = true;
		/// <summary>
		/// False until the first progress callback has run. ResetControls clears it, so the next
		/// callback picks the file name again.
		/// </summary>
		bool _isProcessing = false;

		#endregion Variables

		#region Constructor

		/// <summary>
		/// Settings must be set before ResetControls, because SetFileName reads the download
		/// location for the tooltip. InitializeComponent must run first because ResetControls
		/// writes to the labels.
		/// </summary>
		public DownloadItem(DmUserSettings userSettings, FileDownloadEx file)
		{
			_userSettings = userSettings;
			InitializeComponent();
			this.DoubleBuffered = true;
			_file = file;
			ResetControls();
		}

		#endregion Constructor

		#region Public Properties

		public DmUserSettings Settings
		{
			get { return _userSettings; }
		}

		public FileDownloadEx Download
		{
			get { return _file; }
		}

		/// <summary>
		/// When a different download object replaces the current one, its Status and
		/// DownloadException are overwritten with the old values so the row keeps its state. A null
		/// value, the same object, or no previous download skips the copy. No redraw happens here.
		/// </summary>
		public void SetDownload(FileDownloadEx value)
		{
			if (value != null && _file != null && _file != value)
			{
				value.Status = _file.Status;
				value.DownloadException = _file.DownloadException;
			}

			_file = value;
		}

		public string DisplayName
		{
			get { return _fileName; }
		}

		public bool IsPaused
		{
			get { return _isPaused; }
			set
			{
				_isPaused = value;
				RefreshMoveButtons();
			}
		}

		/// <summary>
		/// The stored flag is combined with !IsPaused. For example, setting CanMoveUp to true while
		/// paused still returns false, and the up arrow stays hidden.
		/// </summary>
		public bool CanMoveUp
		{
			get { return _canMoveUp && !IsPaused; }
			set
			{
				_canMoveUp = value;
				RefreshMoveButtons();
			}
		}

		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				_isBusy = value;
				RefreshMoveButtons();
			}
		}

		public bool CanMoveDown
		{
			// The down arrow is governed by IsBusy, whereas the up arrow is governed by IsPaused.
			get { return _canMoveDown && !IsBusy; }
			set
			{
				_canMoveDown = value;
				RefreshMoveButtons();
			}
		}

		/// <summary>
		/// Called by each setter of IsPaused, CanMoveUp, IsBusy and CanMoveDown, so arrow
		/// visibility always reflects the combined getters.
		/// </summary>
		private void RefreshMoveButtons()
		{
			upButton.Visible = this.CanMoveUp;
			downButton.Visible = this.CanMoveDown;
		}

		public bool IsProcessing
		{
			get { return _isProcessing; }
			private set { _isProcessing = value; }
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// The first call resolves a unique path in the download folder and writes the bare name
		/// back into e.FileName, so the caller sees the adjusted name. It stores that name on the
		/// download and sets Downloading regardless of the prior status. Later calls only promote
		/// Waiting to Downloading.
		/// </summary>
		public void OnProgressChanged(SyteVia.Common.FileDownloader.DownloaderProgressChangedEventArgs e)
		{
			lock (syncLock)
			{
				if (!this.IsProcessing)
				{
					var fileName = IOUtility.GetUniqueFilePath(Path.Combine(this.Settings.DownloadSettings.DownloadLocation, e.FileName));
					e.FileName = Path.GetFileName(fileName);
					_fileName = e.FileName;
					SetFileName(_fileName);
					this.Download.Name = _fileName;
					this.Download.Status = FileDownloadStatuses.Downloading;
					this.IsProcessing = true;
				}
				else if (this.Download.Status == FileDownloadStatuses.Waiting)
					this.Download.Status = FileDownloadStatuses.Downloading;

				// Paused, Stopped, Canceled, Error or Complete downloads return here without
				// drawing, so a late progress event cannot overwrite their display.
				if (this.Download.Status != FileDownloadStatuses.Downloading)
					return;
				this.DrawUI(e);
				// Forces an immediate repaint rather than waiting for the message loop.
				this.Refresh();
			}
		}

		/// <summary>
		/// A Paused or Stopped status is kept whatever the result. Otherwise an exception wins over
		/// cancellation, and cancellation wins over success. If none of the three applies, the
		/// status is left as it was. The row is redrawn in every case.
		/// </summary>
		public void OnDownloadCompleted(SyteVia.Common.FileDownloader.DownloaderCompletedEventArgs e)
		{
			lock (syncLock)
			{
				if (this.Download.Status != FileDownloadStatuses.Paused && this.Download.Status != FileDownloadStatuses.Stopped)
				{
					if (e.Exception != null)
					{
						this.Download.Status = FileDownloadStatuses.Error;
						this.Download.DownloadException = e.Exception;
					}
					else if (e.Canceled)
					{
						this.Download.Status = FileDownloadStatuses.Canceled;
					}
					else if (e.Successful)
					{
						this.Download.Status = FileDownloadStatuses.Complete;
					}
				}

				this.DrawUI(null);
			}
		}

		/// <summary>
		/// Returns early with nothing changed when there is no download, when CheckIgnoreFile
		/// reports the download, or when the user answers No.
		/// </summary>
		public void RequestCancel()
		{
			if (Download == null)
				return;
			if (FileDownloadEx.CheckIgnoreFile(Download))
				return;

			lock (syncLock)
			{
				// Checked again once the lock is held, so a change made by another lock holder in
				// between is seen.
				if (FileDownloadEx.CheckIgnoreFile(Download))
					return;

				string message = string.Format("Are you sure you wish to cancel the download of '{0}'?", SafeValue.String(DisplayName, Download.Name));
				if (DialogResult.Yes != MessageBox.Show(message, "Download Manager", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
					return;

				Download.Status = FileDownloadStatuses.Canceled;
				DrawUI(null);
				if (Cancelled != null)
					Cancelled(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Pause and Stop differ only in the status they set. Both raise Suspended, and DrawUI
		/// renders both the same way.
		/// </summary>
		public void Pause()
		{
			if (Download == null)
				return;

			lock (syncLock)
			{
				Download.Status = FileDownloadStatuses.Paused;
				this.DrawUI(null);
				if (Suspended != null)
					Suspended(this, EventArgs.Empty);
			}
		}

		public void Stop()
		{
			if (Download == null)
				return;

			lock (syncLock)
			{
				Download.Status = FileDownloadStatuses.Stopped;
				this.DrawUI(null);
				if (Suspended != null)
					Suspended(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sets Waiting rather than Downloading. The next progress callback promotes it to
		/// Downloading.
		/// </summary>
		public void Resume()
		{
			if (Download == null)
				return;

			lock (syncLock)
			{
				Download.Status = FileDownloadStatuses.Waiting;
				this.DrawUI(null);
				if (Resumed != null)
					Resumed(this, EventArgs.Empty);
			}
		}

		#endregion Public Methods

		#region Private Methods

		private void ResetControls()
		{
			lock (syncLock)
			{
				IsProcessing = false;
				// Falls back to the PleaseWait placeholder when the download has no name yet.
				if (Download != null && !string.IsNullOrEmpty(Download.Name))
					SetFileName(Download.Name);
				else
					SetFileName(Resources.PleaseWait);

				DrawUI(null);
			}
		}

        /// <summary>
        /// Draws a gray line at y=1 and a light gray line at y=2 across the full width. It uses
        /// CreateGraphics rather than the paint event's surface, and any drawing exception is
        /// swallowed.
        /// </summary>
        private void DrawHorizontalLines()
        {
            try
            {
                using (Graphics g = this.CreateGraphics())
                using (Pen p = new Pen(Color.Gray))
                using (Pen t = new Pen(Color.LightGray))
                {
                    g.DrawLine(p, 0, 1, this.Width, 1);
                    g.DrawLine(t, 0, 2, this.Width, 2);
                }
            }
            catch { }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Paused rows are painted without the separator lines.
            if (IsPaused)
                return;
            DrawHorizontalLines();
        }

		private void SetFileName(string fileName)
		{
			fileNameLabel.Text = fileName;
			// Real names get a tooltip with the full path in the download folder. The
			// placeholder's tooltip is just its own text.
			if (fileName != Resources.PleaseWait)
				toolTip.SetToolTip(fileNameLabel, Path.Combine(Settings.DownloadSettings.DownloadLocation, fileName));
			else
				toolTip.SetToolTip(fileNameLabel, fileNameLabel.Text);
		}

		/// <summary>
		/// Works in two passes. The first switch sets the status text, colour, tooltip and progress
		/// bar. The second hides the four action buttons and then shows the ones that fit the
		/// status. A null args means redraw without new figures. A status not listed in either
		/// switch leaves the label unchanged and all four buttons hidden.
		/// </summary>
		private void DrawUI(SyteVia.Common.FileDownloader.DownloaderProgressChangedEventArgs args)
		{
			if (this.Download == null)
				return;

			switch (Download.Status)
			{
				case FileDownloadStatuses.Waiting:
					statusLabel.ForeColor = Color.Black;
					if (args != null && args.HasEstimate)
					{
						// Sizes are shown in KB by dividing bytes by 1024. For example, 2,097,152
						// received bytes is shown as 2048.
						statusLabel.Text = string.Format("{0} - {1} of {2} {3}",
							(Resources.DownloadWaiting),
							(args.BytesRecieved / 1024).ToString(),
							(args.FileSize / 1024).ToString(),
							(Resources.KB));
						toolTip.SetToolTip(statusLabel, statusLabel.Text);
					}
					else
					{
						progressBar.Value = 0;
						statusLabel.Text = String.Format("{0}...", Resources.DownloadWaiting);
						toolTip.SetToolTip(statusLabel, statusLabel.Text);
					}
					launchFileButton.Visible = false;
					break;
				case FileDownloadStatuses.Canceled:
					statusLabel.Text = Resources.DownloadCancelled;
					statusLabel.ForeColor = Color.Red;
					toolTip.SetToolTip(statusLabel, statusLabel.Text);
					launchFileButton.Visible = false;
					break;
				case FileDownloadStatuses.Complete:
					SetFileName(Download.Name);
					// A finished download always shows a full bar, even if no progress event ever
					// reported one.
					progressBar.Value = progressBar.Maximum;
					progressBar.Style = ProgressBarStyle.Continuous;
					statusLabel.Text = Resources.DownloadComplete;

					// When a download message is present, the status turns blue and the tooltip
					// shows that message instead of the status text.
					if (!string.IsNullOrEmpty(Download.DownloadMessage))
					{
						statusLabel.ForeColor = Color.Blue;
						toolTip.SetToolTip(statusLabel, Download.DownloadMessage);
					}
					else
					{
						statusLabel.ForeColor = Color.Green;
						toolTip.SetToolTip(statusLabel, statusLabel.Text);
					}

					launchFileButton.Visible = true;
					toolTip.SetToolTip(launchFileButton, string.Format("Launch File '{0}'", Path.Combine(Settings.DownloadSettings.DownloadLocation, Download.Name)));
					break;
				case FileDownloadStatuses.Downloading:
					if (args != null && args.HasEstimate)
					{
						progressBar.Value = args.DownloadProgress;
						progressBar.Style = ProgressBarStyle.Continuous;
						// Builds the remaining time from the seconds count, omitting zero hours or
						// minutes. For example, 65 seconds gives 1 Minutes 5 Seconds, and 3725
						// seconds gives 1 Hours 2 Minutes 5 Seconds. Seconds are always shown.
						TimeSpan estimate = new TimeSpan(0, 0, args.SecondsRemaining);
						string remaining = ((estimate.Hours > 0) ? estimate.Hours + " " + Resources.Hours + " " : string.Empty)
							+ ((estimate.Minutes > 0) ? estimate.Minutes + " " + Resources.Minutes + " " : string.Empty)
							+ estimate.Seconds + " " + Resources.Seconds;
						statusLabel.Text = string.Format("{0} - {1} of {2} {3} ({4} {5})",
							remaining,
							(args.BytesRecieved / 1024).ToString(),
							(args.FileSize / 1024).ToString(),
							(Resources.KB),
							(args.DownloadSpeed / 1024).ToString(),
							(Resources.KBPerSecond));
						toolTip.SetToolTip(statusLabel, statusLabel.Text);
					}
					else
					{
						// Without an estimate the size is unknown, so the bar switches to an
						// indeterminate marquee.
						progressBar.Value = progressBar.Minimum;
						progressBar.Style = ProgressBarStyle.Marquee;
						if (args != null)
						{
							statusLabel.Text = string.Format("{0} {1} {2} ({3} {4})",
							(args.BytesRecieved / 1024).ToString(),
							(Resources.KB),
							(Resources.Downloaded),
							(args.DownloadSpeed / 1024).ToString(),
							(Resources.KBPerSecond));
						}
						else
							statusLabel.Text = string.Format("{0} ({1})", Resources.Downloading, Resources.DownloadStatusUnavailable);
						toolTip.SetToolTip(statusLabel, statusLabel.Text);
					}

					statusLabel.ForeColor = Color.Black;
					launchFileButton.Visible = false;
					break;
				case FileDownloadStatuses.Error:
					statusLabel.Text = Resources.DownloadError;
					statusLabel.ForeColor = Color.Red;
					progressBar.Value = progressBar.Minimum;
					progressBar.Style = ProgressBarStyle.Continuous;
					// Trims the exception text for the tooltip. A null exception falls back to the
					// label text. Unless the message starts with the remote server phrase, it is
					// cut at the first ": ", so Unable to connect: timeout becomes Unable to
					// connect. Any text from " ---> " onward is then dropped.
					string exceptionMessage = Download.DownloadException?.Message ?? statusLabel.Text;
					int index = -1;
					if (!exceptionMessage.StartsWith("The remote server returned an error", StringComparison.InvariantCultureIgnoreCase))
					{
						index = exceptionMessage.IndexOf(": ");
						if (index >= 0)
							exceptionMessage = exceptionMessage.Substring(0, index);
					}
					index = exceptionMessage.IndexOf(" ---> ");
					if (index >= 0)
						exceptionMessage = exceptionMessage.Substring(0, index);
					if (Download.DownloadException != null)
						toolTip.SetToolTip(statusLabel, exceptionMessage);
					else
						toolTip.SetToolTip(statusLabel, statusLabel.Text);
					launchFileButton.Visible = false;
					break;
				case FileDownloadStatuses.Paused:
				case FileDownloadStatuses.Stopped:
					statusLabel.Text = Resources.DownloadPaused;
					statusLabel.ForeColor = Color.DarkGray;
					toolTip.SetToolTip(statusLabel, statusLabel.Text);
					break;
			}

			// The first button slot sits 6 px right of the progress bar and 3 px above it. The
			// second slot is 32 px further right. At designer size that gives (311, 20) and (343,
			// 20).
			Point controlLocation = new Point(progressBar.Right + 6, progressBar.Top - 3);
			Point secondButtonLocation = new Point(controlLocation.X + 32, controlLocation.Y);

			//hide all buttons
			startButton.Visible = false;
			stopButton.Visible = false;
			pauseButton.Visible = false;
			completeButton.Visible = false;

			//show the relevant buttons
			switch (this.Download.Status)
			{
				case FileDownloadStatuses.Waiting:
					//show pause and stop button
					pauseButton.Location = controlLocation;
					pauseButton.Visible = true;
					stopButton.Location = secondButtonLocation;
					stopButton.Visible = true;
					break;
				case FileDownloadStatuses.Downloading:
					//show pause and stop button
					pauseButton.Location = controlLocation;
					pauseButton.Visible = true;
					stopButton.Location = secondButtonLocation;
					stopButton.Visible = true;
					break;
				case FileDownloadStatuses.Complete:
					//show complete button
					completeButton.Location = controlLocation;
					completeButton.Visible = true;
					break;
				case FileDownloadStatuses.Error:
					//show start and stop button
					startButton.Location = controlLocation;
					startButton.Visible = true;
					stopButton.Location = secondButtonLocation;
					stopButton.Visible = true;
					break;
				case FileDownloadStatuses.Paused:
				case FileDownloadStatuses.Stopped:
					//show start and stop button
					startButton.Location = controlLocation;
					startButton.Visible = true;
					stopButton.Location = secondButtonLocation;
					stopButton.Visible = true;
					break;
			}
		}

		private void AdjustProgressBar()
		{
			this.progressBar.Visible = true;
			this.statusLabel.Top = progressBar.Bottom + 3;
			// 34 matches the status label's left offset in the designer, so the label spans the
			// rest of the row.
			this.statusLabel.Width = this.Width - 34;
		}

		private void HideProgressBar()
		{
			this.progressBar.Visible = false;
			// Moves the status label up into the progress bar's row and gives it the bar's width.
			this.statusLabel.Top = progressBar.Top;
			this.statusLabel.Width = this.progressBar.Width;
		}

		#endregion Private Methods

		#region Event Handlers

		/// <summary>
		/// Only raises the event. The owner is expected to reorder the rows.
		/// </summary>
		void upButton_Click(object sender, EventArgs e)
		{
			if (null != MoveUp)
				MoveUp(this, EventArgs.Empty);
		}

		void downButton_Click(object sender, EventArgs e)
		{
			if (null != MoveDown)
				MoveDown(this, EventArgs.Empty);
		}

		/// <summary>
		/// The stop button routes to RequestCancel, with confirmation, and not to Stop.
		/// </summary>
		private void stopButton_Click(object sender, EventArgs e)
		{
			RequestCancel();
		}

		private void startButton_Click(object sender, EventArgs e)
		{
			Resume();
		}

		private void pauseButton_Click(object sender, EventArgs e)
		{
			Pause();
		}

		/// <summary>
		/// Opens the file directly when GetRegisteredApplication returns true. If the check is
		/// false or Process.Start throws, it falls back to ShowWindowsExplorer with the same path.
		/// </summary>
		private void launchFileButton_Click(object sender, LinkLabelLinkClickedEventArgs e)
		{
			string filePath = Path.Combine(Settings.DownloadSettings.DownloadLocation, Download.Name);
			bool allGood = false;

			try
			{
				if (SyteVia.Common.WindowsUtility.GetRegisteredApplication(filePath))
				{
					Process.Start(filePath);
					allGood = true;
				}
			}
			catch { }

			if (allGood)
				return;

			SyteVia.Common.WindowsUtility.ShowWindowsExplorer(filePath);
		}

		#endregion Event Handlers
	}
}
