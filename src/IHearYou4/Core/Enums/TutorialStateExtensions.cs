/*
 * Treats any non-negative tutorial state value as a running tutorial.
 */
namespace DORRAVEL.IHearYou4.Core.Enums
{
    public static class TutorialStateExtensions
    {
        public static bool IsTutorialRunning(this BalanceLoudnessTutorialState state)
        {
            return state >= 0;
        }
    }
}
