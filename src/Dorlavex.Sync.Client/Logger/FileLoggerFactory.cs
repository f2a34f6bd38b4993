/*
 * Builds the file loggers: CreateLogger creates OutputDirectory if it is absent and opens a
 * FileLogger at that folder plus the file name. SyncLoggingConfiguration names the file from a
 * source name and run mode, so source sales in Batch mode logs to Logs/sales-Batch.log by default.
 * A FileLogger writes Debug lines only if it was created with debug set to true.
 */
using System;
using System.IO;
using Shared.Logging.Logger;

namespace Dorlavex.Sync.Client.Logger
{
    /// <summary>Makes loggers that write to files in OutputDirectory.</summary>
    public static class FileLoggerFactory
    {
        public static bool DebugOn { get; set; }

        public static string OutputDirectory { get; set; } = "Logs";

        public static ILogger CreateLogger(string fileName, bool debug)
        {
            Directory.CreateDirectory(OutputDirectory);
            return new FileLogger(Path.Combine(OutputDirectory, fileName), debug);
        }
    }

    /// <summary>Appends a timestamped line to a file for each message.</summary>
    public class FileLogger(string path, bool debug) : ILogger, IDisposable
    {
        /// <summary>
        /// Append mode keeps the lines of earlier runs, and AutoFlush pushes each line out at once,
        /// so the file stays current while a real-time sync is running.
        /// </summary>
        private StreamWriter Writer { get; } = new(path, true) { AutoFlush = true };

        public void Debug(string message)
        {
            if (debug)
            {
                Write("DEBUG", message);
            }
        }

        public void Info(string message) => Write("INFO", message);

        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message) => Writer.WriteLine($"{DateTimeOffset.Now:O} {level} {message}");

        public void Dispose() => Writer.Dispose();
    }

    /// <summary>Makes a data source's {name}-{mode}.log logger.</summary>
    public class SyncLoggingConfiguration(string sourceName)
    {
        public static SyncLoggingConfiguration CreateFromDataSource(IDataSource dataSource) => new SyncLoggingConfiguration(dataSource.Name);

        public ILogger GetLogger(RunMode runMode, bool debug) => FileLoggerFactory.CreateLogger($"{sourceName}-{runMode}.log", debug);
    }
}
