/*
 * Keeps one polled set of drive parameters for a single connection and refreshes it each time
 * Process is called. Clients subscribe, unsubscribe and change priorities through a concurrent
 * queue. Process applies the whole queue under a lock before it reads. Process walks the parameter
 * dictionary with an enumerator that persists between calls, batches consecutive entries whose
 * Key.Id matches, and keeps only the entries whose priority interval has elapsed. It reads them
 * through OptidriveManager for P3 or LegacyOptidriveManager otherwise, and raises change events on
 * each subscribed client. Repeated timeouts move the node into timed hold-offs, and the second
 * level marks every value timed out. Start must run first, because queued changes are discarded
 * while IsRunning is false.
 */
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Parameters;

using Nito.AsyncEx;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaBex.Communications.Looper;

internal class CommsLoopNode
{
    /// <summary>
    /// Client and Object are nullable because ClearAll carries neither, and the client-wide
    /// requests carry no Object. Priority is set to Normal for requests that do not use it.
    /// </summary>
    private record LoopChangeRequest(ChangeRequest Request, ParameterMonitor? Client,
        ObjectIdentifier? Object, ParameterPriority Priority);

    private enum ChangeRequest
    {
        ClearAll,
        AddParameter,
        RemoveParameter,
        RemoveForClient,
        UpdatePriority,
        UpdatePriorityForClient,
        ClearForClient
    }

    /// <summary>
    /// Kept across Process calls so a pass interrupted by a hold-off resumes at the same entry. A
    /// fresh enumerator is taken after queued changes are applied and whenever a pass reaches the
    /// end.
    /// </summary>
    private Dictionary<ObjectIdentifier, LoopItemData>.Enumerator _parameterEnumerator;

    private CommsConnection? _connection;
    private DriveConnectionSettings _settings;
    private readonly OptiDriveType _generation;

    /// <summary>
    /// 0 means no hold-off, 1 means a Holdoff1 pause, and 2 means a Holdoff2 pause after
    /// subscribers were told the node timed out.
    /// </summary>
    private int _holdOffLevel;
    private DateTime _holdOffUntil;
    /// <summary>
    /// Count of consecutive P3 batch reads that returned any timeout. Only ProcessGen3 raises it,
    /// and any successful read sets it back to 0.
    /// </summary>
    private int _overallNodeTimeouts;
    /// <summary>
    /// Once the count exceeds this while a hold-off is already active, HoldOff escalates to level
    /// 2.
    /// </summary>
    private const int _holdOff2TimeoutThreshold = 5;
    /// <summary>
    /// Set by RemoveClient before the removal is applied. While it is set, entries with no running
    /// client are skipped, and it is cleared after the next successfully applied change batch.
    /// </summary>
    private bool _removeClientRequested;

    public event EventHandler? ConnectionLost;

    /// <summary>
    /// Minimum milliseconds between reads for each priority. VeryHigh is -1, so any elapsed time of
    /// 0 ms or more makes the entry due on every pass.
    /// </summary>
    private const int VeryLowUpdateInterval = 1500;
    private const int LowUpdateInterval = 400;
    private const int NormalUpdateInterval = 100;
    private const int HighUpdateInterval = 50;
    private const int VeryHighUpdateInterval = -1;

    internal DriveConnectionSettings Settings => _settings;

    /// <summary>
    /// AddClient appends here directly without queueing, so calling it twice lists the client
    /// twice, and one RemoveForClient removes one instance. RemoveParametersFor and
    /// UpdatePriorityFor ignore clients missing from this list.
    /// </summary>
    public readonly List<ParameterMonitor> Users = new();

