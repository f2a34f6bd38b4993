using System;
using System.Reflection;
using Dorlavex.Sync.Client.SyncApi;
using Shared.Extensions;

namespace Dorlavex.Sync.Client.Program
{
    /// <summary>The outcome of a connectivity test.</summary>
    public enum TestResultStatus { Success, Failure }

    /// <summary>A connectivity test's status and failure message.</summary>
    public record TestResult(TestResultStatus Status, string ExceptionMessage = null);

    /// <summary>Tests the connection to a config's service.</summary>
    public static class ServiceConnectivity
    {
        public static TestResult TestServiceConnection(ServiceSourceConfig config)
        {
            try
            {
                using var client = new SyncApiClientFactory().CreateClient(config);
                client.GetAsync("").GetAwaiter().GetResult().EnsureSuccessStatusCode();
                return new TestResult(TestResultStatus.Success);
            }
            catch (Exception e)
            {
                return new TestResult(TestResultStatus.Failure, e.GetMessage(true, false));
            }
        }
    }

    /// <summary>Names the client by its entry assembly.</summary>
    public class EntryAssemblyClientInfoProvider
    {
        public string GetClientInfo()
        {
            var name = Assembly.GetEntryAssembly().GetName();
            return $"{name.Name} {name.Version}";
        }
    }
}
