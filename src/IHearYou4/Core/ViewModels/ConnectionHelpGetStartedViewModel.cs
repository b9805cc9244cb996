/*
 * Opening step of the connection tutorial: MoveNext goes to the Incus description screen, and with
 * no back target the back command is disabled.
 */
using System;
using System.Windows.Input;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionHelpGetStartedViewModel : BaseConnectionHelpViewModel
    {
        private ICommand _moveNext;

        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.ConnectionTutorialGetStartedScreen;

        /// <summary>
        /// Passing 0 rather than null keeps the progress bar visible at zero percent.
        /// </summary>
        public ConnectionHelpGetStartedViewModel(
            IStringResources stringResources)
            : base(stringResources, 0)
        {

        }

        public ICommand MoveNext =>
            this._moveNext ??
            (this._moveNext = new MvxCommand(() => this.ShowViewModel(typeof(ConnectionHelpIncusDescriptionViewModel), PrimaryNavigation.ConnectionHelp)));

        protected override Type ViewModelForBackButton => null; // is first view no back button
    }
}
