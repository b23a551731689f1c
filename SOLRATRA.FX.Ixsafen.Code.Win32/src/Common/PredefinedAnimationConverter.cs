/*
 * Converts predefined animations between the native API object and the RPC model. The API-to-RPC
 * direction builds the animation's capabilities from metadata, because the API object does not
 * carry them, and copies the display settings across. The RPC-to-API direction copies the same
 * settings and leaves capabilities out. The API's Speed and the RPC model's Tempo are mapped onto
 * each other in both directions.
 */
using API = SOLRATRA.FX.API.Core.Lighting;
using RPC = SOLRATRA.FX.Core.Lighting;
using SOLRATRA.FX.Core.Metadata.Win32.Classes;
using SOLRATRA.FX.Core.Constant;
using LFX = SOLRATRA.FX.Core.Lighting;
using SOLRATRA.FX.API.Core.Constants;
using SOLRATRA.FX.API.Core.Lighting;
using Intrepid.FX.API.Core.Lighting;

namespace SOLRATRA.FX.Ixsafen.Code.Win32.Common
{
    public static class PredefinedAnimationConverter
    {
        public static RPC.PredefinedAnimation FromAPItoRPC(IPredefinedAnimationAPI originalPredAnimation, SOLRATRA.FX.Core.Metadata.Win32.Classes.AnimationCapabilitiesInfo capsInfo)
        {
            // The metadata's numeric fields are cast straight to the RPC enums, so the two
            // numbering schemes must match value for value.
            RPC.AnimationCapabilities capabilities = new RPC.AnimationCapabilities((SupportLevel)capsInfo.SupportLevel, (WorkingMode)capsInfo.WorkingMode, capsInfo.SupportsBrightnessCtrl, capsInfo.SupportsTempoCtrl, capsInfo.SupportsDurationCtrl, capsInfo.NumberOfColorSupported, (Direction)capsInfo.SupportedDirections, capsInfo.SupportsAngleCtrl, capsInfo.SupportedDurations);

            return new RPC.PredefinedAnimation(originalPredAnimation.ID, originalPredAnimation.Name, capabilities, originalPredAnimation.Direction, originalPredAnimation.Angle, null)
            {
                Brightness = originalPredAnimation.Brightness,
                Colors = originalPredAnimation.Colors,
                Duration = originalPredAnimation.Duration,
                Tempo = originalPredAnimation.Speed,
                LEDs = originalPredAnimation.LEDs,
                PlayOnEvent = originalPredAnimation.PlayOnEvent
            };
        }

        public static IPredefinedAnimationAPI FromRPCtoAPI(RPC.PredefinedAnimation originalPredAnimation)
        {
            // Capabilities are not carried into the API object, so a round trip keeps only the
            // fields set here.
            return new PredefinedAnimationAPI()
            {
                ID = originalPredAnimation.ID,
                Name = originalPredAnimation.Name,
                Angle = originalPredAnimation.Angle,
                Brightness = originalPredAnimation.Brightness,
                Colors = originalPredAnimation.Colors,
                Direction = originalPredAnimation.Direction,
                LEDs = originalPredAnimation.LEDs,
                PlayOnEvent = originalPredAnimation.PlayOnEvent,
                Duration = originalPredAnimation.Duration,
                Speed = originalPredAnimation.Tempo
            };
        }
    }
}
