/*
 * Analytics action names for the setup screen: setup and wipe, audiogram imports from three
 * sources, telecoil creation, past settings, and SPT import, quality and clearing per ear.
 */
using DORRAVEL.InfoPredict.Platform.Audiograms;
using DORRAVEL.InfoPredict.Platform.Core;
using DORRAVEL.IHearYou.Core.Analytics;
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings;
using DORRAVEL.IHearYou.Core.ViewModel.Base;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.InfoPredict.Platform.DataSyncers;
using DORRAVEL.InfoPredict.Platform.EulearCore;
using TorreVik.Eulear.EulearApi;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    /// <summary>
    /// No access modifier, so it is internal to this assembly.
    /// </summary>
    enum SetupAnalyticActions
    {
        SetupClicked,
        WipeClicked,
        MedrxAudiogramClicked,
        OtovationAudiogramClicked,
        UnityAudiogramClicked,
        CreateTelecoilUpdated,
        PastSettingsAdded,
        PastSettingsRemoved,
        ImportSPTClicked,
        SPTImported,
        SPTUnreliableForFitting,
        SPTAided,
        SingleEarSPTAdded,
        LeftSPTCleared,
        RightSPTCleared,
    }
}
