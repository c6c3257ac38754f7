/*
 * Shares one open connection among all callers whose settings it fits, counting users and closing
 * a link when its last user releases it. One semaphore serialises GetConnectionFor and
 * ReleaseConnection, so the list and the usage counts change for one caller at a time. Each
 * successful get should be paired with one release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaBex.Communications;

internal static class ConnectionManager
{
    private static readonly List<Connection> Connections = [];
    private static readonly SemaphoreSlim ConnectionSemaphore = new(1, 1);
    /// <summary>
    /// Waiting longer than this for the lock makes either method throw InvalidOperationException
    /// instead of blocking.
    /// </summary>
    private static readonly TimeSpan SemaphoreTimeOut = TimeSpan.FromSeconds(30);

    internal static async Task<Connection> GetConnectionFor(ConnectionSettings settings)
    {
        if (!await ConnectionSemaphore.WaitAsync(SemaphoreTimeOut).ConfigureAwait(continueOnCapturedContext: false))
        {
            throw new InvalidOperationException("Failed to acquire semaphore within the timeout period.");
        }

        Connection? selectedConnection = Connections.FirstOrDefault((Connection c) => c.IsForThis(settings));

        try
        {
            if (selectedConnection == null)
            {
                selectedConnection = ConnectionFactory.CreateConnection(settings);
                if (selectedConnection == null)
                {
                    throw new InvalidOperationException($"Failed to create connection for {settings}");
                }

                // The count is set before connecting and reset to 0 on failure. A connection that
                // fails to connect is never added to the list.
                selectedConnection.UsageCount = 1;
                try
                {
                    await selectedConnection.Connect().ConfigureAwait(continueOnCapturedContext: false);
                }
                catch
                {
                    selectedConnection.UsageCount = 0;
                    throw;
                }

                if (selectedConnection is BluetoothLowEnergyConnection)
                {
                    // A new BLE connection waits one second after connecting before it is listed
                    // and returned.
                    await Task.Delay(1000).ConfigureAwait(continueOnCapturedContext: false);
                }
                Connections.Add(selectedConnection);
            }
            else
            {
                // Connect is also called on a reused connection; the increment is undone if that
                // call throws.
                selectedConnection.UsageCount = selectedConnection.UsageCount + 1;
                try
                {
                    await selectedConnection.Connect().ConfigureAwait(continueOnCapturedContext: false);
                }
                catch
                {
                    selectedConnection.UsageCount = selectedConnection.UsageCount - 1;
                    throw;
                }
            }
            return selectedConnection;
        }
        finally
        {
            ConnectionSemaphore.Release();
        }
    }

    internal static async Task ReleaseConnection(Connection? connection, bool disconnectBle)
    {
        if (connection == null)
        {
            throw new ArgumentNullException(nameof(connection));
        }

        if (!await ConnectionSemaphore.WaitAsync(SemaphoreTimeOut).ConfigureAwait(continueOnCapturedContext: false))
        {
            throw new InvalidOperationException("Failed to acquire semaphore within the timeout period.");
        }

        try
        {
            connection.UsageCount -= 1;
            // Example: two users give a count of 2. The first release leaves 1 and keeps the link;
            // the second leaves 0 and disconnects it.
            bool shouldDisconnect = connection.UsageCount < 1;
            if (connection is BluetoothLowEnergyConnection)
            {
                // A BLE link with no users stays connected and listed unless disconnectBle is
                // true, so a later get finds it and raises its count from 0 to 1.
                shouldDisconnect &= disconnectBle;
            }

            if (shouldDisconnect)
            {
                // The connection is removed from the list only after its queue is stopped and
                // Disconnect completes.
                connection.StopQueue();
                await connection.Disconnect().ConfigureAwait(continueOnCapturedContext: false);
                Connections.Remove(connection);
            }
        }
        finally
        {
            ConnectionSemaphore.Release();
        }
    }
}
