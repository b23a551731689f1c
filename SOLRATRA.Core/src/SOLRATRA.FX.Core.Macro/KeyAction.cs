using System.Collections.Generic;
using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Macro
{
    /// <summary>
    /// What a key does when pressed in a macro mode.
    /// </summary>
    public class KeyAction
    {
        public ActionType ActionType { get; set; }
    }

    /// <summary>
    /// A recorded series of keyboard and timer events.
    /// </summary>
    public class Macro : KeyAction
    {
        public Macro()
        {
            ActionType = ActionType.MACRO;
        }

        public string Name { get; set; }

        /// <summary>
        /// Milliseconds between repetitions.
        /// </summary>
        public int Delay { get; set; }

        public int MaxRepeatCount { get; set; }

        public int RepeatOption { get; set; }

        public IList<MacroEvent> Events { get; set; } = new List<MacroEvent>();
    }

    /// <summary>
    /// A macro recorded from a single keystroke.
    /// </summary>
    public class Keystroke : Macro
    {
        public Keystroke()
        {
            ActionType = ActionType.KEYSTROKE;
        }
    }
}
