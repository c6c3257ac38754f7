/*
 * Contract for a named monitor that watches a set of parameters, each with a priority, and raises
 * events when a value changes or the connection is lost.
 */
using System;

namespace BelsaBex.Communications.Parameters;

public interface IParameterMonitor
{
    string Name { get; }

    void Start();
    void Stop();
    bool IsRunning { get; }

    void ClearAllParameters();

    /// <summary>
    /// Priority defaults to Normal when omitted; each add and remove has one overload taking an
    /// ObjectIdentifier and one taking two bytes.
    /// </summary>
    void AddParameter(ObjectIdentifier po, ParameterPriority priority = ParameterPriority.Normal);
    void AddParameter(byte g, byte p, ParameterPriority priority = ParameterPriority.Normal);

    void RemoveParameter(ObjectIdentifier parameterObject);
    void RemoveParameter(byte g, byte p);

    void UpdateAllPriorities(ParameterPriority priority);

    void UpdatePriorityFor(ObjectIdentifier parameterObject, ParameterPriority priority);

    event EventHandler<ParameterChangedEventArgs> ParameterValueChanged;
    event EventHandler ConnectionLost;
}
