/*
 * Converts the RPC key-action model into the API model used by the device macro manager, with one
 * API key entry per input key in input order. For every key it walks the per-mode actions and
 * turns keystroke and macro actions into MacroAPI objects that carry their timer and keyboard
 * events. Other action types get a null action. A null input list throws when enumerated, and an
 * empty one yields an empty list. Example: a key whose modes hold a keystroke, a MODE action and a
 * null entry produces two API modes, and the second has a null Action.
 */
using System;
using System.Collections.Generic;
using SOLRATRA.FX.API.Core.Common;
using SOLRATRA.FX.API.Core.Constants;
using SOLRATRA.FX.API.Core.Macro;
using ActionPerKeyAPI = Intrepid.FX.API.Core.Macro.ActionPerKeyAPI;
using ActionPerModeAPI = Intrepid.FX.API.Core.Macro.ActionPerModeAPI;
using Keystroke = SOLRATRA.FX.Core.Macro.Keystroke;
using KeyboardEvent = SOLRATRA.FX.Core.Macro.KeyboardEvent;
using KeyboardEventAPI = Intrepid.FX.API.Core.Macro.KeyboardEventAPI;
using MacroAPI = Intrepid.FX.API.Core.Macro.MacroAPI;
using TimeSpanEvent = SOLRATRA.FX.Core.Macro.TimeSpanEvent;
using TimeSpanEventAPI = Intrepid.FX.API.Core.Macro.TimeSpanEventAPI;