    /// <summary>
    /// Each LoopItemData holds per-client reference counts in Clients. Changes from the queue,
    /// InvalidateParameterValue and the removal of missing parameters take a lock on this
    /// dictionary.
    /// </summary>
    private readonly Dictionary<ObjectIdentifier, LoopItemData> _parameters = new();
    private ConcurrentQueue<LoopChangeRequest> _changeQueue = new ();
    private readonly OptidriveManager _optidriveManager = new();
    private readonly LegacyOptidriveManager _legacyOptidriveManager = new();
    /// <summary>
    /// Caps a P3 batch and sizes _dataList. When the drive returns fewer results than were
    /// requested, this drops to the count returned; for example, 20 requested and 12 returned makes
    /// later batches 12.
    /// </summary>
    private int _maxParsInBatch = 20;
    private readonly List<LoopItemData> _dataList = new();

    public TimeSpan Holdoff1 { get; set; } = TimeSpan.FromSeconds(1);
    public TimeSpan Holdoff2 { get; set; } = TimeSpan.FromSeconds(3);
    public bool IsHealthy { get; private set; }
    public bool IsRunning { get; private set; }

    public CommsLoopNode(DriveConnectionSettings driveConnectionSettings, OptiDriveType generation)
    {
        _settings = driveConnectionSettings;
        _generation = generation;
        // Enumerating the still-empty dictionary lets the first Process call use MoveNext before
        // any change has been applied.
        _parameterEnumerator = _parameters.GetEnumerator();
    }

    /// <summary>
    /// Returns early if already running. Otherwise it creates a new connection and hands it to
    /// OptidriveManager for P3 or to LegacyOptidriveManager for every other generation.
    /// </summary>
    public void Start()
    {
        if (IsRunning)
            return;
        _connection = new CommsConnection(_settings.Settings);
        if (_generation != OptiDriveType.P3)
        {
            _legacyOptidriveManager.UpdateComms(_connection);
            _legacyOptidriveManager.StartComms();
        }
        else
        {
            _optidriveManager.UpdateComms(_connection);
            _optidriveManager.StartComms();
        }

        IsHealthy = true;
        IsRunning = true;
    }

    private void Pause()
    {
        IsRunning = false;
    }

    private void Resume()
    {
        IsRunning = true;
    }

    /// <summary>
    /// Reached when the last client is removed. Clearing _connection makes Process finish a pass
    /// without reading, and the node unregisters itself from CommsLoopManager.
    /// </summary>
    private async Task Stop()
    {
        IsRunning = false;
        if (_connection != null)
        {
            await _connection.Stop(false).ConfigureAwait(false);
        }

        _connection = null;
        CommsLoopManager.RemoveNode(this);
    }

    private void Clear()
    {
        _changeQueue.Enqueue(new LoopChangeRequest(ChangeRequest.ClearAll, null, null, ParameterPriority.Normal));
    }

    /// <summary>
    /// This and the following request methods only enqueue. Nothing changes until the next Process
    /// call that is not held off applies the queue.
    /// </summary>
    public void ClearForClient(ParameterMonitor client)
    {
        _changeQueue.Enqueue(new LoopChangeRequest(ChangeRequest.ClearForClient, client, null, ParameterPriority.Normal));
    }

    
    /// <summary>
    /// IdlParameterObject is itself an ObjectIdentifier, so both overloads queue the same request
    /// shape.
    /// </summary>
    public void AddParameter(ParameterMonitor client, IdlParameterObject parameterObject, ParameterPriority priority)
    {
        _changeQueue.Enqueue(new LoopChangeRequest(ChangeRequest.AddParameter, client, parameterObject, priority));
    }
    public void AddParameter(ParameterMonitor client, ObjectIdentifier parameterObject, ParameterPriority priority)
    {
        _changeQueue.Enqueue(new LoopChangeRequest(ChangeRequest.AddParameter, client, parameterObject, priority));
    }

    internal void RemoveParameter(ParameterMonitor parameterMonitor, IdlParameterObject parameterObject)
    {
        _changeQueue.Enqueue(new LoopChangeRequest(ChangeRequest.RemoveParameter, parameterMonitor, parameterObject, ParameterPriority.Normal));
    }
    internal void RemoveParameter(ParameterMonitor parameterMonitor, ObjectIdentifier parameterObject)
    {
        _changeQueue.Enqueue(new LoopChangeRequest(ChangeRequest.RemoveParameter, parameterMonitor, parameterObject, ParameterPriority.Normal));
    }

