using System;
using System.IO;

namespace SOLRATRA.NetTools
{
    /// <summary>
    /// Appends one line per call, stamped with the local time, to a log file in the temp folder.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly object sync = new object();
        private readonly string filePath;

        public Logger(string fileName)
        {
            filePath = Path.Combine(Path.GetTempPath(), fileName);
        }

        public void WriteLine(string message)
        {
            write("INFO ", message);
        }

        public void WriteError(string message, string source, string details)
        {
            write("ERROR", message + (source == null ? "" : " (" + source + ")") + ": " + details);
        }

        private void write(string level, string text)
        {
            // Line breaks inside a message are folded so that every call stays one line.
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {text?.Replace("\r", "").Replace('\n', ' ')}{Environment.NewLine}";
            lock (sync)
            {
                try
                {
                    File.AppendAllText(filePath, line);
                }
                catch (IOException)
                {
                    // A log that cannot be written never stops the caller.
                }
            }
        }
    }
}
