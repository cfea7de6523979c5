/*
 * Appends timestamped, level-tagged lines to one per-platform log file through a lazily created
 * singleton. Every public logging method funnels into the five-argument LogError, which serializes
 * writes with an instance lock and swallows file errors. DeleteLogFile takes the same lock, so a
 * delete cannot interleave with a write.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace Garvelin.Common
{
    public sealed class Logging
    {
        /// <summary>
        /// Guards only the creation of the singleton, not file access.
        /// </summary>
        static readonly object padlock = new object();

        static Logging _instance;

        readonly string _logFilePath;

        Logging()
        {
            _logFilePath = "";

            // Android writes to a fixed file on shared external storage; every other platform
            // writes to the user's documents folder.
            if (Device.RuntimePlatform == Device.Android)
            {
                _logFilePath = Path.Combine("/storage/emulated/0/", "SelneVelLog.txt");
                                    
            }
            else
            {
                _logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "log.txt");
            }
        }

        public static Logging Instance
        {
            get
            {
                // Locking on every read keeps two threads from each building an instance on first
                // access.
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new Logging();
                    }

                    return _instance;
                }
            }
        }

        public string LogFilePath => _logFilePath;

        /// <summary>
        /// Guards all file access: every write and the delete share this lock.
        /// </summary>
        private object locker = new object();

        public async void DeleteLogFile()
        {
            try
            {
                lock (locker)
                {
                    File.Delete(_logFilePath);
                }
            }
            catch (Exception ex)
            {
                //Discard exception
            }
        }

        public void LogError(string message, Exception ex, object o, LogLevel level, bool useMainThread = false)
        {
            lock (locker)
            {
                if (message == null) message = "";
                string text;
                // The object's ToString follows a dash, so message "Save failed" with o = 42 gives
                // "Save failed - 42".
                if (o != null)
                    text = $"{message} - {o.ToString()}";
                else
                    text = message;

                try
                {
                    // The level name is left-aligned and padded to 12 characters so messages line
                    // up; an exception, if any, adds a second line with its message and stack
                    // trace.
                    var line = $"{DateTime.Now}\t{level.ToString(),-12} {text}\n";
                    File.AppendAllText(_logFilePath, line);
                    if (ex != null)
                    {
                        line = $"{DateTime.Now}\t{ex.Message}\t{ex.StackTrace}\n";
                        File.AppendAllText(_logFilePath, line);
                    }
                        
                }
                catch (Exception)
                {
                    //Discard Exception
                }
            }
        }

        public void LogError(string message)
        {
            LogError(message, null, null, LogLevel.Error);
        }

        public void LogError(string message, string line2)
        {
            // line2 goes in as the object argument, so it appears after the dash on the same line.
            LogError(message, null, line2, LogLevel.Error);
        }

        public void LogError(string message, Exception ex)
        {
            LogError(message, ex, null, LogLevel.Error);
        }

        public void LogError(string message, Exception ex, bool useMainThread)
        {
            LogError(message, ex, null, LogLevel.Error, useMainThread);
        }

        public void LogError(string message, Exception ex, object o)
        {
            LogError(message, ex, o, LogLevel.Error);
        }

        public void LogInformation(string format, params object[] args)
        {
            // The format is expanded here, outside the lock and the try block, so a bad format
            // string throws to the caller.
            LogInformation(string.Format(format, args));
        }

        public void LogInformation(string info)
        {
            LogError(info, null, null, LogLevel.Information);
        }

        public void LogDebug(string message, object o)
        {
            // Written with the Verbose tag, the same as LogVerbose.
            LogError(message, null, o, LogLevel.Verbose);
        }

        // ReSharper disable once UnusedParameter.Global
        [System.Diagnostics.Conditional("NON_iOS")]
        public void LogMemory(string message)
        {
        }

        public void LogVerbose(string message, object o)
        {
            LogError(message, null, o, LogLevel.Verbose);
        }
    }
}
