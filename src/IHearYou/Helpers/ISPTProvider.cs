/*
 * Supplies one string that holds either an SPT URL or a result key.
 */
namespace DORRAVEL.IHearYou.Helpers
{
    public interface ISPTProvider
    {
        string GetSPTUrlOrResultKey();
    }
}
