/*
 * Loads a data source definition from an XML file, checks that its service can be reached, and
 * then runs a sync with console and file logging. The sync runs either a real-time or a batch
 * syncer and blocks until it finishes. Application calls TestServerConnection before Process, so a
 * failed connectivity test ends the process with code 2 before any syncing starts. A batch-syncer
 * exception ends the process with code 3.
 */
using System;
using System.Runtime.InteropServices;
using Dorlavex.Sync.Client;
using Dorlavex.Sync.Client.Logger;
using Dorlavex.Sync.Client.ParametersProvider;
using Dorlavex.Sync.Client.Program;
using Dorlavex.Sync.Client.SyncApi;
using Shared.Extensions;
using Shared.Logger;
using System.Collections.Generic;
using Shared.Logging.Logger;
using static Dorlavex.Sync.Client.Program.ServiceConnectivity;

namespace SyncCLI.App
{
    internal class DataSourceWrapper
    {
        public IDataSource DataSource { get; set; }

        private OSPlatform RuntimeOperatingSystem { get; }

        public DataSourceWrapper(string filePath, bool debug, OSPlatform runtimeOperatingSystem)
        {
            // The |= operator can only turn debug logging on; it never clears a flag already set
            // elsewhere.
            FileLoggerFactory.DebugOn |= debug;
            var dataSourceFileIO = new DataSourceFileIO();
            DataSource = dataSourceFileIO.LoadFromXmlFile(filePath);
            RuntimeOperatingSystem = runtimeOperatingSystem;
        }

        public void Process(string runMode, ServiceSourceConfig sessionServiceSourceConfig, List<Parameter> commandLineParameters)
        {
            DataSource.RunMode = runMode;
            // The data source's logs directory is applied only on Windows; on other platforms the
            // factory's output directory is left unchanged.
            if (RuntimeOperatingSystem == OSPlatform.Windows)
            {
                FileLoggerFactory.OutputDirectory = DataSource.LogsDirectory;
            }

            var compositeLogger = new CompositeLogger();
            compositeLogger.AddLogger(new ConsoleLogger());

            var parametersProvider = new CompositeParametersProvider();
            // Command-line parameters are registered under key 1 and the data source's own
            // parameters under key 2.
            parametersProvider.ParameterProviders.Add(1,
                new ListParametersProvider { Parameters = commandLineParameters });
            parametersProvider.ParameterProviders.Add(2,
                new DataSourceParametersProvider(DataSource));

            var fileIO = new DataSourceFileIO();
            var clientInfoProvider = new EntryAssemblyClientInfoProvider();
            var clientFactory = new SyncApiClientFactory();

            var loggingConfiguration = SyncLoggingConfiguration.CreateFromDataSource(DataSource);

            // Any value other than exactly "RealTime" takes the batch path.
            if (runMode == "RealTime")
            {
                compositeLogger.AddLogger(loggingConfiguration.GetLogger(RunMode.RealTime, FileLoggerFactory.DebugOn));
                var syncer = new RealTimeSourceSyncer(DataSource, compositeLogger, parametersProvider, 
                    System.Threading.Tasks.TaskScheduler.Current, clientInfoProvider, fileIO, clientFactory, sessionServiceSourceConfig);
                // Wait blocks the calling thread until the sync task completes, rethrowing any
                // failure wrapped in an AggregateException.
                syncer.StartAsync().Wait();
            }
            else
            {
                compositeLogger.AddLogger(loggingConfiguration.GetLogger(RunMode.Batch, FileLoggerFactory.DebugOn));
                var syncer = new SourceSyncer(DataSource, compositeLogger, parametersProvider, 
                    System.Threading.Tasks.TaskScheduler.Current, clientInfoProvider, fileIO, clientFactory, sessionServiceSourceConfig);
                // Only the batch syncer gets this handler, which ends the process on the first
                // reported exception.
                syncer.ExceptionOccurred += SourceSyncer_ExceptionOccurred;
                syncer.StartAsync().Wait();
            }

            // Reached only when the syncer's task completes without throwing and the handler has
            // not exited.
            compositeLogger.Dispose();
        }

        public void TestServerConnection(ServiceSourceConfig sessionServiceSourceConfig)
        {
            var testResult = TestServiceConnection(sessionServiceSourceConfig);
            if (testResult.Status == TestResultStatus.Failure)
            {
                // The timestamp uses the round-trip "O" format in UTC.
                Console.Error.WriteLine($"{DateTimeOffset.UtcNow:O} Connectivity test to service '{sessionServiceSourceConfig.ServiceUrl}' was not successful.\n{testResult.ExceptionMessage}");
                Environment.Exit(2);
            }
        }

        private static void SourceSyncer_ExceptionOccurred(object sender, ExceptionArg e)
        {
            Console.Error.WriteLine(e.Value.GetMessage(true, true));
            Environment.Exit(3);
        }
    }
}
