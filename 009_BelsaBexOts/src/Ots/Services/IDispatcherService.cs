using System;
using System.Threading.Tasks;

namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// Runs work on the user interface thread; the program supplies it.
    /// </summary>
    public interface IDispatcherService
    {
        bool InvokeRequired { get; }

        void Invoke(Action action);

        Task InvokeAsync(Action action);

        Task<T> InvokeAsync<T>(Func<T> callback);

        void BeginInvoke(Action action);
    }
}
