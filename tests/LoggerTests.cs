/*
 * Tests the static Logger one behaviour at a time. xUnit builds a new instance for each test, so
 * the field initializers capture the mode, path and custom logger before the test changes them.
 * Dispose unsubscribes and restores those values. Parallel runs are disabled because every test
 * shares Logger, Console.Out and Trace.Listeners. Each instance subscribes _received, which holds
 * every message that subscribers are told.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IronSoftware.Tests
{
    /// <summary>
    /// Logger is static: each test records what subscribers are told and puts back what it set.
    /// </summary>
    public sealed class LoggerTests : IDisposable
    {
        private readonly Logger.LoggingModes _mode = Logger.LoggingMode;
        private readonly string _path = Logger.LogFilePath;
        private readonly ILogger? _custom = Logger.CustomLogger;
        /// <summary>
        /// Each test gets its own temporary folder, which Dispose deletes recursively.
        /// </summary>
        private readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory();
        private readonly List<string> _received = [];

        /// <summary>
        /// A static constructor runs before any instance subscribes, so this message never reaches
        /// _received.
        /// </summary>
        static LoggerTests()
        {
            // Spends the header that comes before the first message of a process; ExampleTests checks it.
            Logger.Log("");
        }

        public LoggerTests()
        {
            Logger.MessageLogged += _received.Add;
        }

        public void Dispose()
        {
            // Removal works even though it is a new delegate, because delegates with the same
            // target and method compare equal.
            Logger.MessageLogged -= _received.Add;
            Logger.LoggingMode = _mode;
            Logger.LogFilePath = _path;
            Logger.CustomLogger = _custom;
            _folder.Delete(true);
        }

        [Fact]
        public void FileModeWritesEachMessageAsOneTimestampedLine()
        {
            // A fresh file in the test's own folder makes exactly two lines the expected count.
            Logger.LogFilePath = Path.Combine(_folder.FullName, "test.log");
            Logger.LoggingMode = Logger.LoggingModes.File;

            Logger.Log("one");
            Logger.Log("two");

            string[] lines = File.ReadAllLines(Logger.LogFilePath);
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\[\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\] one$", lines[0]);
            Assert.Matches(@"^\[\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\] two$", lines[1]);
        }

        [Fact]
        public void ConsoleModeWritesTheMessageToTheConsole()
        {
            TextWriter original = Console.Out;
            StringWriter output = new();
            Console.SetOut(output);
            try
            {
                Logger.LoggingMode = Logger.LoggingModes.Console;
                // The colour does not show in the captured text.
                Logger.Log("to the console", ConsoleColor.Green);
            }
            finally
            {
                Console.SetOut(original);
            }

            Assert.Equal("to the console" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void CustomModeHandsTheMessageToTheCallersLoggerAsInformation()
        {
            // With Custom mode and no logger, the test expects the message still to reach
            // subscribers without failing.
            Logger.LoggingMode = Logger.LoggingModes.Custom;
            Logger.CustomLogger = null;
            Logger.Log("without a logger");

            RecordingLogger logger = new();
            Logger.CustomLogger = logger;
            Logger.Log("to the logger");

            // The recorder's formatter turns the state back into text, so the entry holds the
            // plain message at Information level.
            Assert.Equal([(LogLevel.Information, "to the logger")], logger.Entries);
            Assert.Equal(["without a logger", "to the logger"], _received);
        }

        [Fact]
        public void DebugOutputWindowModeWritesToTheDebugOutputAndNoneDoesNot()
        {
            // The recorder sees whatever reaches the shared trace listener collection; finally
            // removes it even if Log throws.
            RecordingListener listener = new();
            Trace.Listeners.Add(listener);
            try
            {
                Logger.LoggingMode = Logger.LoggingModes.DebugOutputWindow;
                Logger.Log("to the debug output");
                // In None mode the second message must not reach the listener, so the exact text
                // holds only the first.
                Logger.LoggingMode = Logger.LoggingModes.None;
                Logger.Log("not to the debug output");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.Equal("to the debug output" + Environment.NewLine, listener.Text.ToString());
        }

        [Fact]
        public void SubscribersAreToldEachMessageUntilRemovedEvenWhenOneThrows()
        {
            List<string> after = [];
            Action<string> throwing = message => throw new InvalidOperationException(message);
            // The throwing subscriber is added first, so "after" receiving "first" shows that the
            // failure does not stop the later subscribers.
            Logger.MessageLogged += throwing;
            Logger.MessageLogged += after.Add;

            Logger.Log("first");
            Logger.MessageLogged -= throwing;
            Logger.MessageLogged -= after.Add;
            Logger.Log("second");

            Assert.Equal(["first"], after);
            Assert.Equal(["first", "second"], _received);
        }

        [Fact]
        public void ExceptionsAreLoggedAsTextAndLogAndThrowRethrowsTheSameOne()
        {
            InvalidOperationException exception = new("broken");
            string text = exception.ToString();

            Logger.Log(exception);
            Logger.Log((Exception?)null);
            Logger.Log("while working", exception);
            // LogAndThrow is passed as a method group; it adds a fifth entry, the exception text,
            // before throwing the same instance.
            Assert.Same(exception, Assert.Throws<InvalidOperationException>(exception.LogAndThrow));

            Assert.Equal([text, "<NULL>", "while working", text, text], _received);
        }

        [Fact]
        public void ClearLogsDeletesTheLogFileOrEveryLogFileBelowTheFolder()
        {
            // First case: the path names a single file, and ClearLogs deletes just that file.
            string single = Path.Combine(_folder.FullName, "single.log");
            File.WriteAllText(single, "");
            Logger.LogFilePath = single;
            Logger.ClearLogs();
            Assert.False(File.Exists(single));

            string nested = Directory.CreateDirectory(Path.Combine(_folder.FullName, "nested")).FullName;
            string[] logs = [Path.Combine(_folder.FullName, "a.log"), Path.Combine(nested, "b.log")];
            string other = Path.Combine(nested, "keep.txt");
            // The spread builds one array of both log files plus the non-log file.
            foreach (string path in (string[])[.. logs, other])
            {
                File.WriteAllText(path, "");
            }

            // Second case: the path names a folder, so .log files at every depth go and keep.txt
            // stays.
            Logger.LogFilePath = _folder.FullName;
            Logger.ClearLogs();

            Assert.All(logs, path => Assert.False(File.Exists(path)));
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void BlankLogFilePathTurnsEveryOutputOff()
        {
            RecordingLogger logger = new();
            Logger.CustomLogger = logger;
            Logger.LoggingMode = Logger.LoggingModes.Custom;
            // A whitespace-only path is expected to silence even the Custom logger and the
            // subscribers.
            Logger.LogFilePath = " ";

            Logger.Log("nowhere");

            Assert.Empty(logger.Entries);
            Assert.Empty(_received);
        }

        /// <summary>
        /// Stands for a caller's logger.
        /// </summary>
        private sealed class RecordingLogger : ILogger
        {
            public List<(LogLevel, string)> Entries { get; } = [];

            public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            /// <summary>
            /// It records the level and the formatted text, which is what the assertions compare.
            /// </summary>
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
            {
                Entries.Add((logLevel, formatter(state, exception)));
            }
        }

        /// <summary>
        /// It overrides the two abstract write methods so that the exact text, newline included,
        /// can be compared.
        /// </summary>
        private sealed class RecordingListener : TraceListener
        {
            public StringBuilder Text { get; } = new();

            public override void Write(string? message) => Text.Append(message);

            public override void WriteLine(string? message) => Text.AppendLine(message);
        }
    }
}
