using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace BelsaBex.Logging
{
    /// <summary>
    /// One logger factory for the whole program. The program sets it once at start; a logger made
    /// before that, or made by a library that is used without the program, logs nothing until the
    /// factory is set and then writes through it.
    /// </summary>
    public static class LogFactoryManager
    {
        private static ILoggerFactory _loggerFactory = NullLoggerFactory.Instance;

        /// <summary>
        /// Replaces the factory behind every logger, including those made before this call.
        /// </summary>
        public static void SetLoggerFactory(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public static ILogger CreateLogger(string categoryName) => new DeferredLogger(categoryName);

        public static ILogger CreateLogger<T>() => CreateLogger(typeof(T).FullName);

        /// <summary>
        /// Loggers are mostly held in static fields that are set before the program sets the
        /// factory, so each call goes to a logger of the factory set now.
        /// </summary>
        private sealed class DeferredLogger : ILogger
        {
            private readonly string _categoryName;
            private Tuple<ILoggerFactory, ILogger> _current;

            public DeferredLogger(string categoryName)
            {
                _categoryName = categoryName;
            }

            private ILogger Current
            {
                get
                {
                    var factory = _loggerFactory;
                    var current = _current;
                    if (current == null || !ReferenceEquals(factory, current.Item1))
                    {
                        current = Tuple.Create(factory, factory.CreateLogger(_categoryName));
                        _current = current;
                    }
                    return current.Item2;
                }
            }

            public IDisposable BeginScope<TState>(TState state) where TState : notnull => Current.BeginScope(state);

            public bool IsEnabled(LogLevel logLevel) => Current.IsEnabled(logLevel);

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
                => Current.Log(logLevel, eventId, state, exception, formatter);
        }
    }
}
