// Stand-in for the maker's SelroRex libraries: the driver catalogue server (read from the
// catalogue file that the appSetting DriverCatalogFile names), its events and exceptions.
using System;
using System.IO;
using System.Net;
using SyteVia.API.Types;
using SyteVia.Common;
using SyteVia.Common.Communication;

namespace SelroRex.Services
{
    public class SelroRexService
    {
        public event RetryEventHandler Retry;
        public event Events.ValidateRegistrationKeyCompleteEventHandler ValidateRegistrationKeyComplete;

        /// <summary>
        /// The catalogue's record of the driver, or null for an unknown GUID. The catalogue has one
        /// driver a line: GUID|name|size|description|URL; blank lines and lines starting with # are skipped.
        /// </summary>
        public DriverFileDownload GetDriverFileDownload(string apiKey, string userToken, string machineToken, Guid driverGuid)
        {
            string[] lines = ReadCatalogue();
            foreach (string line in lines)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                string[] fields = line.Split('|');
                Guid guid;
                if (fields.Length < 5 || !Guid.TryParse(fields[0].Trim(), out guid) || guid != driverGuid)
                    continue;
                long size;
                long.TryParse(fields[2].Trim(), out size);
                return new DriverFileDownload { Name = fields[1].Trim(), Size = size, Description = fields[3].Trim(), DownloadURI = fields[4].Trim() };
            }
            return null;
        }

        private string[] ReadCatalogue()
        {
            while (true)
            {
                try
                {
                    return File.ReadAllLines(StubSettings.GetPath("DriverCatalogFile", "DriverCatalog.txt"));
                }
                catch (IOException ex)
                {
                    var retry = new RetryEventArgs(ex);
                    Retry?.Invoke(this, retry);
                    if (!retry.Handled)
                        throw;
                }
            }
        }
    }
}

namespace SelroRex.Services.Events
{
    public delegate void ValidateRegistrationKeyCompleteEventHandler(object sender, ValidateRegistrationKeyCompleteEventArgs e);

    public class ValidateRegistrationKeyCompleteEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public bool IsValid { get; set; }
    }
}

namespace SelroRex.Exceptions
{
    /// <summary>Thrown to end the client because it must be updated first.</summary>
    public class ApplicationUpdateRequiredException : Exception
    {
        public ApplicationUpdateRequiredException()
            : base("The application must be updated.")
        {
        }

        public ApplicationUpdateRequiredException(Exception innerException)
            : base("The application must be updated.", innerException)
        {
        }
    }

    public class WebServiceConnectionException : Exception
    {
        public WebServiceConnectionException(WebException innerException)
            : base("The web service could not be reached.", innerException)
        {
        }
    }

    public class WebConnectionException : Exception
    {
        public WebConnectionException(WebException innerException)
            : base("The internet connection failed.", innerException)
        {
        }
    }
}
