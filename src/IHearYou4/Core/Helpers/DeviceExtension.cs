/*
 * Reads hearing-device settings such as voice prompts, tune alerts, startup delay, volume limits,
 * beep levels and MDA data by building dotted property paths and looking them up in the device's
 * Properties. Path builders return strings that callers can use, and the value readers take the
 * first existing path and read it as a number. Programs are probed by index 0 to 3, and paths that
 * resolve to null are dropped, so the readers see the lowest-indexed program that has the setting.
 * Readers that use First throw when no path exists; the voice prompt volume reader falls back to a
 * default instead.
 */
using DORRAVEL.InfoPredict.Defaults;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;
using PropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds;

namespace DORRAVEL.IHearYou4.Core.Helpers
{
    public static class DeviceExtension
    {
        /// <summary>
        /// Program indexes 0 to 3 are the only ones probed by the volume and beep path builders.
        /// </summary>
        static readonly int NumberOfAllowedPrograms = 4;

        /// <summary>
        /// Together with the maximum below, bounds the voice prompt volumes accepted by
        /// GetTypicalVoicePromptVolume; stored values outside -100 to 18 are ignored.
        /// </summary>
        public const int MinimumVoicePromptVolume_dBFS = -100;

        public const int MaximumVoicePromptVolume_dBFS = 18;

        public static IEnumerable<string> GetEnabledVoicePromptsIdentifiers(this Device eulearDevice)
        {
            // The as cast yields null when the module is missing or not a group, which gives an
            // empty result instead of an exception.
            var voicePromptsModule = eulearDevice.Properties[PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.VoicePromptsModule] as PropertyGroup;
            if (voicePromptsModule.IsNull())
            {
                return Enumerable.Empty<string>();
            }

            // A prompt counts only if Enabled is true, with a null value treated as false, and its
            // CustomId is above zero. The query is lazy and re-reads the device on each
            // enumeration.
            return voicePromptsModule.Where(i =>
                i[PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.Enabled].AsBoolOrFalseIfNull() &&
                i[PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.CustomId].AsNumeric().Value > 0)
            .Select(i => i.Identifier);
        }

        public static bool AnyVoicePromptsEnabled(this Device eulearDevice)
        {
            return eulearDevice.GetEnabledVoicePromptsIdentifiers().Any();
        }

        public static IEnumerable<string> EnabledVoicePromptsModuleEulearProperties(this Device eulearDevice)
        {
            // Prefixes each enabled identifier with the module id, giving full paths of the form
            // module.identifier; the volume builder below appends the volume id to these.
            return eulearDevice.GetEnabledVoicePromptsIdentifiers().Select(arg =>
                $"{PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.VoicePromptsModule}.{arg}");
        }

        public static IEnumerable<string> EnabledVoicePromptsVolumeEulearProperties(this Device eulearDevice)
        {
            return eulearDevice.EnabledVoicePromptsModuleEulearProperties().Select(arg =>
                $"{arg}.{PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.Volume_dB}");
        }

        public static decimal TuneAlertsVolume(this Device eulearDevice)
        {
            // Takes the custom id of the first enabled alert whose id is not null. First throws if
            // there is none; AreTuneAlertsAvailable only checks Enabled, so it does not guarantee
            // a custom id exists.
            var customIdOfEnabledTuneAlert = (from p in eulearDevice.Properties[TuneAlertsModuleEulearIdentifier] as PropertyGroup
                                              where p[PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.Enabled].AsBoolOrFalseIfNull()
                                              select p[PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.CustomId]
                                              into id where id.IsNotNull() select id).First();

            return EulearDefaults.GetTuneLevelFromCustomId(customIdOfEnabledTuneAlert.AsNumeric().Value);
        }

        public static bool AreTuneAlertsAvailable(this Device eulearDevice)
        {
            var tuneAlertsModule = eulearDevice.Properties[TuneAlertsModuleEulearIdentifier] as PropertyGroup;
            if (tuneAlertsModule.IsNotNull())
            {
                return (from p in tuneAlertsModule
                        where p[PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.Enabled].AsBoolOrFalseIfNull()
                        select p).Any();
            }

            return false;

        }

        /// <summary>
        /// Tune alerts live under the global modules group, so their path is
        /// globalModules.tuneAlertsModule.
        /// </summary>
        public static string TuneAlertsModuleEulearIdentifier => $"{PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules}.{PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.TuneAlertsModule}";

        public static string StartupDelayEulearIdentifier => $"{PropertyItemIds.Framework.StandardPropertyItemIds.Programs}.{PropertyItemIds.Framework.StandardPropertyItemIds.StartupDelay_s}";
        public static decimal StartupDelay(this Device eulearDevice)
        {
            // A single shared path under Programs rather than one per program index.
            return eulearDevice.Properties[StartupDelayEulearIdentifier].AsNumeric().Value;
        }

