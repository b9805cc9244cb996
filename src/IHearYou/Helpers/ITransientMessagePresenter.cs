/*
 * Shows a brief message given as one string.
 */
namespace DORRAVEL.IHearYou.Helpers
{
    public interface ITransientMessagePresenter
    {
        void ShowDialog(string msg);
    }
}
