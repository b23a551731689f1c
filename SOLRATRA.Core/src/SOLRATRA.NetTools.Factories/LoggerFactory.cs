using System;
using System.IO;
using System.Linq;

namespace SOLRATRA.NetTools.Factories
{
    /// <summary>
    /// Hands out the process-wide logger.
    /// </summary>
    public static class LoggerFactory
    {
        private static readonly Lazy<ILogger> instance = new Lazy<ILogger>(() => new Logger(logFileName()));

        /// <summary>
        /// The logger of this process; its file in the temp folder is named after the process.
        /// </summary>
        public static ILogger LoggerInstance => instance.Value;

        private static string logFileName()
        {
            // Under Mono every process is "mono", so the application's own name is used.
            var name = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
            name = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ' ' ? '_' : c).ToArray());
            return (string.IsNullOrEmpty(name) ? "SOLRATRA" : name) + ".log";
        }
    }
}
