/*
 * ConsoleLogger prints Info to standard output and Error to standard error and drops Debug.
 * CompositeLogger forwards each call to the loggers it was given, in the order they were added.
 */
using System;
using System.Collections.Generic;
using Shared.Logging.Logger;

namespace Shared.Logger
{
    /// <summary>Writes Info to stdout and Error to stderr, no Debug.</summary>
    public class ConsoleLogger : ILogger
    {
        public void Debug(string message) { }

        public void Info(string message) => Console.WriteLine(message);

        public void Error(string message) => Console.Error.WriteLine(message);
    }

    /// <summary>Hands each message to all its loggers.</summary>
    public class CompositeLogger : ILogger, IDisposable
    {
        private List<ILogger> Loggers { get; } = new();

        public void AddLogger(ILogger logger) => Loggers.Add(logger);

        public void Debug(string message) => Loggers.ForEach(logger => logger.Debug(message));

        public void Info(string message) => Loggers.ForEach(logger => logger.Info(message));

        public void Error(string message) => Loggers.ForEach(logger => logger.Error(message));

        /// <summary>
        /// Disposes only the loggers that implement IDisposable, such as FileLogger, and skips the
        /// others, such as ConsoleLogger.
        /// </summary>
        public void Dispose() => Loggers.ForEach(logger => (logger as IDisposable)?.Dispose());
    }
}
