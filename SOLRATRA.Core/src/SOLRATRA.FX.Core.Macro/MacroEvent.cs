using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Macro
{
    /// <summary>
    /// One recorded step of a macro.
    /// </summary>
    public abstract class MacroEvent
    {
        protected MacroEvent(MacroEventType type)
        {
            Type = type;
        }

        public MacroEventType Type { get; }
    }

    /// <summary>
    /// A key going down or up, as the keyboard reported it.
    /// </summary>
    public class KeyboardEvent : MacroEvent
    {
        public KeyboardEvent() : base(MacroEventType.KEYBOARD)
        {
        }

        public ushort ScanCode { get; set; }
        public ushort Flags { get; set; }
        public ushort VirtualKey { get; set; }
        public uint Msg { get; set; }
        public uint Extra { get; set; }
    }

    /// <summary>
    /// A pause between two events.
    /// </summary>
    public class TimeSpanEvent : MacroEvent
    {
        public TimeSpanEvent() : base(MacroEventType.TIMER)
        {
        }

        public int Milliseconds { get; set; }
    }
}
