/*
 * Analytics action names for the balance and loudness screen: playback, ear switching and muting,
 * slider changes, saving, and tutorial toggling, stepping and closing.
 */
using DORRAVEL.InfoPredict.Platform.Core.Actions;
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.Base;
using DORRAVEL.InfoPredict.Platform;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using DORRAVEL.IHearYou.Core.ViewModel.Tutorials;
using MvvmCross.Core.Platform;
using DORRAVEL.InfoPredict.Platform.DataSyncers;
using DORRAVEL.InfoPredict.Platform.Core;
using DORRAVEL.IHearYou.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    /// <summary>
    /// Declared without a modifier, so only code in this assembly can log these actions.
    /// </summary>
    enum BalanceLoudnessScreenAction
    {
        PlayClicked,
        ToggleEar,
        SliderUpdated,
        ToggleEarMute,
        TutorialToggled,
        SlidersDoneListening,
        SaveSliders,
        SaveDone,
        TutorialMovedNextStage,
        TutorialMovedPreviousStage,
        BalanceLoudnessTutorialClosed
    }
}
