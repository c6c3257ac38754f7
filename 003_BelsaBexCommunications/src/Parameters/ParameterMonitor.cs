/*
 * Watches drive parameters through a comms loop node chosen by connection settings and drive
 * generation. Start captures the caller's SynchronizationContext, registers with the node,
 * subscribes to connection loss and starts the node. Stop unregisters. Every call into the node
 * runs under a lock on that node object. Updates come in through RaiseParameterChanged and are
 * posted asynchronously to the captured context. Connection loss stops the monitor and is sent
 * synchronously.
 */
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Looper;
using BelsaBex.Communications.Parameters;
using BelsaBex.Communications.Utils;
using System;
using System.Threading;

namespace BelsaBex.Communications.Parameters;

public class ParameterMonitor : IParameterMonitor
{
	private CommsLoopNode _cln;
	/// <summary>
	/// Null until Start runs. Any update arriving before then is dropped by the null-conditional
	/// calls.
	/// </summary>
	private SynchronizationContext _ownerContext;

	public string? Name { get; }

	internal ParameterMonitor(DriveConnectionSettings settings, string name, OptiDriveType generation)
	{
		Name = name;
		_cln = CommsLoopManager.GetLoopNodeForAddress(settings, generation);
		_ownerContext = null;
	}

	private void _cln_ConnectionLost(object? sender, EventArgs e)
	{
		// Stopping first unregisters this client before the ConnectionLost handlers run.
		Stop();
		// Send blocks the node's calling thread until the handlers finish on the owner context.
		_ownerContext?.Send((_) =>
		{
			ConnectionLost?.Invoke(sender, e);
		}, e);
	}

	public void Start()
	{
		if (!IsRunning)
		{
			_ownerContext = SynchronizationContext.Current;

			// With no context, for example on a thread-pool thread, Start throws. IsRunning stays
			// false, so Start can be retried from a thread that has a context.
			if (_ownerContext == null)
			{
				if (System.Diagnostics.Debugger.IsAttached)
					System.Diagnostics.Debugger.Break();
				BelsaBexCommunicationsLogger.LogError("Owner context cannot be null. Please run in main thread");
				throw new InvalidOperationException("Owner context cannot be null. Please run in main thread");
			}
			lock (_cln)
			{
				_cln.AddClient(this);
				_cln.ConnectionLost += _cln_ConnectionLost;
				_cln.Start();
			}

			IsRunning = true;
		}
	}

	public void Stop()
	{
		if (IsRunning)
		{
			// Cleared before unregistering, and the IsRunning check makes repeated Stop calls do
			// nothing.
			IsRunning = false;
			lock (_cln)
			{
				_cln.RemoveClient(this);
				_cln.ConnectionLost -= _cln_ConnectionLost;
			}
		}
	}

	public bool IsRunning { get; private set; }

	public void ClearAllParameters()
	{
		lock (_cln)
		{
			_cln.ClearForClient(this);
		}
	}

	public void AddParameter(ObjectIdentifier po, ParameterPriority priority = ParameterPriority.Normal)
	{
		lock (_cln)
		{
			_cln.AddParameter(this, po, priority);
		}
	}

	/// <summary>
	/// These byte overloads build the short identifier form with sub-index 0.
	/// </summary>
	public void AddParameter(byte g, byte p, ParameterPriority priority = ParameterPriority.Normal)
	{
		AddParameter(new IdlParameterObject(g, p), priority);
	}

	public void RemoveParameter(byte g, byte p)
	{
		RemoveParameter(new IdlParameterObject(g, p));
	}

	public void RemoveParameter(ObjectIdentifier parameterObject)
	{
		lock (_cln)
		{
			_cln.RemoveParameter(this, parameterObject);
		}
	}

	public void UpdateAllPriorities(ParameterPriority priority)
	{
		lock (_cln)
		{
			_cln.UpdatePriorityForClient(this, priority);
		}
	}

	public void UpdatePriorityFor(ObjectIdentifier parameterObject, ParameterPriority priority)
	{
		lock (_cln)
		{
			_cln.UpdatePriority(this, parameterObject, priority);
		}
	}

	internal void RaiseParameterChanged(ObjectIdentifier par, LoopItemData item, DateTime captureTime)
	{
		var eventArgs = new ParameterChangedEventArgs
		{
			Parameter = par,
			Value = item.Value,
			UpdateTime = captureTime,
			SingleReadValues = item.SingleReadValues
		};
		// Post queues the handler call without waiting. The value and capture time are fixed in
		// eventArgs at this point.
		_ownerContext?.Post(RaiseEvent, eventArgs);
	}

	public event EventHandler<ParameterChangedEventArgs>? ParameterValueChanged;
	public event EventHandler? ConnectionLost;

	public override string ToString()
	{
		// Falls back to the type name from object.ToString when no name was given.
		if (string.IsNullOrEmpty(Name) == false)
		{
			return Name!;
		}
		return base.ToString()!;
	}

	private void RaiseEvent(object? state)
	{
		if (state is ParameterChangedEventArgs eventArgs)
		{
			ParameterValueChanged?.Invoke(this, eventArgs);
		}
	}
}
