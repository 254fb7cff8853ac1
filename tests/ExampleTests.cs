/*
 * Runs the built Example.dll as a child process with two messages and a log path inside a folder
 * that does not exist yet. It then checks the log's first line for the header, the next lines for
 * the messages in order, and the last line for the shut-down marker.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace IronSoftware.Tests
{
    public sealed class ExampleTests
    {
        [Fact]
        public void ExampleLogsTheHeaderTheMessagesAndLastTheShutDownLineIntoANewFolder()
        {
            DirectoryInfo folder = Directory.CreateTempSubdirectory();
            // The "new" folder is never created here, so the test passes only if logging creates
            // missing folders.
            string logFile = Path.Combine(folder.FullName, "new", "example.log");
            try
            {
                ProcessStartInfo start = new("dotnet", [Path.Combine(AppContext.BaseDirectory, "Example.dll"), logFile, "a", "b"]) { RedirectStandardOutput = true };
                using (Process process = Process.Start(start)!)
                {
                    // Reading all redirected output before waiting prevents a deadlock if the
                    // child fills the pipe.
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Assert.Equal(0, process.ExitCode);
                }

                // Each entry starts with "[yyyy-MM-dd HH:mm:ss] ".
                string[] lines = File.ReadAllLines(logFile);
                // Slicing at 22 drops the timestamp prefix: one bracket, 19 date-time characters,
                // a closing bracket and a space.
                Assert.Equal($"---------- {Environment.OSVersion} ({logFile}) ----------", lines[0][22..]);
                Assert.Equal("a", lines[1][22..]);
                Assert.Equal("b", lines[2][22..]);
                // The last line is checked with ^1 because the exception entries fall between the
                // messages and the marker.
                Assert.Equal("---------- Application Shut Down ----------", lines[^1][22..]);
            }
            finally
            {
                folder.Delete(true);
            }
        }
    }
}
