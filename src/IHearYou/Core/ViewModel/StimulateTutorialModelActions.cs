/*
 * Analytics actions for a tutorial: start, end, step forward, step back and state update.
 */
using DORRAVEL.InfoPredict.Platform.Core.Actions;
using DORRAVEL.IHearYou4.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    enum StimulateTutorialModelActions
    {
        TutorialStarted,
        TutorialEnded,
        TutorialMovedNextState,
        TutorialMovedPreviousState,
        TutorialStateUpdated
    }
}
