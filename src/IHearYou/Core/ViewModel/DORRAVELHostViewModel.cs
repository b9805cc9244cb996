/*
 * Gives a host screen a child view model type, read from its navigation parameters, and lets it
 * switch to other children later. InitFromBundle reads a type name stored under the "MvxViewModel"
 * key and keeps the whole bundle. SetupBaseChild must then be called exactly once to announce that
 * first child. It and later switches go through HostNewChildViewModel, which records the type and
 * calls the OnViewModelChanged hook that subclasses override.
 */
using DORRAVEL.IHearYou4.Core;
namespace DORRAVEL.IHearYou.Core.ViewModel
{
    using System;
    using MvvmCross.Core.ViewModels;
    using DORRAVEL.IHearYou.Helpers;
    using DORRAVEL.IHearYou.Core.DataModel;
    using DORRAVEL.IHearYou.Core.Helpers;
    using DORRAVEL.IHearYou4.Core.Analytics;

    public abstract class DORRAVELHostViewModel : DorravelHearingAidViewModel,  IHostViewModel
    {
        /// <summary>
        /// This is used by child classes for initialisation and possession different to <see cref="IHostViewModel.HostParameters"/>
        /// </summary>
        protected IMvxBundle HostParameters;

        public sealed override AnalyticScreenNames ScreenName => AnalyticScreenNames.UnknownScreen;

        protected Type ChildViewModel { get; private set; }

        private bool childSetupCalled = false;

        public DORRAVELHostViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources) : base(data, taskDoer, dialogPresenter, stringResources) { }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            // need to do this check
            base.InitFromBundle(parameters);

            if (parameters != null)
            {
                // The key can be missing, and Type.GetType returns null for a name it cannot
                // resolve. In either case ChildViewModel is null here.
                if (parameters.Data.TryGetValue("MvxViewModel", out string typeName))
                {
                    ChildViewModel = Type.GetType(typeName);
                }
            }
            // The bundle is stored even when it is null, so subclasses reading HostParameters must
            // check for that.
            HostParameters = parameters;
        }

        public void SetupBaseChild()
        {
            // A second call throws instead of announcing the first child again over a child chosen
            // later.
            if (this.childSetupCalled)
            {
                throw new InvalidOperationException("Setup Base child should only be called once.");
            }
            this.childSetupCalled = true;

            // Passes the type read in InitFromBundle. It is null when no type name was found or
            // resolved.
            HostNewChildViewModel(ChildViewModel);
        }

        protected void HostNewChildViewModel(Type newViewModelDisplayed)
        {
            ChildViewModel = newViewModelDisplayed;
            OnViewModelChanged(ChildViewModel);
        }

        /// <summary>
        /// Invoked inside <see cref="HostNewChildViewModel(Type)"/>
        /// </summary>
        /// <param name="changedViewModel">the view model type that is being changed to</param>
        protected virtual void OnViewModelChanged(Type changedViewModel) { }
    }
}
