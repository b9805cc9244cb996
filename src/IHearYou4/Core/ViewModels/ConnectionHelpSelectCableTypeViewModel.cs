/*
 * Branch point of the tutorial at 60 percent: the two commands send the user down the ribbon path
 * or the magnet cable path, each starting with its video screen. Back returns to the paired
 * screen, which itself has no back target.
 */
using System;
using System.Windows.Input;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionHelpSelectCableTypeViewModel : BaseConnectionHelpViewModel
    {
        private ICommand _ribbonClicked;
        private ICommand _magnetClicked;

        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialSelectCableTypeScreen;

        public ConnectionHelpSelectCableTypeViewModel(IStringResources stringResources)
            : base(stringResources, 60)
        {
        }

        protected override Type ViewModelForBackButton => typeof(ConnectionHelpBluetoothAndIncusPairedViewModel);

        /// <summary>
        /// Each command is built on first read and cached; neither has a can-execute check, so both
        /// stay enabled.
        /// </summary>
        public ICommand RibbonClicked =>
            this._ribbonClicked ??
            (this._ribbonClicked = new MvxCommand(() => this.ShowViewModel(typeof(ConnectionHelpRibbonVideoViewModel), PrimaryNavigation.ConnectionHelp)));

        public ICommand MagnetClicked =>
            this._magnetClicked ??
            (this._magnetClicked = new MvxCommand(() => this.ShowViewModel(typeof(ConnectionHelpMagnetVideoViewModel), PrimaryNavigation.ConnectionHelp)));
    }
}
