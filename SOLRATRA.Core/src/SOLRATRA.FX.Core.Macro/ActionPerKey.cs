using System.Collections.Generic;

namespace SOLRATRA.FX.Core.Macro
{
    /// <summary>
    /// The actions of one key, one per macro mode.
    /// </summary>
    public class ActionPerKey
    {
        /// <summary>
        /// The key's scan code.
        /// </summary>
        public int KeyID { get; set; }

        public IList<ActionPerMode> ActionPerMode { get; set; } = new List<ActionPerMode>();
    }

    public class ActionPerMode
    {
        public int ModeID { get; set; }

        public KeyAction Macro { get; set; }
    }
}
