/*
 * Analytics event for the getting-started screen; GetStartedClicked is its only value.
 */
using DORRAVEL.IHearYou.Core.Analytics;
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.Base;
using DORRAVEL.IHearYou.Core.ViewModels;
using DORRAVEL.IHearYou.Helpers;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    enum GettingStartedEvents
    {
        GetStartedClicked
    }
}
