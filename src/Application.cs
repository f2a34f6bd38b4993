/*
 * Reads command-line switches into local overrides and a list of named parameters, then checks
 * that the definition file exists. It then hands off to DataSourceWrapper, which loads that file,
 * tests the service connection and runs the sync. When the service config is built, a value given
 * on the command line takes precedence over the one stored in the loaded data source. The process
 * ends with exit code 0 after a completed run, or with 1 when the file check fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Dorlavex.Sync.Client;
using Dorlavex.Sync.Client.ParametersProvider;
using Shared.Logger;
using Shared.Logging.Logger;

namespace SyncCLI.App
{
    public class Application
    {
        private OSPlatform RuntimeOperatingSystem { get; }

        public Application(OSPlatform runtimeOperatingSystem)
        {
            RuntimeOperatingSystem = runtimeOperatingSystem;
            
            // Sets en-US as the default culture for threads that have no culture of their own, so
            // formatting and parsing on those threads follow en-US rules.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
        }

        public void Run(string[] args)
        {
            bool debug = false;
            string filePath = "";
            string outputDirectoryOverride = "";
            // "Batch" is the default; -rtmode switches it to "RealTime", the exact string that
            // DataSourceWrapper.Process compares against.
            string runMode = "Batch";
            // The service password to log onto the service.
            string passwordOverride = null;
            string dataSourceOverride = null;
            // The username to log onto the service.
            string usernameOverride = null;
            // The service to use.
            string serviceUrlOverride = null;

            var commandLineParameters = new List<Parameter>();
            for (var i = 0; i < args.Count(); i++)
            {
                var argWithPrefix = args[i];
                // A value switch takes the next argument but the loop does not skip over it, so
                // that value is also tested as a switch on the next pass. When a value switch is
                // the last argument, its value is null.
                var nextValue = i + 1 < args.Count() ? args[i + 1] : null;
                // Matching ignores case. If a switch appears more than once, its last occurrence
                // wins.
                switch (argWithPrefix.ToLower())
                {
                    case "-d":
                    case "-debug":
                        debug = true;
                        break;
                    case "-dir":
                        outputDirectoryOverride = nextValue;
                        break;
                    case "-r":
                    case "-run":
                        filePath = nextValue;
                        break;
                    case "-rtmode":
                        runMode = "RealTime";
                        break;
                    case "-password":
                        passwordOverride = nextValue;
                        break;
                    case "-s":
                    case "-service":
                    case "-serviceurl":
                        serviceUrlOverride = nextValue;
                        break;
                    case "-source":
                    case "-datasource":
                    case "-ds":
                        dataSourceOverride = nextValue;
                        break;
                    case "-username":
                        usernameOverride = nextValue;
                        break;
                    default:
                        // For example, "-P:Region eu" adds Name "Region" with Value "eu". The
                        // prefix test ignores case, but the name keeps its original case, and
                        // repeated names are all kept.
                        if (argWithPrefix.StartsWith("-p:", StringComparison.InvariantCultureIgnoreCase))
                        {
                            commandLineParameters.Add(new Parameter { Name = argWithPrefix.Substring("-p:".Length), Value = nextValue });
                        }
                        break;
                }
            }

            // CheckFile ends the process on failure, so the rest of Run can rely on the file
            // existing.
            CheckFile(filePath);

            var dataSourceWrapper = new DataSourceWrapper(filePath, debug, RuntimeOperatingSystem);
            // Only a null override falls back to the data source value. An override is null when
            // its switch is absent or is the last argument.
            var sessionServiceSourceConfig = new ServiceSourceConfig(
                dataSourceOverride ?? dataSourceWrapper.DataSource.Name,
                passwordOverride ?? dataSourceWrapper.DataSource.ServicePassword,
                serviceUrlOverride ?? dataSourceWrapper.DataSource.ServiceUrl,
                usernameOverride ?? dataSourceWrapper.DataSource.ServiceUsername
            );
            dataSourceWrapper.TestServerConnection(sessionServiceSourceConfig);
            // This is an empty string when -dir was not given, and null when -dir was the last
            // argument.
            dataSourceWrapper.DataSource.OutputDirectoryOverride = outputDirectoryOverride;
            dataSourceWrapper.Process(runMode, sessionServiceSourceConfig, commandLineParameters);
            // Reached only if Process returns and no error handler has already ended the process.
            Environment.Exit(0);
        }

        /// <summary>
        /// Writes to stderr and exits with code 1 when the path is blank or whitespace, or when no
        /// file exists at that path.
        /// </summary>
        private static void CheckFile(string filePath)
        {
            string errorMessage = null;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                errorMessage = "File path is missing.";
            }
            else if (!System.IO.File.Exists(filePath))
            {
                errorMessage = "File does not exist.";
            }
            if (errorMessage != null)
            {
                Console.Error.WriteLine(errorMessage);
                Environment.Exit(1);
            }
        }
    }
}
