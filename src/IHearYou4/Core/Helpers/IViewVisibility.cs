/*
 * Lets a view be told that it is hiding.
 */
namespace DORRAVEL.IHearYou4.Core.Helpers
{
    public interface IViewVisibility
    {
        void ViewIsHiding();
    }
}
