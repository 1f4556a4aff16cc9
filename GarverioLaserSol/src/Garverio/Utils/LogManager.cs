/*
 * Stamps each message with the local time and, while enabled, writes it to the console, appends it
 * to the file in FilePath after creating its folder, and passes it to LineAdded subscribers.
 * Console and file writes share a lock, so lines from different threads do not interleave there;
 * the event is raised after the lock is released, on the calling thread. Any failure, a throwing
 * subscriber included, is swallowed.
 */
using System;
using System.IO;

namespace Garverio.Utils
{
    /// <summary>
    /// Timestamped log lines, written to standard output, to an optional file and to whoever listens
    /// to <see cref="LineAdded"/>. Thread-safe; never throws.
    /// </summary>
    public class LogManager
    {
        private readonly object _lock = new object();

        public LogManager(bool enabled, bool writeToConsole, string filePath)
        {
            Enabled = enabled;
            WriteToConsole = writeToConsole;
            FilePath = filePath;
        }

        public event Action<string> LineAdded;

        public bool Enabled { get; }

        public bool WriteToConsole { get; }

        /// <summary>The log file; empty for no file.</summary>
        public string FilePath { get; set; }

        public void Add(string message)
        {
            if (!Enabled)
                return;
            try
            {
                string line = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + message;
                lock (_lock)
                {
                    if (WriteToConsole)
                        Console.WriteLine(line);
                    if (!string.IsNullOrEmpty(FilePath))
                    {
                        // GetFullPath resolves a bare file name against the current directory, so
                        // GetDirectoryName has a folder to create.
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                        File.AppendAllText(FilePath, line + Environment.NewLine);
                    }
                }
                LineAdded?.Invoke(line);
            }
            catch
            {
            }
        }

        public void Add(string format, params object[] args)
        {
            string message;
            try
            {
                message = string.Format(format, args);
            }
            catch
            {
                // A format that does not match its arguments, such as "{0} {1}" with one argument,
                // is logged as written.
                message = format;
            }
            Add(message);
        }
    }
}
