/*
 * Ribbon cable light-on step at 70 percent. ValidateState runs the full check, opening the ribbon
 * video for instructions or the connected screen when the connection is complete. NoCommand moves
 * to the ribbon cable flip screen, mirroring the magnet branch, and back returns to the ribbon
 * video.
 */
using System;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Models;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
	public class ConnectionHelpRibbonIncusLightOnViewModel : HearingAidStateValidationConnectionHelpViewModel
	{
		public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialRibbonIncusLightOnScreen;

		protected override Type ViewModelForBackButton => typeof(ConnectionHelpRibbonVideoViewModel);

		protected override Type ViewModelForNoCommand => typeof(ConnectionHelpRibbonCableFlipViewModel);

		protected override Type ViewModelForInstructionsRequired => typeof(ConnectionHelpRibbonVideoViewModel);

		protected override Type ViewModelForConnectionComplete => typeof(ConnectionHelpHAConnectedViewModel);

		public ConnectionHelpRibbonIncusLightOnViewModel(
			ConnectionModel connectionModel,
			IDialogPresenter dialogPresenter,
			IStringResources stringResources)
			: base(connectionModel, dialogPresenter, stringResources, 70)
		{

		}
	}
}
