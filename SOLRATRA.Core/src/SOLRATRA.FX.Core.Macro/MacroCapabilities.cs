/*
 * Describes which actions a device's keys may be given and how those actions may repeat. It does
 * this with two read-only objects whose values are fixed at construction: MacroCapabilities holds
 * the supported action types and a RepetitionCapabilities object.
 */
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Macro
{
    /// <summary>
    /// What a device's keys can be given.
    /// </summary>
    public class MacroCapabilities
    {
        public MacroCapabilities(ActionType supportedActions, RepetitionCapabilities repetition)
        {
            SupportedActions = supportedActions;
            Repetition = repetition;
        }

        public ActionType SupportedActions { get; }
        public RepetitionCapabilities Repetition { get; }
    }

    public class RepetitionCapabilities
    {
        public RepetitionCapabilities(bool supportsKeyPressRepetition, bool supportsWhileToggleRepetition, MinMaxValues delayRange)
        {
            SupportsKeyPressRepetition = supportsKeyPressRepetition;
            SupportsWhileToggleRepetition = supportsWhileToggleRepetition;
            DelayRange = delayRange;
        }

        /// <summary>
        /// Key-press repetition and while-toggle repetition are reported separately. DelayRange is
        /// kept alongside them as a MinMaxValues range.
        /// </summary>
        public bool SupportsKeyPressRepetition { get; }
        public bool SupportsWhileToggleRepetition { get; }
        public MinMaxValues DelayRange { get; }
    }
}
