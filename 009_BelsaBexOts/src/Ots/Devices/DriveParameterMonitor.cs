/*
 * Wraps another parameter monitor and passes its events, name, running state, Stop and priority
 * changes straight through. Only AddParameter, RemoveParameter, ClearAllParameters and Start
 * behave differently: they share the _waiting list, which holds parameters added while the inner
 * monitor is not running. Start then hands the held parameters to the inner monitor.
 */
using System;
using System.Collections.Generic;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A drive's monitor of 003 that keeps the parameters added before its Start and adds them once
    /// it runs: 003's loop drops what is added while it is stopped. Like 003's, it is used from one
    /// thread.
    /// </summary>
    internal sealed class DriveParameterMonitor : IParameterMonitor
    {
        #region Fields
        private readonly IParameterMonitor _monitor;
        /// <summary>
        /// Parameters added while the inner monitor was not running, kept in the order they were
        /// added and with duplicates kept. Start empties the list.
        /// </summary>
        private readonly List<(ObjectIdentifier Id, ParameterPriority Priority)> _waiting = new List<(ObjectIdentifier Id, ParameterPriority Priority)>();
        #endregion

        #region Constructor
        public DriveParameterMonitor(IParameterMonitor monitor)
        {
            _monitor = monitor;
        }
        #endregion

        #region Events
        /// <summary>
        /// Handlers are attached to the inner monitor itself, so the wrapper raises nothing of its
        /// own.
        /// </summary>
        public event EventHandler<ParameterChangedEventArgs> ParameterValueChanged
        {
            add => _monitor.ParameterValueChanged += value;
            remove => _monitor.ParameterValueChanged -= value;
        }

        public event EventHandler ConnectionLost
        {
            add => _monitor.ConnectionLost += value;
            remove => _monitor.ConnectionLost -= value;
        }
        #endregion

        #region Properties
        public string Name => _monitor.Name;

        public bool IsRunning => _monitor.IsRunning;
        #endregion

        #region Methods
        public void Start()
        {
            // The inner monitor is started before the held parameters are added, because it drops
            // anything added while stopped. The list is then cleared, so a later Stop and Start
            // does not add them a second time.
            _monitor.Start();
            foreach (var (id, priority) in _waiting)
            {
                _monitor.AddParameter(id, priority);
            }
            _waiting.Clear();
        }

        public void Stop() => _monitor.Stop();

        public void ClearAllParameters()
        {
            // Both the held list and the inner monitor are cleared, so a parameter held before
            // Start cannot come back when Start runs.
            _waiting.Clear();
            _monitor.ClearAllParameters();
        }

        public void AddParameter(ObjectIdentifier po, ParameterPriority priority = ParameterPriority.Normal)
        {
            // Running state is taken from the inner monitor. For example, after Stop an add is
            // held again, and it reaches the inner monitor at the next Start.
            if (_monitor.IsRunning)
            {
                _monitor.AddParameter(po, priority);
                return;
            }
            _waiting.Add((po, priority));
        }

        public void AddParameter(byte g, byte p, ParameterPriority priority = ParameterPriority.Normal) => AddParameter(new IdlParameterObject(g, p), priority);

        public void RemoveParameter(ObjectIdentifier parameterObject)
        {
            // Removes every held entry whose Id compares equal with ==, duplicates included, as
            // well as the inner monitor's entry.
            _waiting.RemoveAll(w => w.Id == parameterObject);
            _monitor.RemoveParameter(parameterObject);
        }

        public void RemoveParameter(byte g, byte p) => RemoveParameter(new IdlParameterObject(g, p));

        /// <summary>
        /// Reaches only the inner monitor; held entries keep the priority they were added with
        /// until Start adds them. UpdatePriorityFor below works the same way.
        /// </summary>
        public void UpdateAllPriorities(ParameterPriority priority) => _monitor.UpdateAllPriorities(priority);

        public void UpdatePriorityFor(ObjectIdentifier parameterObject, ParameterPriority priority) => _monitor.UpdatePriorityFor(parameterObject, priority);

        public override string ToString() => _monitor.ToString();
        #endregion
    }
}
