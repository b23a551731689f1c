/*
 * Declares a device's lighting operations, split into queries that hand back data through out
 * parameters and commands that act on the device; every method reports its outcome as a Result.
 * The second argument of SetGlobalBrightnessLevel defaults to false, so callers may pass the
 * brightness alone.
 */
using System.Collections.Generic;
using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Lighting
{
    /// <summary>
    /// A device's lighting: what it has and what it plays.
    /// </summary>
    public interface ILightingManager
    {
        #region Description

        Result GetLightingCapabilites(out LightingCapabilities lightingCapabilites);

        Result GetLeds(out IList<Led> leds);

        Result GetGroups(out IList<Group> groups);

        Result GetPredefinedAnimations(out IList<PredefinedAnimation> animations);

        #endregion

        #region Commands

        Result StartAnimation(int animationId);

        Result StopAnimation();

        /// <summary>
        /// There are two default setters, one for each animation kind: a custom Animation and a
        /// PredefinedAnimation.
        /// </summary>
        Result SetDefaultCustomAnimation(Animation animation);

        Result SetDefaultPredefinedAnimation(PredefinedAnimation animation);

        Result PlayAnimation(Animation animation);

        Result PlayCustomizedPredifinedAnimation(PredefinedAnimation animation);

        Result SetBootupAnimation(int animationId);

        /// <summary>
        /// ARGB colour of each macro mode, mode 0 first.
        /// </summary>
        Result SetColorsForMacroModes(uint[] newColors);

        Result SetGlobalBrightnessLevel(int brightness, bool includePowerStatus = false);

        #endregion
    }
}
