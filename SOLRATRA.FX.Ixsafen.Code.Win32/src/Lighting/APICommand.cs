using System;

namespace SOLRATRA.FX.Ixsafen.Code.Win32.Lighting
{
    /// <summary>
    /// Api Command
    /// </summary>
    public class APICommand : IAPICommand
    {
        /// <summary>
        /// <see cref="APICommandType"/>.
        /// </summary>
        public APICommandType CommandType { get; }

        /// <summary>
        /// Command parameter.
        /// </summary>
        public object Parameter { get; }

        /// <summary>
        /// Request creation time.
        /// </summary>
        public DateTime CreationTime { get; }

        /// <summary>
        /// Instances a new <see cref="APICommand"/>.
        /// </summary>
        /// <param name="commandType">Command Type <see cref="APICommandType"/></param>
        /// <param name="parameter">Command Parameter</param>
        public APICommand(APICommandType commandType, object parameter)
        {
            CommandType = commandType;
            Parameter = parameter;
            // Local time, so comparing creation times across a daylight-saving change can be off
            // by the clock shift.
            CreationTime = DateTime.Now;
        }
    }
}
