/*
 * Base class for option devices that wraps the inherited CommsConnection with start, stop and
 * disconnect calls. The synchronous methods block through AsyncContext.Run on either the async
 * versions or the connection's own tasks. Stop and disconnect do nothing when there is no
 * connection, while start throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Utils;
using Nito.AsyncEx;

namespace BelsaBex.Communications.Option
{
    public abstract class Option : OptibusDevice
    {
        private protected Gen2FileHelper FileHelper { get; } = new Gen2FileHelper(Gen2RsaKeys.Ots1RsaKeys);

        internal Option(CommsConnection connection) : base(connection) { }

        public void StopComms()
        {
            if (CommsConnection != null)
                AsyncContext.Run(() => CommsConnection.Stop());
        }

        public void StartComms()
        {
            AsyncContext.Run(StartCommsAsync);
        }

        public void DisconnectComms()
        {
            AsyncContext.Run(DisconnectCommsAsync);
        }

        public Task StopCommsAsync()
        {
            return CommsConnection?.Stop() ?? Task.CompletedTask;
        }

        public async Task StartCommsAsync()
        {
            if (CommsConnection == null)
                throw new InvalidOperationException("Connection has not been setup");

            await CommsConnection.Start().ConfigureAwait(false);
            // Blocks the calling thread for 250 ms after the connection has started, before the
            // returned task completes.
            Thread.Sleep(250);
        }

        public Task DisconnectCommsAsync()
        {
            // Differs from StopCommsAsync only by passing true to Stop.
            return CommsConnection?.Stop(true) ?? Task.CompletedTask;
        }
    }
}
