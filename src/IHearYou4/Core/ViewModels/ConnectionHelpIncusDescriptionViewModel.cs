/*
 * Incus description step at 10 percent progress in the linear part of the tutorial: MoveNext leads
 * to the green light screen, and back returns to the get-started screen.
 */
using System;

using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionHelpIncusDescriptionViewModel : SequentialConnectionHelpViewModel
    {
        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialIncusDescribeScreen;

        public ConnectionHelpIncusDescriptionViewModel(
            IStringResources stringResources) : base(stringResources, 10)
        {
        }

        protected override Type ViewModelForBackButton => typeof(ConnectionHelpGetStartedViewModel);

        protected override Type NextViewModelInSequence => typeof(ConnectionHelpIncusGreenLightDescribeViewModel);
    }
}
