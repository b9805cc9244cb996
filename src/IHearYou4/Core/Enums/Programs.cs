/*
 * An enum used to hold program and profile constants; cast members to int to use the numbers.
 */
namespace DORRAVEL.IHearYou4.Core.Enums
{
    public enum Programs
    {
        FirstProfile = 0,
        FirstProgram = 1,
        NumberPrograms = 4,
        NumberProfiles = 3,
    }
}
