using System.Net;

namespace SyteVia.DownloadManager.Communication
{
    /// <summary>
    /// The download manager's retry manager.
    /// </summary>
    public class ClientRetryManager : SyteVia.Common.Communication.ClientRetryManager
    {
        public ClientRetryManager(string distributorName, string productName)
            : base(distributorName, productName)
        {
        }

        /// <summary>
        /// True when the web service answered with an error, false when it could not be reached.
        /// </summary>
        public bool IsWebServiceException(WebException exception)
        {
            return exception.Status == WebExceptionStatus.ProtocolError;
        }
    }
}
