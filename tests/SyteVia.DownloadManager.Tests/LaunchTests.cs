/*
 * Checks how launch files, which name a registration key and driver GUIDs, become rows in the
 * window. The constructor writes a four-driver catalogue for the catalogue server. Each test then
 * launches or starts the client through the ManagerTest helpers and asserts on the rows, the saved
 * list, the launch file and the exception log. One test runs a second client process under mono to
 * hand a launch file to the running window. The last two tests call AppStart and DmHelper
 * directly, without the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SyteVia.DownloadManager.Client;
using SyteVia.DownloadManager.Client.Ipc;
using SyteVia.DownloadManager.Library;
using SyteVia.DownloadManager.Tests.Support;
using Xunit;

namespace SyteVia.DownloadManager.Tests
{
    public class LaunchTests : ManagerTest
    {
        private static readonly Guid Audio = new Guid("11111111-1111-1111-1111-111111111111");
        private static readonly Guid Video = new Guid("22222222-2222-2222-2222-222222222222");
        private static readonly Guid Lan = new Guid("33333333-3333-3333-3333-333333333333");
        private static readonly Guid Wifi = new Guid("44444444-4444-4444-4444-444444444444");
        private const string Key = "0f8fad5b-d9cb-469f-a165-70867728950e";

        public LaunchTests()
        {
            // Each line is GUID|name|size|description|URL, and the catalogue reader skips the #
            // line. The LAN line has an empty URL, and the first test expects that driver to be
            // left out.
            WriteCatalogue(
                "# GUID|name|size|description|URL",
                Audio + "|Audio driver.zip|4096|Audio driver|" + Server.Url("audio"),
                Video + "|Video driver.zip|4096|Video driver|" + Server.Url("video"),
                Lan + "|LAN driver.zip|1000|LAN driver|",
                Wifi + "|Wi-Fi driver.zip|4096|Wi-Fi driver|" + Server.Url("wifi"));
        }

        [Fact]
        public void LaunchFileListsTheCataloguedDriversInOrder()
        {
            // The launch order is Video, a GUID the catalogue lacks, Audio, then LAN. Only Video
            // and Audio are expected, in that order.
            string launchFile = WriteLaunchFile(Home, Key, Video, Guid.NewGuid(), Audio, Lan);

            Launch(launchFile);
            Answer("OK");
            WaitStarted();

            Assert.Equal(new[] { "Video driver.zip", "Audio driver.zip" }, Rows.Select(o => o.Download.Name));
            Assert.Single(Application.OpenForms.Cast<Form>());
            // After the launch, the launch file is expected to be deleted and its key kept as the
            // user token.
            Assert.False(File.Exists(launchFile));
            Assert.Equal(Key, Form.GetComputerInfo().UserToken);

            // Shutting down and starting again shows that the list was saved in the same order.
            UI(Form.ShutdownClient);
            Start();
            Assert.Equal(new[] { "Video driver.zip", "Audio driver.zip" }, Rows.Select(o => o.Download.Name));
        }

        [Fact]
        public void SecondLaunchHandsTheFileToTheRunningWindow()
        {
            // The first client runs in this process. The second runs as its own process under mono
            // and must exit with code 0 within 30 seconds.
            Program.Main(new[] { WriteLaunchFile(Home, Key, Audio) });
            WaitStarted();

            string program = Path.Combine(ProgramFolder, "SyteVia.DownloadManager.Client.exe");
            using (Process second = Process.Start(new ProcessStartInfo("mono", "\"" + program + "\" \"" + WriteLaunchFile(Home, Key, Audio, Wifi) + "\"") { UseShellExecute = false }))
                Assert.True(second.WaitForExit(30000) && second.ExitCode == 0);

            // Audio was in both launch files but must appear once, so the window shows two rows,
            // Audio then Wi-Fi, and stays the only open form.
            WaitUntil(() => Rows.Count == 2);
            Assert.Equal(new[] { "Audio driver.zip", "Wi-Fi driver.zip" }, Rows.Select(o => o.Download.Name));
            Assert.Single(Application.OpenForms.Cast<Form>());
        }

        [Fact]
        public void LaunchFileQueuesACancelledDownloadAgain()
        {
            // This saved Audio row is marked Canceled. Launching Audio again must leave a single
            // row that is no longer Canceled, both on screen and in the saved list.
            FileDownloadEx cancelled = Driver(0, "Audio driver.zip", Server.Url("audio"));
            cancelled.DriverGuid = Audio;
            cancelled.Status = FileDownloadStatuses.Canceled;
            SaveList(cancelled);

            Start(WriteLaunchFile(Home, Key, Audio));

            FileDownloadEx row = Rows.Single().Download;
            Assert.NotEqual(FileDownloadStatuses.Canceled, row.Status);
            Assert.NotEqual(FileDownloadStatuses.Canceled, DmHelper.GetDownloadManagerFiles().Single().Status);
        }

        [Fact]
        public void LaunchFileThatIsNoXmlIsLoggedAndTheWindowOpens()
        {
            string launchFile = Path.Combine(Home, "broken.dwnldmgr");
            File.WriteAllText(launchFile, "not xml");

            // Text that is not XML must give no rows, and the exception log must record the
            // command line.
            Start(launchFile);

            Assert.Empty(Rows);
            Assert.Contains("CommandLine: " + launchFile, ExceptionLog);
        }

        [Fact]
        public void GetLaunchParmsReadsOnlyLaunchFiles()
        {
            string launchFile = WriteLaunchFile(Home, Key, Video, Audio);
            string otherFile = Path.ChangeExtension(launchFile, ".xml");
            File.Copy(launchFile, otherFile);

            // The /nofile argument is skipped and the launch file is read. The same content with
            // its extension changed to .xml gives null, and so does an empty argument list.
            LaunchParms launchParms = AppStart.GetLaunchParms(new[] { "/nofile", launchFile });

            Assert.Equal(Key, launchParms.RegistrationKey);
            Assert.Equal(new[] { Video, Audio }, launchParms.DriverGuids);
            Assert.Equal(launchFile, launchParms.FilePath);
            Assert.Null(AppStart.GetLaunchParms(new[] { otherFile }));
            Assert.Null(AppStart.GetLaunchParms(new string[0]));
        }

        [Fact]
        public void SavedListKeepsAddedFilesUntilRemoved()
        {
            FileDownloadEx first = Driver(0, "first.zip", Server.Url("first"));
            FileDownloadEx second = Driver(1, "second.zip", Server.Url("second"));
            // The saved entries have sequences 0 and 1. The added file also has sequence 0 but is
            // expected after them, as third.
            DmHelper.SaveDownloadManagerFiles(new List<FileDownloadEx> { first, second });

            DmHelper.AddDownloadManagerFiles(new List<FileDownloadEx> { Driver(0, "third.zip", Server.Url("third")) });
            Assert.Equal(new[] { "first.zip", "second.zip", "third.zip" }, DmHelper.GetDownloadManagerFiles().Select(o => o.Name));

            // Removing first leaves second at the head, with its sequence renumbered from 1 to 0.
            DmHelper.RemoveDownloadManagerFile(first);
            FileDownloadEx left = DmHelper.GetDownloadManagerFiles().First();
            Assert.Equal(second.DriverGuid, left.DriverGuid);
            Assert.Equal(0, left.Sequence);
        }
    }
}
