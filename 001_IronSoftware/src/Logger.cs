using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace IronSoftware
{
    /// <summary>
    /// Logger is a Singleton service applise logging to various outputs including the Package folder, Visual debug window and file.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Read and written only under lock(typeof(Logger)) in InitializeLogFile.
        /// </summary>
        private static bool _fileInitialized = false;

        /// <summary>
        /// This event handler will notify all subscribers that a message was logged.
        /// </summary>
        public static event Action<string> MessageLogged
        {
            add
            {
                lock (_messageLogged)
                {
                    // Duplicates are kept, so a handler added twice is called twice per message.
                    _messageLogged.Add(value);
                }
            }

            remove
            {
                lock (_messageLogged)
                {
                    // List.Remove drops only the first matching entry.
                    _messageLogged.Remove(value);
                }
            }
        }
        /// <summary>
        /// Backing store for MessageLogged. The add and remove accessors and OnMessageLogged all
        /// lock on this list.
        /// </summary>
        private static readonly List<Action<string>> _messageLogged = [];

        /// <summary>
        /// When set, each log message will write to the provided logger
        /// </summary>
        public static ILogger? CustomLogger { get; set; } = null;

        /// <summary>
        /// The full path to this project's log file.
        /// </summary>
        public static string LogFilePath { get; set; } = "IronSoftware.log";

        /// <summary>
        /// The Modes that are currently active
        /// </summary>
        public static LoggingModes LoggingMode { get; set; } = LoggingModes.None;

        /// <summary>
        /// Available logging modes
        /// </summary>
        [Flags]
        public enum LoggingModes
        {
            /// <summary>
            /// No logging at all by default.
            /// </summary>
            None = 0,

            /// <summary>
            /// Visual Studio Output window messages.
            /// </summary>
            DebugOutputWindow = 1,

            /// <summary>
            /// Console messages
            /// </summary>
            Console = 2,

            /// <summary>
            /// Custom Logger
            /// </summary>
            Custom = 4,

            /// <summary>
            /// Writes all messages to a text file. Need to set LogFilePath too.
            /// </summary>
            File = 8,

            /// <summary>
            /// Combination of all
            /// </summary>
            All = DebugOutputWindow + File + Console + Custom
        }

        /// <summary>
        /// Deletes the log file, or all log files below the log directory.
        /// </summary>
        public static void ClearLogs()
        {
            try
            {
                lock (typeof(Logger))
                {
                    if (string.IsNullOrWhiteSpace(LogFilePath))
                    {
                        return;
                    }

                    // LogFilePath may name a directory instead of a file. In that case every *.log
                    // file beneath it, in all subdirectories, is deleted.
                    if (File.Exists(LogFilePath))
                    {
                        File.Delete(LogFilePath);
                    }
                    else if (Directory.Exists(LogFilePath))
                    {
                        DirectoryInfo directoryInfo = new(LogFilePath);

                        //Delete every log file
                        foreach (FileInfo fileInfo in directoryInfo.EnumerateFiles("*.log", SearchOption.AllDirectories))
                        {
                            try
                            {
                                // A failed delete, for example a locked file, is ignored so the
                                // rest are still tried.
                                fileInfo.Delete();
                            }
                            catch
                            {
                                //We tried...
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applys a log entry based on the Logging Mode
        /// </summary>
        /// <param name="message"></param>
        /// <param name="color"></param>
        public static void Log(string message, ConsoleColor color = ConsoleColor.DarkYellow)
        {
            // A blank LogFilePath turns off every output, including console, custom and
            // subscribers, not just the file.
            if (string.IsNullOrWhiteSpace(LogFilePath))
            {
                return;
            }

            //Print the OS the first time
            if (_firstMessage)
            {
                // The flag is cleared before the nested Log call so that call skips this block;
                // otherwise each call would print the header again and never end.
                _firstMessage = false;
                string firstMessage = $"---------- {Environment.OSVersion} ({Path.GetFullPath(LogFilePath)}) ----------";
                Logger.Log(firstMessage, ConsoleColor.DarkYellow);

            }

            // Outputs run in a fixed order. Subscribers are notified last, after every enabled
            // output has been written.
            WriteMessageToFile(message);
            WriteMessageToDebug(message);
            WriteMessageToConsole(message, color);
            WriteMessageToCustom(message);

            //Notify all subscribers
            OnMessageLogged(message);

        }

        /// <summary>
        /// Logs an exception. For external calls only. Do not use this in a Catch statement or you will get an infinite recursion.
        /// </summary>
        /// <param name="exception"></param>
        public static void Log(Exception? exception, ConsoleColor color = ConsoleColor.DarkRed)
        {
            // A null exception is logged as the text "<NULL>", not skipped.
            Log(exception?.ToString() ?? "<NULL>", color);
        }

        /// <summary>
        /// Logs an exception. For external calls only. Do not use this in a Catch statement or you will get an infinite recursion.
        /// </summary>
        /// <param name="exception"></param>
        public static void Log(string message, Exception? exception, ConsoleColor color = ConsoleColor.DarkRed)
        {
            // The message text always uses DarkYellow. The color argument applies only to the
            // exception text.
            Log(message, ConsoleColor.DarkYellow);
            Log(exception, color);
        }

        /// <summary>
        /// Logs an exception and then rethrows it.
        /// </summary>
        /// <param name="exception"></param>
        public static void LogAndThrow(this Exception exception)
        {
            // This is an extension method, so callers can write ex.LogAndThrow().
            Log(exception, ConsoleColor.DarkRed);
            throw exception;
        }

        /// <summary>
        /// In charge of initializing the log file
        /// </summary>
        private static void InitializeLogFile()
        {
            try
            {
                lock (typeof(Logger))
                {
                    if (string.IsNullOrWhiteSpace(LogFilePath))
                    {
                        return;
                    }

                    // Only the first successful run creates the directory. A LogFilePath changed
                    // later does not trigger this again.
                    if (_fileInitialized)
                    {
                        return; //no need to run this again
                    }

                    // A bare file name such as "IronSoftware.log" has an empty directory part, so
                    // nothing is created and the file goes to the current directory.
                    string? directoryName = Path.GetDirectoryName(LogFilePath);

                    if (!string.IsNullOrWhiteSpace(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }


                    // This is set only after CreateDirectory succeeds. If it throws, the flag
                    // stays false and the next write tries again.
                    _fileInitialized = true;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the ouput to Microsoft Logger
        /// </summary>
        /// <param name="message"></param>
        private static void WriteMessageToCustom(string message)
        {
            // HasFlag is true for All as well as for Custom alone, since All includes this bit.
            if (!LoggingMode.HasFlag(LoggingModes.Custom))
            {
                return; //Not in Custom Logging Mode
            }

            if (CustomLogger is null)
            {
                return;
            }

            lock (typeof(Logger))
            {
                // The property is read once into a local so the null check and the call use the
                // same instance.
                ILogger? logger = CustomLogger;
                logger?.Log(LogLevel.Information, message);
            }
        }

        /// <summary>
        /// Writes the ouput to a text file
        /// </summary>
        /// <param name="message"></param>
        private static void WriteMessageToFile(string message)
        {
            if (!LoggingMode.HasFlag(LoggingModes.File))
            {
                return; //Not in file mode
            }

            InitializeLogFile();

            lock (typeof(Logger))
            {

                // Checked again under the lock because the property can change between the mode
                // check and the write.
                if (string.IsNullOrWhiteSpace(LogFilePath))
                {
                    return; // file is not initialized
                }

                try
                {
                    // Each line looks like "[yyyy-MM-dd HH:mm:ss] message", using local time in
                    // 24-hour form, followed by the platform newline.
                    File.AppendAllText(LogFilePath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}");
                }
                catch (Exception)
                {
                    //Oh well, we tried...
                }
            }
        }

        /// <summary>
        /// Writes the ouput to Console
        /// </summary>
        /// <param name="message"></param>
        private static void WriteMessageToConsole(string? message, ConsoleColor color = ConsoleColor.DarkYellow)
        {
            if (!LoggingMode.HasFlag(LoggingModes.Console))
            {
                return; //Not in Console Logging Mode
            }

            lock (typeof(Logger))
            {
                // The original color is saved first so the finally block can restore it even when
                // WriteLine throws.
                ConsoleColor original = Console.ForegroundColor;
                try
                {
                    Console.ForegroundColor = color;
                    Console.WriteLine(message);
                }
                catch (Exception)
                {
                    //We did our best...
                }
                finally
                {
                    //Reset the color
                    Console.ForegroundColor = original;
                }
            }
        }

        /// <summary>
        /// Writes the output to the debug output window
        /// </summary>
        /// <param name="message"></param>
        private static void WriteMessageToDebug(string? message)
        {
            if (!LoggingMode.HasFlag(LoggingModes.DebugOutputWindow))
            {
                return; //Not in debug mode
            }

            System.Diagnostics.Debug.WriteLine(message);
        }

        /// <summary>
        /// This field keeps one instance alive for the life of the type. It writes the shut-down
        /// line once as the process exits, or from its finalizer on a runtime that collects it first.
        /// </summary>
        private static readonly StaticDestructor _finalizer = new();

        private sealed class StaticDestructor 
        {
            public StaticDestructor()
            {
                AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
                {
                    GC.SuppressFinalize(this);
                    WriteShutDown();
                };
            }

            ~StaticDestructor()
            {
                WriteShutDown();
            }

            private static void WriteShutDown()
            {
                // Last log message of the package by convention.
                Logger.WriteMessageToFile("---------- Application Shut Down ----------");
            }
        }

        /// <summary>
        /// Used to print the OS before the first message
        /// </summary>
        private static bool _firstMessage = true;

        /// <summary>
        /// Notify's all event subscribers
        /// </summary>
        /// <param name="message"></param>
        private static void OnMessageLogged(string message)
        {
            lock (_messageLogged)
            {
                foreach (Action<string> action in _messageLogged)
                {
                    try
                    {
                        // Each subscriber runs in its own try, so one that throws does not stop
                        // the others from being called.
                        action(message);
                    }
                    catch (Exception)
                    {
                        //Swallow it...
                    }
                }
            }
        }

    }
}
