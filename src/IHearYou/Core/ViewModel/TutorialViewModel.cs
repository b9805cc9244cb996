/*
 * Abstract tutorial contract that views bind to: whether a tutorial is running, commands to start
 * or stop it and to step forward or back, and an end-of-tutorial check that subclasses use in
 * their command logic.
 */
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.AdditionalPlatformsInterfaces;
using DORRAVEL.IHearYou4.Core.Background;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public abstract class TutorialViewModel : MvxNotifyPropertyChanged
    {     
        public abstract bool IsTutorialRunning { get; }

        public abstract ICommand ToggleTutorial { get; }

        public abstract ICommand MoveNextTutorialState { get; }

        public abstract ICommand MovePreviousTutorialState { get; }

        protected abstract bool IsEndOfTutorial { get; }
    }
}