        public static decimal GetTypicalVoicePromptVolume(this Device eulearDevice)
        {
            // Reads each enabled prompt's volume and keeps those within the allowed range.
            // Example: stored volumes 25 and -10 give -10, since 25 is above 18. When nothing
            // remains, DefaultIfEmpty supplies -6, so FirstOrDefault returns -6 rather than 0.
            var enabledVoicePromptVolumes = eulearDevice.EnabledVoicePromptsVolumeEulearProperties().Select(
                arg => eulearDevice.Properties[arg].AsNumeric().Value).Where(n => n <= MaximumVoicePromptVolume_dBFS && n >= MinimumVoicePromptVolume_dBFS).DefaultIfEmpty(-6); // Some arbitrary value that is lower than max and higher than min.

            return enabledVoicePromptVolumes.FirstOrDefault();
        }

        public static decimal FirstEnabledVoicePromptVolume(this Device eulearDevice)
        {
            return eulearDevice.GetTypicalVoicePromptVolume();
        }

        public static IEnumerable<string> VolumeMaxEulearProperties(this Device eulearDevice)
        {
            // Builds programs.N.programConfig.volumeMax paths for N = 0 to 3 and keeps those
            // present on this device.
            return Enumerable.Range(0, NumberOfAllowedPrograms)
                .Select(programIndex => $"{PropertyItemIds.Framework.StandardPropertyItemIds.Programs}.{programIndex}.{PropertyItemIds.Framework.ProgramConfigPropertyItemIds.ProgramConfigModule}.{PropertyItemIds.Framework.ProgramConfigPropertyItemIds.VolumeMax_dB}")
                .Where(arg => eulearDevice.Properties[arg].IsNotNull());
        }

        public static decimal VolumeMaxLimit(this Device eulearDevice)
        {
            // First throws when no program has the property.
            return eulearDevice.Properties[eulearDevice.VolumeMaxEulearProperties().First()].AsNumeric().Value;
        }

        public static IEnumerable<string> VolumeMinEulearProperties(this Device eulearDevice)
        {
            return Enumerable.Range(0, NumberOfAllowedPrograms)
                .Select(programIndex => $"{PropertyItemIds.Framework.StandardPropertyItemIds.Programs}.{programIndex}.{PropertyItemIds.Framework.ProgramConfigPropertyItemIds.ProgramConfigModule}.{PropertyItemIds.Framework.ProgramConfigPropertyItemIds.VolumeMin_dB}")
                .Where(arg => eulearDevice.Properties[arg].IsNotNull());
        }

        public static decimal VolumeMinLimit(this Device eulearDevice)
        {
            return eulearDevice.Properties[eulearDevice.VolumeMinEulearProperties().First()].AsNumeric().Value;
        }

        public static IEnumerable<string> ProgramBeepLevelEulearProperties(this Device eulearDevice)
        {
            // Produces two paths per program, normal then flat-battery beep level, in program
            // order, so ProgramBeepLevel reads program 0's normal beep level if present, otherwise
            // the next existing path.
            return Enumerable.Range(0, NumberOfAllowedPrograms)
                .Select(programIndex => $"{PropertyItemIds.Framework.StandardPropertyItemIds.Programs}.{programIndex}.{PropertyItemIds.Framework.ProgramConfigPropertyItemIds.ProgramConfigModule}")
                .SelectMany(arg => new[] {
                    $"{arg}.{PropertyItemIds.Framework.ProgramConfigPropertyItemIds.BeepLevel_dB}",
                    $"{arg}.{PropertyItemIds.Framework.ProgramConfigPropertyItemIds.FlatBatteryBeepLevel_dB}"})
                .Where(arg => eulearDevice.Properties[arg].IsNotNull());
        }

        public static decimal ProgramBeepLevel(this Device eulearDevice)
        {
            return eulearDevice.Properties[eulearDevice.ProgramBeepLevelEulearProperties().First()].AsNumeric().Value;
        }

        public static void SetBytesForMDA(this Device eulearDevice, IReadOnlyList<byte> bytesValue)
        {
            var bytesPropertyItem = eulearDevice.Properties[PropertyItemIds.MDA.MdaPropertyItemIds.MdaModule][PropertyItemIds.MDA.MdaPropertyItemIds.MdaData].AsBytes();
            // The != compares list references. If the caller passes the property's own list,
            // clearing it would also empty the source, so the copy is skipped; otherwise the
            // contents are replaced in place.
            if(bytesPropertyItem.Values != bytesValue){
                bytesPropertyItem.Values.Clear();
                foreach(var byteValue in bytesValue){
                    bytesPropertyItem.Values.Add(byteValue);
                }
            }
        }
    }
}
