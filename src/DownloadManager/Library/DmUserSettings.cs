/*
 * Keeps the user's download preferences as UserSettings.xml in the distributor and product data
 * folder. The defaults are two simultaneous downloads, saved to the Downloads folder under the
 * user profile. A saved file overrides the defaults, and Save writes the current values back to
 * the same path.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using SyteVia.Common.Serialization;

namespace SyteVia.DownloadManager.Library
{
    public class DownloadSettings
    {
        public DownloadSettings()
        {
            SimultaneousDownloads = 2;
            DownloadLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        public int SimultaneousDownloads { get; set; }
        public string DownloadLocation { get; set; }
    }

    /// <summary>
    /// The user's download manager settings, kept as XML in the user's application data.
    /// </summary>
    public class DmUserSettings
    {
        private string filePath;

        public DmUserSettings()
        {
            DownloadSettings = new DownloadSettings();
        }

        /// <summary>
        /// Loads the settings for one distributor and product; this is the constructor that sets
        /// the path Save writes to.
        /// </summary>
        public DmUserSettings(string distributorName, string productName)
            : this()
        {
            filePath = Path.Combine(DmHelper.GetDataFolder(distributorName, productName), "UserSettings.xml");
            // With no saved file yet, the defaults from this() are kept.
            if (!File.Exists(filePath))
                return;

            // A constructor cannot replace itself, so it loads a separate object and copies its
            // saved values across.
            DmUserSettings saved = SerializationBase.Load<DmUserSettings>(filePath);
            DownloadSettings = saved.DownloadSettings;
            CloseOnComplete = saved.CloseOnComplete;
            PausedForUpdate = saved.PausedForUpdate;
        }

        public DownloadSettings DownloadSettings { get; set; }
        public bool CloseOnComplete { get; set; }
        public bool PausedForUpdate { get; set; }

        public void Save()
        {
            SerializationBase.Save(this, filePath);
        }
    }
}
