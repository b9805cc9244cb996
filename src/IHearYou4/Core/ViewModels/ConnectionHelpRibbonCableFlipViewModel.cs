/*
 * Ribbon cable flip step at 70 percent. ValidateState runs the Bluetooth, Incus and cable check
 * and opens the ribbon video if instructions are requested or the connected screen if the
 * connection is complete; other results keep the user here. NoCommand returns to the ribbon video,
 * and back goes to the ribbon light-on screen.
 */
using System;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Models;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionHelpRibbonCableFlipViewModel : HearingAidStateValidationConnectionHelpViewModel
    {
        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialRibbonCableFlipScreen;

        protected override Type ViewModelForBackButton => typeof(ConnectionHelpRibbonIncusLightOnViewModel);

        protected override Type ViewModelForNoCommand => typeof(ConnectionHelpRibbonVideoViewModel);

        protected override Type ViewModelForInstructionsRequired => typeof(ConnectionHelpRibbonVideoViewModel);

        protected override Type ViewModelForConnectionComplete => typeof(ConnectionHelpHAConnectedViewModel);

        public ConnectionHelpRibbonCableFlipViewModel(
            ConnectionModel connectionModel,
            IDialogPresenter dialogPresenter,
            IStringResources stringResources)
            : base(connectionModel, dialogPresenter, stringResources, 70)
        {
            
        }
    }
}
