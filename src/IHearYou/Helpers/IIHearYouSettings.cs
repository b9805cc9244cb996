/*
 * App-wide settings: an online backup flag that may be null, and a tech mode flag.
 */
namespace DORRAVEL.IHearYou.Helpers
{
    public interface IIHearYouSettings
    {
        bool? IsOnlineBackupEnabled { get; set; }
        bool IsTechMode { get; set; }
    }
}
