/*
 * Last tutorial screen, with no progress bar because null is passed as the percentage; MoveNext
 * opens HomeViewModel.
 */
using System;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou4.Core.Analytics;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionHelpHAOnHeadViewModel : SequentialConnectionHelpViewModel
    {
        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialHearingAidOnHeadScreen;

        public ConnectionHelpHAOnHeadViewModel(IStringResources stringResources) : base(stringResources, null)
        {

        }

        /// <summary>
        /// Overridden so Home opens in the Sidebar host instead of the ConnectionHelp host that the
        /// other steps use.
        /// </summary>
        protected override PrimaryNavigation HostForNextViewModel => PrimaryNavigation.Sidebar;

        protected override Type ViewModelForBackButton => null; // no back button on this view

        protected override Type NextViewModelInSequence => typeof(HomeViewModel);
    }
}