    internal void UpdatePriority(ParameterMonitor parameterMonitor, ObjectIdentifier parameterObject,
        ParameterPriority priority)
    {
        _changeQueue.Enqueue(new LoopChangeRequest(ChangeRequest.UpdatePriority, parameterMonitor, parameterObject, priority));
    }

    internal void UpdatePriorityForClient(ParameterMonitor parameterMonitor, ParameterPriority priority)
    {
        _changeQueue.Enqueue(new LoopChangeRequest(ChangeRequest.UpdatePriorityForClient, parameterMonitor, null, priority));
    }

    /// <summary>
    /// Drains the whole queue under the lock. Returns true only when something was queued and the
    /// node is still running afterwards, which makes Process restart its enumerator over the
    /// changed dictionary.
    /// </summary>
    private bool ProcessLoopChanges()
    {
        bool result = false;
        if (_changeQueue.TryPeek(out var changes))
        {
            // Only the first queued request's client is logged, because TryPeek does not remove
            // it.
            BelsaBexCommunicationsLogger.LogTrace("Processing loop change(s) for {name}", changes.Client.Name);
            lock (_parameters)
            {
                while (_changeQueue.TryDequeue(out var change))
                {
                    // The request is already dequeued at this point, so it is lost rather than
                    // kept for later.
                    if (!IsRunning)
                        continue;
                    switch (change.Request)
                    {
                        case ChangeRequest.AddParameter:
                            AddParameterInternal(change.Client, change.Object, change.Priority);
                            break;
                        case ChangeRequest.RemoveParameter:
                            RemoveParameterInternal(change.Client, change.Object);
                            break;
                        case ChangeRequest.ClearForClient:
                            RemoveParametersFor(change.Client);
                            break;
                        case ChangeRequest.RemoveForClient:
                            RemoveParametersFor(change.Client);
                            Users.Remove(change.Client);
                            BelsaBexCommunicationsLogger.LogInformation("Removing {0} client for {1}, Client count = {2}", change.Client.Name, _settings, Users.Count);
                            if (Users.Count == 0)
                            {
                                // Runs the asynchronous Stop to completion on this thread. Stop
                                // clears IsRunning, so any remaining requests in this drain are
                                // dropped and the method returns false.
                                AsyncContext.Run(Stop);
                            }

                            break;
                        case ChangeRequest.ClearAll:
                            _parameters.Clear();
                            break;
#pragma warning disable CS0618 // Type or member is obsolete
                        case ChangeRequest.UpdatePriority:
                            UpdatePriorityInternal(change.Client, change.Object, change.Priority);
                            break;
                        case ChangeRequest.UpdatePriorityForClient:
                            UpdatePriorityFor(change.Client, change.Priority);
                            break;
#pragma warning restore CS0618 // Type or member is obsolete
                    }
                }
            }

            // Returning false keeps the old enumerator, so Process does not restart its pass.
            if (!IsRunning)
            {            
                BelsaBexCommunicationsLogger.LogInformation("Items queued whilst loop stopped");
                return false;
            }
            result = true;
            _removeClientRequested = false;
        }

        return result;
    }


