/*
 * The three audiogram sources a file path can be requested for.
 */
namespace DORRAVEL.IHearYou.Helpers
{
    public enum AudiogramSource
    {
        Unity,
        Medrx,
        Otovation
    }
}
