using System.Xml.Serialization;

namespace SyteVia.DownloadManager.Library
{
    public enum FileDownloadStatuses
    {
        Waiting,
        Downloading,
        Paused,
        Stopped,
        Complete,
        Canceled,
        Error,

        // Older names of the same states; the saved list keeps the names above.
        [XmlIgnore] Pending = Waiting,
        [XmlIgnore] Queued = Waiting,
        [XmlIgnore] Completed = Complete,
        [XmlIgnore] Cancelled = Canceled,
        [XmlIgnore] Removed = Canceled,
        [XmlIgnore] Failed = Stopped,
        [XmlIgnore] Unsuccessful = Error
    }
}
