/*
 * Fetches a data source's text from the sync service and writes it out through DataSourceFileIO.
 * StartAsync runs a loop as a long-running task on the given scheduler. Each pass calls Sync with
 * the text of the last successful pass, and Sync writes the file only when the fetched text
 * differs, so unchanged data is not rewritten. A failed pass is logged and raised through
 * ExceptionOccurred but keeps the previous text. SourceSyncer makes one pass, while
 * RealTimeSourceSyncer repeats every second without end.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorlavex.Sync.Client.ParametersProvider;
using Dorlavex.Sync.Client.Program;
using Dorlavex.Sync.Client.SyncApi;
using Shared.Extensions;
using Shared.Logging.Logger;

namespace Dorlavex.Sync.Client
{
    /// <summary>The mode a data source is synced in.</summary>
    public enum RunMode { Batch, RealTime }

    /// <summary>Carries an exception raised during a sync.</summary>
    public record ExceptionArg(Exception Value);

    /// <summary>Syncs a data source once.</summary>
    public class SourceSyncer(IDataSource dataSource, ILogger logger, IParametersProvider parametersProvider,
        TaskScheduler taskScheduler, EntryAssemblyClientInfoProvider clientInfoProvider, DataSourceFileIO fileIO,
        SyncApiClientFactory clientFactory, ServiceSourceConfig config)
    {
        public event EventHandler<ExceptionArg> ExceptionOccurred;

        protected virtual bool KeepsSynced => false;

        public Task StartAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                logger.Info($"{clientInfoProvider.GetClientInfo()} syncs '{config.DataSourceName}' from {config.ServiceUrl}");
                // Null makes the first fetched text count as changed, so the first pass always
                // writes the file.
                string lastText = null;
                while (true)
                {
                    try
                    {
                        lastText = Sync(lastText);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e.GetMessage(true, false));
                        // This call sits outside the try, so an exception thrown by a handler
                        // leaves the loop and faults the returned task.
                        ExceptionOccurred?.Invoke(this, new ExceptionArg(e));
                    }
                    if (!KeepsSynced)
                    {
                        return;
                    }
                    Thread.Sleep(1000);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, taskScheduler);
        }

        private string Sync(string lastText)
        {
            // Builds, for example, sources/sales?Year=2026 from the merged parameters, escaping
            // each value and sending a null value as empty; with no parameters the request ends in
            // a bare question mark.
            var request = $"sources/{config.DataSourceName}?" + string.Join("&", parametersProvider.Parameters
                .Select(p => $"{p.Name}={Uri.EscapeDataString(p.Value ?? "")}"));
            logger.Debug($"GET {request}");
            // A client is created for each pass and disposed once the fetch is done.
            using var client = clientFactory.CreateClient(config);
            var text = client.GetStringAsync(request).GetAwaiter().GetResult();
            if (text != lastText)
            {
                var path = fileIO.WriteOutput(dataSource, config.DataSourceName, text);
                // Counts only non-empty lines, so Year\n2026\n logs 2 lines; the trailing newline
                // adds none.
                logger.Info($"Wrote {text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length} lines to '{path}'.");
            }
            return text;
        }
    }

    /// <summary>Keeps a data source synced, fetching it every second.</summary>
    public class RealTimeSourceSyncer(IDataSource dataSource, ILogger logger, IParametersProvider parametersProvider,
        TaskScheduler taskScheduler, EntryAssemblyClientInfoProvider clientInfoProvider, DataSourceFileIO fileIO,
        SyncApiClientFactory clientFactory, ServiceSourceConfig config)
        : SourceSyncer(dataSource, logger, parametersProvider, taskScheduler, clientInfoProvider, fileIO, clientFactory, config)
    {
        protected override bool KeepsSynced => true;
    }
}
