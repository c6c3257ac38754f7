using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Looper
{
    /// <summary>
    /// Runs one background polling loop per connection and cycles round-robin through its drive
    /// nodes.
    /// </summary>
    internal class NodeProcessor
    {
        private readonly Dictionary<DeviceAddress, CommsLoopNode> _nodes = new();
        private readonly ConnectionSettings _connectionSettings;
        private Task? _communicationsTask;
        private bool _isCommunicationsInitialised;
        private Dictionary<DeviceAddress, CommsLoopNode>.Enumerator _nodeEnumerator;

        public NodeProcessor(ConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
        }

        /// <summary>
        /// Gets a loop node with the specified settings.
        /// If this loop is not already set, it is created
        /// </summary>
        public CommsLoopNode GetNode(DriveConnectionSettings settings, OptiDriveType generation)
        {
            // A processor serves exactly one connection; nodes for other settings must go to a
            // different processor.
            if (!settings.Settings.Equals(_connectionSettings))
            {
                throw new ArgumentException("Invalid connection settings");
            }

            // The loop task reads _nodes and the enumerator under this same lock, so both must
            // only change while it is held.
            lock (_nodes)
            {
                // The loop starts lazily on the first node request and clears this flag itself when it
                // finds no nodes, so a later request restarts it. Under the lock, so a loop started
                // here finds the node added below instead of ending at once.
                if (!_isCommunicationsInitialised)
                {
                    StartCommunications();
                }

                if (!_nodes.TryGetValue(settings.Address, out var node))
                {
                    node = new CommsLoopNode(settings, generation);
                    _nodes.Add(settings.Address, node);

                    // Reset the enumeration in case we're adding to the enumeration position. This can happen quickly if
                    // queries are being turned on as requests are added for each drive node as it comes online.
                    _nodeEnumerator = _nodes.GetEnumerator();
                }
                return node;
            }
        }

        /// <summary>
        /// Removes the loop.
        /// If it was the only loop, communications are stopped.
        /// </summary>
        /// <returns>Returns true if all loops removed, otherwise false</returns>
        public bool RemoveNode(CommsLoopNode node)
        {
            // Removal does not reset the enumerator; the loop's next MoveNext takes a fresh one if
            // the dictionary changed.
            lock (_nodes)
            {
                _nodes.Remove(node.Settings.Address);
                // True means no nodes remain; the loop then stops by itself on its next pass.
                return _nodes.Count < 1;
            }
        }

        /// <summary>
        /// Invalidates the parameter value on the node (if set) with the specified address
        /// </summary>
        public void InvalidateParameterValue(DeviceAddress address, ObjectIdentifier obj)
        {
            // Before the loop starts, or after it stops, there is no polled value to invalidate.
            if (!_isCommunicationsInitialised)
            {
                return;
            }

            if (_nodes.TryGetValue(address, out var node))
            {
                node.InvalidateParameterValue(obj);
            }
        }

        private void StartCommunications()
        {
            _communicationsTask = Task.Run(CommunicationsLoop);
            // The enumerator is set after Task.Run; the loop reads it only under the lock, which
            // GetNode holds while this runs.
            _nodeEnumerator = _nodes.GetEnumerator();
            _isCommunicationsInitialised = true;
        }

        private void CommunicationsLoop()
        {
            bool doLoop = true;

            try
            {
                while (doLoop)
                {
                    CommsLoopNode? processor;
                    lock (_nodes)
                    {
                        // When the end of the dictionary is reached, the enumerator wraps to the
                        // start so nodes are polled in turn.
                        if (!_nodeEnumerator.MoveNext())
                        {
                            _nodeEnumerator = _nodes.GetEnumerator();

                            // An empty dictionary ends the loop and clears the initialised flag so
                            // the next GetNode starts a new task.
                            if (!_nodeEnumerator.MoveNext())
                            {
                                doLoop = false;
                                _isCommunicationsInitialised = false;
                                continue;
                            }
                        }

                        processor = _nodeEnumerator.Current.Value;
                    }

                    if (processor == null)
                    {
                        continue;
                    }

                    try
                    {
                        // A true result sleeps 1 ms before the next node, so the loop does not
                        // spin the CPU.
                        if (processor.Process())
                        {
                            // Sleep the thread to prevent it thrashing the system
                            Thread.Sleep(1);
                        }
                    }
                    catch (Exception e)
                    {
                        BelsaBexCommunicationsLogger.LogError(e, "Exception processing for node {node}", processor);
                    }
                }
            }
            catch (Exception e)
            {
                BelsaBexCommunicationsLogger.LogError(e, "Major exception processing loop. Forced shutdown");
                _isCommunicationsInitialised = false;
            }
        }
    }
}
