// Stand-in for the chip vendor's TorreVik.Eulear API (not served): the identifiers of properties and actions.
// Values: a property id is its member name; an action id is its class name without "ActionIds". No id contains a dot.

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds
{
    /// <summary>
    /// Imported with <c>using static</c> (IssViewModel.cs); nothing in it is used.
    /// </summary>
    public static class InputSoundSource
    {
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
    public static class StandardPropertyItemIds
    {
        public const string Programs = "Programs";
        public const string ProgramEnabled = "ProgramEnabled";
        public const string CalibrationModule = "CalibrationModule";
        public const string LoggingModules = "LoggingModules";
        public const string InputModule = "InputModule";
        public const string AutoSwitchProgramIndex = "AutoSwitchProgramIndex";
        public const string GlobalModules = "GlobalModules";
        public const string StartupDelay_s = "StartupDelay_s";
    }

    public static class CalibrationScheme2PropertyItemIds
    {
        public const string CalibrationModule = "CalibrationModule";
        public const string FrontInput_dB = "FrontInput_dB";
        public const string Output_dB = "Output_dB";
        public const string RearInput_dB = "RearInput_dB";
        public const string MicDelay_us = "MicDelay_us";
        public const string TelecoilSensitivity_dB = "TelecoilSensitivity_dB";
        public const string FbcBulkDelay_us = "FbcBulkDelay_us";
    }

    public static class ProgramConfigPropertyItemIds
    {
        public const string ProgramConfigModule = "ProgramConfigModule";
        public const string VolumeMax_dB = "VolumeMax_dB";
        public const string VolumeMin_dB = "VolumeMin_dB";
        public const string BeepLevel_dB = "BeepLevel_dB";
        public const string FlatBatteryBeepLevel_dB = "FlatBatteryBeepLevel_dB";
    }

    public static class ReadGlobalProgramDataActionIds
    {
        public const string Action = "ReadGlobalProgramData";
    }

    public static class ReadLoggingAndGlobalModuleDataActionIds
    {
        public const string Action = "ReadLoggingAndGlobalModuleData";
    }

    public static class ReadGlobalModuleDataActionIds
    {
        public const string Action = "ReadGlobalModuleData";
    }

    public static class GetGlobalProgramDataAndValidProgramsActionIds
    {
        public const string Action = "GetGlobalProgramDataAndValidPrograms";

        public static class Out
        {
            public const string EnabledProgramIndices = "EnabledProgramIndices";
        }
    }

    public static class ReadProgramActionIds
    {
        public const string Action = "ReadProgram";
        public const string ProgramIndexToRead = "ProgramIndexToRead";
    }

    public static class WriteProgramActionIds
    {
        public const string Action = "WriteProgram";
        public const string ProgramIndexToWrite = "ProgramIndexToWrite";
    }

    public static class WriteProgramAndStartupDelayActionIds
    {
        public const string Action = "WriteProgramAndStartupDelay";
        public const string ProgramIndexToWrite = "ProgramIndexToWrite";
    }

    public static class WriteProgramToRamActionIds
    {
        public const string Action = "WriteProgramToRam";
        public const string ProgramIndexToWrite = "ProgramIndexToWrite";
    }

    public static class GetFirmwareInfoActionIds
    {
        public const string Action = "GetFirmwareInfo";
    }

    public static class ReadCalibrationActionIds
    {
        public const string Action = "ReadCalibration";
    }

    public static class WriteCalibrationActionIds
    {
        public const string Action = "WriteCalibration";
    }

    public static class MuteActionIds
    {
        public const string Action = "Mute";
    }

    public static class ActivateActionIds
    {
        public const string Action = "Activate";
    }

    public static class WriteGlobalModuleDataActionIds
    {
        public const string Action = "WriteGlobalModuleData";
    }

    public static class WriteLoggingAndGlobalModuleDataActionIds
    {
        public const string Action = "WriteLoggingAndGlobalModuleData";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
    public static class CasPropertyItemIds
    {
        public const string AdroModule = "AdroModule";
        public const string Amplifier3Module = "Amplifier3Module";
        public const string Channels = "Channels";
        public const string NumberOfActiveChannels = "NumberOfActiveChannels";
        public const string SnrThreshold_dB = "SnrThreshold_dB";
        public const string AudibilityTargets_dBSPL = "AudibilityTargets_dBSPL";
        public const string ComfortTargets_dBSPL = "ComfortTargets_dBSPL";
        public const string MaximumOutputLimits_dBSPL = "MaximumOutputLimits_dBSPL";
        public const string MaximumGains_dB = "MaximumGains_dB";
        public const string MinGains_dB = "MinGains_dB";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ENR
{
    public static class EnrPropertyItemIds
    {
        public const string EnrModule = "EnrModule";
        public const string NumberOfActiveChannels = "NumberOfActiveChannels";
        public const string Channels = "Channels";
        public const string MaxAttenuation_dB = "MaxAttenuation_dB";
        public const string NoiseReductionRatio_dB_Per_dBSPL = "NoiseReductionRatio_dB_Per_dBSPL";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MixedMode
{
    public static class MixedModePropertyItemIds
    {
        public const string MixedModeModule = "MixedModeModule";
        public const string MicInputScale_dB = "MicInputScale_dB";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR
{
    public static class WnrPropertyItemIds
    {
        public const string WnrModule = "WnrModule";
        public const string DualMicModeEnabled = "DualMicModeEnabled";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM
{
    public static class DdmPropertyItemIds
    {
        public const string DdmModule = "DdmModule";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM
{
    public static class McadmPropertyItemIds
    {
        public const string McadmModule = "McadmModule";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DFBC
{
    public static class DfbcPropertyItemIds
    {
        public const string DfbcModule = "DfbcModule";
        public const string FastModeAdaptationExponentLimit = "FastModeAdaptationExponentLimit";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA
{
    public static class MdaPropertyItemIds
    {
        public const string MdaModule = "MdaModule";
        public const string MdaData = "MdaData";
    }

    public static class MdaReadActionIds
    {
        public const string Action = "MdaRead";
    }

    public static class MdaWriteActionIds
    {
        public const string Action = "MdaWrite";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MFI
{
    public static class MfiPropertyItemIds
    {
        public const string MfiModule = "MfiModule";
        public const string StreamingDefaultMicLevel_dB = "StreamingDefaultMicLevel_dB";
        public const string PairingVersionIdentifierPart1 = "PairingVersionIdentifierPart1";
        public const string PairingVersionIdentifierPart2 = "PairingVersionIdentifierPart2";
        public const string DeviceSide = "DeviceSide";
        public const string Enabled = "Enabled";
    }

    public static class MfiReadActionIds
    {
        public const string Action = "MfiRead";
    }

    public static class MfiWriteActionIds
    {
        public const string Action = "MfiWrite";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MTS
{
    public static class MtsStimulateActionIds
    {
        public const string Action = "MtsStimulate";
        public const string ReferenceTone_Hz = "ReferenceTone_Hz";
        public const string SecondTone_Hz = "SecondTone_Hz";
        public const string ThirdTone_Hz = "ThirdTone_Hz";
        public const string Duration_ms = "Duration_ms";
        public const string Level_dB = "Level_dB";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging
{
    public static class UsageLoggingPropertyItemIds
    {
        public const string UsageLoggingModule = "UsageLoggingModule";
        public const string ActivationCount = "ActivationCount";
        public const string TotalTime_mins = "TotalTime_mins";
    }

    public static class UsageLoggingReadActionIds
    {
        public const string Action = "UsageLoggingRead";
    }

    public static class UsageLoggingWriteActionIds
    {
        public const string Action = "UsageLoggingWrite";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TelecoilCalibration
{
    public static class TelecoilCalibrationReadActionIds
    {
        public const string Action = "TelecoilCalibrationRead";
    }

    public static class TelecoilCalibrationWriteActionIds
    {
        public const string Action = "TelecoilCalibrationWrite";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts
{
    public static class TuneAlertsPropertyItemIds
    {
        public const string TuneAlertsModule = "TuneAlertsModule";
        public const string Enabled = "Enabled";
        public const string CustomId = "CustomId";
        public const string PowerupRamp = "PowerupRamp";
    }

    public static class TuneAlertsReadHeaderActionIds
    {
        public const string Action = "TuneAlertsReadHeader";
        public const string EventNameToRead = "EventNameToRead";
    }

    public static class TuneAlertsReadConfigActionIds
    {
        public const string Action = "TuneAlertsReadConfig";
    }

    public static class TuneAlertsWriteActionIds
    {
        public const string Action = "TuneAlertsWrite";
        public const string EventNameToWrite = "EventNameToWrite";
    }

    public static class TuneAlertsPlayActionIds
    {
        public const string Action = "TuneAlertsPlay";
        public const string EventNameToPlay = "EventNameToPlay";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsPropertyItemIds
    {
        public const string VoicePromptsModule = "VoicePromptsModule";
        public const string Enabled = "Enabled";
        public const string CustomId = "CustomId";
        public const string Volume_dB = "Volume_dB";
        public const string LowBatteryWarning = "LowBatteryWarning";

        /// <summary>
        /// The prompt of a program slot: "Program" followed by the zero-based slot index.
        /// </summary>
        public static string Program(int zeroBasedIndex) => "Program" + zeroBasedIndex;

        /// <summary>
        /// A prompt for a device event that is not a program (e.g. shutting down).
        /// </summary>
        public static string Custom(int n) => "Custom" + n;
    }

    public static class VoicePromptsGetInfoActionIds
    {
        public const string Action = "VoicePromptsGetInfo";

        public static class Out
        {
            public const string WrittenEvents = "WrittenEvents";
        }
    }

    public static class VoicePromptsReadHeaderActionIds
    {
        public const string Action = "VoicePromptsReadHeader";
        public const string EventNameToRead = "EventNameToRead";
    }

    public static class VoicePromptsReadInputInjectActionIds
    {
        public const string Action = "VoicePromptsReadInputInject";
    }

    public static class VoicePromptsSetEnabledStateActionIds
    {
        public const string Action = "VoicePromptsSetEnabledState";
        public const string EventNameToSetEnabledState = "EventNameToSetEnabledState";
    }

    public static class VoicePromptsSetVolumeActionIds
    {
        public const string Action = "VoicePromptsSetVolume";
        public const string EventNameToSetVolume = "EventNameToSetVolume";
    }

    public static class VoicePromptsWriteActionIds
    {
        public const string Action = "VoicePromptsWrite";
        public const string EventNameToWrite = "EventNameToWrite";
        public const string VoicePromptSamples = "VoicePromptSamples";
    }

    public static class VoicePromptsPlayActionIds
    {
        public const string Action = "VoicePromptsPlay";
        public const string EventNameToPlay = "EventNameToPlay";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VolumeLearning
{
    public static class VolumeLearningReadActionIds
    {
        public const string Action = "VolumeLearningRead";
    }

    public static class VolumeLearningWriteActionIds
    {
        public const string Action = "VolumeLearningWrite";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CASAcclimatisation
{
    public static class CasAcclimatisationReadActionIds
    {
        public const string Action = "CasAcclimatisationRead";
    }

    public static class CasAcclimatisationWriteActionIds
    {
        public const string Action = "CasAcclimatisationWrite";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Standby
{
    public static class StandbyReadActionIds
    {
        public const string Action = "StandbyRead";
    }

    public static class StandbyWriteActionIds
    {
        public const string Action = "StandbyWrite";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.RockerSwitch
{
    public static class RockerSwitchReadActionIds
    {
        public const string Action = "RockerSwitchRead";
    }

    public static class RockerSwitchWriteActionIds
    {
        public const string Action = "RockerSwitchWrite";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DeviceConfig
{
    public static class DeviceConfigReadActionIds
    {
        public const string Action = "DeviceConfigRead";
    }

    public static class DeviceConfigWriteActionIds
    {
        public const string Action = "DeviceConfigWrite";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseQuietLogging
{
    public static class NoiseQuietLoggingWriteActionIds
    {
        public const string Action = "NoiseQuietLoggingWrite";
    }
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.OmniDirectionalLogging
{
    public static class OmniDirectionalLoggingWriteActionIds
    {
        public const string Action = "OmniDirectionalLoggingWrite";
    }
}
