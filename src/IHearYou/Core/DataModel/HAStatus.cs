/*
 * Three status values; Unknown is zero, so an unset field holds it.
 */
namespace DORRAVEL.IHearYou.Core.DataModel
{
    public enum HAStatus
    {
        Unknown,
        Active,
        Mute
    }
}