    /// <summary>
    /// Reference-counts subscriptions. Example: client A adds P twice, giving Clients[A] = 2.
    /// Client B then adds P, giving Clients[B] = 1 and setting Value to Unknown so a Once entry is
    /// read again for B.
    /// </summary>
    private void AddParameterInternal(ParameterMonitor client, ObjectIdentifier parameterObject, ParameterPriority priority)
    {
        if (_parameters.TryGetValue(parameterObject, out var loopItemData))
        {
            if (loopItemData.Clients.ContainsKey(client))
            {
                loopItemData.Clients[client]++;
            }
            else
            {
                loopItemData.Clients.Add(client, 1);
                loopItemData.Value = ValueWithStatus.Unknown;
            }
            // Priority is only replaced by a larger enum value here, so adding at a smaller
            // priority never lowers a shared entry.
            if (priority > loopItemData.Priority)
            {
                loopItemData.Priority = priority;
            }
        }
        else
        {
            loopItemData = new()
            {
                Priority = priority,
                Id = parameterObject
            };
            loopItemData.Clients.Add(client, 1);
            _parameters.Add(parameterObject, loopItemData);
        }
    }

    /// <summary>
    /// Undoes one AddParameter. Example: Clients[A] = 2 becomes 1, and a second call removes A. The
    /// entry itself goes once no clients remain. An unknown object or client is ignored.
    /// </summary>
    private void RemoveParameterInternal(ParameterMonitor parameterMonitor, ObjectIdentifier parameterObject)
    {
        if (_parameters.TryGetValue(parameterObject, out var loopItemData))
        {
            if (loopItemData.Clients.TryGetValue(parameterMonitor, out int usage))
            {
                usage--;
                if (usage <= 0)
                {
                    loopItemData.Clients.Remove(parameterMonitor);
                    if (loopItemData.Clients.Count <= 0 )
                    {
                        _parameters.Remove(parameterObject);
                    }
                }
                else
                {
                    loopItemData.Clients[parameterMonitor] = usage;
                }
            }
        }
    }

    /// <summary>
    /// Drops the client from every entry whatever its count, and deletes entries left with no
    /// clients. Keys are collected first so the dictionary is not changed inside the foreach.
    /// </summary>
    private void RemoveParametersFor(ParameterMonitor parameterMonitor)
    {
        if (!Users.Contains(parameterMonitor))
        {
            return;
        }
        var keysToRemove = new List<ObjectIdentifier>();
        foreach (var kvp in _parameters)
        {
            if (!kvp.Value.Clients.Remove(parameterMonitor)) continue;
            if (kvp.Value.Clients.Count == 0)
            {
                keysToRemove.Add(kvp.Key);
            }
        }

        foreach (var key in keysToRemove)
        {
            _parameters.Remove(key);
        }
    }

    /// <summary>
    /// Unlike AddParameterInternal, this sets the priority outright, so it can lower it. It applies
    /// to every entry the client uses, even entries shared with other clients.
    /// </summary>
    private void UpdatePriorityFor(ParameterMonitor parameterMonitor, ParameterPriority priority)
    {
        if (!Users.Contains(parameterMonitor))
        {
            return;
        }
        foreach (var kvp in _parameters)
        {
            if (kvp.Value.Clients.ContainsKey(parameterMonitor))
                kvp.Value.Priority = priority;
        }
    }

    /// <summary>
    /// Sets the priority outright, but only when this client subscribes to the entry.
    /// </summary>
    private void UpdatePriorityInternal(ParameterMonitor client, ObjectIdentifier parameterObject,
        ParameterPriority priority)
    {
        if (_parameters.TryGetValue(parameterObject, out var loopItemData))
        {
            if (loopItemData.Clients.ContainsKey(client))
                loopItemData.Priority = priority;
        }
    }
    /// <summary>
    /// Not queued; it takes the lock itself. An Unknown value makes a Once entry due again on the
    /// next pass.
    /// </summary>
    internal void InvalidateParameterValue(ObjectIdentifier par)
    {
        lock (_parameters)
        {
            if (_parameters.TryGetValue(par, out var item))
            {
                item.Value = ValueWithStatus.Unknown;
            }
        }
    }

    internal void AddClient(ParameterMonitor parameterMonitor)
    {
        Users.Add(parameterMonitor);
    }
    
