/*
 * Base view model for the connection-help screens. It derives the progress bar values from an
 * optional percentage and offers a back command that navigates to a type chosen by the subclass.
 * It also turns state events from an IncusConnectionChecker into IsLoading and LoadingMessage. A
 * subclass calls CreateAndBindConnectionChecker in its constructor to get a checker already wired
 * to these properties.
 */
using System;
using System.Windows.Input;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Models;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public abstract class BaseConnectionHelpViewModel : DorravelViewModel
    {
        private string _loadingMessage = string.Empty;
        private ICommand _moveBack;
        private bool _isLoading;

        /// <summary>
        /// Returning null disables the back command, because BackButtonAllowed and the command's
        /// can-execute check both test this type for null.
        /// </summary>
        protected abstract Type ViewModelForBackButton { get; }

        public int ProgressPercentage { get; }

        public bool ProgressBarVisible { get; }

        public bool BackButtonAllowed => ViewModelForBackButton != null;

        /// <summary>
        /// Created on first read and cached, so bindings see the same command instance; navigation
        /// stays inside the ConnectionHelp host.
        /// </summary>
        public ICommand MoveBack =>
            this._moveBack ??
            (this._moveBack = new MvxCommand(() => this.ShowViewModel(this.ViewModelForBackButton, PrimaryNavigation.ConnectionHelp), () => this.BackButtonAllowed));

        public bool IsLoading
        {
            get => this._isLoading;

            // The setter raises PropertyChanged so bound loading indicators refresh; only the
            // checker handler below changes this value.
            private set
            {
                this._isLoading = value;
                this.RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public string LoadingMessage
        {
            get => this._loadingMessage;

            private set
            {
                this._loadingMessage = value;
                this.RaisePropertyChanged(nameof(LoadingMessage));
            }
        }

        internal BaseConnectionHelpViewModel(
            IStringResources stringResources,
            int? progressPercentage) : base(stringResources)
        {
            // Progress is not always available so two wayes are suiting to expose this
            // If it has a value => progress bar is visible
            // If not => stackpanel on screen bottom is not placed

            this.ProgressPercentage = progressPercentage ?? 0;
            // For example, null gives percentage 0 with the bar hidden, while 30 gives 30 with the
            // bar shown; an explicit 0 still shows the bar.
            this.ProgressBarVisible = progressPercentage.HasValue;
        }

        protected IncusConnectionChecker CreateAndBindConnectionChecker(
            ConnectionModel connectionModel,
            IDialogPresenter dialogPresenter,
            IStringResources stringResources)
        {
            var checker = new IncusConnectionChecker(
                connectionModel,
                dialogPresenter,
                stringResources);

            // The handler delegate keeps a reference to this view model for as long as the checker
            // holds it, and the checker's Dispose drops it.
            checker.StateChanged += this.ConnectionChecker_OnStateChanged;

            return checker;
        }

        private void ConnectionChecker_OnStateChanged(
            object sender,
            ConnectionStateChangedEventArgs e)
        {
            // Checking states set the message before IsLoading turns true, and finishing states
            // clear IsLoading before emptying the message, so the message is in place whenever
            // loading is on; states not listed are ignored.
            switch (e.CurrentState)
            {
                default:
                    break;

                case ConnectionState.NotStarted:
                    this.IsLoading = false;
                    this.LoadingMessage = string.Empty;
                    break;

                case ConnectionState.CheckingBluetooth:
                    this.LoadingMessage = this.StringResources.TutorialBluetoothLoading;
                    this.IsLoading = true;
                    break;

                case ConnectionState.CheckingIncusConnection:
                    this.LoadingMessage = this.StringResources.TutorialIncusLoading;
                    this.IsLoading = true;
                    break;

                case ConnectionState.CheckingHearingAids:
                    this.LoadingMessage = this.StringResources.TutorialHeardingAidLoading;
                    this.IsLoading = true;
                    break;

                case ConnectionState.DoneChecking:
                    this.IsLoading = false;
                    this.LoadingMessage = string.Empty;
                    break;
            }
        }
    }
}
