/*
 * Runs a step-by-step tutorial over the balance loudness screen, held as a
 * BalanceLoudnessTutorialState value. The user moves it with the toggle, next and previous
 * commands. The owning StimulateViewModel also moves it: each action it reports through
 * OnActionPerformed is matched against the action the current state waits for, and a match
 * advances the state. Every change after construction goes through the CurrentTutorialState
 * setter, which logs an analytics event, notifies bindings and re-queries the step commands.
 * Dispose detaches this instance from the owner's action reports.
 */
using DORRAVEL.IHearYou4.Core.AdditionalPlatformsInterfaces;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Background;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou4.Core.Extensions;
using DORRAVEL.IHearYou4.Core.Helpers;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class StimulateTutorialViewModel : TutorialViewModel, IDisposable
    {
        private DORRAVEL.IHearYou4.Core.Enums.BalanceLoudnessTutorialState currentTutorialState;

        public BalanceLoudnessTutorialState CurrentTutorialState
        {
            get { return currentTutorialState; }
            // Increments, decrements, action-driven moves and bundle restores all pass through
            // here, so each state change is logged with the new state as its label.
            set
            {                
                currentTutorialState = value;
                AnalyticTracker.SendEvent(
                         AnalyticEventCategory.UserInterface,
                         StimulateTutorialModelActions.TutorialStateUpdated.ToString(),
                         label: CurrentTutorialState.ToString());
                RaisePropertyChanged(() => IsTutorialRunning);
                RaisePropertyChanged(() => CurrentTutorialState);
                // Next is disabled at the last step and Previous at the first, so both are
                // re-queried on every change.
                _moveNextTutorialState?.RaiseCanExecuteChanged();
                _movePreviousTutorialState?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Ears that can take part in the tutorial; the toggle command stays disabled while this
        /// holds no element.
        /// </summary>
        private IEnumerable<audEar> AvailableEars;

        /// <summary>
        /// Called from the constructor and again when the owner builds its per-ear models. Reading
        /// ToggleTutorial here also creates that command on first use, and the re-query lets a
        /// toggle button enable once ears appear.
        /// </summary>
        internal void UpdateEarsConnected(IEnumerable<audEar> availableEars)
        {
            AvailableEars = availableEars;
            ((MvxCommand) ToggleTutorial).RaiseCanExecuteChanged();
        }

        private StimulateViewModel InternalViewModel { get; }

        public StimulateTutorialViewModel(StimulateViewModel stimulateViewModel, IEnumerable<audEar> availableEars) : base()
        {
            this.InternalViewModel = stimulateViewModel;
            // Set through the field so that construction neither sends an analytics event nor
            // raises change notifications.
            this.currentTutorialState = BalanceLoudnessTutorialState.NotRunning;
            UpdateEarsConnected(availableEars);
            // Subscribed here and removed in Dispose.
            this.InternalViewModel.OnActionPerformed += ViewModelActionPerformed;
        }

        private void ViewModelActionPerformed(object sender, ActionPerformedEventArgs<BalanceLoudnessScreenAction> e)
        {
            ChangeStateAfterAction(e.PerformedAction);
        }

        private MvxCommand _toggleTutorial;

        public override ICommand ToggleTutorial
        {
            get
            {
                _toggleTutorial = _toggleTutorial ?? new AnalyticMvxCommand(
                    () =>
                    {
                        // Toggling from any running state stops the tutorial; toggling while
                        // stopped starts it at ClickPlayAll.
                        CurrentTutorialState = this.CurrentTutorialState.IsTutorialRunning() ? BalanceLoudnessTutorialState.NotRunning : BalanceLoudnessTutorialState.ClickPlayAll;
                    },
                    () =>
                    {
                        return this.AvailableEars.Any();
                    },
                    () =>
                    {
                        // Analytics action name, chosen from whether the tutorial is running at
                        // the moment this is evaluated.
                        return this.CurrentTutorialState.IsTutorialRunning() ?
                                StimulateTutorialModelActions.TutorialEnded.ToString() :
                                StimulateTutorialModelActions.TutorialStarted.ToString();
                    });
                return _toggleTutorial;
            }
        }

        private MvxCommand _moveNextTutorialState;

        public override ICommand MoveNextTutorialState
        {
            get
            {
                _moveNextTutorialState = _moveNextTutorialState ?? new MvxCommand(
                    () =>
                    {
                        // The increment reads, bumps and writes back through the setter, so steps
                        // follow the enum's declaration order and each one is logged.
                        CurrentTutorialState++;
                    },
                    () =>
                    {
                        return !IsEndOfTutorial;
                    });
                return _moveNextTutorialState;
            }
        }

        private MvxCommand _movePreviousTutorialState;

        public override ICommand MovePreviousTutorialState
        {
            get
            {
                _movePreviousTutorialState = _movePreviousTutorialState ?? new MvxCommand(
                    () =>
                    {
                        CurrentTutorialState--;
                    },
                    () =>
                    {
                        // Previous is allowed only above WelcomeSkipStage, so stepping back stops
                        // there: one press from the value just above it lands on WelcomeSkipStage
                        // and then disables the command.
                        return CurrentTutorialState > BalanceLoudnessTutorialState.WelcomeSkipStage;
                    });
                return _movePreviousTutorialState;
            }
        }

        public override bool IsTutorialRunning => CurrentTutorialState.IsTutorialRunning();

        protected override bool IsEndOfTutorial => this.CurrentTutorialState == BalanceLoudnessTutorialState.FinishTutorial;

        private void ChangeStateAfterAction(BalanceLoudnessScreenAction actionPerformed)
        {
            // An action that doesn't match the current state's expected action is ignored; for
            // example a PlayClicked during ListenAllSliders changes nothing.
            if (ExpectedAction(this.CurrentTutorialState) == actionPerformed)
            {
                switch (this.CurrentTutorialState)
                {
                    case BalanceLoudnessTutorialState.ClickPlayAll:
                    case BalanceLoudnessTutorialState.ListenAllSliders:
                        // A match in ClickPlayAll or ListenAllSliders moves one step forward
                        // through the setter.
                        this.CurrentTutorialState++;
                        break;
                    case BalanceLoudnessTutorialState.FinishTutorial:
                        CurrentTutorialState = BalanceLoudnessTutorialState.NotRunning;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only ClickPlayAll and ListenAllSliders wait for a screen action; every other state
        /// yields null, which equals no action.
        /// </summary>
        private BalanceLoudnessScreenAction? ExpectedAction(BalanceLoudnessTutorialState state)
        {
            switch (state)
            {
                case BalanceLoudnessTutorialState.ClickPlayAll:
                    return BalanceLoudnessScreenAction.PlayClicked;
                case BalanceLoudnessTutorialState.ListenAllSliders:
                    return BalanceLoudnessScreenAction.SlidersDoneListening;
                default:
                    return null;
            }
        }

        public void Dispose()
        {
            // Without this, the owner's action reports would keep reaching this instance and
            // moving its state.
            this.InternalViewModel.OnActionPerformed -= ViewModelActionPerformed;
        }
    }
}
