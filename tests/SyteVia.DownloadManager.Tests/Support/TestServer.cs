using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SyteVia.DownloadManager.Tests.Support
{
    /// <summary>
    /// Serves test files on 127.0.0.1: /name?size=N sends N bytes; &amp;fail=1 answers 500;
    /// &amp;together=K waits until K such requests are in (else 500); &amp;hold=1 stops after the first bytes until Release.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly object countLock = new object();
        /// <summary>
        /// running counts requests currently being handled; together counts every request so far
        /// that carried a together parameter and is never decreased.
        /// </summary>
        private int running, together;

        public TestServer()
        {
            // Binding port 0 lets the system choose a free port, which is then released for
            // HttpListener to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Port));
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }
        public List<string> Requests { get; } = new List<string>();
        public int MostAtOnce { get; private set; }
        public ManualResetEventSlim Release { get; } = new ManualResetEventSlim();

        public string Url(string name, string query = "size=4096")
        {
            return string.Format("http://127.0.0.1:{0}/{1}?{2}", Port, name, query);
        }

        public int Count(string name)
        {
            // Takes the same lock as Handle because Requests is a plain List that pool threads
            // write to.
            lock (countLock)
                return Requests.FindAll(o => o == name).Count;
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    // GetContext blocks until a request arrives and throws once the listener is
                    // closed, which ends the loop through the catch below.
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            lock (countLock)
            {
                // Recorded without the leading slash or the query, so /a.zip?size=4096 counts as
                // "a.zip".
                Requests.Add(context.Request.Url.AbsolutePath.TrimStart('/'));
                // For example, with two requests already in progress, a third raises running to 3
                // and MostAtOnce to at least 3.
                MostAtOnce = Math.Max(MostAtOnce, ++running);
                if (query["together"] != null)
                    together++;
            }

            try
            {
                // With together=2, the first such request waits until a second has arrived; if
                // that takes more than 10 seconds, it gets a 500.
                bool fail = query["fail"] != null
                    || (query["together"] != null && !SpinWait.SpinUntil(() => together >= int.Parse(query["together"]), 10000));
                if (fail)
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                    return;
                }

                // A request that does not fail must carry size; without it, int.Parse throws and
                // the catch below drops the request.
                var body = new byte[int.Parse(query["size"])];
                context.Response.ContentLength64 = body.Length;
                // With hold, only the first 1024 bytes are written and flushed; the rest follows
                // once Release is set or after 20 seconds.
                int first = query["hold"] != null ? 1024 : body.Length;
                context.Response.OutputStream.Write(body, 0, first);
                context.Response.OutputStream.Flush();
                if (first < body.Length)
                {
                    Release.Wait(20000);
                    context.Response.OutputStream.Write(body, first, body.Length - first);
                }
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
            finally
            {
                // Runs for every request, including failed and dropped ones, so running returns to
                // its earlier value.
                lock (countLock)
                    running--;
            }
        }

        public void Dispose()
        {
            Release.Set();
            listener.Close();
        }
    }
}
