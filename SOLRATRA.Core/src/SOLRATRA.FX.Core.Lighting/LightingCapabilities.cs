/*
 * Holds a device's lighting capabilities as values fixed by the constructor, which stores each
 * argument as given without checking or converting it.
 */
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Lighting
{
    /// <summary>
    /// What a device's lighting can do.
    /// </summary>
    public class LightingCapabilities
    {
        /// <summary>
        /// The arguments map one to one onto the read-only properties below, in the same order.
        /// </summary>
        public LightingCapabilities(Effect supportedEffects, TextValueList tempo, TextValueList duration, BrightnessControlLevel brightnessControlLevel, MinMaxValues brightness, Direction directions, MinMaxValues angle, bool onKeyPressSupported, bool canChangeBootupAnimation, CustomAnimationSupportLevel customAnimationsSupport)
        {
            SupportedEffects = supportedEffects;
            Tempo = tempo;
            Duration = duration;
            BrightnessControlLevel = brightnessControlLevel;
            Brightness = brightness;
            Directions = directions;
            Angle = angle;
            OnKeyPressSupported = onKeyPressSupported;
            CanChangeBootupAnimation = canChangeBootupAnimation;
            CustomAnimationsSupport = customAnimationsSupport;
        }

        public Effect SupportedEffects { get; }
        public TextValueList Tempo { get; }
        public TextValueList Duration { get; }
        public BrightnessControlLevel BrightnessControlLevel { get; }
        public MinMaxValues Brightness { get; }
        public Direction Directions { get; }
        public MinMaxValues Angle { get; }
        public bool OnKeyPressSupported { get; }
        public bool CanChangeBootupAnimation { get; }
        public CustomAnimationSupportLevel CustomAnimationsSupport { get; }
        /// <summary>
        /// This is the only settable capability and the only one the constructor does not take, so
        /// it stays false until a caller sets it after construction.
        /// </summary>
        public bool IsOverlappingSupported { get; set; }
    }
}
