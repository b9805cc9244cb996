/*
 * Returns the file path of the audiogram for a given source.
 */
namespace DORRAVEL.IHearYou.Helpers
{
    public interface IAudiogramProvider
    {
        string GetFilePathForAudiogram(AudiogramSource source);
    }
}
