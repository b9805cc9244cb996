namespace DORRAVEL.IHearYou.Core.ViewModel
{
    using DORRAVEL.IHearYou4.Core;
    using System;
    using DORRAVEL.IHearYou.Core.Enums;
    using DORRAVEL.IHearYou.Core.Helpers;
    using DORRAVEL.IHearYou4.Core.Analytics;
    using MvvmCross.Core.ViewModels;
    using DORRAVEL.IHearYou4.Core.Helpers;

    /// <summary>
    /// View model that is shared across all screens (main, adjustment, frequency, professional)
    /// </summary>
    public class DorravelViewModel : MvxViewModel, IAnalyticView
    {
        // define default menu title in the derived class otherwise it does not display
        public virtual string MenuTitle { get; } = string.Empty;

        public virtual AnalyticScreenNames ScreenName { get; }

        public IStringResources StringResources { get; }

        protected DorravelViewModel(IStringResources stringResources)
        {
            StringResources = stringResources;
        }

        protected void ShowViewModel(Type viewModelToShow, PrimaryNavigation navigation, IMvxBundle parameterBundle = null)
        {
            // Navigation goes through DORRAVELBundle so the destination receives the chosen
            // primary navigation along with any extra parameters.
            base.ShowViewModel(viewModelToShow, DORRAVELBundle.GetBundle(navigation, parameterBundle), null, null);
        }

        /// <summary>
        /// Sealed so subclasses cannot add their own saved state; only the base class state is
        /// kept.
        /// </summary>
        protected sealed override void SaveStateToBundle(IMvxBundle bundle)
        {
            // Base state not available to DORRAVEL view models, use base class object(s)
            base.SaveStateToBundle(bundle);
        }
    }
}
