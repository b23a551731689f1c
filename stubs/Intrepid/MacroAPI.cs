// Stand-in for the keyboard vendor's API (Intrepid.FX.API.Core): the key-action data it takes.
using System.Collections.Generic;
using SOLRATRA.FX.API.Core.Constants;
using SOLRATRA.FX.API.Core.Macro;

namespace Intrepid.FX.API.Core.Macro
{
    public class ActionPerKeyAPI : IActionPerKeyAPI
    {
        public int KeyID { get; set; }
        public IList<IActionPerModeAPI> ActionsPerMode { get; set; }
    }

    public class ActionPerModeAPI : IActionPerModeAPI
    {
        public int ModeID { get; set; }
        public IKeyActionAPI Action { get; set; }
    }

    public class MacroAPI : IKeyActionAPI
    {
        public API_ActionType Type { get; set; }
        public string Name { get; set; }
        public int Delay { get; set; }
        public int MaxRepeatCount { get; set; }
        public int RepeatOption { get; set; }
        public IList<IMacroEventAPI> Events { get; set; }
    }

    public class TimeSpanEventAPI : IMacroEventAPI
    {
        public API_MacroEventType Type { get; set; }
        public int Milliseconds { get; set; }
    }

    public class KeyboardEventAPI : IMacroEventAPI
    {
        public API_MacroEventType Type { get; set; }
        public ushort ScanCode { get; set; }
        public ushort Flags { get; set; }
        public ushort VirtualKey { get; set; }
        public uint Msg { get; set; }
        public uint Extra { get; set; }
    }
}
