// Stand-in for the maker's shared client library SyteVia.Common.Client: the launch interface
// handed over IPC, debug-request helpers and the computer's tokens.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace SyteVia.Common.Client
{
    public interface IIpcLaunchable
    {
        void Run(string[] commandLine);
    }

    public static class ClientUtility
    {
        private const string DebugSwitch = "/debug";

        /// <summary>True when the program was started with the /debug switch.</summary>
        public static bool IsDebugRequested()
        {
            return Environment.GetCommandLineArgs().Any(o => string.Compare(o, DebugSwitch, true) == 0);
        }

        public static string AppendDebugRequestedString(string arguments)
        {
            return IsDebugRequested() ? arguments + " " + DebugSwitch : arguments;
        }

        public static void PauseForDebugRequested(string caption)
        {
            if (IsDebugRequested())
                MessageBox.Show("Attach the debugger now, then click OK.", caption);
        }
    }

    /// <summary>The user's token, kept in the licence file in the user's application data, and this machine's token.</summary>
    public class ComputerInfo
    {
        private readonly string licenseFilePath;

        public ComputerInfo(string distributorName, string productName, string licenseFileName)
        {
            licenseFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), distributorName, productName, licenseFileName);
        }

        public string UserToken
        {
            get { return File.Exists(licenseFilePath) ? File.ReadAllText(licenseFilePath).Trim() : string.Empty; }
            set
            {
                Directory.CreateDirectory(Path.GetDirectoryName(licenseFilePath));
                File.WriteAllText(licenseFilePath, value);
            }
        }

        public string MachineToken
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                    return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString();
            }
        }
    }
}
