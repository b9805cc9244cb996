/*
 * Magnetic cable flip step at 70 percent. ValidateState runs the full Bluetooth, Incus and cable
 * check, sending the user to the magnet video when instructions are asked for and to the connected
 * screen when the connection is complete. NoCommand also leads to the magnet video, and back
 * returns to the light-on screen.
 */
using System;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Models;
using MvvmCross.Core.ViewModels;

using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Helpers;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionHelpMagnetCableFlipViewModel : HearingAidStateValidationConnectionHelpViewModel
    {
        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialMagneticCableFlipScreen;

        protected override Type ViewModelForBackButton => typeof(ConnectionHelpMagnetIncusLightOnViewModel);

        protected override Type ViewModelForNoCommand => typeof(ConnectionHelpMagnetVideoViewModel);

        protected override Type ViewModelForInstructionsRequired => typeof(ConnectionHelpMagnetVideoViewModel);

        protected override Type ViewModelForConnectionComplete => typeof(ConnectionHelpHAConnectedViewModel);

        public ConnectionHelpMagnetCableFlipViewModel(ConnectionModel connectionModel, IDialogPresenter dialogPresenter, IStringResources stringResources)
            : base(connectionModel, dialogPresenter, stringResources, 70)
        {
            
        }
    }
}
