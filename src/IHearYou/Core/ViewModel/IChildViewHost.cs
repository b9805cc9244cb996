/*
 * A host that shows child view model requests, can close itself, and reports its navigation type.
 */
using DORRAVEL.IHearYou.Core.Enums;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public interface IChildViewHost
    {
        void Show(MvxViewModelRequest request);
        void CloseHost();

        PrimaryNavigation NavigationType { get; }
    }
}