    /// <summary>
    /// The flag takes effect at once, so Process starts skipping entries without a running client
    /// before the queued removal is applied.
    /// </summary>
    internal void RemoveClient(ParameterMonitor parameterMonitor)
    {
        _removeClientRequested = true;
        _changeQueue.Enqueue(new LoopChangeRequest(ChangeRequest.RemoveForClient, parameterMonitor, null, ParameterPriority.Normal));
    }

    /// <summary>
    /// One polling step. Returns true if any batch was started, even when nothing in it was due.
    /// </summary>
    internal bool Process()
    {
        bool result = false;

        // While held off, queued changes are not applied either; they wait in the queue.
        if (IsNodeHeldOff())
        {
            return false;
        }

        if (ProcessLoopChanges())
        {
            lock (_parameters)
            {
                _parameterEnumerator = _parameters.GetEnumerator();
            }
        }

        // haveRun means the enumerator is exhausted. That ends the outer loop and triggers a fresh
        // enumerator at the end.
        bool haveRun = !_parameterEnumerator.MoveNext();

        while (!haveRun)
        {
            int paramCount = 0;
            _dataList.Clear();
            // Capacity follows _maxParsInBatch after ProcessGen3 shrinks it.
            if (_dataList.Capacity != _maxParsInBatch)
            {
                _dataList.Capacity = _maxParsInBatch;
            }
            result = true;
            // A batch only holds entries sharing the first entry's Key.Id. The break below leaves
            // the enumerator on the mismatching entry, so the next outer iteration starts the next
            // batch with it.
            ObjectId prevBulkTransfer = _parameterEnumerator.Current.Key.Id;
            var time = DateTime.UtcNow;

            bool more = false;
            do
            {
                var current = _parameterEnumerator.Current;
                if (current.Key.Id != prevBulkTransfer)
                {
                    break;
                }

                var dataItem = current.Value;
                // Skipped entries stay in the dictionary; only the reading is skipped.
                if ((!_removeClientRequested) || dataItem.Clients.Any(c => c.Key.IsRunning))
                {
                    if (dataItem.Value.Status != ValueStatus.DoesNotExist)
                    {
                        more = AddParameterToList(time, dataItem, ref paramCount);
                    }
                    else
                    {
                        // Entries marked DoesNotExist by ProcessGen2 are dropped here on the
                        // following pass.
                        BelsaBexCommunicationsLogger.LogInformation("LOOP: Detected parameter {param} does not exist in this version, removed from loop", current.Key);
                        lock (_parameters)
                        {
                            _parameters.Remove(current.Key);
                        }
                    }
                }
                else
                {
                    BelsaBexCommunicationsLogger.LogInformation("No longer updating {param}, no clients listening", _parameterEnumerator.Current.Key);

                }

                // For P3, the batch continues until paramCount reaches _maxParsInBatch, whatever
                // AddParameterToList returned. For other generations it continues only while the
                // last add succeeded, the entry is a ParameterUid and paramCount is at most 8. Any
                // other key ends the batch after one entry.
                haveRun = !_parameterEnumerator.MoveNext();
                if (haveRun)
                {
                    more = false;
                }
                else if (_generation == OptiDriveType.P3)
                {
                    more = paramCount < _maxParsInBatch;
                }
                else
                {
                    if (more)
                    {
                        if (current.Key is ParameterUid)
                        {
                            more = paramCount <= 8;
                        }
                        else
                        {
                            more = false;
                        }
                    }
                }
            } while (more);

            // Nothing is read when no entry in the batch was due. A null connection marks the pass
            // finished instead.
            if (paramCount > 0)
            {
                if (_connection != null)
                {
                    if (_generation == OptiDriveType.P3)
                    {
                        ProcessGen3(_dataList);
                    }
                    else
                    {
                        ProcessGen2(_dataList);
                    }
                }
                else
                {
                    haveRun = true;
                }

                // Example: three consecutive P3 timeouts give level 1. Each later timeout
                // re-enters here because the level is still above 0. On the sixth, HoldOff
                // escalates. The break keeps the enumerator mid-pass.
                if (_overallNodeTimeouts > 2 || (_holdOffLevel > 0 && _overallNodeTimeouts > 0))
                {
                    HoldOff();
                    break;
                }
            }
        }

        if (haveRun)
        {
            _parameterEnumerator = _parameters.GetEnumerator();
        }

        return result;
    }

