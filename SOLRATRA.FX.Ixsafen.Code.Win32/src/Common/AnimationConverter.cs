/*
 * Builds a device-API animation from an Animation by copying it level by level into new objects:
 * the animation's ID and Name, then one SequenceAPI per sequence, then one LightingActionAPI per
 * action, each kept in input order. The action's Tempo value is carried over as Speed, and all
 * other copied fields keep their names.
 */
using System.Collections.Generic;
using SOLRATRA.FX.API.Core.Lighting;
using SOLRATRA.FX.Core.Lighting;
using Intrepid.FX.API.Core.Lighting;

namespace SOLRATRA.FX.Ixsafen.Code.Win32.Common
{
    public static class AnimationConverter
    {
        public static IAnimationAPI FromRPCtoAPI(Animation originalAnimation)
        {
            var result = new AnimationAPI
            {
                ID = originalAnimation.ID,
                Name = originalAnimation.Name,
                Sequence = new List<ISequenceAPI>()
            };

            foreach (var originalSequence in originalAnimation.Sequence)
            {
                // AllLEDs is set to false for every converted sequence, so only the LED IDs listed
                // in LEDs are targeted. The LED list is copied into a new List, so later edits to
                // the input's list do not reach the result.
                var convertedSequence = new SequenceAPI()
                {
                    IsLooped = originalSequence.IsLooped,
                    AllLEDs = false,
                    PlayOnEvent = originalSequence.PlayOnEvent,
                    LEDs = new List<int>(originalSequence.LEDs),
                    Actions = new List<ILightingActionAPI>()
                };

                foreach (var originalAction in originalSequence.Actions)
                {
                    var convertedAction = new LightingActionAPI()
                    {
                        Effect = originalAction.Effect,
                        Duration = originalAction.Duration,
                        Speed = originalAction.Tempo,
                        Color = originalAction.Color
                    };

                    convertedSequence.Actions.Add(convertedAction);
                }

                result.Sequence.Add(convertedSequence);
            }

            return result;
        }
    }
}
