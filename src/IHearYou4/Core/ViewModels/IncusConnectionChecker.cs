/*
 * Checks, in order, that Bluetooth is on, that an Incus is available, and how many cables report
 * as connected, raising StateChanged before each stage and DoneChecking once finished. A failing
 * stage shows a dialog, sends an analytics event and returns Notified, which stops the later
 * stages. CanIncusReadyToBeUsed runs only the first two stages, while CanHearingAidBeDetected adds
 * the cable count when those two succeed.
 */
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Models;
using audEar = DORRAVEL.audEar;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using DORRAVEL.IHearYou.Core.Helpers;

    /// <summary>
    /// Could be use to iterate over the diffrent Incus states and return the state of the flow using <see cref="UserState"/>
    /// </summary>
    public class IncusConnectionChecker : IDisposable
    {
        private readonly IDialogPresenter dialogPresenter;
        private readonly IStringResources stringResources;
        private readonly ConnectionModel connectionModel;

        /// <summary>
        /// A public delegate field rather than an event, so subscribers attach with += and Dispose
        /// can clear it by assigning null.
        /// </summary>
        public EventHandler<ConnectionStateChangedEventArgs> StateChanged;

        public IncusConnectionChecker(
            ConnectionModel connectionModel,
            IDialogPresenter dialogPresenter,
            IStringResources stringResources)
        {
            this.connectionModel = connectionModel;
            this.dialogPresenter = dialogPresenter;
            this.stringResources = stringResources;
        }

        /// <summary>
        /// DoneChecking is raised whatever the returned state, so a bound view model leaves its
        /// loading state after this call.
        /// </summary>
        public async Task<UserState> CanIncusReadyToBeUsed()
        {
            var state = await IncusReadyToBeUsed();
            StateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(ConnectionState.DoneChecking));
            return state;
        }

        /// <summary>
        /// Every return path raises DoneChecking; when Bluetooth or the Incus check fails the
        /// result is Notified, since those failures already showed their dialog.
        /// </summary>
        public async Task<UserState> CanHearingAidBeDetected()
        {
            if (await IncusReadyToBeUsed() == UserState.ConnectionComplete)
            {
                var state = await IsIncusCablesConnected();
                StateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(ConnectionState.DoneChecking));
                return state;
            }

            StateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(ConnectionState.DoneChecking));
            return UserState.Notified;
        }

        /// <summary>
        /// Returns ConnectionComplete only when both Bluetooth and the Incus check pass; otherwise
        /// it returns the Notified result of the check that failed.
        /// </summary>
        private async Task < UserState> IncusReadyToBeUsed()
        {
            var bluetoothState = IsBluetoothTurnedOn();

            if (bluetoothState == UserState.ConnectionComplete)
            {
                return await IsIncusConnected();
            }
            else
            {
                return bluetoothState;
            }
        }

        private UserState IsBluetoothTurnedOn()
        {
            // Raised before the synchronous Bluetooth test so listeners switch to the Bluetooth
            // loading message first.
            StateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(ConnectionState.CheckingBluetooth));

            if (!this.connectionModel.IsBluetoothTurnedOn)
            {
                //Analytics
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, IncusCheckerAnalyticsEvent.BlueoothOffDetected.ToString());

                // Nothing here waits on this dialog's result; the method returns Notified directly
                // after showing it.
                this.dialogPresenter.ShowDialogTurnOnBluetoothSettings(
                    this.stringResources.TutorialAlertMessageBluetoothOffTitle,
                    this.stringResources.TutorialAlertMessageBluetoothOffDescription);

                return UserState.Notified;
            }

            //Analytics
            AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, IncusCheckerAnalyticsEvent.BluetoothOnDetected.ToString());

            return UserState.ConnectionComplete;
        }

        private async Task<UserState> IsIncusConnected()
        {
            StateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(ConnectionState.CheckingIncusConnection));
            var incus = await this.connectionModel.GetAvailableIncusAsync();

            // A null result from GetAvailableIncusAsync is treated as no Incus found.
            if (incus== null)
            {
                //Analytics
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, IncusCheckerAnalyticsEvent.IncusNotDetected.ToString());

                this.dialogPresenter.ShowDialog(
                    this.stringResources.TutorialAlertMessageIncusNotFoundTitle,
                    this.stringResources.TutorialAlertMessageIncusNotFoundDescription);

                return UserState.Notified;
            }


            //Analytics
            AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, IncusCheckerAnalyticsEvent.IncusPairedDetected.ToString());
            return UserState.ConnectionComplete;
        }

        private async Task<UserState> IsIncusCablesConnected()
        {
            StateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(ConnectionState.CheckingHearingAids));
            var connectedCables = await this.connectionModel.GetConnectedCablesAsync();

            // Maps the cable count to a result: 0 shows the no-hearing-aid dialog, 1 lets the user
            // choose, 2 counts as complete, and any higher count returns Notified without a dialog
            // or analytics event.
            switch (connectedCables.Count())
            {
                case 0:
                //Analytics
                    AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, IncusCheckerAnalyticsEvent.NoHearingAidDetected.ToString());
                    return await this.ShowNoHearingAidsAlert();

                case 1:
                    //Analytics
                    AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, IncusCheckerAnalyticsEvent.OneHearingAidDetected.ToString());
                    return await this.IsOneHearingAidEnough();

                case 2:
                    //Analytics
                    AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, IncusCheckerAnalyticsEvent.HearingAidPairDetected.ToString());
                    return UserState.ConnectionComplete;

                default:
                    return UserState.Notified;
            }
        }

        /// <summary>
        /// Returns the dialog's own Task, which receives two label and UserState pairs:
        /// Instructions with InstructionsRequired, and Continue with ConnectionComplete.
        /// </summary>
        private Task<UserState> IsOneHearingAidEnough()
        {
            return dialogPresenter.ShowDialog(
                this.stringResources.TutorialAlertMessageOneSideDetectedTitle,
                this.stringResources.TutorialAlertMessageOneSideDetectedDescription,
                Tuple.Create(this.stringResources.Instructions, UserState.InstructionsRequired),
                Tuple.Create(stringResources.Continue, UserState.ConnectionComplete));
        }

        /// <summary>
        /// Same dialog shape as above, but the second choice, Ok, is paired with Notified, so
        /// choosing it leaves the validating screen where it is.
        /// </summary>
        private Task<UserState> ShowNoHearingAidsAlert()
        {
            return dialogPresenter.ShowDialog(
                this.stringResources.TutorialAlertMessageHearingAidsNotFoundTitle,
                this.stringResources.TutorialAlertMessageHearingAidsNotFoundDescription,
                Tuple.Create(this.stringResources.Instructions, UserState.InstructionsRequired),
                Tuple.Create(this.stringResources.Ok, UserState.Notified));
        }

        public void Dispose()
        {
            // Drops all subscribers, so a view model bound through CreateAndBindConnectionChecker
            // no longer receives state updates.
            StateChanged = null;
        }
    }
}
