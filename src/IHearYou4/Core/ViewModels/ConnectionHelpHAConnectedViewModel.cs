/*
 * Progress step at 100 percent, reached once the hearing aid cables are confirmed; MoveNext goes
 * to the on-head screen, and the null back target disables the back command.
 */
using System;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionHelpHAConnectedViewModel : SequentialConnectionHelpViewModel
    {
        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialHAConnectedScreen;

        public ConnectionHelpHAConnectedViewModel(IStringResources stringResources) : base(stringResources, 100)
        {

        }

        protected override Type NextViewModelInSequence => typeof(ConnectionHelpHAOnHeadViewModel);

        protected override Type ViewModelForBackButton => null; // no back button on this view
    }
}
