// Stand-in for the maker's shared library SyteVia.Common: logging, safe conversions, file
// helpers, the Windows shell, proxy settings and a timer, with the members the client calls.
using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using SyteVia.DriverDetective.ExceptionLogging;

namespace SyteVia.Common
{
    /// <summary>Reads a file path from the program's appSettings; a relative path is taken from the program's folder.</summary>
    public static class StubSettings
    {
        public static string GetPath(string key, string defaultPath)
        {
            string path = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(path))
                path = defaultPath;
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Environment.ExpandEnvironmentVariables(path));
        }
    }

    /// <summary>Writes handled exceptions to the exception log (appSetting ExceptionLogFile).</summary>
    public static class ExceptionUtility
    {
        private static readonly object logLock = new object();

        public static void HandleException(Exception ex, string screen)
        {
            HandleException(ex, screen, null);
        }

        public static void HandleException(Exception ex, string screen, ExtendedPropertyCollection properties)
        {
            var text = new StringBuilder();
            text.AppendLine(string.Format("{0:u} [{1}] {2}", DateTime.Now, screen, ex));
            foreach (DictionaryEntry entry in ex.Data)
                text.AppendLine(string.Format("  {0}: {1}", entry.Key, entry.Value));
            if (properties != null)
            {
                foreach (var property in properties)
                    text.AppendLine(string.Format("  {0}: {1}", property.Key, property.Value));
            }

            lock (logLock)
            {
                string path = StubSettings.GetPath("ExceptionLogFile", "ExceptionLog.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, text.ToString());
            }
        }
    }

    public static class SafeValue
    {
        public static bool Bool(string value)
        {
            bool result;
            return bool.TryParse(value, out result) && result;
        }

        public static string String(string value, string defaultValue)
        {
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }

    public static class IOUtility
    {
        /// <summary>The file named by a command-line argument, or null when it is no valid path.</summary>
        public static FileInfo GetFileInfoFromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            try
            {
                return new FileInfo(value.Trim().Trim('"'));
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                return null;
            }
        }

        public static void FileDelete(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                File.Delete(path);
        }

        /// <summary>The path itself when no file is there, else "name (n).ext" with the first free n.</summary>
        public static string GetUniqueFilePath(string path)
        {
            string folder = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            string unique = path;
            for (int n = 1; File.Exists(unique) || Directory.Exists(unique); n++)
                unique = Path.Combine(folder, string.Format("{0} ({1}){2}", name, n, extension));
            return unique;
        }
    }

    /// <summary>Plain stand-in for the Windows shell.</summary>
    public static class WindowsUtility
    {
        /// <summary>The path last shown in the file manager.</summary>
        public static string LastShownPath { get; private set; }

        /// <summary>True when an application is registered for the file's extension.</summary>
        public static bool GetRegisteredApplication(string filePath)
        {
            string extension = Path.GetExtension(filePath);
            if (string.IsNullOrEmpty(extension))
                return false;
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension))
                return key != null;
        }

        /// <summary>Opens the folder that holds the file in the file manager.</summary>
        public static void ShowWindowsExplorer(string filePath)
        {
            LastShownPath = filePath;
            try
            {
                Process.Start(new ProcessStartInfo(Path.GetDirectoryName(filePath)) { UseShellExecute = true });
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is FileNotFoundException || ex is InvalidOperationException)
            {
            }
        }
    }

    public class ProxySettings
    {
        public string Address { get; set; }
    }

    public static class ProxyUtility
    {
        /// <summary>Uses the given proxy address, or the system's proxy when it is empty.</summary>
        public static bool SetDefaultProxy(string address, ICredentials credentials)
        {
            IWebProxy proxy = string.IsNullOrEmpty(address) ? WebRequest.GetSystemWebProxy() : new WebProxy(address);
            proxy.Credentials = credentials ?? CredentialCache.DefaultCredentials;
            WebRequest.DefaultWebProxy = proxy;
            return true;
        }

        public static bool SetProxy(ProxySettings proxySettings)
        {
            return SetDefaultProxy(proxySettings.Address, null);
        }
    }

    /// <summary>A user-interface timer that raises its handler every interval.</summary>
    public class TimerHelper : Timer
    {
        public TimerHelper(int interval, EventHandler tick)
        {
            Interval = interval;
            Tick += tick;
        }
    }
}
