using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Looper;

internal static class CommsLoopManager
{
    /// <summary>
    /// One node per connection settings; all access goes through a lock on this dictionary.
    /// </summary>
    private static readonly Dictionary<DriveConnectionSettings, CommsLoopNode> Nodes = new();
    
    /// <summary>
    /// Shared cursor that lets the loop service one node per pass in round-robin order.
    /// </summary>
    private static Dictionary<DriveConnectionSettings, CommsLoopNode>.Enumerator _nodeEnumerator;
    private static bool _isLoopTaskInitialised;
    private static Task? _loopTask;

    /// <summary>
    /// This method initiate a comms loop for the Drive
    /// </summary>
    /// <returns>New drive loop node</returns>
    internal static CommsLoopNode GetLoopNodeForAddress(DriveConnectionSettings settings, OptiDriveType generation = OptiDriveType.P3)
    {
        lock (Nodes)
        {
            // Restarts the loop when it has never run or has already finished after finding no nodes.
            // Under the lock, as the loop looks for its nodes under it, so a loop started here finds
            // the node added below instead of ending at once.
            if (!_isLoopTaskInitialised || _loopTask!.Status == TaskStatus.RanToCompletion) InitialiseLoop();

            if (Nodes.TryGetValue(settings, out var node))
                return node;

            node = new CommsLoopNode(settings, generation);
            Nodes.Add(settings, node);
            // Adding invalidates the old enumerator, so a fresh one is taken; the loop restarts
            // from the first node.
            _nodeEnumerator = Nodes.GetEnumerator();
            return node;
        }
    }

    /// <summary>
    /// Removing without resetting the enumerator leaves it invalid; the next MoveNext in the loop
    /// throws and the catch below ends the loop.
    /// </summary>
    internal static void RemoveNode(CommsLoopNode cln)
    {
        lock (Nodes)
        {
            Nodes.Remove(cln.Settings);
        }
    }

    /// <summary>
    /// Invalidate a parameter value on the client.
    /// </summary>
    /// <param name="par">The parameter identifier.</param>
    internal static void InvalidateParameterValue(DriveConnectionSettings settings, ObjectIdentifier par)
    {
        // Only a lookup: settings without a node, such as a removed connection, get none, and
        // no loop is started for them.
        if (!_isLoopTaskInitialised) return;
        CommsLoopNode? node;
        lock (Nodes) Nodes.TryGetValue(settings, out node);
        node?.InvalidateParameterValue(par);
    }

    private static void InitialiseLoop()
    {
        _loopTask = Task.Run(RunLoop);
        _nodeEnumerator = Nodes.GetEnumerator();
        _isLoopTaskInitialised = true;
    }

    /// <summary>
    /// Processes one node per iteration and exits once a fresh pass finds no nodes.
    /// </summary>
    private static void RunLoop()
    {
        var continueLoop = true;
        try
        {
            while (continueLoop)
            {
                CommsLoopNode node;
                lock (Nodes) //while we're iterating the node list, we don't need to worry about more being added as the processing is cycled
                {
                    // End of the dictionary wraps to the start; an empty dictionary stops the loop
                    // and clears the flag so the next request restarts it.
                    if (!_nodeEnumerator.MoveNext())
                    {
                        _nodeEnumerator = Nodes.GetEnumerator();
                        if (!_nodeEnumerator.MoveNext())
                        {
                            continueLoop = false;
                            _isLoopTaskInitialised = false;
                            continue;
                        }
                    }

                    node = _nodeEnumerator.Current.Value;
                }

                if (node == null) continue;
                // One failing node is logged and skipped so the others keep being serviced.
                try
                {
                    node.Process();
                }
                catch (Exception e)
                {
                    BelsaBexCommunicationsLogger.LogError(e, "Exception processing for node {node}", node);
                }
            }
        }
        catch (Exception e)
        {
            BelsaBexCommunicationsLogger.LogError(e, "Major exception processing loop. Forced shutdown");
            // Clearing the flag lets the next GetLoopNodeForAddress start a new loop.
            _isLoopTaskInitialised = false;
        }
    }
}
