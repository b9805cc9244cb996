/*
 * Analytics action names for the volume screen: increase, decrease and mute.
 */
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.InfoPredict.Platform.Core.Actions;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.InfoPredict.Platform.Core;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.Base;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    enum VolumeScreen
    {
        VolumeIncrease,
        VolumeDecrease,
        VolumeMute
    }
}