    /// <summary>
    /// Trace: at level 0 it sets level 1 for Holdoff1. At level 1 with 5 or fewer timeouts it
    /// repeats level 1. Above 5 it sets level 2, calls LostCommsWithNode once, and holds for
    /// Holdoff2. Further calls at level 2 only extend Holdoff2.
    /// </summary>
    private void HoldOff()
    {
        if (_holdOffLevel > 0)
        {
            if (_overallNodeTimeouts > _holdOff2TimeoutThreshold)
            {
                if(_holdOffLevel == 1)
                {
                    _holdOffLevel = 2;
                    BelsaBexCommunicationsLogger.LogInformation("LOOP: Holdoff level 2 for node {settings}", _settings);
                    LostCommsWithNode();
                }
                    
                _holdOffUntil = DateTime.UtcNow.Add(Holdoff2);
            }
            else
            {
                BelsaBexCommunicationsLogger.LogInformation("LOOP: Holdoff level 1 for node {settings}", _settings);
                _holdOffLevel = 1;
                _holdOffUntil = DateTime.UtcNow.Add(Holdoff1);
            }
        }
        else
        {
            BelsaBexCommunicationsLogger.LogInformation("LOOP: Holdoff level 1 for node {settings}", _settings);
            _holdOffLevel = 1;
            _holdOffUntil = DateTime.UtcNow.Add(Holdoff1);
        }
    }

    /// <summary>
    /// Returns true for an entry that is not due, so the batch keeps scanning. P3 accepts every due
    /// entry. Other generations accept a ParameterUid only if it falls in the same eight-slot bulk
    /// message as the previous added entry.
    /// </summary>
    private bool AddParameterToList(DateTime time, LoopItemData dataItem, ref int paramCount)
    {
        if (!DoesPriorityRequiresAddingToList(time, dataItem))
            return true;
        if (_generation == OptiDriveType.P3)
        {
            _dataList.Add(dataItem);
            paramCount++;
            return true;
        }
        
        bool result;
        if (dataItem.Id is ParameterUid newBulkTransfer)
        {
            if (paramCount != 0)
            {
                result = CheckBulkTransferIndexIsSameMessage(paramCount, newBulkTransfer);
            }
            else
            {
                result = true;
            }
        }
        else
        {
            result = true;
        }

        if (result)
        {
            _dataList.Add(dataItem);
            paramCount++;
        }
        return result;
    }

    /// <summary>
    /// Example: Uid 17 and Uid 23 both give index 2 and share a message, while Uid 24 gives 3. The
    /// result is false when the previous entry is not a ParameterUid.
    /// </summary>
    private bool CheckBulkTransferIndexIsSameMessage(int paramCount, ParameterUid bulkTransfer)
    {
        bool result = false;
        int newTransferIndex = bulkTransfer.Uid / 8;
        if (_dataList[paramCount - 1].Id is ParameterUid lastBulk)
        {
            int prevTransferIndex = lastBulk.Uid / 8;
            result = newTransferIndex == prevTransferIndex;
        }
        return result;
    }

