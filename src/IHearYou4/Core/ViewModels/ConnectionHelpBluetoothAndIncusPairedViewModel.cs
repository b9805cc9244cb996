/*
 * Paired-confirmation step at 50 percent progress: MoveNext continues to cable type selection, and
 * the null back type keeps the back command from executing, so the user can't return to the
 * Bluetooth check.
 */
using System;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionHelpBluetoothAndIncusPairedViewModel : SequentialConnectionHelpViewModel
    {
        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialBluetoothAndIncusPairedScreen;

        public ConnectionHelpBluetoothAndIncusPairedViewModel(IStringResources stringResources) : base(stringResources, 50)
        {
        }

        protected override Type ViewModelForBackButton => null; // No back button on this view

        protected override Type NextViewModelInSequence => typeof(ConnectionHelpSelectCableTypeViewModel);
    }
}
