/*
 * Checks the manager's update handling and its advertisement layout using a version file the
 * program reads from its folder. A newest version with a higher major number leads to the update
 * confirmation with every download stopped. Answering OK closes the window and saves the
 * pause-for-update flag and the stopped statuses, and running the started app again resumes them.
 * Equal and older versions are not updates, while a higher minor number is. The ad test switches
 * ads on by reflection and checks where the advertiser sits and what address it uses.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SyteVia.Common.Windows.ClientUpdate;
using SyteVia.Common.Windows.UI.Controls;
using SyteVia.DownloadManager.Client;
using SyteVia.DownloadManager.Library;
using SyteVia.DownloadManager.Tests.Support;
using Xunit;

namespace SyteVia.DownloadManager.Tests
{
    public class UpdateTests : ManagerTest
    {
        /// <summary>
        /// The tested assembly's version, so the written versions are relative to whichever build
        /// runs.
        /// </summary>
        private static readonly Version ProgramVersion = typeof(DownloadManagerForm).Assembly.GetName().Version;

        private static void WriteNewestVersion(Version version)
        {
            File.WriteAllText(Path.Combine(ProgramFolder, "LatestVersion.txt"), version.ToString());
        }

        [Fact]
        public void NewerVersionStopsDownloadsAndClosesForTheUpdater()
        {
            SaveList(Driver(0, "a", Server.Url("a.zip")), Driver(1, "b", Server.Url("b.zip")));
            WriteNewestVersion(new Version(ProgramVersion.Major + 1, 0));

            Launch();
            WaitUntil(() => Form != null && Application.OpenForms.OfType<UpdateConfirm>().Any());
            Assert.All(Rows, o => Assert.Equal(FileDownloadStatuses.Stopped, o.Download.Status));
            DownloadManagerForm form = Form;
            Answer("OK");

            WaitUntil(() => form.IsDisposed);
            Assert.True(Settings.PausedForUpdate);
            Assert.All(DmHelper.GetDownloadManagerFiles(), o => Assert.Equal(FileDownloadStatuses.Stopped, o.Status));

            // Removed so the restart below finds no newer version.
            File.Delete(Path.Combine(ProgramFolder, "LatestVersion.txt"));
            Start();
            Assert.All(Rows, o => Assert.Equal(FileDownloadStatuses.Stopped, o.Download.Status));
            // Right after the start the downloads are still stopped; the test expects this second
            // Run with an empty command line to resume them and clear the flag.
            App.Run(new string[0]);

            WaitUntil(() => Rows.All(o => o.Download.Status != FileDownloadStatuses.Stopped));
            Assert.False(Settings.PausedForUpdate);
        }

        [Fact]
        public void OnlyANewerVersionIsAnUpdate()
        {
            WriteNewestVersion(ProgramVersion);
            Start();
            UpdateManager updateManager = Form.GetUpdateManager();
            Assert.False(updateManager.HasUpdate);

            WriteNewestVersion(new Version(ProgramVersion.Major, ProgramVersion.Minor + 1));
            UI(() => updateManager.PollForUpdate(Form));
            Assert.True(updateManager.HasUpdate);

            WriteNewestVersion(new Version(0, 9));
            UI(() => updateManager.PollForUpdate(Form));
            Assert.False(updateManager.HasUpdate);
        }

        [Fact]
        public void AdsShowWithTheirAddressAboveTheList()
        {
            Start();
            Control innerPanel = UI(() => Get<Control>(Form, "innerPanel"));
            Advertiser advertiser = UI(() => Get<Advertiser>(Form, "advertiser"));
            Assert.False(UI(() => advertiser.Visible));
            // With ads off, the advertiser's bottom lines up with the bottom of the list panel.
            Assert.Equal(UI(() => advertiser.Bottom - innerPanel.Top), UI(() => innerPanel.Height));

            UI(() => Form.GetType().GetField("adsEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(Form, true));
            Click(Form, "LoadAdvertisement");
            Click(Form, "UpdateAdvertiserLayout", true);

            Assert.True(UI(() => advertiser.Visible));
            // With ads on, the list panel ends 6 pixels above the advertiser's top.
            Assert.Equal(UI(() => advertiser.Top - innerPanel.Top - 6), UI(() => innerPanel.Height));
            Size size = UI(() => advertiser.AdvertisementSize);
            // The expected address gives height before width, an empty userToken, and the form's
            // machine token.
            Assert.Equal(string.Format("http://localhost/ads?h={0}&w={1}&k=dm&apiKey=TEST-API-KEY&userToken=&machineToken={2}", size.Height, size.Width, Form.GetComputerInfo().MachineToken),
                UI(() => advertiser.AdvertisementUri.ToString()));
        }
    }
}
