/*
 * Lets IChildViewHost instances register with and deregister from a custom presenter.
 */
using MvvmCross.Core.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Core;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public interface ICustomPresenter
    {
        void RegisterHost(IChildViewHost host);
        void DeRegisterHost(IChildViewHost host);
    }
}
