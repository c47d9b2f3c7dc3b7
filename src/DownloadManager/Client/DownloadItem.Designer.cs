namespace SyteVia.DownloadManager.Client
{
	partial class DownloadItem
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.fileNameLabel = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.upButton = new SyteVia.Common.Windows.UI.Controls.ImageButton();
			this.downButton = new SyteVia.Common.Windows.UI.Controls.ImageButton();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.stopButton = new SyteVia.Common.Windows.UI.Controls.ImageButton();
			this.pauseButton = new SyteVia.Common.Windows.UI.Controls.ImageButton();
			this.startButton = new SyteVia.Common.Windows.UI.Controls.ImageButton();
			this.launchFileButton = new System.Windows.Forms.LinkLabel();
			this.statusLabel = new System.Windows.Forms.Label();
			this.completeButton = new SyteVia.Common.Windows.UI.Controls.ImageButton();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.Location = new System.Drawing.Point(31, 23);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(274, 19);
			this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.progressBar.TabIndex = 2;
			// 
			// fileNameLabel
			// 
			this.fileNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.fileNameLabel.AutoEllipsis = true;
			this.fileNameLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.fileNameLabel.Location = new System.Drawing.Point(31, 7);
			this.fileNameLabel.Name = "fileNameLabel";
			this.fileNameLabel.Size = new System.Drawing.Size(274, 13);
			this.fileNameLabel.TabIndex = 6;
			this.fileNameLabel.Text = "- Unknown -";
			this.fileNameLabel.UseMnemonic = false;
			// 
			// upButton
			// 
			this.upButton.BackColor = System.Drawing.Color.Transparent;
			this.upButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.upButton.DisabledImage = null;
			this.upButton.Image = global::SyteVia.DownloadManager.Client.Properties.Resources.arrowUp_24;
			this.upButton.Location = new System.Drawing.Point(3, 3);
			this.upButton.MouseOverImage = global::SyteVia.DownloadManager.Client.Properties.Resources.arrowUp_Hover_24;
			this.upButton.Name = "upButton";
			this.upButton.Size = new System.Drawing.Size(22, 30);
			this.upButton.TabIndex = 13;
			this.toolTip.SetToolTip(this.upButton, "Move download up in the queue");
			this.upButton.Visible = false;
			this.upButton.Click += new System.EventHandler(this.upButton_Click);
			// 
			// downButton
			// 
			this.downButton.BackColor = System.Drawing.Color.Transparent;
			this.downButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.downButton.DisabledImage = null;
			this.downButton.Image = global::SyteVia.DownloadManager.Client.Properties.Resources.arrowDown_24;
			this.downButton.Location = new System.Drawing.Point(3, 33);
			this.downButton.MouseOverImage = global::SyteVia.DownloadManager.Client.Properties.Resources.arrowDown_Hover_24;
			this.downButton.Name = "downButton";
			this.downButton.Size = new System.Drawing.Size(22, 30);
			this.downButton.TabIndex = 14;
			this.toolTip.SetToolTip(this.downButton, "Move download down in the queue");
			this.downButton.Visible = false;
			this.downButton.Click += new System.EventHandler(this.downButton_Click);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// stopButton
			// 
			this.stopButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.stopButton.BackColor = System.Drawing.Color.Transparent;
			this.stopButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.stopButton.DisabledImage = null;
			this.stopButton.Image = global::SyteVia.DownloadManager.Client.Properties.Resources.downloadStop_24;
			this.stopButton.Location = new System.Drawing.Point(311, 0);
			this.stopButton.MouseOverImage = global::SyteVia.DownloadManager.Client.Properties.Resources.downloadStop_Hover_24;
			this.stopButton.Name = "stopButton";
			this.stopButton.Size = new System.Drawing.Size(25, 25);
			this.stopButton.TabIndex = 15;
			this.stopButton.Visible = false;
			this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
			// 
			// pauseButton
			// 
			this.pauseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pauseButton.BackColor = System.Drawing.Color.Transparent;
			this.pauseButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pauseButton.DisabledImage = null;
			this.pauseButton.Image = global::SyteVia.DownloadManager.Client.Properties.Resources.downloadPause_24;
			this.pauseButton.Location = new System.Drawing.Point(342, 17);
			this.pauseButton.MouseOverImage = global::SyteVia.DownloadManager.Client.Properties.Resources.downloadPause_Hover_24;
			this.pauseButton.Name = "pauseButton";
			this.pauseButton.Size = new System.Drawing.Size(25, 25);
			this.pauseButton.TabIndex = 16;
			this.pauseButton.Visible = false;
			this.pauseButton.Click += new System.EventHandler(this.pauseButton_Click);
			// 
			// startButton
			// 
			this.startButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.startButton.BackColor = System.Drawing.Color.Transparent;
			this.startButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.startButton.DisabledImage = null;
			this.startButton.Image = global::SyteVia.DownloadManager.Client.Properties.Resources.downloadStart_24;
			this.startButton.Location = new System.Drawing.Point(311, 17);
			this.startButton.MouseOverImage = global::SyteVia.DownloadManager.Client.Properties.Resources.downloadStart_Hover_24;
			this.startButton.Name = "startButton";
			this.startButton.Size = new System.Drawing.Size(25, 25);
			this.startButton.TabIndex = 17;
			this.startButton.Visible = false;
			this.startButton.Click += new System.EventHandler(this.startButton_Click);
			// 
			// launchFileButton
			// 
			this.launchFileButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.launchFileButton.AutoSize = true;
			this.launchFileButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.launchFileButton.Location = new System.Drawing.Point(243, 45);
			this.launchFileButton.Name = "launchFileButton";
			this.launchFileButton.TabStop = true;
			this.launchFileButton.Size = new System.Drawing.Size(62, 13);
			this.launchFileButton.TabIndex = 18;
			this.launchFileButton.Text = "Launch File";
			this.launchFileButton.Visible = false;
			this.launchFileButton.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.launchFileButton_Click);
			// 
			// statusLabel
			// 
			this.statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.statusLabel.Font = new System.Drawing.Font("Arial", 9F);
			this.statusLabel.Location = new System.Drawing.Point(34, 45);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(342, 16);
			this.statusLabel.TabIndex = 19;
			this.statusLabel.Text = "Waiting...";
			this.statusLabel.UseMnemonic = false;
			// 
			// completeButton
			// 
			this.completeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.completeButton.BackColor = System.Drawing.Color.Transparent;
			this.completeButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.completeButton.DisabledImage = null;
			this.completeButton.Image = global::SyteVia.DownloadManager.Client.Properties.Resources.downloadComplete_24;
			this.completeButton.Location = new System.Drawing.Point(342, -1);
			this.completeButton.MouseOverImage = global::SyteVia.DownloadManager.Client.Properties.Resources.downloadComplete_Hover_24;
			this.completeButton.Name = "completeButton";
			this.completeButton.Size = new System.Drawing.Size(25, 25);
			this.completeButton.TabIndex = 20;
			this.completeButton.Visible = false;
			// 
			// DownloadItem
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.pauseButton);
			this.Controls.Add(this.completeButton);
			this.Controls.Add(this.launchFileButton);
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.startButton);
			this.Controls.Add(this.stopButton);
			this.Controls.Add(this.downButton);
			this.Controls.Add(this.upButton);
			this.Controls.Add(this.fileNameLabel);
			this.Controls.Add(this.progressBar);
			this.Name = "DownloadItem";
			this.Size = new System.Drawing.Size(376, 68);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label fileNameLabel;
		private System.Windows.Forms.ToolTip toolTip;
		private SyteVia.Common.Windows.UI.Controls.ImageButton upButton;
		private SyteVia.Common.Windows.UI.Controls.ImageButton downButton;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private SyteVia.Common.Windows.UI.Controls.ImageButton stopButton;
		private SyteVia.Common.Windows.UI.Controls.ImageButton pauseButton;
		private SyteVia.Common.Windows.UI.Controls.ImageButton startButton;
		private System.Windows.Forms.LinkLabel launchFileButton;
		private System.Windows.Forms.Label statusLabel;
		private SyteVia.Common.Windows.UI.Controls.ImageButton completeButton;
	}
}
