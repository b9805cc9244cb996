/*
 * Contract for device-wide settings: startup delay, volume range, beep and voice prompt levels,
 * voice prompt list, streaming support and the MFI mic level.
 */
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.Base;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.InfoPredict.Platform.Core;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    public interface IGlobalSettingsViewModel
    {
        /// <summary>
        /// A read-only int lower bound for the decimal StartupDelay, which C# widens to decimal
        /// when the two are compared.
        /// </summary>
        int MinimumStartupDelay { get; }
        decimal StartupDelay { get; set; }
        int VoicePromptLevel { get; set; }
        int VolumeMaximum { get; set; }
        int VolumeMinimum { get; set; }
        int ProgramBeepLevel { get; set; }
        /// <summary>
        /// Nullable, unlike the other levels, so null is a valid value that readers must handle.
        /// </summary>
        int? TuneAlertLevel { get; set; }
        int GeneralBeepLevel { get; set; }
        bool IsVoicePromptModuleAvailable { get; }
        bool IsAvailable { get; }
        System.Collections.Generic.IEnumerable<string> VoicePrompts { get; }
        bool SupportsStreaming { get; }
        decimal MFIMicLevel { get; set; }
    }
}
