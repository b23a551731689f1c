namespace SOLRATRA.NetTools
{
    /// <summary>
    /// Writes diagnostic lines for the hub and its device libraries.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Writes one informational line.
        /// </summary>
        void WriteLine(string message);

        /// <summary>
        /// Writes one error line: what failed, where (may be null) and the details, such as an
        /// exception's text.
        /// </summary>
        void WriteError(string message, string source, string details);
    }
}
