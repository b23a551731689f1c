using System.Collections.Generic;
using SOLRATRA.FX.API.Core.Constants;

namespace SOLRATRA.FX.API.Core.Lighting
{
    /// <summary>
    /// The device's lighting commands.
    /// </summary>
    public interface ILightingManagerAPI
    {
        API_Result GetPredefinedAnimations(out IList<IPredefinedAnimationAPI> animations);

        API_Result StartAnimation(int animationId);

        API_Result StopAnimation();

        /// <summary>
        /// Stores the animation in the device as its default.
        /// </summary>
        API_Result SaveCustomAnimation(IAnimationAPI animation);

        API_Result PlayAnimation(IAnimationAPI animation);

        API_Result PlayCustomizedPredifinedAnimation(IPredefinedAnimationAPI animation);

        API_Result SetBootupAnimation(int animationId);

        API_Result SetColorsForMacroModes(uint[] colors);

        API_Result SetGlobalBrightnessLevel(int brightness);
    }
}
