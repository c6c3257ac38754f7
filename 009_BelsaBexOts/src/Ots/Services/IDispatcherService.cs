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

        /// <summary>
        /// Runs asynchronous work on the user interface thread; completes when that work has completed.
        /// </summary>
        Task InvokeAsync(Func<Task> callback) => InvokeAsync<Task>(callback).Unwrap();

        /// <summary>
        /// Runs asynchronous work on the user interface thread; completes with that work's result.
        /// </summary>
        Task<T> InvokeAsync<T>(Func<Task<T>> callback) => InvokeAsync<Task<T>>(callback).Unwrap();

        void BeginInvoke(Action action);
    }
}
