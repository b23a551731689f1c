/*
 * Reports macro capabilities and the key list from device metadata, and pushes key-action
 * configurations to the device's macro manager after converting them with ActionPerKeyConverter.
 * Each query returns Failure with a null out value when metadata is missing or an exception
 * occurs. The most recent non-empty configuration passed to SetKeyActions is kept under a lock on
 * this instance and read back through LastActionsPerKey.
 */
using System.Collections.Generic;
using SOLRATRA.FX.API.Core.Common;
using SOLRATRA.FX.Core.Macro;
using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Ixsafen.Code.Win32.Macro
{
    /// <inheritdoc cref="IMacroManager"/>
    public class MacroManager : IMacroManager
    {
        private readonly Core.Metadata.Win32.Classes.DeviceMetadata metadata;
        private readonly IDeviceManagerAPI ixsafenDevice;
        /// <summary>
        /// Holds the caller's list reference, not a copy, and is null after a null or empty
        /// configuration.
        /// </summary>
        private IList<ActionPerKey> _lastActionsPerKey;

        internal IList<ActionPerKey> LastActionsPerKey
        {
            get
            {
                // Locks on the same object as SetKeyActions, so readers see a whole reference.
                lock (this)
                {
                    return _lastActionsPerKey;
                }
            }
        }

        /// <summary>
        /// Instances a new <see cref="MacroManager"/>.
        /// </summary>
        /// <param name="deviceMetadata">Device metadata.</param>
        /// <param name="device">Device to push keys.</param>
        public MacroManager(Core.Metadata.Win32.Classes.DeviceMetadata deviceMetadata, IDeviceManagerAPI device)
        {
            metadata = deviceMetadata;
            ixsafenDevice = device;
        }

        /// <inheritdoc cref="IMacroManager.GetMacroCapabilites(out MacroCapabilities)"/>
        public Result GetMacroCapabilites(out MacroCapabilities macroCapabilites)
        {
            macroCapabilites = null;
            if (metadata == null)
            {
                return Result.Failure;
            }

            try
            {
                // A missing level anywhere in the metadata chain gives Failure instead of a
                // NullReferenceException.
                var metadataMacroCapabilities = metadata?.MacroInfo?.MacroCapabilities;
                if (metadataMacroCapabilities == null)
                {
                    return Result.Failure;
                }

                // DelayRange is dereferenced without a check, and if it is null the exception is
                // caught below and reported as Failure.
                SOLRATRA.FX.Core.Common.MinMaxValues delayRange = new SOLRATRA.FX.Core.Common.MinMaxValues(metadataMacroCapabilities.DelayRange.Min, metadataMacroCapabilities.DelayRange.Max, metadataMacroCapabilities.DelayRange.Step);

                RepetitionCapabilities repetitionCapabilities = new RepetitionCapabilities(
                    metadataMacroCapabilities.SupportsKeyPressRepetition,
                    metadataMacroCapabilities.SupportsWhileToggleRepetition,
                    delayRange);

                // SupportedActions is reinterpreted as ActionType by a numeric cast, so the
                // metadata values must line up with the ActionType enum.
                macroCapabilites = new MacroCapabilities((ActionType)metadataMacroCapabilities.SupportedActions, repetitionCapabilities);
            }
            catch
            {
                macroCapabilites = null;
                return Result.Failure;
            }

            return Result.Success;
        }

        /// <inheritdoc cref="IMacroManager.GetKeys(out IList{Key})"/>
        public Result GetKeys(out IList<Key> keys)
        {
            keys = null;
            if (metadata == null)
            {
                return Result.Failure;
            }

            try
            {
                var metaKeys = metadata?.MacroInfo?.Keys;
                if (metaKeys == null)
                {
                    return Result.Failure;
                }

                keys = new List<Key>();
                foreach (var metaKey in metaKeys)
                {
                    keys.Add(new Key(metaKey.ScanCode, metaKey.Name, metaKey.Flags, new KeyCapabilities((KeyConfigurationType)metaKey.KeyConfigurationType, metaKey.IsMacroModeAttached)));
                }
            }
            catch
            {
                // Any partially filled list is discarded, so a caller never gets a truncated key
                // set along with Failure.
                keys = null;
                return Result.Failure;
            }

            return Result.Success;
        }

        /// <inheritdoc cref="IMacroManager.SetKeyActions"/>
        public Result SetKeyActions(IList<ActionPerKey> actionsPerKey, bool isTemporal)
        {
            // Without a device macro manager nothing changes, and that includes the remembered
            // configuration.
            var macroManager = ixsafenDevice?.MacroManager;
            if (macroManager == null)
            {
                return Result.Failure;
            }

            // A null or empty list means clearing: the remembered configuration is dropped and the
            // result of the device's own CleanConfiguration is returned.
            if (actionsPerKey == null || actionsPerKey.Count == 0)
            {
                lock (this)
                {
                    _lastActionsPerKey = null;
                }
                return ixsafenDevice.MacroManager.CleanConfiguration();
            }

            // The list is remembered before the device call, so it stays recorded even if the
            // device rejects it.
            lock (this)
            {
                _lastActionsPerKey = actionsPerKey;
            }
            return macroManager.SetKeyActions(ActionPerKeyConverter.FromRPCtoAPI(actionsPerKey), isTemporal);
        }

        /// <inheritdoc cref="IMacroManager.CleanConfiguration"/>
        public Result CleanConfiguration()
        {
            return Result.Failure;
        }
    }
}
