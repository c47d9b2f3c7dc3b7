/*
 * Starts the download manager window, or hands a new command line to the window that is already
 * running. Run parses the arguments through GetLaunchParms, which loads settings from an existing
 * .dwnldmgr file argument. If no live form exists, Run deletes that file (unless a debugger is
 * attached) and starts an STA thread in StartSTAApp. That thread holds a session-local named mutex
 * and runs the form's message loop. Otherwise Run moves onto the form's thread, restores the
 * window and passes the parameters to LaunchDownloads. MainForm is the state shared by these paths
 * and by the two global exception handlers, which can pause and shut down the form.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;
using SelroRex.Exceptions;
using SyteVia.Common;
using SyteVia.Common.Client;
using SyteVia.Common.Serialization;
using SyteVia.DownloadManager.Library;
using SyteVia.DriverDetective.ExceptionLogging;

namespace SyteVia.DownloadManager.Client.Ipc
{
    public class AppStart : MarshalByRefObject, IIpcLaunchable, IDisposable
    {
        /// <summary>
        /// Static, so every instance shares it; it keeps concurrent GetLaunchParms calls from
        /// parsing at the same time.
        /// </summary>
        private static object _GetLaunchParmsSyncLock = new Object();
        /// <summary>
        /// Assigned by StartSTAApp while the message loop runs; Run reads it to choose between
        /// starting a new UI thread and reusing the open window.
        /// </summary>
        private DownloadManagerForm _MainForm  = null;

        public static string GetMutexName()
        {
            // The Local\ prefix scopes the named mutex to the current session rather than the
            // whole machine.
            return String.Format(@"Local\{0}", "SyteVia.DownloadManager.Client");
        }

        #region Static Methods

        /// <summary>
        /// Gets the <see cref="LaunchParms"/> from the command line.
        /// Returns <c>null</c> if the command line is empty or invalid.
        /// </summary>
        public static LaunchParms GetLaunchParms(string[] commandLine)
        {
            LaunchParms launchParms;

            lock (_GetLaunchParmsSyncLock)
            {
                try
                {
                    launchParms = null;

                    if (commandLine == null || commandLine.Length == 0)
                        return launchParms;

                    string cmdFilePath = null;
                    // Every argument is examined, and launchParms is overwritten on each match, so
                    // with two matching files the result comes from the last one, even if that
                    // load returns null.
                    foreach (var s in commandLine)
                    {
                        FileInfo file = IOUtility.GetFileInfoFromString(s);
                        // The extension comparison ignores case, so .DWNLDMGR also matches;
                        // arguments that yield no existing file are skipped.
                        if (file?.Exists == true && string.Compare(file.Extension, ".dwnldmgr", true) == 0)
                        {
                            // FilePath records where the parameters came from so that Run can
                            // delete the command file afterwards.
                            launchParms = SerializationBase.Load<LaunchParms>(cmdFilePath = file.FullName);
                            if (launchParms != null)
                                launchParms.FilePath = cmdFilePath;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The joined command line is attached to the exception data for the log, and
                    // any failure makes the method return null.
                    if (commandLine != null && commandLine.Length > 0)
                        ex.Data.Add("CommandLine", string.Join(" ", commandLine));
                    ExceptionUtility.HandleException(ex, "Client");

                    launchParms = null;
                }
            }

            return launchParms;
        }

        #endregion Static Methods

        public DownloadManagerForm MainForm
        {
            get { return _MainForm; }
            set 
            {
                _MainForm = value;
            }
        }

        private void StartSTAApp(Object launchParms)
        {
            // The handlers are hooked on this UI thread before the form exists and unhooked after
            // the message loop ends.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Application_UnhandledException);

            bool createdNew;
            // The mutex is requested with initial ownership and kept for the lifetime of the
            // message loop, then disposed in the finally block.
            Mutex mtx = new Mutex(true, GetMutexName(), out createdNew);

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                try
                {
                    // Application.Run blocks this thread until the form closes, and the using
                    // block then disposes the form.
                    using (MainForm = new DownloadManagerForm((LaunchParms)launchParms))
                        Application.Run(MainForm);
                }
                catch (ApplicationUpdateRequiredException)
                {
                }
                catch (Exception ex)
                {
                    // An ApplicationUpdateRequiredException ends the loop silently, while any
                    // other exception offers a debug pause and is then logged.
                    ClientUtility.PauseForDebugRequested("Download Manager");
                    ExceptionUtility.HandleException(ex, "Client");
                }
            }
            finally
            {
                if (mtx != null)
                    mtx.Dispose();
            }

            try
            {
                // Failures while unhooking are swallowed so the thread can finish quietly.
                Application.ThreadException -= new ThreadExceptionEventHandler(Application_ThreadException);
                AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(Application_UnhandledException);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Infinite lifetime lease required for remoting.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // returning null gives this instance an infinite lifetime lease.
            return null;
        }

        /// <summary>
        /// Entry point for each launch; the parameters may be null when no command file was given,
        /// and they are still passed on.
        /// </summary>
        public void Run(string[] commandLine)
        {
            LaunchParms launchParms = GetLaunchParms(commandLine);

            // A new UI thread is started when no form exists or the current one is shutting down.
            if (MainForm == null || MainForm.IsShuttingDown())
            {
                #region Start New STA Thread

                // The command file is deleted once it has been parsed, but kept while a debugger
                // is attached; delete errors are ignored.
                if (!Debugger.IsAttached && launchParms != null)
                {
                    try
                    {
                        IOUtility.FileDelete(launchParms.FilePath);
                    }
                    catch
                    {
                    }
                }

                Thread mainThread = new Thread(StartSTAApp);
                // Windows Forms needs a single-threaded apartment for its UI thread; Run returns
                // at once without waiting for the form.
                mainThread.SetApartmentState(ApartmentState.STA);
                mainThread.Start(launchParms);

                return;

                #endregion Start New STA Thread
            }

            // A call from another thread re-enters Run on the form's thread through a blocking
            // Invoke. The command line is parsed again there, which works because the file has not
            // yet been deleted on this path.
            if (MainForm.InvokeRequired)
            {
                #region Invoke Thread for Existing App Instance

                MethodInvoker method = delegate { Run(commandLine); };
                MainForm.Invoke(method);
                return;

                #endregion Invoke Thread for Existing App Instance
            }

            #region Run on Existing App Instance

            if (!Debugger.IsAttached && launchParms != null)
            {
                try
                {
                    IOUtility.FileDelete(launchParms.FilePath);
                }
                catch
                {
                }
            }

            // Show plus Normal state restore a hidden or minimised window before it is activated
            // and raised.
            MainForm.Show();

            MainForm.WindowState = FormWindowState.Normal;
            MainForm.Activate();
            MainForm.BringToFront();

            // LaunchDownloads receives the parameters even when they are null, for example when
            // only the window needed restoring.
            MainForm.LaunchDownloads(launchParms, true);

            // A pause left over from an update is cleared and saved before downloads resume, so
            // the flag does not trigger again on a later launch.
            if (MainForm.GetUserSettings().PausedForUpdate)
            {
                MainForm.GetUserSettings().PausedForUpdate = false;
                MainForm.GetUserSettings().Save();
                MainForm.ResumeDownloads(false);
            }

            #endregion Run on Existing App Instance
        }

        #region IDisposable

        private bool disposed;

        /// <summary>
        /// Repeat calls return early, so the form is disposed at most once.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Errors from disposing the form are swallowed. The reference is cleared even when
        /// disposing is false, so a later Run starts a fresh UI thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing && _MainForm != null)
            {
                // Suppress Exceptions - Dispose should not throw on multithreaded apps.

                try
                {
                    _MainForm.Dispose();
                }
                catch
                {
                }
            }

            _MainForm = null;
            disposed = true;
        }

        #endregion IDisposable

        /// <summary>
        /// Handles exceptions raised on the UI thread.
        /// </summary>
        private void Application_ThreadException(Object sender, ThreadExceptionEventArgs e)
        {
            bool isHandled = false;

            try
            {
                bool extended = false;
                // An update-required exception is not logged and is the only case that triggers
                // the shutdown below.
                if (e.Exception is ApplicationUpdateRequiredException)
                {
                    isHandled = true;
                    extended = true;
                }
                else if (e.Exception is Win32Exception)
                {
                    // Native error code 1223 is not logged; any other Win32 error has its code
                    // added to the exception data before logging.
                    if (((Win32Exception)e.Exception).NativeErrorCode == 1223)
                        extended = true;
                    else
                        e.Exception.Data.Add("NativeErrorCode", ((Win32Exception)e.Exception).NativeErrorCode.ToString());
                }

                if (!extended)
                {
                    ClientUtility.PauseForDebugRequested("SelroRex Client");
                    ExtendedPropertyCollection extendedPropertyCollection = new ExtendedPropertyCollection();
                    extendedPropertyCollection.Add("ThreadException", "Yes");
                    SyteVia.Common.ExceptionUtility.HandleException(e.Exception, "Client", extendedPropertyCollection);
                }
            }
            catch
            {
            }

            // Every other exception leaves the form running after it is logged.
            if (!isHandled)
                return;

            try
            {
                if (MainForm != null)
                {
                    MainForm.SetPaused(true);
                    MainForm.ShutdownClient();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs for exceptions that no handler caught in the domain. Unlike the thread handler, it
        /// always pauses and shuts down the form, logging first unless the exception is
        /// update-required.
        /// </summary>
        private void Application_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                bool isHandled = e.ExceptionObject is ApplicationUpdateRequiredException;

                if (!isHandled)
                {
                    ClientUtility.PauseForDebugRequested("Download Manager");
                    ExtendedPropertyCollection extendedPropertyCollection = new ExtendedPropertyCollection();
                    extendedPropertyCollection.Add("UnhandledException", "Yes");
                    ExceptionUtility.HandleException((Exception)e.ExceptionObject, "Client", extendedPropertyCollection);
                }
            }
            catch
            {
            }

            try
            {
                if (MainForm != null)
                {
                    MainForm.SetPaused(true);
                    MainForm.ShutdownClient();
                }
            }
            catch
            {
            }
        }
    }
}
