/*
 * Host view model contract with a single call that sets up its base child.
 */
namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public interface IHostViewModel
    {
        void SetupBaseChild();
    }
}
