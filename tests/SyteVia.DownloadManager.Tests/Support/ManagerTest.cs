/*
 * Gives each test a private temporary home, sets XDG_CONFIG_HOME to a .config folder inside it and
 * saves a download location there, clears files in the program folder, and starts a local test
 * server before the manager is launched through AppStart. Tests reach the window's private fields
 * and methods by reflection and run them on the window's thread through Invoke, so the form must
 * exist before UI, Rows or Click are used. Dispose shuts the client down on that thread, waits for
 * the window to be disposed, stops the server and deletes the home folder. Test parallelization is
 * off for the whole assembly because the environment variable, the program-folder files and the
 * static AllowDownloads flag are shared by the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SyteVia.API.Services.ClientRetry;
using SyteVia.DownloadManager.Client;
using SyteVia.DownloadManager.Client.Ipc;
using SyteVia.DownloadManager.Configuration;
using SyteVia.DownloadManager.Library;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyteVia.DownloadManager.Tests.Support
{
    /// <summary>
    /// Each test gets its own home and application-data folders, a test server, and starts the
    /// download manager the way the program does, through AppStart.
    /// </summary>
    public abstract class ManagerTest : IDisposable
    {
        /// <summary>
        /// Lets Get and Call reach private and static members as well as public ones, which is how
        /// the tests read the form's controls and invoke its handlers.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        protected static readonly string ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A new GUID for each fixture instance gives every test its own home folder.
        /// </summary>
        protected readonly string Home = Path.Combine(Path.GetTempPath(), "dm-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly TestServer Server = new TestServer();
        /// <summary>
        /// Null until Launch; while it is null, Form falls back to the first open
        /// DownloadManagerForm.
        /// </summary>
        protected AppStart App;

        protected void SetSimultaneousDownloads(int count)
        {
            // Settings builds a new object on every read, so the change is kept only by saving
            // this same instance.
            DmUserSettings settings = Settings;
            settings.DownloadSettings.SimultaneousDownloads = count;
            settings.Save();
        }

        protected ManagerTest()
        {
            Directory.CreateDirectory(Home);
            // Set before any settings are created or saved in this constructor.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            DmUserSettings settings = Settings;
            settings.DownloadSettings.DownloadLocation = DownloadFolder;
            settings.Save();
            // Removes files an earlier test may have left in the shared program folder;
            // File.Delete does not throw when a file is absent.
            foreach (string name in new[] { "DriverCatalog.txt", "LatestVersion.txt", "ExceptionLog.txt" })
                File.Delete(Path.Combine(ProgramFolder, name));
            // Reset here and again in Dispose because the flag is static and outlives a single
            // test.
            DriverServiceClientRetry.AllowDownloads = false;
        }

        /// <summary>The user's settings as saved.</summary>
        protected DmUserSettings Settings
        {
            get { return new DmUserSettings(DMConfig.Instance.DistributorName, DMConfig.Instance.ProductName); }
        }

        protected DownloadManagerForm Form
        {
            get { return App != null ? App.MainForm : Application.OpenForms.OfType<DownloadManagerForm>().FirstOrDefault(); }
        }

        protected string DownloadFolder
        {
            get { return Path.Combine(Home, "Downloads"); }
        }

        protected string ExceptionLog
        {
            get
            {
                string path = Path.Combine(ProgramFolder, "ExceptionLog.txt");
                // Empty when the file is absent, so a test can assert that nothing was logged.
                return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
            }
        }

        /// <summary>Starts the manager with the command line and waits until its start sequence has run.</summary>
        protected void Start(params string[] commandLine)
        {
            Launch(commandLine);
            WaitStarted();
        }

        protected void Launch(params string[] commandLine)
        {
            App = new AppStart();
            App.Run(commandLine);
        }

        protected void WaitStarted()
        {
            // Form is checked for null and for a handle before UI is called, because Invoke needs
            // a created handle. The RefreshTimer field being set is taken as the end of the start
            // sequence.
            WaitUntil(() => Form != null && Form.IsHandleCreated && UI(() => Get<object>(Form, "RefreshTimer") != null));
        }

        protected static FileDownloadEx Driver(int sequence, string name, string url)
        {
            return new FileDownloadEx { Name = name, DriverGuid = Guid.NewGuid(), DownloadURI = url, Sequence = sequence };
        }

        /// <summary>Writes the driver catalogue: one driver a line, GUID|name|size|description|URL.</summary>
        protected static void WriteCatalogue(params string[] lines)
        {
            System.IO.File.WriteAllLines(Path.Combine(ProgramFolder, "DriverCatalog.txt"), lines);
        }

        protected static string WriteLaunchFile(string folder, string registrationKey, params Guid[] driverGuids)
        {
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".dwnldmgr");
            // One guid element is written per GUID. For example, a single GUID gives
            // <DriverGuids><guid>…</guid></DriverGuids>.
            System.IO.File.WriteAllText(path, "<LaunchParms><RegistrationKey>" + registrationKey + "</RegistrationKey><DriverGuids>"
                + string.Concat(driverGuids.Select(o => "<guid>" + o + "</guid>")) + "</DriverGuids></LaunchParms>");
            return path;
        }

        protected T UI<T>(Func<T> function)
        {
            // Invoke runs the function on the window's thread and waits for it, returning the
            // result as object, hence the cast.
            return (T)Form.Invoke(function);
        }

        protected void UI(Action action)
        {
            Form.Invoke(action);
        }

        protected List<DownloadItem> Rows
        {
            get { return UI(() => Get<Control>(Form, "downloadItemsPanel").Controls.OfType<DownloadItem>().ToList()); }
        }

        protected string StatusText(DownloadItem row)
        {
            return UI(() => Get<Label>(row, "statusLabel").Text);
        }

        protected string StatusTip(DownloadItem row)
        {
            return UI(() => Get<ToolTip>(row, "toolTip").GetToolTip(Get<Label>(row, "statusLabel")));
        }

        protected void SaveList(params FileDownloadEx[] files)
        {
            DmHelper.SaveDownloadManagerFiles(files.ToList());
        }

        protected static T Get<T>(object target, string name)
        {
            // Reads fields only, not properties; the name must match a field found on the target's
            // runtime type.
            return (T)target.GetType().GetField(name, Members).GetValue(target);
        }

        protected static object Call(object target, string name, params object[] arguments)
        {
            return target.GetType().GetMethod(name, Members).Invoke(target, arguments);
        }

        /// <summary>Calls a member on the window's thread, as a click or a timer tick does.</summary>
        protected object Click(object target, string name, params object[] arguments)
        {
            return UI(() => Call(target, name, arguments));
        }

        /// <summary>Clicks without waiting, for a click that opens a dialog.</summary>
        protected void ClickLater(object target, string name, params object[] arguments)
        {
            // BeginInvoke queues the call and returns at once, so a modal dialog the call opens
            // does not block the test thread, which can then use Answer.
            Form.BeginInvoke(new Action(() => Call(target, name, arguments)));
        }

        protected List<DownloadTask> ActiveDownloads
        {
            // Copies the list on the window's thread so the test can enumerate it without the form
            // changing it underneath.
            get { return UI(() => Get<List<DownloadTask>>(Form, "ActiveDownloads").ToList()); }
        }

        protected static void WaitUntil(Func<bool> condition, int milliseconds = 20000)
        {
            // Each check first sleeps 20 ms, so the condition is polled until it holds or the
            // 20-second default passes; then the assertion fails with "timed out".
            Assert.True(SpinWait.SpinUntil(() => { Thread.Sleep(20); return condition(); }, milliseconds), "timed out");
        }

        /// <summary>Waits for a dialog other than the manager's window and clicks its button.</summary>
        protected static void Answer(string button, Func<Form, bool> match = null)
        {
            Form dialog = null;
            // ToArray snapshots the open forms before filtering, since forms can open or close
            // while the search runs.
            WaitUntil(() => (dialog = Application.OpenForms.Cast<Form>().ToArray()
                .FirstOrDefault(o => !(o is DownloadManagerForm) && (match == null || match(o)))) != null);
            // Ampersands are stripped so a caption such as "&OK" matches "OK"; the click runs on
            // the dialog's own thread.
            dialog.Invoke(new Action(() => dialog.Controls.OfType<Button>().First(o => o.Text.Replace("&", "") == button).PerformClick()));
            WaitUntil(() => dialog.IsDisposed || !dialog.Visible);
        }

        public void Dispose()
        {
            DownloadManagerForm form = Form;
            if (form != null && !form.IsDisposed)
            {
                try
                {
                    // The caught exceptions cover a window that closes or loses its handle between
                    // the check above and this Invoke.
                    form.Invoke(new Action(form.ShutdownClient));
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                }
                WaitUntil(() => form.IsDisposed);
            }
            Server.Dispose();
            // Also reset here in case a test turned it on.
            DriverServiceClientRetry.AllowDownloads = false;
            try
            {
                Directory.Delete(Home, true);
            }
            catch (IOException)
            {
                // A download that was stopped may still be closing its file.
            }
        }
    }
}
