/*
 * Adapts a device's lighting API to ILightingManager. Read calls (capabilities, LEDs, groups,
 * predefined animations) are answered at once, mostly from device metadata. Write calls go onto a
 * queue and run one at a time on a background thread. Each public setter calls enqueueCommand,
 * which briefly locks the queue, adds an APICommand and signals an AutoResetEvent. consumeQueue
 * then wakes, dequeues, may drop stale play or color commands when a backlog builds, and passes
 * the rest to processCommand, which unpacks the parameter and calls the matching private method on
 * the device's lighting manager. Read errors are logged and reported as Unsupported, while command
 * errors are logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLRATRA.FX.API.Core.Common;
using SOLRATRA.FX.API.Core.Constants;
using SOLRATRA.FX.API.Core.Lighting;
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using SOLRATRA.FX.Core.Metadata.Win32.Classes;
using SOLRATRA.FX.Ixsafen.Code.Win32.Common;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;

namespace SOLRATRA.FX.Ixsafen.Code.Win32.Lighting
{
    public class LightingManager : ILightingManager
	{
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;
        private readonly DeviceMetadata metadata;
        private readonly IDeviceManagerAPI ixsafenDevice;
        /// <summary>
        /// Shared between caller threads and the worker thread. Every Enqueue and Dequeue happens
        /// while holding Monitor on this queue object.
        /// </summary>
        private readonly Queue<IAPICommand> commandQueue = new Queue<IAPICommand>();
        /// <summary>
        /// Auto-reset, so one Set releases one WaitOne. A Set that arrives while the worker is busy
        /// stays signalled, so the worker's next wait returns at once instead of missing the
        /// command.
        /// </summary>
        private readonly AutoResetEvent sendCommandWait = new AutoResetEvent(false);
        private readonly Thread threadProcessCommands;
        /// <summary>
        /// Loop condition of consumeQueue. The worker keeps processing commands while it is true.
        /// </summary>
        private bool continueRunning = true;
        /// <summary>
        /// Last colors actually sent by setColorsForMacroModes. It stays null until the first send
        /// and is compared by hasNewColors so that repeated color sets are skipped.
        /// </summary>
        private uint[] oldColors;

        public LightingManager(DeviceMetadata deviceMetadata, IDeviceManagerAPI device)
        {
            metadata = deviceMetadata;
            ixsafenDevice = device;

            if (threadProcessCommands == null)
            {
                metadata = deviceMetadata;

                // As a background thread, the worker does not keep the process alive at exit. It
                // starts at once and blocks on sendCommandWait until the first command is queued.
                threadProcessCommands = new Thread(consumeQueue)
                {
                    IsBackground = true
                };

                threadProcessCommands.Start();
            }
        }
        /// <summary>
        /// Every numeric metadata field is cast straight to its enum or level type.
        /// IsOverlappingSupported is always reported false. A missing capabilities block returns
        /// Unsupported. Any exception while building, such as a null Tempo list, is logged and also
        /// returns Unsupported, with the out value set to null.
        /// </summary>
        public Result GetLightingCapabilites(out LightingCapabilities lightingCapabilites)
        {
            lightingCapabilites = null;

            if (metadata == null)
            {
                return Result.Unsupported;
            }

            try
            {
                LightingCapabilitiesInfo metadataLightingCapabilities = metadata?.LigthingInfo?.LightingCapabilities;

                if (metadataLightingCapabilities == null)
                {
                    return Result.Unsupported;
                }

                // Tempo and Duration entries are copied into new key/value lists in metadata
                // order, so the result does not share the metadata collections.
                var tempo = new TextValueList(metadataLightingCapabilities.Tempo.Select(item => new KeyValuePair<string, int>(item.Key, item.Value)).ToList());
                var duration = new TextValueList(metadataLightingCapabilities.Duration.Select(item => new KeyValuePair<string, int>(item.Key, item.Value)).ToList());
                var brightness = new MinMaxValues(metadataLightingCapabilities.Brightness.Min, metadataLightingCapabilities.Brightness.Max, metadataLightingCapabilities.Brightness.Step);
                var angleValues = new MinMaxValues(metadataLightingCapabilities.Angle.Min, metadataLightingCapabilities.Angle.Max, metadataLightingCapabilities.Angle.Step);

                lightingCapabilites = new LightingCapabilities(
                    (Effect)metadataLightingCapabilities.SupportedEffects,
                    tempo,
                    duration,
                    (BrightnessControlLevel)metadataLightingCapabilities.BrightnessControlLevel,
                    brightness,
                    (Direction)metadataLightingCapabilities.Directions,
                    angleValues,
                    metadataLightingCapabilities.OnKeyPressSupported,
                    metadataLightingCapabilities.CanChangeBootupAnimation,
                    (CustomAnimationSupportLevel)metadataLightingCapabilities.CustomAnimationsSupport)
                {
                    IsOverlappingSupported = false

                };
            }
            catch (Exception ex)
            {
                logger?.WriteError("GetLightingCapabilites Error (IXSAFEN DEVICE)", null, ex.ToString());
                lightingCapabilites = null;

                return Result.Unsupported;
            }

            return Result.Ok;
        }

        /// <summary>
        /// Produces one Led per metadata LedInfo, in the same order, each with its turn-off,
        /// macro-mode and power-status flags. An empty metadata array yields an empty list with Ok.
        /// A null array yields Unsupported.
        /// </summary>
        public Result GetLeds(out IList<Led> leds)
        {
            leds = null;

            if (metadata == null)
            {
                return Result.Unsupported;
            }

            try
            {
                LedInfo[] metadataLeds = metadata?.LigthingInfo?.Leds;

                if (metadataLeds == null)
                {
                    return Result.Unsupported;
                }

                leds = new List<Led>();

                foreach (var metadataLed in metadataLeds)
                {
                    leds.Add(new Led(metadataLed.ID, metadataLed.Description, metadataLed.PseudoDeviceIndex, new LedCapabilities(
                        metadataLed.CanBeTurnedOff, metadataLed.IsMacroModeAttached, metadataLed.IsPowerStatusLED)));
                }
            }
            catch (Exception ex)
            {
                logger?.WriteError("GetLeds Error (IXSAFEN DEVICE)", null, ex.ToString());
                leds = null;

                return Result.Unsupported;
            }

            return Result.Ok;
        }

        /// <summary>
        /// Builds on GetLeds. Any non-Ok result from it is passed back unchanged, and each group is
        /// then filled with the Led objects that GetLeds returned.
        /// </summary>
        public Result GetGroups(out IList<Group> groups)
        {
            groups = null;

            if (metadata == null)
            {
                return Result.Unsupported;
            }

            try
            {
                Result getLedsResult = GetLeds(out IList<Led> leds);

                if (getLedsResult != Result.Ok || leds == null)
                {
                    return getLedsResult;
                }

                GroupInfo[] groupsMetadataInfo = metadata?.LigthingInfo?.Groups;

                if (groupsMetadataInfo == null)
                {
                    return Result.Unsupported;
                }

                groups = new List<Group>();

                foreach (var metadataGroup in groupsMetadataInfo)
                {
                    // The inner join keeps each known LED whose ID appears in the group's list, in
                    // GetLeds order. For example, with LEDs 1, 2, 3 and a group list [3, 1, 9],
                    // the group gets LEDs 1 and 3, and ID 9 is dropped. An ID listed twice yields
                    // that LED twice.
                    var ledsOfGroup = leds.Join(metadataGroup.LEDs, led => led.ID, ledInGroup => ledInGroup, (led, ledInGroup) => led)
                        .ToList();

                    groups.Add(new Group(metadataGroup.ID, metadataGroup.Description, ledsOfGroup));
                }
            }
            catch (Exception ex)
            {
                logger?.WriteError("GetGroups Error (IXSAFEN DEVICE)", null, ex.ToString());
                groups = null;

                return Result.Unsupported;
            }

            return Result.Ok;
        }
        /// <summary>
        /// Needs both the metadata and the live device. The device supplies the animation list, and
        /// the metadata supplies each animation's capabilities. A missing device gives
        /// ErrorRetryPlease rather than Unsupported.
        /// </summary>
        public Result GetPredefinedAnimations(out IList<PredefinedAnimation> animations)
        {
            animations = null;

            try
            {
                if (metadata == null)
                {
                    return Result.Unsupported;
                }

                if (ixsafenDevice == null)
                {
                    return Result.ErrorRetryPlease;
                }

                ILightingManagerAPI lightingManager = ixsafenDevice.LightingManager;

                if (lightingManager == null)
                {
                    return Result.Unsupported;
                }

                API_Result getAnimationResult = lightingManager.GetPredefinedAnimations(out IList<IPredefinedAnimationAPI> animationsRetrieved);

                if (getAnimationResult != API_Result.Ok)
                {
                    // A failing device result goes back to the caller as is, rather than being
                    // turned into Unsupported.
                    return getAnimationResult;
                }

                if (animationsRetrieved == null)
                {
                    return Result.Unsupported;
                }

                AnimationInfo[] metadataAnimations = metadata.LigthingInfo?.Animations;

                if (metadataAnimations == null)
                {
                    return Result.Unsupported;
                }

                // Each device animation is matched to the first metadata entry with the same ID.
                // Animations with no such entry, or with null Capabilities, are left out. For
                // example, device IDs [4, 7] with metadata only for 7 yield one animation, and the
                // order follows the device list.
                animations = animationsRetrieved.Select(predefinedAnimationAPI => new
                {
                    predefinedAnimationAPI,
                    animationCapabilitiesInfo = metadataAnimations.FirstOrDefault(a => a.ID == predefinedAnimationAPI.ID)?.Capabilities
                })
                .Where(a => a.animationCapabilitiesInfo != null)
                .Select(a => PredefinedAnimationConverter.FromAPItoRPC(a.predefinedAnimationAPI, a.animationCapabilitiesInfo))
                .ToList();

            }
            catch (Exception ex)
            {
                logger?.WriteError("GetPredefinedAnimations Error (IXSAFEN DEVICE)", null, ex.ToString());

                return Result.Unsupported;
            }

            return Result.Ok;
        }
        /// <summary>
        /// Like the other public setters, this only queues the command. Ok means the command was
        /// queued, not that the device ran it, and Unsupported means the queue lock was not
        /// obtained within 100 ms.
        /// </summary>
        public Result StartAnimation(int animationId)
        {
            logger?.WriteLine($"Enqueueing StartAnimation (IXSAFEN DEVICE): {animationId}");
            return enqueueCommand(APICommandType.StartAnimation, animationId);
        }

        public Result StopAnimation()
        {
            logger?.WriteLine("Enqueueing StopAnimation (IXSAFEN DEVICE)");
            return enqueueCommand(APICommandType.StopAnimation, null);
        }
        public Result SetDefaultCustomAnimation(Animation animation)
        {
            logger?.WriteLine("Enqueueing SetDefaultCustomAnimation (IXSAFEN DEVICE): " + Environment.NewLine + $"{animation}");
            return enqueueCommand(APICommandType.SetDefaultCustomAnimation, animation);
        }

        public Result SetDefaultPredefinedAnimation(PredefinedAnimation animation)
        {
            logger?.WriteLine("Enqueueing SetDefaultPredefinedAnimation (IXSAFEN DEVICE): " + Environment.NewLine + $"{animation}");
            return enqueueCommand(APICommandType.SetDefaultPredefinedAnimation, animation);
        }
        public Result PlayAnimation(Animation animation)
        {
            logger?.WriteLine("Enqueueing PlayAnimation (IXSAFEN DEVICE): " + Environment.NewLine + $"{animation}");
            return enqueueCommand(APICommandType.PlayAnimation, animation);
        }
        public Result PlayCustomizedPredifinedAnimation(PredefinedAnimation animation)
        {
            logger?.WriteLine("Enqueueing PlayCustomizedPredefinedAnimation (IXSAFEN DEVICE): " + Environment.NewLine + $"{animation}");
            return enqueueCommand(APICommandType.PlayCustomizedPredifinedAnimation, animation);
        }

        public Result SetBootupAnimation(int animationId)
        {
            logger?.WriteLine($"Enqueueing SetBootupAnimation (IXSAFEN DEVICE): {animationId}");
            return enqueueCommand(APICommandType.SetBootupAnimation, animationId);
        }
        /// <summary>
        /// Returns Ok whatever enqueueCommand reports, so a command dropped on lock timeout still
        /// looks successful to the caller.
        /// </summary>
        public Result SetColorsForMacroModes(uint[] newColors)
        {
            logger?.WriteLine($"Enqueueing SetColorsForMacroModes (IXSAFEN DEVICE): {newColors}");
            enqueueCommand(APICommandType.SetColorsForMacroModes, newColors);
            return Result.Ok;
        }

        public Result SetGlobalBrightnessLevel(int brightness, bool includePowerStatus = false)
        {
            logger?.WriteLine($"Enqueueing SetGlobalBrightnessLevel (IXSAFEN DEVICE): brightness={brightness}, includePowerStatus={includePowerStatus}");
            // Both values travel in one data object, because a queued command carries a single
            // parameter.
            return enqueueCommand(APICommandType.SetGlobalBrightnessLevel, new SetGlobalBrightnessLevelCommandData(brightness, includePowerStatus));
        }
        /// <summary>
        /// Runs on the worker thread, as do the other lowercase private command methods. If the
        /// device or its lighting manager is null, the command is dropped without logging.
        /// </summary>
        private void startAnimation(int animationId)
        {
            ILightingManagerAPI lightingManager = ixsafenDevice?.LightingManager;

            if (lightingManager == null)
            {
                return;
            }

            logger?.WriteLine($"Processing StartAnimation (IXSAFEN DEVICE): {animationId}");
            lightingManager.StartAnimation(animationId);
        }
        private void stopAnimation()
        {
            ILightingManagerAPI lightingManager = ixsafenDevice?.LightingManager;

            if (lightingManager == null)
            {
                return;
            }

            logger?.WriteLine("Processing StopAnimation (IXSAFEN DEVICE)");
            lightingManager.StopAnimation();
        }

        private void setDefaultCustomAnimation(Animation animation)
        {
            ILightingManagerAPI lightingManager = ixsafenDevice?.LightingManager;

            if (lightingManager == null)
            {
                return;
            }

            logger?.WriteLine("Processing SetDefaultCustomAnimation (IXSAFEN DEVICE): " + Environment.NewLine + $"{animation}");

            IAnimationAPI animationToSave = AnimationConverter.FromRPCtoAPI(animation);

            // The animation is saved first and then played with the same converted object, so the
            // device shows the new default right away.
            lightingManager.SaveCustomAnimation(animationToSave);
            lightingManager.PlayAnimation(animationToSave);
        }

        private void setDefaultPredefinedAnimation(PredefinedAnimation animation)
        {
            logger?.WriteLine("Processing setDefaultPredefinedAnimation (IXSAFEN DEVICE): " + Environment.NewLine + $"{animation}");
        }

        private void playAnimation(Animation animation)
        {
            ILightingManagerAPI lightingManager = ixsafenDevice?.LightingManager;

            if (lightingManager == null)
            {
                return;
            }

            logger?.WriteLine("Processing PlayAnimation (IXSAFEN DEVICE): " + Environment.NewLine + $"{animation}");

            IAnimationAPI animationToPlay = AnimationConverter.FromRPCtoAPI(animation);

            lightingManager.PlayAnimation(animationToPlay);
        }

        private void playCustomizedPredifinedAnimation(PredefinedAnimation customPredefinedAnimation)
        {
            ILightingManagerAPI lightingManager = ixsafenDevice?.LightingManager;

            if (lightingManager == null)
            {
                return;
            }

            logger?.WriteLine("Processing PlayCustomizedPredefinedAnimation (IXSAFEN DEVICE): " + Environment.NewLine + $"{customPredefinedAnimation}");

            // The predefined animation is converted to the device-API form before playing, as the
            // custom-animation paths do with AnimationConverter.
            IPredefinedAnimationAPI animationToPlay = PredefinedAnimationConverter.FromRPCtoAPI(customPredefinedAnimation);

            lightingManager.PlayCustomizedPredifinedAnimation(animationToPlay);
        }

        private void setBootupAnimation(int animationId)
        {
            ILightingManagerAPI lightingManager = ixsafenDevice?.LightingManager;

            if (lightingManager == null)
            {
                return;
            }

            logger?.WriteLine($"Processing SetBootupAnimation (IXSAFEN DEVICE): {animationId}");
            lightingManager.SetBootupAnimation(animationId);
        }

        private void setColorsForMacroModes(uint[] newColors)
        {
            ILightingManagerAPI lightingManager = ixsafenDevice?.LightingManager;

            if (lightingManager == null)
            {
                return;
            }

            // Repeated identical colors stop here, so the device receives a color set only when
            // the values change.
            if (!hasNewColors(newColors))
            {
                return;
            }

            // A copy is stored so that later changes to the caller's array cannot alter the
            // comparison. Because this happens before the device call, a call that throws still
            // counts as sent, and identical colors are then skipped.
            oldColors = newColors.ToArray();

            logger?.WriteLine("SetColorsForMacroModes (IXSAFEN DEVICE)");
            lightingManager.SetColorsForMacroModes(newColors);
        }

        private void setGlobalBrightnessLevel(int brightness, bool includePowerStatus = false)
        {
            ILightingManagerAPI lightingManager = ixsafenDevice?.LightingManager;

            if (lightingManager == null)
            {
                return;
            }

            logger?.WriteLine($"Processing SetGlobalBrightnessLevel (IXSAFEN DEVICE): brightness={brightness} includePowerStatus={includePowerStatus}");
            // Only brightness reaches the device. includePowerStatus appears just in the log line
            // above.
            lightingManager.SetGlobalBrightnessLevel(brightness);
        }

        #region Command Processing
        /// <summary>
        /// Waits at most 100 ms for the queue lock. On timeout the command is not queued and
        /// Unsupported is returned. The event is set after the lock is released, so the woken
        /// worker can take the lock at once.
        /// </summary>
        private Result enqueueCommand(APICommandType commandType, object parameter)
        {
            if (!Monitor.TryEnter(commandQueue, 100))
            {
                return Result.Unsupported;
            }

            commandQueue.Enqueue(new APICommand(commandType, parameter));

            Monitor.Exit(commandQueue);

            sendCommandWait.Set();

            return Result.Ok;
        }
        /// <summary>
        /// Single consumer loop. It handles one command per pass and sleeps on sendCommandWait
        /// whenever the queue looks empty.
        /// </summary>
        private void consumeQueue()
        {
            while (continueRunning)
            {
                if (commandQueue.Count > 0)
                {
                    // If the lock is not obtained within 100 ms, the pass ends without waiting and
                    // the loop tries again.
                    if (Monitor.TryEnter(commandQueue, 100))
                    {
                        // Measured before the dequeue, so the count includes the command about to
                        // be taken. With 3 queued commands this is false.
                        bool queueHasFewItems = commandQueue.Count <= 2;

                        IAPICommand command = commandQueue.Dequeue();

                        Monitor.Exit(commandQueue);

                        bool isPotentialStabilityIssue = (command.CommandType == APICommandType.PlayAnimation
                            || command.CommandType == APICommandType.PlayCustomizedPredifinedAnimation
                            || command.CommandType == APICommandType.SetColorsForMacroModes);

                        // Only PlayAnimation, PlayCustomizedPredifinedAnimation and
                        // SetColorsForMacroModes may be dropped, and only when more than two
                        // commands were queued. Start, stop, bootup, default and brightness
                        // commands always run.
                        bool canSkipCommand = !queueHasFewItems && isPotentialStabilityIssue;

                        // DateTime ticks are 100 ns, so the age limit is 10 microseconds. For
                        // example, a PlayAnimation created 1 ms earlier (10,000 ticks) at the
                        // front of a 5-command queue is discarded, and the loop moves to the next
                        // command.
                        if (canSkipCommand && (DateTime.Now.Ticks - command.CreationTime.Ticks >= 100))
                        {
                            // Discard command
                            continue;
                        }

                        processCommand(command);
                    }
                }
                else
                {
                    // Blocks until enqueueCommand calls Set. The loop then re-reads the queue
                    // count.
                    sendCommandWait.WaitOne();
                }
            }
        }

        /// <summary>
        /// Casts Parameter back to the type its enqueuer stored. A mismatched or null parameter, or
        /// any device-call failure, throws inside the try and is only logged, so the worker thread
        /// keeps running.
        /// </summary>
        private void processCommand(IAPICommand command)
        {
            try
            {
                switch (command.CommandType)
                {
                    case APICommandType.StartAnimation:
                        startAnimation((int)command.Parameter);
                        break;

                    case APICommandType.StopAnimation:
                        stopAnimation();
                        break;

                    case APICommandType.SetDefaultCustomAnimation:
                        setDefaultCustomAnimation((Animation)command.Parameter);
                        break;

                    case APICommandType.SetDefaultPredefinedAnimation:
                        setDefaultPredefinedAnimation((PredefinedAnimation)command.Parameter);
                        break;

                    case APICommandType.PlayAnimation:
                        playAnimation((Animation)command.Parameter);
                        break;

                    case APICommandType.PlayCustomizedPredifinedAnimation:
                        playCustomizedPredifinedAnimation((PredefinedAnimation)command.Parameter);
                        break;

                    case APICommandType.SetBootupAnimation:
                        setBootupAnimation((int)command.Parameter);
                        break;

                    case APICommandType.SetColorsForMacroModes:
                        setColorsForMacroModes((uint[])command.Parameter);
                        break;

                    case APICommandType.SetGlobalBrightnessLevel:
                        var parameters = (SetGlobalBrightnessLevelCommandData)command.Parameter;
                        setGlobalBrightnessLevel(parameters.Brightness, parameters.IncludePowerStatus);
                        break;

                    // A command type with no case is logged and otherwise ignored.
                    default:
                        logger?.WriteLine($"ERROR: Command {command.CommandType} is not implemented!!");
                        break;
                }
            }
            catch (Exception ex)
            {
                logger?.WriteError("processCommand Error (IXSAFEN DEVICE)", null, ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Decides whether a color set differs from the last one sent. A null array returns false,
        /// so nothing is sent. A different length, or no previous send, returns true. Otherwise
        /// values are compared by position until the first difference: old [1, 2] and new [1, 3]
        /// give true, while new [1, 2] gives false.
        /// </summary>
        private bool hasNewColors(uint[] newColors)
        {
            if (newColors == null)
            {
                return false;
            }

            bool hasSameSize = oldColors?.Length == newColors.Length;

            if (!hasSameSize)
            {
                return true;
            }

            bool equalValue = true;

            for (int i = 0; i < newColors.Length && equalValue; i++)
            {
                equalValue &= oldColors[i] == newColors[i];
            }

            return !equalValue;
        }
	}
}
