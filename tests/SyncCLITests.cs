/*
 * End-to-end tests that run the built SyncCLI and SyncService assemblies through dotnet in a fresh
 * temp directory. The constructor copies sales.xml and writes a sales.csv template whose {Year}
 * the service replaces with query values. It then starts the service and reads the service's
 * output until it reports its URL. Dispose kills the service and deletes the directory. Run adds
 * -s with that URL to every command and returns the exit code and both output streams.
 */
using System.Diagnostics;
using Xunit;

namespace SyncCLI.Tests
{
    /// <summary>Runs SyncCLI on the example file against the stand-in service.</summary>
    public class SyncCLITests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName + "/";
        private readonly Process service;
        private readonly string url;

        public SyncCLITests()
        {
            File.Copy(AppContext.BaseDirectory + "sales.xml", dir + "sales.xml");
            File.WriteAllText(dir + "sales.csv", "Year\n{Year}\n");
            service = Start("SyncService", "--urls", "http://127.0.0.1:0", "--Data", ".", "--User", "alice", "--Password", "secret");
            // Port 0 lets the operating system choose the port, so the URL is known only from this
            // line. Any other line splits into one part, making ElementAtOrDefault(1) null, so the
            // loop reads on.
            while (url == null)
            {
                url = service.StandardOutput.ReadLine().Split("Now listening on: ").ElementAtOrDefault(1);
            }
        }

        public void Dispose()
        {
            service.Kill();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BatchSyncWritesTheSourceAndLogsIt()
        {
            var (code, output, _) = Run("-r", "sales.xml");
            Assert.Equal((0, "Year\n2026\n"), (code, Read("out/sales.csv")));
            // The same message must reach standard output and the Batch-mode log file.
            Assert.Contains("Wrote 2 lines to 'out/sales.csv'.", output);
            Assert.Contains("INFO Wrote 2 lines", Read("Logs/sales-Batch.log"));
        }

        [Theory]
        [InlineData("elsewhere/sales.csv", "Year\n2030\n", "-p:Year", "2030", "-dir", "elsewhere")]
        [InlineData("Logs/sales-Batch.log", "DEBUG GET sources/sales?Year=2026", "-d")]
        public void CommandLineChangesTheSync(string file, string expected, params string[] args)
        {
            Assert.Equal(0, Run(["-r", "sales.xml", .. args]).Code);
            Assert.Contains(expected, Read(file));
        }

        [Fact]
        public void OverridesReplaceTheFilesValues()
        {
            // Makes a copy whose source name, username and password are all wrong, so the run
            // succeeds only if -ds, -username and -password replace them.
            File.WriteAllText(dir + "wrong.xml", Read("sales.xml").Replace(">sales<", ">wrong<").Replace("alice", "bob").Replace("secret", "wrong"));
            Assert.Equal(0, Run("-r", "wrong.xml", "-ds", "sales", "-username", "alice", "-password", "secret").Code);
            Assert.Equal("Year\n2026\n", Read("out/sales.csv"));
        }

        [Fact]
        public void RealTimeModeFollowsTheServiceData()
        {
            using var cli = Start("SyncCLI", "-r", "sales.xml", "-s", url, "-rtmode");
            // The sleeps let at least one one-second pass run before and after the template gains
            // a line. The log must show 2 lines and then 3.
            Thread.Sleep(3000);
            File.WriteAllText(dir + "sales.csv", "Year\n{Year}\n{Year}\n");
            Thread.Sleep(3000);
            // Real-time mode never exits on its own, so the process is killed.
            cli.Kill();
            Assert.Equal("Year\n2026\n2026\n", Read("out/sales.csv"));
            Assert.Matches("Wrote 2 lines.*\n.*Wrote 3 lines", Read("Logs/sales-RealTime.log"));
        }

        /// <summary>
        /// Expected exit codes: 1 when the file path is missing or names no file, 2 when the
        /// service rejects the credentials, and 3 when the service answers an unknown source with
        /// 404.
        /// </summary>
        [Theory]
        [InlineData(1, "File path is missing.")]
        [InlineData(1, "File does not exist.", "-r", "nosuch.xml")]
        [InlineData(2, "' was not successful.", "-r", "sales.xml", "-password", "wrong")]
        [InlineData(3, "404 (Not Found).", "-r", "sales.xml", "-ds", "nosuch")]
        public void FailureEndsWithItsExitCode(int code, string error, params string[] args)
        {
            var result = Run(args);
            Assert.Equal(code, result.Code);
            Assert.Contains(error, result.Error);
        }

        private string Read(string file) => File.ReadAllText(dir + file);

        private (int Code, string Output, string Error) Run(params string[] args)
        {
            using var process = Start("SyncCLI", [.. args, "-s", url]);
            // Standard error is read asynchronously while standard output is read to the end, so
            // neither pipe can fill up and block the child.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output, error.Result);
        }

        private Process Start(string program, params string[] args) =>
            Process.Start(new ProcessStartInfo("dotnet", [AppContext.BaseDirectory + program + ".dll", .. args]) { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true });
    }
}
