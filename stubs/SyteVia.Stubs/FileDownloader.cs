// Stand-in for the maker's shared library SyteVia.Common.FileDownloader: downloads one http
// or file URI into a folder on a worker thread, with validation, progress, retry and
// completion events.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using SyteVia.Common.Communication;

namespace SyteVia.Common.FileDownloader
{
    public delegate void DownloaderProgressChangedHandler(object sender, DownloaderProgressChangedEventArgs e);

    public class DownloaderProgressChangedEventArgs : EventArgs
    {
        public DownloaderProgressChangedEventArgs(string fileName, long fileSize)
        {
            FileName = fileName;
            FileSize = fileSize;
        }

        /// <summary>The name the file is saved under in the download folder; a handler may change it.</summary>
        public string FileName { get; set; }
        public long FileSize { get; private set; }
        public long BytesRecieved { get; private set; }
        /// <summary>Bytes per second.</summary>
        public long DownloadSpeed { get; private set; }

        public bool HasEstimate
        {
            get { return FileSize > 0 && DownloadSpeed > 0; }
        }

        public int DownloadProgress
        {
            get { return FileSize > 0 ? (int)Math.Min(100, BytesRecieved * 100 / FileSize) : 0; }
        }

        public int SecondsRemaining
        {
            get { return HasEstimate ? (int)(Math.Max(0, FileSize - BytesRecieved) / DownloadSpeed) : 0; }
        }

        internal void Update(long bytesRecieved, TimeSpan elapsed)
        {
            BytesRecieved = bytesRecieved;
            DownloadSpeed = elapsed.TotalSeconds > 0 ? (long)(bytesRecieved / elapsed.TotalSeconds) : 0;
        }
    }

    public class DownloaderCompletedEventArgs : EventArgs
    {
        public DownloaderCompletedEventArgs(Exception exception, bool canceled)
        {
            Exception = exception;
            Canceled = canceled;
        }

        public Exception Exception { get; private set; }
        public bool Canceled { get; private set; }

        public bool Successful
        {
            get { return Exception == null && !Canceled; }
        }
    }

    public class Downloader : IDisposable
    {
        private const int ProgressInterval = 250;
        private readonly object requestLock = new object();
        private readonly string uri;
        private readonly string downloadFolder;
        private string fileName;
        private WebRequest request;
        private volatile bool stopRequested;

        /// <param name="fileName">The name to save under; null takes the name from the URI.</param>
        public Downloader(string uri, string downloadFolder, string fileName)
        {
            this.uri = uri;
            this.downloadFolder = downloadFolder;
            this.fileName = fileName;
        }

        /// <summary>Raised before the download; setting Cancel or throwing ends it.</summary>
        public event CancelEventHandler Validate;
        public event DownloaderProgressChangedHandler ProgressChanged;
        /// <summary>Raised on a failed try; the download is tried again when a handler sets Handled.</summary>
        public event RetryEventHandler Retry;
        public event EventHandler<DownloaderCompletedEventArgs> Completed;

        public void StartDownload()
        {
            new Thread(Run) { IsBackground = true, Name = "Downloader " + uri }.Start();
        }

        public void StopDownload()
        {
            stopRequested = true;
            lock (requestLock)
            {
                if (request != null)
                    request.Abort();
            }
        }

        public void Dispose()
        {
            Validate = null;
            ProgressChanged = null;
            Retry = null;
            Completed = null;
            StopDownload();
        }

        private void Run()
        {
            Exception error = null;
            try
            {
                var validation = new CancelEventArgs();
                Validate?.Invoke(this, validation);
                stopRequested |= validation.Cancel;

                while (!stopRequested)
                {
                    try
                    {
                        Fetch();
                        break;
                    }
                    catch (Exception ex) when ((ex is WebException || ex is IOException) && !stopRequested)
                    {
                        var retry = new RetryEventArgs(ex);
                        Retry?.Invoke(this, retry);
                        if (!retry.Handled)
                            throw;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            try
            {
                Completed?.Invoke(this, new DownloaderCompletedEventArgs(stopRequested ? null : error, stopRequested));
            }
            catch (Exception)
            {
                // The receiver is gone; nothing is left to tell.
            }
        }

        private void Fetch()
        {
            WebRequest webRequest = WebRequest.Create(uri);
            lock (requestLock)
            {
                if (stopRequested)
                    return;
                request = webRequest;
            }

            using (WebResponse response = webRequest.GetResponse())
            using (Stream input = response.GetResponseStream())
            {
                string name = SafeValue.String(fileName, SafeValue.String(Path.GetFileName(webRequest.RequestUri.LocalPath), "download"));
                var progress = new DownloaderProgressChangedEventArgs(name, response.ContentLength);
                ProgressChanged?.Invoke(this, progress);
                fileName = progress.FileName;
                Directory.CreateDirectory(downloadFolder);

                using (FileStream output = File.Create(Path.Combine(downloadFolder, fileName)))
                {
                    var buffer = new byte[16384];
                    Stopwatch watch = Stopwatch.StartNew();
                    long received = 0, reported = 0;
                    int read;
                    while (!stopRequested && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        received += read;
                        progress.Update(received, watch.Elapsed);
                        if (watch.ElapsedMilliseconds - reported >= ProgressInterval)
                        {
                            reported = watch.ElapsedMilliseconds;
                            ProgressChanged?.Invoke(this, progress);
                        }
                    }
                }

                if (!stopRequested)
                    ProgressChanged?.Invoke(this, progress);
            }
        }
    }
}
