/*
 * Magnetic cable video step at 70 percent, entered from cable type selection or when instructions
 * are needed; MoveNext leads to the magnet light-on screen and back to cable type selection.
 */
using System;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionHelpMagnetVideoViewModel : SequentialConnectionHelpViewModel
    {
        public override AnalyticScreenNames ScreenName =>
            AnalyticScreenNames.ConnectionTutorialMagnetCableVideoScreen;

        public ConnectionHelpMagnetVideoViewModel(IStringResources stringResources) : base(stringResources, 70)
        {

        }

        protected override Type ViewModelForBackButton => typeof(ConnectionHelpSelectCableTypeViewModel);

        protected override Type NextViewModelInSequence => typeof(ConnectionHelpMagnetIncusLightOnViewModel);
    }
}
