/*
 * Event handlers and disposal for the download manager form. RefreshActiveDownloads prunes
 * cancelled and completed downloads under stateLock, then refreshes the list and checks whether
 * the form should close. The pause-all handler toggles between pausing and resuming, holding
 * stateLock and then itemLock. Registration-key validation sets the shared isRunning and faultCode
 * fields, and updater exit codes are turned into exceptions. Dispose tears down collections, tasks
 * and the timer, swallowing any error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using SelroRex;
using SelroRex.Exceptions;
using SelroRex.Services.Events;

using SyteVia.Common;
using SyteVia.Common.Communication;
using SyteVia.DownloadManager.Library;
using SyteVia.DriverDetective.ExceptionLogging.CustomExceptions;

namespace SyteVia.DownloadManager.Client
{
	public partial class DownloadManagerForm : System.Windows.Forms.Form
	{
		private void RefreshActiveDownloads(object sender, EventArgs e)
		{
			try
			{
				lock (stateLock)
				{
					// Finished items are gathered first and removed in a second pass, so Downloads
					// is not changed while it is being enumerated.
					List<FileDownloadEx> finished = new List<FileDownloadEx>();
					foreach (FileDownloadEx file in Downloads)
					{
						if (file != null && (file.Status == FileDownloadStatuses.Cancelled || file.Status == FileDownloadStatuses.Completed))
						{
							finished.Add(file);
						}
					}

					foreach (FileDownloadEx file in finished)
					{
						RemoveFile(file);
					}

					// Refreshing and the close check run after pruning and still inside the lock,
					// so they see the trimmed list.
					RefreshDownloads();
					CloseIfDownloadsComplete();
				}
			}
			catch (Exception ex)
			{
				ExceptionUtility.HandleException(ex, "Client");
			}
		}

		private void OnCancelClicked(object sender, EventArgs e)
		{
			ShutdownClient();
		}

		private void OnPauseAllClicked(object sender, EventArgs e)
		{
			// stateLock is taken before itemLock here, and code that takes both locks should keep
			// that order.
			lock (stateLock)
			{
				lock (itemLock)
				{
					// With one or more downloads in progress this pauses everything; with zero it
					// resumes instead.
					bool hasInProgress = CountInProgressDownloads() > 0;
					if (hasInProgress)
					{
						StopAllDownloads();
					}
					else
					{
						ResumeDownloads(true);
					}
				}
			}
		}

		private void OnCloseOnCompleteChanged(object sender, EventArgs e)
		{
			// The setting is saved immediately on every checkbox change.
			GetUserSettings().CloseOnComplete = ((CheckBox)sender).Checked;
			GetUserSettings().Save();
		}

		private void OnLinkLabelClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Reload();
		}

		private void OnDownloadRetry(object sender, RetryEventArgs e)
		{
			if (GetDownloadRetryManager() == null)
			{
				return;
			}

			GetDownloadRetryManager().AutoRetryAndShowMessage(e);
		}

		private void ResetLayout(object sender, EventArgs e)
		{
		}

		private void HideTrayIcon(object sender, EventArgs e)
		{
			trayIcon.Visible = false;
		}

		private void OnUpdaterExited(object sender, EventArgs e)
		{
			// Exit codes 2 and 3 throw at once, 4 shows an error message and then throws, and any
			// other code returns quietly.
			switch (((Process)sender).ExitCode)
			{
				case 2:
				case 3:
					throw new ApplicationUpdateRequiredException();
				case 4:
					ShowUpdateErrorMessage();
					throw new ApplicationUpdateRequiredException();
				default:
					return;
			}
		}

		private void OnRetryFailed(object sender, RetryEventArgs e)
		{
			if (GetDownloadRetryManager() != null)
			{
				GetDownloadRetryManager().AutoRetryAndShowMessage(e);
			}
		}

		private void OnRegistrationKeyValidated(object sender, ValidateRegistrationKeyCompleteEventArgs e)
		{
			ResetRetryManager();

			// A KeyException stops running and records its fault code. Any other exception only
			// goes to HandleException, leaving isRunning and faultCode unchanged.
			if (e.Exception != null)
			{
				KeyException keyException = e.Exception as KeyException;
				if (keyException == null)
				{
					ExceptionUtility.HandleException(e.Exception, "Client");
					return;
				}

				isRunning = false;
				faultCode = keyException.FaultCode;
				return;
			}

			if (e.IsValid)
			{
				isRunning = true;
				faultCode = KeyException.FaultCodes.None;
			}
			else
			{
				// An invalid key clears isRunning but keeps the previous faultCode.
				isRunning = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// All cleanup below is skipped when components is null, even if disposing is true.
			if (disposing && components != null)
			{
				components.Dispose();

				if (downloadItems != null)
				{
					try
					{
						downloadItems.Clear();
					}
					catch
					{
					}
					downloadItems = null;
				}

				if (Downloads != null)
				{
					try
					{
						Downloads.Clear();
					}
					catch
					{
					}
					Downloads = null;
				}

				if (ActiveDownloads != null)
				{
					foreach (DownloadTask task in ActiveDownloads)
					{
						try
						{
							// Each task is disposed in its own try, so one failure does not stop
							// the rest.
							task.Dispose();
						}
						catch
						{
						}
					}

					try
					{
						ActiveDownloads.Clear();
					}
					catch
					{
					}
					ActiveDownloads = null;
				}

				if (RefreshTimer != null)
				{
					try
					{
						// The timer is stopped before it is disposed.
						RefreshTimer.Stop();
					}
					catch
					{
					}

					try
					{
						RefreshTimer.Dispose();
					}
					catch
					{
					}
					RefreshTimer = null;
				}
			}

			base.Dispose(disposing);
		}
	}
}