    /// <summary>
    /// Example: a Normal entry last updated 120 ms ago is due because 120 &gt; 100. Once entries
    /// ignore time and are read only while their status is Timeout or Unknown.
    /// </summary>
    private static bool DoesPriorityRequiresAddingToList(DateTime time, LoopItemData dataItem)
    {
        var diff = time - dataItem.LastUpdated;
        var durationSinceLastUpdate = diff.TotalMilliseconds;
        return dataItem.Priority switch
        {
            ParameterPriority.Normal when durationSinceLastUpdate > NormalUpdateInterval => true,
            ParameterPriority.VeryLow when durationSinceLastUpdate > VeryLowUpdateInterval => true,
            ParameterPriority.Low when durationSinceLastUpdate > LowUpdateInterval => true,
            ParameterPriority.High when durationSinceLastUpdate > HighUpdateInterval => true,
            ParameterPriority.VeryHigh when durationSinceLastUpdate > VeryHighUpdateInterval => true,
            ParameterPriority.Once when dataItem.Value.Status is ValueStatus.Timeout or ValueStatus.Unknown => true,
            _ => false
        };
    }

    /// <summary>
    /// Blocks on the asynchronous read and treats the results as being in request order. Entries
    /// past results.Length keep their old LastUpdated, so they are due again on the next pass.
    /// </summary>
    private void ProcessGen3(List<LoopItemData> data)
    {

        try
        {
            var results = _optidriveManager.ReadParametersAsync(_settings.Address,
                data.Select(c => c.Id).ToArray()).ConfigureAwait(false).GetAwaiter().GetResult();
                
            var time = DateTime.UtcNow;
            // One timeout fails the whole batch. Entries not already timed out are marked, stamped
            // and notified, so subscribers hear about a timeout once per transition.
            if (results.Any(v => v.Status == ValueStatus.Timeout))
            {
                for (int i = data.Count, j = 0; j < i; j++)
                {
                    if (data[j].Value.Status != ValueStatus.Timeout)
                    {
                        data[j].Value.SetTimeout();
                        data[j].LastUpdated = time;
                        NotifySubscribers(data[j].Id, data[j], time);
                    }
                }

                _overallNodeTimeouts++;
            }
            else
            {
                _holdOffLevel = 0;
                _overallNodeTimeouts = 0;
                if (results.Length < data.Count && results.Length > 0)
                {
                    _maxParsInBatch = results.Length;
                }

                int count = 0;
                foreach (var result in results)
                {
                    var dataItem = data[count];
                    dataItem.LastUpdated = time;
                    // LastUpdated is stamped even when the value is unchanged; subscribers are
                    // only notified on a change.
                    if (dataItem.Value.ExactEquals(result))
                    {
                        count++;
                        continue;
                    }

                    dataItem.Value = result;
                    NotifySubscribers(dataItem.Id, dataItem, time);
                    count++;
                }
            }
        }
        catch (Exception e)
        {
            // Connection-type failures raise ConnectionLost; anything else is only logged. Neither
            // path touches the hold-off counters.
            if (e is LostConnectionException or InvalidOperationException or NoResponseException or IOException)
            {
                BelsaBexCommunicationsLogger.LogError("Lost connection or no response for {client}", Settings);
                ConnectionLost?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                BelsaBexCommunicationsLogger.LogError(e, "Failed to get parameters for {client}", Settings);
            }
        }
    }

    /// <summary>
    /// Dispatches on the first entry's type. An IdlParameterObject batch holds one entry, and a
    /// ParameterUid batch shares one bulk message. Index-over-limit errors mark the first entry
    /// DoesNotExist so Process removes it. Other Gen1 and Gen2 error codes are swallowed without
    /// logging.
    /// </summary>
    private void ProcessGen2(List<LoopItemData> loopItem)
    {
        if (loopItem.Count < 1)
            return;
        var firstItem = loopItem[0];
        try
        {
            switch (firstItem.Id)
            {
                case IdlParameterObject idlParameterObject:
                    GetGen2Individual(idlParameterObject, firstItem);
                    break;
                case ParameterUid uid:
                    GetGen2Bulk(loopItem, uid);
                    break;
            }
        }
        catch (Gen1ErrorException gen1ErrorException)
        {
            if (gen1ErrorException.Error == OptibusGen1ErrorCode.ParameterIndexOverLimit)
            {
                firstItem.Value = new ValueWithStatus(ValueStatus.DoesNotExist);
            }
        }
        catch (Gen2ErrorException gen2ErrorException)
        {
            if (gen2ErrorException.Error == OptibusGen2ErrorCode.ParameterIndexOverLimit)
            {
                firstItem.Value = new ValueWithStatus(ValueStatus.DoesNotExist);
            }
        }
        catch (Exception e)
        {
            if (e is LostConnectionException or InvalidOperationException or NoResponseException or IOException)
            {
                BelsaBexCommunicationsLogger.LogError("Lost connection or no response for {client}", Settings);
                ConnectionLost?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                BelsaBexCommunicationsLogger.LogError(e, "Failed to get parameters for {client}", Settings);
            }
        }
    }

