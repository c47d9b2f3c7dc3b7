// Stand-in for the maker's API client library (SyteVia.API): the API configuration, the driver
// file download record and the driver service's paid-download check.
using System;

namespace SyteVia.API.Configuration
{
    public class APIConfig
    {
        public string APIKey { get; set; }
    }
}

namespace SyteVia.API.Types
{
    /// <summary>A driver's file as the driver catalogue describes it.</summary>
    public class DriverFileDownload
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public string Description { get; set; }
        public string DownloadURI { get; set; }
    }
}

namespace SyteVia.API.Services.ClientRetry
{
    /// <summary>Stand-in for the driver service's billing: it answers unpaid, so every download is refused.</summary>
    public class DriverServiceClientRetry
    {
        /// <summary>Only a test's own call sets this, to follow a download past the check.</summary>
        public static bool AllowDownloads { get; set; }

        public static DriverServiceClientRetry CreateDriverService()
        {
            return new DriverServiceClientRetry();
        }

        /// <summary>Whether the user may download the driver's file.</summary>
        public bool ValidateDownloadCount(string apiKey, string userToken, string machineToken, Guid driverGuid)
        {
            return AllowDownloads;
        }
    }
}
