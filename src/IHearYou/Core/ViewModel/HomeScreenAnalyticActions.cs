/*
 * Analytics action names for the home screen: connect and disconnect, program changes, detection
 * results for hearing aids and Incus, battery warnings, wrong-aid choices, tutorial launches and
 * Incus updates.
 */
using DORRAVEL.IHearYou.Core.Analytics;
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.Base;
using DORRAVEL.IHearYou.Core.ViewModels;
using DORRAVEL.IHearYou.Core.ViewModels.Tutorials;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.InfoPredict.Platform;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    /// <summary>
    /// Public, unlike most analytics enums here, so code outside this assembly may log these
    /// actions.
    /// </summary>
    public enum HomeScreenAnalyticActions
    {
        ConnectClicked,
        DisconnectClicked,
        ChangeProgram,
        NumberOfPrograms,
        HAwrongConnected,
        NoHAfound,
        NoIncusFound,
        ModelConnected,
        NoOfHAsConnected,
        AccidentalDisconnect,
        IncusBatteryLow,
        ContinueClickedForWrongHAConnected,
        DisconnectClickedForWrongHAConnected,
        ConnectionTutorialClicked,
        BalanceLoudnessTutorialClicked,
        IncusUpdated
    }
}