    /// <summary>
    /// Compares the whole single-read result, not only its CurrentValue, so a change in any part of
    /// it re-notifies subscribers.
    /// </summary>
    private void GetGen2Individual(IdlParameterObject idlObject, LoopItemData firstItem)
    {
        var value = _legacyOptidriveManager.ReadSingleParameterAsync(_settings.Address, idlObject).ConfigureAwait(false)
            .GetAwaiter().GetResult();

        _holdOffLevel = 0;
        _overallNodeTimeouts = 0;
        firstItem.LastUpdated = DateTime.UtcNow;
        if (firstItem.SingleReadValues == null || !firstItem.SingleReadValues.Equals(value))
        {
            firstItem.Value = value.CurrentValue;
            firstItem.SingleReadValues = value;
            NotifySubscribers(idlObject, firstItem, firstItem.LastUpdated);
        }
    }

    /// <summary>
    /// The Uid selects the message and the slot. Example: Uid 19 reads transfer 2 (19 / 8) and
    /// takes slot 3 (19 % 8). Every entry is stamped, but only the changed ones are notified.
    /// </summary>
    private void GetGen2Bulk(List<LoopItemData> loopItem, ParameterUid uid)
    {
        int transferUid = uid.Uid / 8;
        var bulkResult = _legacyOptidriveManager.ReadParametersInBulkAsync(_settings.Address, transferUid)
            .ConfigureAwait(false).GetAwaiter().GetResult();
        _holdOffLevel = 0;
        _overallNodeTimeouts = 0;

        var tm = DateTime.UtcNow;

        foreach (var loopItemData in loopItem)
        {
            if (loopItemData.Id is not ParameterUid check)
                continue;
            loopItemData.LastUpdated = tm;
            var currentValue = loopItemData.Value;
            int itemUid = check.Uid;
            int slotIndex = itemUid % 8;
            var newValue = bulkResult[slotIndex];
            if (!currentValue.ExactEquals(newValue))
            {
                loopItemData.Value = newValue;
                NotifySubscribers(loopItemData.Id, loopItemData, tm);
            }
        }
    }

    /// <summary>
    /// The level stays set after the time passes, which lets the next timeout re-enter HoldOff
    /// through Process's level check.
    /// </summary>
    private bool IsNodeHeldOff()
    {
        if (_holdOffLevel > 0 && DateTime.UtcNow < _holdOffUntil)
            return true;
        return false;
    }

    /// <summary>
    /// Each client is notified once, however many references it holds on the entry.
    /// </summary>
    private void NotifySubscribers(ObjectIdentifier par, LoopItemData item, DateTime tm)
    {
        foreach (var client in item.Clients.Keys)
        {
            client.RaiseParameterChanged(par, item, tm);
        }
    }

    /// <summary>
    /// Every value is marked timed out, but only IdlParameterObject keys are notified. ParameterUid
    /// entries change silently.
    /// </summary>
    private void LostCommsWithNode()
    {
        var now = DateTime.UtcNow;
        foreach (var pair in _parameters)
        {
            pair.Value.Value.SetTimeout();
            if (pair.Key is IdlParameterObject idlObject)
            {
                NotifySubscribers(idlObject, pair.Value, now);
            }
        }
    }
}
