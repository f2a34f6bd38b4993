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

    /// <summary>Tests that the service answers a config's URL and credentials.</summary>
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
        public string GetClientInfo() => $"{Assembly.GetEntryAssembly().GetName().Name} {Assembly.GetEntryAssembly().GetName().Version}";
    }
}
