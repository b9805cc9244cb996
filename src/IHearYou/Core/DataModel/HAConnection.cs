/*
 * Three connection states; Unknown is zero, so an unset field holds it.
 */
namespace DORRAVEL.IHearYou.Core.DataModel
{
    public enum HAConnection
    {
        Unknown,
        Disconnected,
        Connected
    }
}
