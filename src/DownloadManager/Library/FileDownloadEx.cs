using System;
using System.Xml.Serialization;
using SyteVia.API.Types;

namespace SyteVia.DownloadManager.Library
{
    /// <summary>
    /// One driver file in the download manager's list.
    /// </summary>
    public class FileDownloadEx
    {
        public FileDownloadEx()
        {
        }

        public FileDownloadEx(DriverFileDownload driverFileDownload)
        {
            Name = driverFileDownload.Name;
            Size = driverFileDownload.Size;
            DownloadURI = driverFileDownload.DownloadURI;
        }

        public string Name { get; set; }
        public Guid DriverGuid { get; set; }
        public long Size { get; set; }
        public string DownloadURI { get; set; }
        public int Sequence { get; set; }
        public FileDownloadStatuses Status { get; set; }
        public string DownloadMessage { get; set; }

        [XmlIgnore]
        public Exception DownloadException { get; set; }

        /// <summary>
        /// True for a file the download manager does not handle.
        /// </summary>
        public static bool CheckIgnoreFile(FileDownloadEx file)
        {
            return file == null;
        }
    }
}
