/*
 * Adapts a WPF Dispatcher to IDispatcherService so callers can run work on that dispatcher's
 * thread. Invoke blocks until the action has run. The InvokeAsync overloads return tasks that
 * complete after it runs, and BeginInvoke queues the action without waiting.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using BelsaBex.Ots.Services;

namespace IxviVelStudio2.Services;

public class DispatcherService : IDispatcherService
{
    private readonly Dispatcher _dispatcher;
    public DispatcherService(Dispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }
    
    /// <inheritdoc />
    public bool InvokeRequired => !_dispatcher.CheckAccess();
    /// <inheritdoc />
    public void Invoke(Action action)
    {
        _dispatcher.Invoke(action);
    }
    
    public async Task InvokeAsync(Action action)
    {
        await _dispatcher.InvokeAsync(action);
    }
    
    public async Task<T> InvokeAsync<T>(Func<T> callback)
    {
        return await _dispatcher.InvokeAsync(callback);
    }
    
    /// <inheritdoc />
    public void BeginInvoke(Action action)
    {
        _dispatcher.BeginInvoke(action);
    }
}
