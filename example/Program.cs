/*
 * Takes a log path and messages from the command line, deletes old logs, turns on every Logger
 * output, then logs each message and a caught exception through a console ILogger and a subscriber
 * that echoes each message. It then stores a native buffer in SharedNativeResourceFactory and
 * reads that name back, along with a name that was never set. The path must be set before
 * ClearLogs, because ClearLogs works on whatever LogFilePath holds at that moment.
 */
using IronSoftware.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.InteropServices;

namespace IronSoftware.Example
{
    /// <summary>
    /// Logs each message to a log file and every other output, then shares a native handle.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Without a log path there is nothing to configure, so the program prints usage and
            // returns, which exits with status 0.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- LOGFILE MESSAGE...");
                return;
            }

            Logger.LogFilePath = args[0];
            Logger.ClearLogs();
            Logger.LoggingMode = Logger.LoggingModes.All;

            // Disposing the factory flushes the console provider's lines.
            using (ILoggerFactory factory = LoggerFactory.Create(builder => builder.AddConsole()))
            {
                // This is set inside the using block so the console logger is used only while its
                // factory is alive.
                Logger.CustomLogger = factory.CreateLogger("Example");
                Logger.MessageLogged += message => Console.WriteLine($"MessageLogged: {message}");

                // The range skips the log path; with one argument it is empty, and only the
                // exception gets logged.
                foreach (string message in args[1..])
                {
                    Logger.Log(message);
                }

                try
                {
                    throw new InvalidOperationException("An example failure");
                }
                catch (Exception exception)
                {
                    // Subscribers receive the text and then exception.ToString() as two separate
                    // messages.
                    Logger.Log("Caught an exception:", exception);
                }
            }

            // Only the address of these 16 unmanaged bytes is used; their contents are never read.
            nint handle = Marshal.AllocHGlobal(16);
            try
            {
                SharedNativeResourceFactory.Set("example.buffer", handle);
                Console.WriteLine($"Get(\"example.buffer\"): 0x{SharedNativeResourceFactory.Get("example.buffer"):X} (allocated 0x{handle:X})");
                // A name that was never set gives back 0.
                Console.WriteLine($"Get(\"never.set\"): 0x{SharedNativeResourceFactory.Get("never.set"):X}");
            }
            finally
            {
                Marshal.FreeHGlobal(handle);
            }
        }
    }
}
