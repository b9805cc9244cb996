/*
 * Balance and loudness tutorial stages, numbered 0 to 6 in order.
 */
namespace DORRAVEL.IHearYou4.Core.Enums
{
    public enum BalanceLoudnessTutorialState
    {
        /// <summary>
        /// -1 keeps NotRunning outside the 0 to 6 stage range.
        /// </summary>
        NotRunning = -1,
        WelcomeSkipStage = 0,
        ClickPlayAll = 1,
        ListenAllSliders = 2,
        ExplainComfortableBalance = 3,
        ExplainSlider = 4,
        ExplainSave = 5,
        FinishTutorial = 6
    }
}
