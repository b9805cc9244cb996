/*
 * Event arguments pairing a view model with the navigation section it belongs to. Both are set
 * once, and neither is checked for null.
 */
using System;
using DORRAVEL.IHearYou.Core.ViewModel;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou4.Core.Helpers
{
    public class ChildViewChangedEventArgs : EventArgs
    {
        public ChildViewChangedEventArgs(IMvxViewModel viewModel, NavigationViewModel.Section section)
        {
            ViewModel = viewModel;
            Section = section;
        }

        public IMvxViewModel ViewModel { get; }

        public NavigationViewModel.Section Section { get; }
    }
}
