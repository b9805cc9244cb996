/*
 * Each test drives a connected HostSession through screen commands typed as "go Screen", "set
 * Property value" and "run Command", then checks either the actions sent to the left aid's cable
 * or the hearing-aid data and view-model state left behind.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DORRAVEL.Comms;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou4.Core.Enums;
using TorreVik.Eulear.Simulation;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>Balance loudness and its tutorial, run as a user would from the host.</summary>
    public class BalanceLoudnessTests
    {
        /// <summary>
        /// Single throws unless exactly one parameter key ends with the name; the value is parsed
        /// in the current culture and the decimal is truncated to int, so "66" gives 66 and "66.5"
        /// would also give 66.
        /// </summary>
        private static int Parameter(SentAction action, string name) =>
            (int)decimal.Parse(action.Parameters.Single(p => p.Key.EndsWith(name)).Value, CultureInfo.CurrentCulture);

        [Fact]
        public void SavingGivenLevelsAppliesTheFittingPredictedFromThem()
        {
            using var session = new HostSession(dialogAnswers: "n\n").Connected();
            // Six frequency (Hz) to level (dB) pairs; the same pairs are checked three times
            // below: as tones sent, as comfort targets and through the saved counter.
            var levels = new Dictionary<int, int> { [500] = 66, [1000] = 70, [1500] = 74, [2000] = 78, [3000] = 85, [4000] = 95 };

            session.Run("go Stimulate");
            session.Run(levels.Select(kv => $"set Insitu{kv.Key} {kv.Value}").ToArray());
            session.Run("run PlayChimesCommand", "run SaveCommand");

            // TakeLast(6) keeps only the final six stimulate actions, one per level, so earlier
            // tones sent while the screen opened are not compared.
            var tones = session.Setup.Adapter.Aid(ProgrammerCable.Left).Sent.Where(a => a.ActionId == "MtsStimulate").TakeLast(6);
            // The comparison is ordered, so the tones must have been played in the dictionary's
            // order, 500 Hz first.
            Assert.Equal(levels.Select(kv => (kv.Key, kv.Value)), tones.Select(t => (Parameter(t, "ReferenceTone_Hz"), Parameter(t, "Level_dB"))));
            var aid = session.Setup.HearingAids[audEar.Left];
            Assert.All(levels, kv => Assert.Equal(kv.Value, aid.LiveProfile.Fitting[kv.Key].ComfortTarget));
            Assert.Equal(1, aid.LoudnessBalancingCounter);
        }

        [Fact]
        public void HomeOffersTheTutorialUntilBothAidsHaveBeenBalanced()
        {
            using var session = new HostSession(dialogAnswers: "n\n").Connected();

            session.Run("run ShowBalanceLoudnessTutorialScreen", "run SaveCommand", "go Home");
            Assert.True(Assert.IsType<HomeViewModel>(session.Screen).ShowBalanceLoudnessTutorialScreen.CanExecute());

            session.Run("go Stimulate");
            // The first save balanced the left aid, so Stimulate now opens on the right ear and
            // the next save balances the second aid.
            Assert.Equal(audEar.Right, ((StimulateViewModel)session.Screen).Ear);
            session.Run("run SaveCommand", "go Home");
            Assert.False(Assert.IsType<HomeViewModel>(session.Screen).ShowBalanceLoudnessTutorialScreen.CanExecute());
        }

        [Fact]
        public void TutorialFromHomeStepsForwardAndBackAndStopsAtItsEnd()
        {
            using var session = new HostSession().Connected();

            session.Run("run ShowBalanceLoudnessTutorialScreen");
            var tutorial = Assert.IsType<StimulateViewModel>(session.Screen).TutorialViewModel;
            Assert.Equal(BalanceLoudnessTutorialState.WelcomeSkipStage, tutorial.CurrentTutorialState);
            var nextRequeried = 0;
            tutorial.MoveNextTutorialState.CanExecuteChanged += (sender, e) => nextRequeried++;

            // Six steps lead from WelcomeSkipStage to FinishTutorial, and each step raises
            // CanExecuteChanged once, which gives the count of 6.
            for (int i = 0; i < 6; i++)
                session.Run("run TutorialViewModel.MoveNextTutorialState");
            Assert.Equal(BalanceLoudnessTutorialState.FinishTutorial, tutorial.CurrentTutorialState);
            Assert.False(tutorial.MoveNextTutorialState.CanExecute(null));
            Assert.Equal(6, nextRequeried);

            session.Run("run TutorialViewModel.MovePreviousTutorialState");
            // One step back from the end lands on ExplainSave, the state just before
            // FinishTutorial.
            Assert.Equal(BalanceLoudnessTutorialState.ExplainSave, tutorial.CurrentTutorialState);
            session.Run("run TutorialViewModel.ToggleTutorial");
            Assert.False(tutorial.IsTutorialRunning);
        }

        [Fact]
        public void TutorialAdvancesWhenTheTonesArePlayedAndHaveBeenHeard()
        {
            using var session = new HostSession().Connected();

            session.Run("go Stimulate", "run TutorialViewModel.ToggleTutorial", "run ToggleEar");
            var tutorial = Assert.IsType<StimulateViewModel>(session.Screen).TutorialViewModel;
            // Starting the tutorial and then switching ear leaves it waiting on ClickPlayAll, so
            // playing the tones is what moves it on.
            Assert.Equal(BalanceLoudnessTutorialState.ClickPlayAll, tutorial.CurrentTutorialState);

            session.Run("run PlayChimesCommand");
            Assert.Equal(BalanceLoudnessTutorialState.ExplainComfortableBalance, tutorial.CurrentTutorialState);
        }
    }
}
