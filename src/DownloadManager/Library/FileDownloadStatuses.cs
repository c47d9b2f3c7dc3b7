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

        // Older names of the same states.
        Pending = Waiting,
        Queued = Waiting,
        Completed = Complete,
        Cancelled = Canceled,
        Removed = Canceled,
        Failed = Stopped,
        Unsuccessful = Error
    }
}
