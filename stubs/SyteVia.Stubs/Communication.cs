// Stand-in for the maker's shared library SyteVia.Common.Communication: retry events and the
// retry managers that retry a failure automatically, then ask the user.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace SyteVia.Common.Communication
{
    public class RetryEventArgs : EventArgs
    {
        public RetryEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        /// <summary>Set when the failed call is to be tried again.</summary>
        public bool Handled { get; set; }
    }

    public delegate void RetryEventHandler(object sender, RetryEventArgs e);

    /// <summary>Retries one failure automatically up to RetryLimit times, then asks the user Retry or Cancel.</summary>
    public class RetryManager
    {
        public const int RetryLimit = 3;
        private const int RetryDelay = 1000;
        private readonly Dictionary<string, int> retryTable = new Dictionary<string, int>();
        private readonly string caption;

        public RetryManager(string caption)
        {
            this.caption = caption;
        }

        public void AutoRetryAndShowMessage(RetryEventArgs e)
        {
            string key = e.Exception.GetType().FullName + ": " + e.Exception.Message;
            int count;
            lock (retryTable)
            {
                retryTable.TryGetValue(key, out count);
                retryTable[key] = count + 1;
            }

            if (count < RetryLimit)
            {
                Thread.Sleep(RetryDelay);
                e.Handled = true;
                return;
            }

            lock (retryTable)
                retryTable.Remove(key);
            e.Handled = MessageBox.Show(e.Exception.Message, caption, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry;
        }

        public void ClearRetryTable()
        {
            lock (retryTable)
                retryTable.Clear();
        }
    }

    public class ClientRetryManager : RetryManager
    {
        public ClientRetryManager(string distributorName, string productName)
            : base(productName)
        {
        }
    }
}
