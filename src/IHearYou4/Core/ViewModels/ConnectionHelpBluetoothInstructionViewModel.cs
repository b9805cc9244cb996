/*
 * Bluetooth instruction step at 30 percent. MoveNext runs the checker's Bluetooth-then-Incus
 * check, and only a ConnectionComplete result moves on to the paired screen, while the checker's
 * state events drive the loading display. Back returns to the green light screen.
 */
using System;
using System.Windows.Input;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Models;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionHelpBluetoothInstructionViewModel : BaseConnectionHelpViewModel
    {
        private readonly IncusConnectionChecker connectionChecker;
        private ICommand _moveNext;

        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialBluetoothInstructionScreen;

        public ICommand MoveNext =>
            this._moveNext ??
            (this._moveNext = new MvxCommand(async () => await this.CheckIncusConnection()));

        protected override Type ViewModelForBackButton => typeof(ConnectionHelpIncusGreenLightDescribeViewModel);

        public ConnectionHelpBluetoothInstructionViewModel(
            ConnectionModel connectionModel,
            IDialogPresenter dialogPresenter,
            IStringResources stringResources)
            : base(stringResources, 30)
        {
            // Built once per view model; the bound handler updates IsLoading and LoadingMessage
            // while the check runs.
            this.connectionChecker = this.CreateAndBindConnectionChecker(
                connectionModel,
                dialogPresenter,
                stringResources);
        }

        private async System.Threading.Tasks.Task CheckIncusConnection()
        {
            var userState = await this.connectionChecker.CanIncusReadyToBeUsed();

            // A Notified result means the checker already showed a Bluetooth-off or
            // Incus-not-found dialog, so the user stays on this screen to retry.
            if (userState == UserState.ConnectionComplete)
            {
                this.ShowViewModel(typeof(ConnectionHelpBluetoothAndIncusPairedViewModel), PrimaryNavigation.ConnectionHelp);
            }
        }
    }
}
