/*
 * Hands the command line to a download manager already running in another process, or becomes that
 * download manager. It asks a remote object over an IPC channel to run the arguments. If the
 * remote call throws a RemotingException, it swaps its client channel for a server channel on the
 * same port name, publishes its own AppStart, and runs the arguments here.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using SyteVia.Common.Client;
using SyteVia.DownloadManager.Client.Ipc;

namespace SyteVia.DownloadManager.Client
{
    public static class Program
    {
        private const string PortName = "SyteVia.DownloadManager.Client";
        private const string ObjectUri = "AppStart";

        /// <summary>
        /// Hands the command line to the running download manager, or starts one.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var clientChannel = new IpcClientChannel();
            ChannelServices.RegisterChannel(clientChannel, false);
            try
            {
                var running = (IIpcLaunchable)Activator.GetObject(typeof(IIpcLaunchable), string.Format("ipc://{0}/{1}", PortName, ObjectUri));
                // Activator.GetObject only builds a proxy, so this remote call is where a missing
                // server shows up as a RemotingException.
                running.Run(args);
                return;
            }
            catch (RemotingException)
            {
                // No download manager runs yet.
            }

            ChannelServices.UnregisterChannel(clientChannel);
            // Takes over the port name the remote call above failed to reach, so later launches
            // connect to this process.
            ChannelServices.RegisterChannel(new IpcChannel(PortName), false);
            var appStart = new AppStart();
            // Publishing comes before Run so a launch made while this one is running can find the
            // object.
            RemotingServices.Marshal(appStart, ObjectUri);
            appStart.Run(args);
        }
    }
}
