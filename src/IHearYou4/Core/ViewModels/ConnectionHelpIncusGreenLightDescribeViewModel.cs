/*
 * Green light step at 20 percent: MoveNext leads to the Bluetooth instruction screen, where the
 * first connection check runs, and back returns to the Incus description.
 */
using System;

using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
	public class ConnectionHelpIncusGreenLightDescribeViewModel : SequentialConnectionHelpViewModel
	{
		public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialIncusGreenLightScreen;

		public ConnectionHelpIncusGreenLightDescribeViewModel(
			IStringResources stringResources) : base(stringResources, 20)
		{
		}

		protected override Type ViewModelForBackButton => typeof(ConnectionHelpIncusDescriptionViewModel);

		protected override Type NextViewModelInSequence => typeof(ConnectionHelpBluetoothInstructionViewModel);
	}
}
