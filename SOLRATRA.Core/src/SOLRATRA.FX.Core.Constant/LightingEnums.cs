using System;

namespace SOLRATRA.FX.Core.Constant
{
    /// <summary>
    /// Lighting effects; as a capability the supported effects are combined.
    /// </summary>
    [Flags]
    public enum Effect
    {
        Solid = 1,
        Morph = 2,
        Pulse = 4
    }

    /// <summary>
    /// Directions an animation runs in; as a capability the supported directions are combined.
    /// </summary>
    [Flags]
    public enum Direction
    {
        LeftToRight = 1,
        RightToLeft = 2
    }

    public enum BrightnessControlLevel
    {
        /// <summary>
        /// One brightness for the whole device.
        /// </summary>
        Global = 1
    }

    public enum CustomAnimationSupportLevel
    {
        /// <summary>
        /// Custom animations with per-LED sequences.
        /// </summary>
        Full = 1
    }

    /// <summary>
    /// How far a predefined animation can be customized.
    /// </summary>
    public enum SupportLevel
    {
        Full = 1
    }

    /// <summary>
    /// Where a predefined animation runs.
    /// </summary>
    public enum WorkingMode
    {
        /// <summary>
        /// In the device's firmware.
        /// </summary>
        Hardware = 1
    }
}
