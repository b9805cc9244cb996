/*
 * Display groups for Incus devices: recently used, visible, or other.
 */
namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public enum IncusDisplayGrouping
    {
        Other,
        IsRecentlyUsed,
        IsVisible
    }
}
