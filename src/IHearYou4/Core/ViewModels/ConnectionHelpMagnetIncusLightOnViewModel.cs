/*
 * Magnetic cable light-on step at 70 percent. ValidateState runs the full check, with instructions
 * leading to the magnet video and a complete connection leading to the connected screen. NoCommand
 * moves on to the cable flip screen, and back returns to the magnet video.
 */
using System;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Models;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionHelpMagnetIncusLightOnViewModel : HearingAidStateValidationConnectionHelpViewModel
    {
        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialMagnetCableIncusLightOnScreen;

        protected override Type ViewModelForBackButton => typeof(ConnectionHelpMagnetVideoViewModel);

        protected override Type ViewModelForNoCommand => typeof(ConnectionHelpMagnetCableFlipViewModel);

        protected override Type ViewModelForInstructionsRequired => typeof(ConnectionHelpMagnetVideoViewModel);

        protected override Type ViewModelForConnectionComplete => typeof(ConnectionHelpHAConnectedViewModel);

        public ConnectionHelpMagnetIncusLightOnViewModel(ConnectionModel connectionModel, IDialogPresenter dialogPresenter, IStringResources stringResources)
            : base(connectionModel, dialogPresenter, stringResources, 70)
        {

        }
    }
}
