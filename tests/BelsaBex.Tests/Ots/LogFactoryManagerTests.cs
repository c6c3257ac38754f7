/*
 * Checks that a logger taken from LogFactoryManager before any factory is set still writes through
 * the factory set later. The test factory records each message as its category, a colon, then the
 * formatted text.
 */
using System;
using System.Collections.Concurrent;
using BelsaBex.Logging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace BelsaBex.Tests.Ots
{
    public class LogFactoryManagerTests
    {
        [Fact]
        public void LoggerMadeBeforeTheFactoryIsSetWritesThroughIt()
        {
            ILogger early = LogFactoryManager.CreateLogger("LogFactoryManagerTests.Early");
            var factory = new CapturingFactory();

            LogFactoryManager.SetLoggerFactory(factory);
            early.LogInformation("started");
            // LogFactoryManager holds its factory statically, so it is set back to the no-op
            // factory and later tests do not write into this test's bag.
            LogFactoryManager.SetLoggerFactory(NullLoggerFactory.Instance);

            Assert.Contains("LogFactoryManagerTests.Early: started", factory.Lines);
        }

        private sealed class CapturingFactory : ILoggerFactory
        {
            /// <summary>
            /// A bag keeps no order, so the assert only checks that the line is present.
            /// </summary>
            public ConcurrentBag<string> Lines { get; } = new ConcurrentBag<string>();

            public ILogger CreateLogger(string categoryName) => new Logger(categoryName, Lines);

            public void AddProvider(ILoggerProvider provider) { }

            public void Dispose() { }

            private sealed class Logger(string category, ConcurrentBag<string> lines) : ILogger
            {
                public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

                public bool IsEnabled(LogLevel logLevel) => true;

                public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
                    => lines.Add(category + ": " + formatter(state, exception));
            }
        }
    }
}
