using System.Runtime.InteropServices;

namespace SyncCLI.App
{
    /// <summary>Starts the application on its operating system.</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            new Application(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OSPlatform.Windows : OSPlatform.Linux).Run(args);
        }
    }
}
