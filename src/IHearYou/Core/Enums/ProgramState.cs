/*
 * Four program states; Unavailable is zero and so is the default value.
 */
namespace DORRAVEL.IHearYou.Core.Enums
{
    public enum ProgramState
    {
        Unavailable,
        Transitioning,
        NotSelected,
        Selected
    }
}
