/*
 * Builds the download manager's settings once from the program's appSettings. The Instance getter
 * loads them on first use and keeps them in a static field, so every later caller shares that one
 * object. Missing keys come through as null strings rather than errors. The config file's path is
 * recorded alongside the values.
 */
using System;
using System.Configuration;
using SyteVia.API.Configuration;
using SyteVia.Common;

namespace SyteVia.DownloadManager.Configuration
{
    /// <summary>
    /// The download manager's settings, read from the program's App.config appSettings.
    /// </summary>
    public class DMConfig : APIConfig
    {
        /// <summary>
        /// Stays null until the first read of Instance, and is never reloaded after that.
        /// </summary>
        private static DMConfig instance;

        public static DMConfig Instance
        {
            get
            {
                if (instance == null)
                    instance = Load();

                return instance;
            }
        }

        public string DistributorName { get; set; }
        public string DistributorURL { get; set; }
        public string ProductName { get; set; }
        public int MaxDownloads { get; set; }
        public bool HasSmartClient { get; set; }
        public string LicenseFileName { get; set; }
        public string AdvertiserUrl { get; set; }

        /// <summary>
        /// The path of the config file the settings come from.
        /// </summary>
        public string FileFullName { get; set; }

        /// <summary>
        /// Each setting is read by its key name from appSettings. APIKey is a member inherited from
        /// APIConfig.
        /// </summary>
        private static DMConfig Load()
        {
            var settings = ConfigurationManager.AppSettings;
            int maxDownloads;
            // If the value is missing or not an integer, TryParse leaves maxDownloads at 0, so
            // MaxDownloads becomes 0.
            int.TryParse(settings["MaxDownloads"], out maxDownloads);

            // FileFullName is the current AppDomain's configuration file, the one whose
            // appSettings these values come from.
            return new DMConfig
            {
                APIKey = settings["APIKey"],
                DistributorName = settings["DistributorName"],
                DistributorURL = settings["DistributorURL"],
                ProductName = settings["ProductName"],
                MaxDownloads = maxDownloads,
                HasSmartClient = SafeValue.Bool(settings["HasSmartClient"]),
                LicenseFileName = settings["LicenseFileName"],
                AdvertiserUrl = settings["AdvertiserUrl"],
                FileFullName = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
        }
    }
}