namespace SOLRATRA.FX.Ixsafen.Code.Win32.Macro
{
    /// <summary>
    /// Provides functionality to convert from RPC <see cref="Core.Macro.ActionPerKey"/> into API <see cref="IActionPerKeyAPI"/>.
    /// </summary>
    public static class ActionPerKeyConverter
    {
        /// <summary>
        /// Converts from RPC<see cref="List{T}"/> of <see cref="ActionPerKey"/> to API<see cref="List{T}"/> of <see cref="IActionPerKeyAPI"/>.
        /// </summary>
        /// <param name="originalActionsPerKey">Original RPC value.</param>
        /// <returns>Converted value.</returns>
        public static IList<IActionPerKeyAPI> FromRPCtoAPI(IList<Core.Macro.ActionPerKey> originalActionsPerKey)
        {
            // A fresh result list is built, and the input objects are only read, never modified.
            List<IActionPerKeyAPI> res = new List<IActionPerKeyAPI>();
            // Every key is converted even when none of its modes survive, so the output has as
            // many keys as the input.
            foreach (var actionPerKey in originalActionsPerKey)
            {
                ActionPerKeyAPI actionPerKeyAPI = new ActionPerKeyAPI()
                {
                    KeyID = actionPerKey.KeyID
                };
                // The list is created before the mode loop, so a key with no usable modes still
                // carries an empty, non-null ActionsPerMode.
                actionPerKeyAPI.ActionsPerMode = new List<IActionPerModeAPI>();

                // A null ActionPerMode collection on a key would throw here, because only the
                // individual entries are null-checked below.
                foreach (Core.Macro.ActionPerMode actionPerMode in actionPerKey.ActionPerMode)
                {
                    // Null modes and modes without a macro are dropped entirely rather than added
                    // with an empty action.
                    if (actionPerMode?.Macro != null)
                    {
                        IKeyActionAPI keyActionAPI = null;
                        ActionPerModeAPI actionPerModeAPI = new ActionPerModeAPI()
                        {
                            ModeID = actionPerMode.ModeID
                        };
                        // keyActionAPI stays null unless one of the two mapped branches builds it,
                        // and that decides whether the mode gets a real action or a null one.
                        switch (actionPerMode.Macro.ActionType)
                        {
                            case Core.Constant.ActionType.KEYSTROKE:
                                // If the declared type says keystroke but the object is not a
                                // Keystroke, continue moves on to the next mode, so this mode is
                                // not added at all.
                                if (!(actionPerMode.Macro is Keystroke origKeystroke)) { continue; }

                                keyActionAPI = new MacroAPI
                                {
                                    Delay = origKeystroke.Delay,
                                    MaxRepeatCount = origKeystroke.MaxRepeatCount,
                                    Name = origKeystroke.Name,
                                    RepeatOption = origKeystroke.RepeatOption,
                                    Type = API_ActionType.KEYSTROKE,
                                    Events = new List<IMacroEventAPI>()
                                };
                                // Events are copied in order, and only TIMER and KEYBOARD events
                                // are mapped. Any other event type is skipped, so three events
                                // with one unknown type yield two API events.
                                foreach (Core.Macro.MacroEvent origMacroEvent in origKeystroke.Events)
                                {
                                    IMacroEventAPI macroEventAPI = null;
                                    // The casts below rely on Type matching the runtime class. A
                                    // TIMER-typed event that is not a TimeSpanEvent throws
                                    // InvalidCastException, which propagates to the caller.
                                    if (origMacroEvent.Type == Core.Constant.MacroEventType.TIMER)
                                    {
                                        TimeSpanEventAPI timeSpanEventAPI = new TimeSpanEventAPI()
                                        {
                                            Type = API_MacroEventType.TIMER,
                                            Milliseconds = ((TimeSpanEvent)origMacroEvent).Milliseconds
                                        };
                                        macroEventAPI = timeSpanEventAPI;
                                    }
                                    else if (origMacroEvent.Type == Core.Constant.MacroEventType.KEYBOARD)
                                    {
                                        // The keyboard fields are copied one to one, so the device
                                        // receives the same message, flags, scan code, virtual key
                                        // and extra data as the RPC event.
                                        KeyboardEventAPI keyboardEventAPI = new KeyboardEventAPI()
                                        {
                                            Type = API_MacroEventType.KEYBOARD,
                                            Extra = ((KeyboardEvent)origMacroEvent).Extra,
                                            Flags = ((KeyboardEvent)origMacroEvent).Flags,
                                            Msg = ((KeyboardEvent)origMacroEvent).Msg,
                                            ScanCode = ((KeyboardEvent)origMacroEvent).ScanCode,
                                            VirtualKey = ((KeyboardEvent)origMacroEvent).VirtualKey
                                        };
                                        macroEventAPI = keyboardEventAPI;
                                    }

                                    // The cast to MacroAPI holds because keyActionAPI was assigned
                                    // a MacroAPI at the start of this branch.
                                    if (macroEventAPI != null)
                                    {
                                        ((MacroAPI)keyActionAPI).Events.Add(macroEventAPI);
                                    }
                                }
                                break;
                            case Core.Constant.ActionType.MACRO:
                                // This is the same check as in the keystroke branch: a MACRO-typed
                                // action whose object is not a Macro skips the mode entirely.
                                if (!(actionPerMode.Macro is Core.Macro.Macro origMacro)) { continue; }

                                keyActionAPI = new MacroAPI
                                {
                                    Delay = origMacro.Delay,
                                    MaxRepeatCount = origMacro.MaxRepeatCount,
                                    Name = origMacro.Name,
                                    RepeatOption = origMacro.RepeatOption,
                                    Type = API_ActionType.MACRO,
                                    Events = new List<IMacroEventAPI>()
                                };
                                // The event mapping matches the keystroke branch, so the two loops
                                // have to be kept in step when event types are added.
                                foreach (Core.Macro.MacroEvent origMacroEvent in origMacro.Events)
                                {
                                    IMacroEventAPI macroEventAPI = null;
                                    if (origMacroEvent.Type == Core.Constant.MacroEventType.TIMER)
                                    {
                                        TimeSpanEventAPI timeSpanEventAPI = new TimeSpanEventAPI()
                                        {
                                            Type = API_MacroEventType.TIMER,
                                            Milliseconds = ((TimeSpanEvent)origMacroEvent).Milliseconds
                                        };
                                        macroEventAPI = timeSpanEventAPI;
                                    }
                                    else if (origMacroEvent.Type == Core.Constant.MacroEventType.KEYBOARD)
                                    {
                                        KeyboardEventAPI keyboardEventAPI = new KeyboardEventAPI()
                                        {
                                            Type = API_MacroEventType.KEYBOARD,
                                            Extra = ((KeyboardEvent)origMacroEvent).Extra,
                                            Flags = ((KeyboardEvent)origMacroEvent).Flags,
                                            Msg = ((KeyboardEvent)origMacroEvent).Msg,
                                            ScanCode = ((KeyboardEvent)origMacroEvent).ScanCode,
                                            VirtualKey = ((KeyboardEvent)origMacroEvent).VirtualKey
                                        };
                                        macroEventAPI = keyboardEventAPI;
                                    }

                                    if (macroEventAPI != null)
                                    {
                                        ((MacroAPI)keyActionAPI).Events.Add(macroEventAPI);
                                    }
                                }
                                break;
                            // Not supported actions
                            case Core.Constant.ActionType.MODE:
                                // These types, and any ActionType value without a case, leave
                                // keyActionAPI null.
                                break;
                            case Core.Constant.ActionType.ID:
                                break;
                            case Core.Constant.ActionType.NOT_SUPPORTED:
                                break;
                        }
                        // For unmapped types the mode is still added, carrying its ModeID with a
                        // null Action, so consumers have to handle a missing action.
                        actionPerModeAPI.Action = keyActionAPI;
                        actionPerKeyAPI.ActionsPerMode.Add(actionPerModeAPI);
                    }
                }
                // The key is added only after its modes are filled, which keeps input key order.
                res.Add(actionPerKeyAPI);
            }
            return res;
        }
    }
}
