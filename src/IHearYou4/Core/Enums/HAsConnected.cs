/*
 * Which hearing aids are connected: none, left, right or both.
 */
namespace DORRAVEL.IHearYou4.Core.Enums
{
    public enum HAsConnected
    {
        None,
        OnlyLeft,
        OnlyRight,
        Both
    }
}
