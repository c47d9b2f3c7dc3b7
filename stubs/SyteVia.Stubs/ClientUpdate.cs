// Stand-in for the maker's shared library SyteVia.Common.Windows.ClientUpdate: the update
// server is replaced by a file (appSetting UpdateVersionFile) that holds the newest version.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SyteVia.API.Configuration;
using SyteVia.Common.Communication;

namespace SyteVia.Common.Windows.ClientUpdate
{
    public class UpdateManager
    {
        private readonly ClientRetryManager retryManager;

        public UpdateManager(APIConfig config, ClientRetryManager retryManager)
        {
            this.retryManager = retryManager;
        }

        public event RetryEventHandler Retry;
        public event EventHandler UpdateFound;

        public bool HasUpdate { get; private set; }

        /// <summary>Compares the owner's program version with the newest version; raises UpdateFound when it is newer.</summary>
        public void PollForUpdate(Control owner)
        {
            string path = StubSettings.GetPath("UpdateVersionFile", "LatestVersion.txt");
            HasUpdate = File.Exists(path) && Version.Parse(ReadVersion(path)) > owner.GetType().Assembly.GetName().Version;
            if (HasUpdate)
                UpdateFound?.Invoke(this, EventArgs.Empty);
        }

        private string ReadVersion(string path)
        {
            while (true)
            {
                try
                {
                    return File.ReadAllText(path).Trim();
                }
                catch (IOException ex)
                {
                    var retry = new RetryEventArgs(ex);
                    if (Retry != null)
                        Retry(this, retry);
                    else
                        retryManager.AutoRetryAndShowMessage(retry);
                    if (!retry.Handled)
                        throw;
                }
            }
        }
    }

    /// <summary>Asks the user to install the update now: OK or Cancel.</summary>
    public class UpdateConfirm : Form
    {
        public UpdateConfirm(APIConfig config)
        {
            Text = "Update available";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(360, 110);
            Controls.Add(new Label { Text = "A new version of the program is available. Click OK to close it and install the update.", Location = new Point(12, 12), Size = new Size(336, 48) });
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(192, 72) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 72) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
