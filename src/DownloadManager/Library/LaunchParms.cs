using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SyteVia.DownloadManager.Library
{
    /// <summary>
    /// The content of a .dwnldmgr launch file.
    /// </summary>
    public class LaunchParms
    {
        public string RegistrationKey { get; set; }
        public List<Guid> DriverGuids { get; set; }

        /// <summary>
        /// The launch file this was read from.
        /// </summary>
        [XmlIgnore]
        public string FilePath { get; set; }
    }
}
