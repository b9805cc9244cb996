/*
 * Analytics action names for the program switch screen: adding, removing and activating a program.
 */
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.InfoPredict.Platform.Core;
using DORRAVEL.InfoPredict.Platform.Core.Actions;
using DORRAVEL.InfoPredict.Platform.Core.GraphHelpers;
using DORRAVEL.InfoPredict.Platform.UserDetectionOfProfiles;
using MvvmCross.Core.Platform;
using MvvmCross.Platform.Platform;
using DORRAVEL.IHearYou.Core.Analytics;
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.Base;
using MvvmCross.Platform;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    /// <summary>
    /// Declared without a modifier, so it is internal to this assembly; 'ActivateProgram' mirrors
    /// ProgramActionState.Activate.
    /// </summary>
    enum SwitchProgramScreen
    {
        AddProgram,
        RemoveProgram,
        ActivateProgram
    }
}
