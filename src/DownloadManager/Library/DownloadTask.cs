using System;
using SyteVia.Common.FileDownloader;
using SyteVia.DownloadManager.Client;

namespace SyteVia.DownloadManager.Library
{
    /// <summary>
    /// A running download: its downloader, its row and its file.
    /// </summary>
    public class DownloadTask : IDisposable
    {
        public DownloadTask(Downloader downloader, DownloadItem item, FileDownloadEx activeDownload)
        {
            Downloader = downloader;
            Item = item;
            ActiveDownload = activeDownload;
        }

        public Downloader Downloader { get; private set; }
        public DownloadItem Item { get; private set; }
        public FileDownloadEx ActiveDownload { get; private set; }

        /// <summary>
        /// Stops the download and unhooks its downloader's events.
        /// </summary>
        public void Dispose()
        {
            Downloader.Dispose();
        }
    }
}
