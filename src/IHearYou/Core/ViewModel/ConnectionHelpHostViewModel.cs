/*
 * Hosts the connection-help screens. Whenever the hosted view model changes, it is shown under
 * ConnectionHelp navigation with the host's parameters. CloseTutorial leaves this flow for the
 * home screen.
 */
using System;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.Exceptions;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.Logger;
using MvvmCross.Core;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class ConnectionHelpHostViewModel : DORRAVELHostViewModel
    {
        public ConnectionHelpHostViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources)
            : base(data, taskDoer, dialogPresenter, stringResources)
        {
            
        }

        protected override void OnViewModelChanged(Type changedViewModel)
        {
            base.OnViewModelChanged(changedViewModel);
            // Base handling runs first, then the new view model is shown with HostParameters
            // passed along.
            this.ShowViewModel(changedViewModel, PrimaryNavigation.ConnectionHelp, this.HostParameters);
        }

        public System.Windows.Input.ICommand CloseTutorial
        {
            get
            {
                // Created on first access and reused; it shows HomeViewModel under Sidebar
                // navigation with no parameters.
                this.closeTutorial = this.closeTutorial ?? new MvxCommand(
                    () =>
                    {
                        this.ShowViewModel(typeof(HomeViewModel), PrimaryNavigation.Sidebar, null);
                    }
                );

                return this.closeTutorial;
            }
        }
        private System.Windows.Input.ICommand closeTutorial;
    }
}
