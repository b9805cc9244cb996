/*
 * Runtime environment: production or development.
 */
namespace DORRAVEL.IHearYou4.Core.Helpers
{
    public enum RuntimeEnvironment
    {
        Production,
        Development
    }
}
